using System;
using System.IO;
using System.Net.Sockets;

// One request to the statistics server: the bytes written to Input go out, the sending side is then
// shut down, and the reply is read until the server closes. Send blocks and calls back with the reply,
// or with null when the server cannot be reached. A timeout of 0 means the default of 5 seconds.
public class ServerConnection
{
	public InputStream Input = new InputStream ();
	private int timeout;

	public ServerConnection (float timeout)
	{
		this.timeout = timeout > 0f ? (int)(timeout * 1000f) : 5000;
	}

	public void Send (Action<OutputStream> callback)
	{
		SaveData settings = SettingsHolder.Instance ? SettingsHolder.Instance.saveData : new SaveData ();
		OutputStream reply = null;
		try {
			using (TcpClient client = new TcpClient ()) {
				if (!client.ConnectAsync (settings.StatsServerAddress, settings.StatsServerPort).Wait (timeout))
					throw new TimeoutException ();
				client.SendTimeout = client.ReceiveTimeout = timeout;
				NetworkStream s = client.GetStream ();
				byte[] data = Input.ToArray ();
				s.Write (data, 0, data.Length);
				client.Client.Shutdown (SocketShutdown.Send);
				MemoryStream r = new MemoryStream ();
				s.CopyTo (r);
				reply = new OutputStream (r.ToArray ());
			}
		} catch (Exception) {
			reply = null;
		}
		callback (reply);
	}
}
