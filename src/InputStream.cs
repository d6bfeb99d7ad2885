/*
 * Writes values into memory with multi-byte integers most significant byte first; put(0x0102, 2)
 * writes 0x01 and then 0x02. ToArray returns a copy of the bytes.
 */
using System.IO;

// The bytes of a request, written big-endian.
public class InputStream
{
	private MemoryStream data = new MemoryStream ();

	public void Write (byte v) { data.WriteByte (v); }
	public void Write (bool v) { data.WriteByte ((byte)(v ? 1 : 0)); }
	public void Write (short v) { put (v, 2); }
	public void Write (int v) { put (v, 4); }
	public void Write (long v) { put (v, 8); }

	private void put (long v, int n)
	{
		for (int i = n - 1; i >= 0; i--)
			data.WriteByte ((byte)(v >> (8 * i)));
	}

	public byte[] ToArray ()
	{
		return data.ToArray ();
	}
}
