// Stand-in for the SmartFox client's errors (the scripts only import the namespace).
using System;

namespace Sfs2X.Exceptions
{
	public class SFSError : Exception
	{
		public SFSError(string message) : base(message)
		{
		}
	}
}
