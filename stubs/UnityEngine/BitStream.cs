// Stand-in for the Unity engine: networking (BitStream, the state stream of OnSerializeNetworkView).
using System.IO;

namespace UnityEngine {
	public class BitStream {
		readonly MemoryStream data;
		readonly BinaryWriter writer;
		readonly BinaryReader reader;

		internal BitStream() { data = new MemoryStream(); writer = new BinaryWriter(data); }
		internal BitStream(byte[] bytes) { data = new MemoryStream(bytes); reader = new BinaryReader(data); }

		/// <summary>
		/// Unity's BitStream also offers isReading; this stub has only isWriting.
		/// </summary>
		public bool isWriting { get { return writer != null; } }
		internal byte[] ToArray() { return data.ToArray(); }
		bool CanRead(int n) { return data.Position + n <= data.Length; }

		public void Serialize(ref bool value) { if (isWriting) writer.Write(value); else if (CanRead(1)) value = reader.ReadBoolean(); }
		public void Serialize(ref char value) { short s = (short)value; Serialize(ref s); value = (char)s; }
		public void Serialize(ref short value) { if (isWriting) writer.Write(value); else if (CanRead(2)) value = reader.ReadInt16(); }
		public void Serialize(ref int value) { if (isWriting) writer.Write(value); else if (CanRead(4)) value = reader.ReadInt32(); }
		/// <summary>
		/// Unlike Unity, this stub has no overload that takes a maxDelta.
		/// </summary>
		public void Serialize(ref float value) { if (isWriting) writer.Write(value); else if (CanRead(4)) value = reader.ReadSingle(); }
		public void Serialize(ref Vector3 value) { Serialize(ref value.x); Serialize(ref value.y); Serialize(ref value.z); }
		public void Serialize(ref Quaternion value) { Serialize(ref value.x); Serialize(ref value.y); Serialize(ref value.z); Serialize(ref value.w); }
	}
}
