// Stand-in for the SmartFox client's logging levels (the scripts only import the namespace).
namespace Sfs2X.Logging
{
	public enum LogLevel
	{
		DEBUG = 100,
		INFO = 200,
		WARN = 300,
		ERROR = 400
	}
}
