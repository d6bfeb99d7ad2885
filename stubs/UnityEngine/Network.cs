// Stand-in for the Unity engine: networking (Network: peers over TCP on this machine, server relays).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace UnityEngine {
	public enum NetworkPeerType { Disconnected, Server, Client, Connecting }
	public enum RPCMode { Server, Others, All, AllBuffered }
	public enum NetworkConnectionError { NoError, CreateSocketOrThreadFailure, ConnectionFailed }

	public static class Network {
		internal const int idsPerPlayer = 100000;
		const byte Welcome = 1, Ready = 2, Inst = 3, Rpc = 4, State = 5, Kill = 6, RemoveRpcs = 7, KillPlayer = 8;

		class Peer {
			public Socket socket;
			public int player;
			public byte[] buffer = new byte[1 << 16];
			public int length;
			public bool lost;
		}
		class Buffered {
			public byte[] frame;
			public bool inst;
			public int[] ids;
			public int sender;
		}

		internal static readonly Dictionary<int, NetworkView> views = new Dictionary<int, NetworkView>();
		static readonly List<Peer> peers = new List<Peer>();
		static readonly List<Buffered> buffer = new List<Buffered>();
		static TcpListener listener;
		static int me, nextPlayer, maxConnections, lastViewID, stateStep;
		static double clockOffset, connectStart;
		static bool initPending;

		public static NetworkPeerType peerType { get; private set; }
		public static NetworkPlayer player { get { return new NetworkPlayer(me); } }
		public static double time { get { return Clock() + clockOffset; } }
		// The machine's monotonic clock, as the engine's network time is: it is not near zero when a server starts.
		static double Clock() { return System.Diagnostics.Stopwatch.GetTimestamp() / (double)System.Diagnostics.Stopwatch.Frequency; }
		public static bool isServer { get { return peerType == NetworkPeerType.Server; } }

		/// <summary>
		/// useNat is ignored here, while Unity uses it for NAT punchthrough. This listener is bound
		/// to the loopback address only, so it accepts connections from this machine alone.
		/// </summary>
		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat) {
			try {
				listener = new TcpListener(IPAddress.Loopback, listenPort);
				listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				listener.Start();
			} catch (SocketException e) {
				Debug.LogError("Cannot start the server on port " + listenPort + ": " + e.Message);
				listener = null;
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			maxConnections = connections;
			me = 0;
			nextPlayer = 1;
			clockOffset = 0;
			buffer.Clear();
			peerType = NetworkPeerType.Server;
			initPending = true;
			return NetworkConnectionError.NoError;
		}

		/// <summary>
		/// In this stub the TCP connect blocks, and a failure comes back at once as
		/// ConnectionFailed with no OnFailedToConnect message. Unity connects in the background and
		/// reports a failure through OnFailedToConnect.
		/// </summary>
		public static NetworkConnectionError Connect(string ip, int remotePort) {
			var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try {
				socket.Connect(ip == "localhost" ? "127.0.0.1" : ip, remotePort);
			} catch (SocketException e) {
				Debug.LogError("Cannot connect to " + ip + ":" + remotePort + ": " + e.Message);
				socket.Close();
				return NetworkConnectionError.ConnectionFailed;
			}
			socket.NoDelay = true;
			connectStart = Clock();
			peers.Add(new Peer { socket = socket });
			peerType = NetworkPeerType.Connecting;
			return NetworkConnectionError.NoError;
		}

		/// <summary>
		/// No OnDisconnectedFromServer message is sent here, whereas Unity sends it to scripts when
		/// Network.Disconnect closes the connection.
		/// </summary>
		public static void Disconnect() {
			foreach (Peer p in peers) Close(p);
			peers.Clear();
			if (listener != null) listener.Stop();
			listener = null;
			buffer.Clear();
			peerType = NetworkPeerType.Disconnected;
		}

		// Sends FIN, then reads until the other side closes too, so nothing unread makes the close a reset.
		static void Close(Peer p) {
			try {
				p.socket.Shutdown(SocketShutdown.Send);
				p.socket.ReceiveTimeout = 2000;
				var scratch = new byte[4096];
				while (p.socket.Receive(scratch) > 0) {}
			} catch (SocketException) {}
			p.socket.Close();
		}

		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group) {
			string prefabName = (prefab as GameObject ?? ((Component)prefab).gameObject).name;
			return Object.Instantiate(prefab, position, rotation, copy => {
				NetworkView[] found = copy.GetComponentsInChildren<NetworkView>(true);
				var ids = new int[found.Length];
				for (int i = 0; i < found.Length; i++) {
					ids[i] = me * idsPerPlayer + ++lastViewID;
					found[i].viewID = new NetworkViewID(ids[i]);
				}
				byte[] frame = Frame(Inst, w => {
					w.Write(me); w.Write(prefabName); WriteArg(w, position); WriteArg(w, rotation);
					w.Write(ids.Length);
					foreach (int id in ids) w.Write(id);
				});
				Route(frame, null, Inst, RPCMode.All, me, ids);
			});
		}

		public static void Destroy(GameObject go) {
			NetworkView view = go ? go.GetComponent<NetworkView>() : null;
			if (view && view.assigned) Destroy(view.viewID);
			else if (go) Object.Destroy(go);
		}

		public static void Destroy(NetworkViewID viewID) {
			Route(Frame(Kill, w => w.Write(viewID.id)), null, Kill, RPCMode.All, me, null);
			DestroyView(viewID.id);
		}

		public static void RemoveRPCs(NetworkPlayer playerToRemove) {
			Route(Frame(RemoveRpcs, w => w.Write(playerToRemove.index)), null, RemoveRpcs, RPCMode.Server, me, null);
			buffer.RemoveAll(b => !b.inst && b.sender == playerToRemove.index);
		}

		public static void DestroyPlayerObjects(NetworkPlayer playerToDestroy) {
			Route(Frame(KillPlayer, w => w.Write(playerToDestroy.index)), null, KillPlayer, RPCMode.All, me, null);
			DestroyPlayer(playerToDestroy.index);
		}

		internal static void SendRPC(NetworkView view, string name, RPCMode mode, object[] args) {
			bool online = view.assigned && (peerType == NetworkPeerType.Server || peerType == NetworkPeerType.Client);
			if (online) {
				byte[] frame = Frame(Rpc, w => {
					w.Write(view.viewID.id); w.Write(me); w.Write((byte)mode); w.Write(name); w.Write(time);
					w.Write(args.Length);
					foreach (object a in args) WriteArg(w, a);
				});
				Route(frame, null, Rpc, mode, me, new[] { view.viewID.id });
			}
			if (mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && (!online || isServer)))
				Invoke(view, name, args, new NetworkMessageInfo { timestamp = time });
		}

		// A client sends what it makes to the server; the server relays it to the other clients and
		// keeps instantiations and buffered RPCs for clients that join later.
		static void Route(byte[] frame, Peer from, byte type, RPCMode mode, int sender, int[] ids) {
			if (peerType == NetworkPeerType.Client || peerType == NetworkPeerType.Connecting) {
				if (from == null && peers.Count > 0) Write(peers[0], frame);
				return;
			}
			if (peerType != NetworkPeerType.Server) return;
			if (type != RemoveRpcs && !(type == Rpc && mode == RPCMode.Server))
				foreach (Peer p in peers) if (p != from) Write(p, frame);
			if (type == Inst || (type == Rpc && mode == RPCMode.AllBuffered))
				buffer.Add(new Buffered { frame = frame, inst = type == Inst, ids = ids, sender = sender });
		}

		static void Write(Peer p, byte[] frame) {
			if (p.lost) return;
			try { p.socket.Send(frame); } catch (SocketException) { p.lost = true; }
		}

		static byte[] Frame(byte type, System.Action<BinaryWriter> body) {
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream);
			w.Write(0);
			w.Write(type);
			body(w);
			w.Seek(0, SeekOrigin.Begin);
			w.Write((int)stream.Length - 4);
			return stream.ToArray();
		}

		internal static void Poll() {
			if (initPending) {
				initPending = false;
				FrameLoop.Broadcast("OnServerInitialized");
			}
			while (listener != null && listener.Pending()) Accept(listener.AcceptSocket());
			foreach (Peer p in peers.ToArray()) Read(p);
		}

		static void Accept(Socket socket) {
			if (peers.Count >= maxConnections) { socket.Close(); return; }
			socket.NoDelay = true;
			var p = new Peer { socket = socket, player = nextPlayer++ };
			peers.Add(p);
			Write(p, Frame(Welcome, w => { w.Write(p.player); w.Write(time); }));
			foreach (Buffered b in buffer) Write(p, b.frame);
			Write(p, Frame(Ready, w => {}));
			FrameLoop.Broadcast("OnPlayerConnected", new NetworkPlayer(p.player));
		}

		static void Read(Peer p) {
			bool closed = p.lost;
			try {
				while (!closed && p.socket.Available > 0) {
					if (p.buffer.Length - p.length < p.socket.Available) System.Array.Resize(ref p.buffer, p.length + p.socket.Available + 4096);
					p.length += p.socket.Receive(p.buffer, p.length, p.buffer.Length - p.length, SocketFlags.None);
				}
				closed |= p.socket.Poll(0, SelectMode.SelectRead) && p.socket.Available == 0;
			} catch (SocketException) { closed = true; }
			int start = 0;
			while (p.length - start >= 4) {
				int size = System.BitConverter.ToInt32(p.buffer, start);
				if (p.length - start - 4 < size) break;
				byte[] frame = new byte[size + 4];
				System.Array.Copy(p.buffer, start, frame, 0, size + 4);
				start += size + 4;
				try { Handle(frame, p); } catch (System.Exception e) { Debug.LogError("Network message failed: " + e); }
				if (!peers.Contains(p)) return;
			}
			System.Array.Copy(p.buffer, start, p.buffer, 0, p.length - start);
			p.length -= start;
			if (!closed) return;
			p.socket.Close();
			peers.Remove(p);
			if (peerType == NetworkPeerType.Server) {
				FrameLoop.Broadcast("OnPlayerDisconnected", new NetworkPlayer(p.player));
			} else {
				// A client that loses the server here only becomes Disconnected, with no
				// OnDisconnectedFromServer message as Unity would send.
				peerType = NetworkPeerType.Disconnected;
			}
		}

		static void Handle(byte[] frame, Peer from) {
			var r = new BinaryReader(new MemoryStream(frame, 4, frame.Length - 4));
			byte type = r.ReadByte();
			switch (type) {
			case Welcome:
				me = r.ReadInt32();
				clockOffset = r.ReadDouble() - (connectStart + Clock()) / 2;
				peerType = NetworkPeerType.Client;
				break;
			case Ready:
				FrameLoop.Broadcast("OnConnectedToServer");
				break;
			case Inst: {
				int owner = r.ReadInt32();
				string prefabName = r.ReadString();
				var position = (Vector3)ReadArg(r);
				var rotation = (Quaternion)ReadArg(r);
				var ids = new int[r.ReadInt32()];
				for (int i = 0; i < ids.Length; i++) ids[i] = r.ReadInt32();
				Route(frame, from, type, RPCMode.All, owner, ids);
				GameObject prefab = GameObject.FindPrefab(prefabName);
				if (!prefab) { Debug.LogError("Network.Instantiate: no prefab named " + prefabName); break; }
				Object.Instantiate(prefab, position, rotation, copy => {
					NetworkView[] found = copy.GetComponentsInChildren<NetworkView>(true);
					for (int i = 0; i < found.Length && i < ids.Length; i++) found[i].viewID = new NetworkViewID(ids[i]);
				});
				break;
			}
			case Rpc: {
				int id = r.ReadInt32(), sender = r.ReadInt32();
				var mode = (RPCMode)r.ReadByte();
				string name = r.ReadString();
				double timestamp = r.ReadDouble();
				var args = new object[r.ReadInt32()];
				for (int i = 0; i < args.Length; i++) args[i] = ReadArg(r);
				Route(frame, from, type, mode, sender, new[] { id });
				NetworkView view = FindView(id);
				if (view) Invoke(view, name, args, new NetworkMessageInfo { timestamp = timestamp });
				break;
			}
			case State: {
				int id = r.ReadInt32(), sender = r.ReadInt32();
				double timestamp = r.ReadDouble();
				byte[] data = r.ReadBytes(r.ReadInt32());
				Route(frame, from, type, RPCMode.Others, sender, null);
				NetworkView view = FindView(id);
				if (view) Messages.Send(view.gameObject, "OnSerializeNetworkView", new BitStream(data),
					new NetworkMessageInfo { timestamp = timestamp });
				break;
			}
			case Kill: {
				int id = r.ReadInt32();
				Route(frame, from, type, RPCMode.All, 0, null);
				DestroyView(id);
				break;
			}
			case RemoveRpcs: {
				int target = r.ReadInt32();
				buffer.RemoveAll(b => !b.inst && b.sender == target);
				break;
			}
			case KillPlayer: {
				int target = r.ReadInt32();
				Route(frame, from, type, RPCMode.All, 0, null);
				DestroyPlayer(target);
				break;
			}
			}
		}

		static NetworkView FindView(int id) {
			NetworkView view;
			if (!views.TryGetValue(id, out view)) return null;
			if (!view) { views.Remove(id); return null; }
			return view;
		}

		// Removes the instantiation holding this id from the buffer, with the RPCs of all its views.
		static void DestroyView(int id) {
			var ids = new HashSet<int> { id };
			foreach (Buffered b in buffer) if (b.inst && b.ids.Contains(id)) ids.UnionWith(b.ids);
			buffer.RemoveAll(b => b.ids.Any(ids.Contains));
			NetworkView view = FindView(id);
			views.Remove(id);
			if (view) Object.Destroy(view.gameObject);
		}

		static void DestroyPlayer(int target) {
			foreach (Buffered b in buffer.ToArray()) if (b.inst && b.sender == target) foreach (int id in b.ids) DestroyView(id);
			buffer.RemoveAll(b => b.inst && b.sender == target);
			foreach (int id in views.Keys.ToArray()) if (id / idsPerPlayer == target) DestroyView(id);
		}

		static void Invoke(NetworkView view, string name, object[] args, NetworkMessageInfo info) {
			bool found = false;
			foreach (MonoBehaviour script in view.gameObject.GetComponents<MonoBehaviour>()) {
				foreach (MethodInfo m in Messages.Find(script.GetType(), name)) {
					if (!m.IsDefined(typeof(RPC), true)) continue;
					int count = m.GetParameters().Length;
					object[] actual = args;
					if (count == args.Length + 1) actual = args.Concat(new object[] { info }).ToArray();
					else if (count != args.Length) continue;
					found = true;
					try { Messages.Invoke(script, m, actual); }
					catch (System.ArgumentException e) { Debug.LogError("RPC " + name + " has wrong arguments: " + e.Message); }
				}
			}
			if (!found) Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + view.gameObject.name + "'");
		}

		internal static void SendState() {
			// State goes out on a fixed count of every third step, not at Network.sendRate as in
			// Unity.
			if (++stateStep % 3 != 0 || peers.Count == 0 || peerType == NetworkPeerType.Connecting) return;
			foreach (int id in views.Keys.ToArray()) {
				NetworkView view = FindView(id);
				if (!view || !view.isMine) continue;
				var stream = new BitStream();
				double now = time;
				Messages.Send(view.gameObject, "OnSerializeNetworkView", stream, new NetworkMessageInfo { timestamp = now });
				byte[] data = stream.ToArray();
				if (data.Length == 0) continue;
				Route(Frame(State, w => { w.Write(id); w.Write(me); w.Write(now); w.Write(data.Length); w.Write(data); }), null, State, RPCMode.Others, me, null);
			}
		}

		static void WriteArg(BinaryWriter w, object a) {
			if (a is int) { w.Write((byte)0); w.Write((int)a); }
			else if (a is float) { w.Write((byte)1); w.Write((float)a); }
			else if (a is bool) { w.Write((byte)2); w.Write((bool)a); }
			else if (a is string || a == null) { w.Write((byte)3); w.Write((string)a ?? ""); }
			else if (a is Vector3) { var v = (Vector3)a; w.Write((byte)4); w.Write(v.x); w.Write(v.y); w.Write(v.z); }
			else if (a is Quaternion) { var q = (Quaternion)a; w.Write((byte)5); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); }
			else if (a is NetworkViewID) { w.Write((byte)6); w.Write(((NetworkViewID)a).id); }
			else if (a is NetworkPlayer) { w.Write((byte)7); w.Write(((NetworkPlayer)a).index); }
			else throw new System.ArgumentException("RPC argument of type " + a.GetType().Name + " cannot be sent");
		}

		static object ReadArg(BinaryReader r) {
			switch (r.ReadByte()) {
			case 0: return r.ReadInt32();
			case 1: return r.ReadSingle();
			case 2: return r.ReadBoolean();
			case 3: return r.ReadString();
			case 4: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			case 5: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			case 6: return new NetworkViewID(r.ReadInt32());
			default: return new NetworkPlayer(r.ReadInt32());
			}
		}
	}
}
