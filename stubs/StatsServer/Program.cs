// Stand-in for the weapon-statistics server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

// A report, big-endian, ended by the client shutting down its sending side:
// 16 6, version 1 1, mode 1, account set (bool) [id long], then per weapon
// true, weapon byte, pickups, kills, suicides (shorts, read unsigned as they wrap), time int (tenths of a second); false.
// Reply: 2 and a new id (long) for a report without a known id, 1 for a known one, 0 for an unreadable one.
class Program
{
	static readonly string[] names = { "Pistol", "Shotgun", "BullPuppy", "SAW", "Rocketlauncher", "GrenadeLauncher",
		"FlameThrower", "PlutoniumSlingshot", "NapalmLauncher", "DiscThrower", "VolleyGun", "eBola" };
	static SortedDictionary<int, long[]> totals = new SortedDictionary<int, long[]> ();
	static HashSet<long> accounts = new HashSet<long> ();
	static long nextId = 1;
	static int reports;
	static byte[] d;
	static int p;

	static void Main (string[] args)
	{
		TcpListener listener = new TcpListener (IPAddress.Loopback, int.Parse (args[0]));
		listener.Start ();
		Console.WriteLine ("Statistics server on 127.0.0.1:" + args[0]);
		while (true) {
			using (TcpClient c = listener.AcceptTcpClient ()) {
				try {
					c.ReceiveTimeout = c.SendTimeout = 5000;
					NetworkStream s = c.GetStream ();
					MemoryStream m = new MemoryStream ();
					s.CopyTo (m);
					byte[] reply = Handle (m.ToArray ());
					s.Write (reply, 0, reply.Length);
				} catch (IOException e) {
					Console.WriteLine ("Connection lost: " + e.Message);
				}
			}
		}
	}

	static long Read (int n)
	{
		if (p + n > d.Length)
			throw new EndOfStreamException ();
		long v = 0;
		for (int i = 0; i < n; i++)
			v = v << 8 | d[p++];
		return v;
	}

	static bool ReadBool ()
	{
		long b = Read (1);
		if (b > 1)
			throw new InvalidDataException ();
		return b == 1;
	}

	static string Name (int w)
	{
		return w < names.Length ? names[w] : "weapon " + w;
	}

	static string Line (int w, long[] v)
	{
		return string.Format ("  {0,-19} pickups {1,5}  kills {2,5}  suicides {3,5}  time {4,8:0.0} s", Name (w), v[0], v[1], v[2], v[3] / 10.0);
	}

	static byte[] Handle (byte[] data)
	{
		d = data;
		p = 0;
		bool hasId, known;
		long id = 0;
		List<long[]> rows = new List<long[]> ();
		try {
			if (Read (1) != 16 || Read (1) != 6 || Read (1) != 1 || Read (1) != 1 || Read (1) != 1)
				throw new InvalidDataException ();
			if (hasId = ReadBool ())
				id = Read (8);
			known = hasId && accounts.Contains (id);
			while (ReadBool ())
				rows.Add (new long[] { Read (1), Read (2), Read (2), Read (2), (int)Read (4) });
			if (p != d.Length)
				throw new InvalidDataException ();
		} catch (Exception) {
			Console.WriteLine ("Unreadable report of " + d.Length + " bytes, replying 0");
			return new byte[] { 0 };
		}
		string who = known ? "account " + id : (hasId ? "unknown account " + id + ", new account " : "new account ") + nextId;
		Console.WriteLine ("Report " + ++reports + " from " + who + ", " + rows.Count + " weapons:");
		foreach (long[] r in rows) {
			int w = (int)r[0];
			long[] t;
			if (!totals.TryGetValue (w, out t))
				totals[w] = t = new long[4];
			for (int i = 0; i < 4; i++)
				t[i] += r[i + 1];
			Console.WriteLine (Line (w, new long[] { r[1], r[2], r[3], r[4] }));
		}
		Console.WriteLine ("Totals over " + reports + " reports:");
		foreach (KeyValuePair<int, long[]> t in totals)
			Console.WriteLine (Line (t.Key, t.Value));
		if (known)
			return new byte[] { 1 };
		accounts.Add (nextId);
		byte[] reply = new byte[9];
		reply[0] = 2;
		for (int i = 0; i < 8; i++)
			reply[1 + i] = (byte)(nextId >> (8 * (7 - i)));
		nextId++;
		return reply;
	}
}
