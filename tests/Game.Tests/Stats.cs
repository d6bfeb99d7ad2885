/*
 * The test stands in for the statistics server on loopback. Listen opens a fresh port and points
 * the game's settings at it. Serve then accepts one connection on a background task, reads the
 * whole report and writes the canned reply. The game reads that reply to keep or drop its account
 * id, and it stores the result in the account file.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The test plays the statistics server: it reads one report and answers with the given reply.
public class Stats {
	static int port = 7980;
	TcpListener server;

	void Listen() {
		// The port counter is static and incremented first, so each Listen in the run gets a new
		// port starting at 7981 and never meets a listener left open by an earlier test.
		server = new TcpListener(IPAddress.Loopback, ++port);
		server.Start();
		SettingsHolder.Instance.saveData.StatsServerPort = port;
	}

	Task<byte[]> Serve(params byte[] reply) {
		return Task.Run(() => {
			using (TcpClient c = server.AcceptTcpClient()) {
				var report = new MemoryStream();
				// CopyTo reads to end of stream, so the reply is only written after the client has
				// shut down its sending side.
				c.GetStream().CopyTo(report);
				c.GetStream().Write(reply, 0, reply.Length);
				return report.ToArray();
			}
		});
	}

	static byte[] Within(Task<byte[]> report) {
		Assert.True(report.Wait(10000), "no report reached the server");
		return report.Result;
	}

	static byte[] Id(byte code, long id) {
		var b = new byte[9];
		b[0] = code;
		// Big-endian after the code byte: Id(2, 300) gives 2, 0, 0, 0, 0, 0, 0, 1, 44, because 300
		// = 1 × 256 + 44.
		for (int i = 0; i < 8; i++) b[8 - i] = (byte)(id >> (8 * i));
		return b;
	}

	[Fact]
	public void SessionReportSentAtLeaveAndIdKept() {
		H.Host();
		Listen();
		H.Click("StartMatch");
		H.Click("Reclone");
		H.Step();
		GameNode node = GameNode.LocalInstance;
		node.currentPlayer.TakeHit(Vector3.zero, Vector3.up, 1, 0, node.networkView.viewID, (int)WeaponType.Pistol);
		Task<byte[]> report = Serve(Id(2, 0x0102030405060708));
		H.Click("Leave");
		byte[] r = Within(report);
		server.Stop();
		Assert.Equal(new byte[] { 16, 6, 1, 1, 1, 0, 1, 0, 0, 0, 0, 0, 0, 1 }, r[..14]);
		Assert.Equal(new byte[] { 0 }, r[18..]);
		// 0x0102030405060708 is 72623859790382856 in decimal, so the id from the reply is saved as
		// the file's second line.
		Assert.Equal("1\n72623859790382856\n1\n", File.ReadAllText(Path.Combine(H.dir, "account")).Replace("\r", ""));
	}

	[Fact]
	public void AccountIdSentNextTimeAndDeactivatingReplyStops() {
		H.Build();
		Listen();
		Task<byte[]> report = Serve(Id(2, 300));
		WeaponDataTracking.OnSessionStart();
		WeaponDataTracking.OnSessionEnd();
		// With no id known yet, the byte after 16, 6, 1, 1, 1 is 0 and no id follows.
		Assert.Equal(new byte[] { 16, 6, 1, 1, 1, 0, 0 }, Within(report));
		report = Serve(3);
		WeaponDataTracking.OnSessionStart();
		WeaponDataTracking.OnKill(WeaponType.SAW);
		WeaponDataTracking.OnSessionEnd();
		// This time a 1 is followed by the saved id 300 as 0, 0, 0, 0, 0, 0, 1, 44. The reply code
		// 3 then turns the account off.
		Assert.Equal(new byte[] { 16, 6, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 1, 44, 1, 3, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0 }, Within(report));
		Assert.False(MiniAccount.Active);
		WeaponDataTracking.OnSessionStart();
		WeaponDataTracking.OnSessionEnd();
		// Once the account is inactive, no connection is made at all.
		Assert.False(server.Pending());
		server.Stop();
		Assert.Equal("1\n300\n0\n", File.ReadAllText(Path.Combine(H.dir, "account")).Replace("\r", ""));
	}

	[Fact]
	public void AccountFileIsRead() {
		H.Build();
		File.WriteAllText(Path.Combine(H.dir, "account"), "1\n258\n1\n");
		Listen();
		Task<byte[]> report = Serve(1);
		WeaponDataTracking.OnSessionStart();
		WeaponDataTracking.OnSessionEnd();
		server.Stop();
		// The id 258 from the file is sent as ..., 1, 2, since 258 = 1 × 256 + 2.
		Assert.Equal(new byte[] { 16, 6, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 1, 2, 0 }, Within(report));
	}
}
