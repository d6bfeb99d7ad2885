/*
 * Keeps a small account record (a set flag, an id and an active flag) in a three-line file under
 * persistentDataPath, loaded lazily on first use. WriteAccount adds the record to an outgoing
 * request, and ReadAccount applies the server's reply code and saves any change back to the file.
 */
using System;
using System.IO;
using UnityEngine;


public class MiniAccount {
	
	private static bool accountSet = false;
	private static long accountId;
	private static bool init;
	private static bool active;
	
	private static string file{
		get{return Application.persistentDataPath + "/account";}
	}

	public static bool Active{
		get{
			Init ();
			return active;
		}
	}

	private static void Init()
	{
		if (init)
			return;
		
		//If file exists load values
		if (File.Exists (file)) {
			StreamReader r = new StreamReader(file);
			accountSet = r.ReadLine() == "1";
			// An unparsable or missing id line clears the set flag, so no id is written out.
			if(!long.TryParse(r.ReadLine(), out accountId))
				accountSet = false;
			active = r.ReadLine() == "1";
			r.Close();
		}
		else
		{
			// Without a file the account starts unset but active, which still allows sending.
			accountSet = false;
			accountId = 0;
			active = true;
		}

		init = true;
	}
	
	public static void WriteAccount(InputStream w)
	{
		Init ();
		w.Write (accountSet);
		if (accountSet) {
			w.Write(accountId);
		}
	}
	
	public static void ReadAccount(OutputStream r)
	{
		Init ();
		if (r != null && !r.EOS ()) {
			byte code = r.ReadByte ();
			// Code 2 stores a new id and reactivates the account, and code 3 deactivates it; both
			// are saved to disk.
			switch (code) {
			case 0:
				Debug.Log ("Account error");
				break;
			case 1:
				break;
			case 2:
				try{
					active = true;
					accountId = r.ReadLong ();
					accountSet = true;
					write();
				}catch(Exception e)
				{
					Debug.Log (e.Message);
				}
				break;
			case 3:
				active = false;
				write();
				break;
			}
		} else
			Debug.Log ("No connection");
	}
	
	private static void write()
	{
		StreamWriter w = new StreamWriter (file);
		w.WriteLine (accountSet ? "1":"0");
		w.WriteLine (accountId.ToString ());
		w.WriteLine (active ? "1":"0");
		w.Close ();
	}

}
