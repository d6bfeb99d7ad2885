// Stand-in for the Unity engine: networking (NetworkViewID, NetworkPlayer, NetworkMessageInfo).
namespace UnityEngine {
	public struct NetworkViewID {
		internal int id;
		internal NetworkViewID(int id) { this.id = id; }
		public NetworkPlayer owner { get { return new NetworkPlayer(id / Network.idsPerPlayer); } }
		public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.id == b.id; }
		public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a.id != b.id; }
		public override bool Equals(object o) { return o is NetworkViewID && ((NetworkViewID)o).id == id; }
	}

	public struct NetworkPlayer {
		internal int index;
		internal NetworkPlayer(int index) { this.index = index; }
		public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.index == b.index; }
		public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.index != b.index; }
		public override bool Equals(object o) { return o is NetworkPlayer && ((NetworkPlayer)o).index == index; }
	}

	/// <summary>
	/// Only timestamp here; Unity's NetworkMessageInfo also carries sender and networkView.
	/// </summary>
	public struct NetworkMessageInfo {
		public double timestamp;
	}
}
