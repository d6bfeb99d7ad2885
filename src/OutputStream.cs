/*
 * Reads the array from front to back; reading past its end throws EndOfStreamException.
 */
using System.IO;

// The bytes of a reply, read big-endian.
public class OutputStream
{
	private byte[] data;
	private int pos;

	public OutputStream (byte[] data)
	{
		this.data = data;
	}

	public bool EOS ()
	{
		return pos >= data.Length;
	}

	public byte ReadByte ()
	{
		if (EOS ())
			throw new EndOfStreamException ();
		return data[pos++];
	}

	public long ReadLong ()
	{
		long v = 0;
		// For example, the bytes 0,0,0,0,0,0,1,2 give 258.
		for (int i = 0; i < 8; i++)
			v = v << 8 | ReadByte ();
		return v;
	}
}
