// Replacement for the SmartFox client's ByteArray: a holder of raw bytes.
namespace Sfs2X.Util
{
	public class ByteArray
	{
		private byte[] buffer;

		public ByteArray()
		{
			buffer = new byte[0];
		}

		public ByteArray(byte[] buf)
		{
			buffer = buf ?? new byte[0];
		}

		public byte[] Bytes
		{
			get { return buffer; }
			set { buffer = value ?? new byte[0]; }
		}

		public int Length
		{
			get { return buffer.Length; }
		}
	}
}
