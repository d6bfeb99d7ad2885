// Stand-in for the Unity engine: networking (NetworkView, a script's handle for RPCs and state sync).
namespace UnityEngine {
	public class NetworkView : Behaviour {
		[System.NonSerialized] NetworkViewID id;
		[System.NonSerialized] internal bool assigned;

		public NetworkViewID viewID {
			get { return id; }
			set {
				if (assigned) Network.views.Remove(id.id);
				id = value;
				assigned = true;
				Network.views[id.id] = this;
			}
		}
		public NetworkPlayer owner { get { return assigned ? id.owner : Network.player; } }
		public bool isMine { get { return owner == Network.player; } }

		public void RPC(string name, RPCMode mode, params object[] args) { Network.SendRPC(this, name, mode, args); }
	}
}
