// The HTTP methods the game's requests use.
namespace Games.Web
{
	public enum HttpRequestMethod
	{
		Get,
	}
}
