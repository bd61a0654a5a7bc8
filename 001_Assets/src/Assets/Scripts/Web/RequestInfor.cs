// One HTTP request of the game: its URL and method.
namespace Games.Web
{
	public class RequestInfor
	{
		public string url;
		public HttpRequestMethod method = HttpRequestMethod.Get;
	}
}
