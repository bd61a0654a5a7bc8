// The queue of server requests: SFSConnector takes them one at a time, so that one request is in flight at once.
using System.Collections.Generic;

public class ServerRequestQueue
{
	private static LinkedList<ServerRequest> requests = new LinkedList<ServerRequest>();

	public static void Init()
	{
		requests.Clear();
	}

	public static void Queue(ServerRequest request)
	{
		requests.AddLast(request);
	}

	public static void QueueOnTop(ServerRequest request)
	{
		requests.AddFirst(request);
	}

	public static ServerRequest Dequeue()
	{
		if (requests.Count == 0)
		{
			return null;
		}
		ServerRequest request = requests.First.Value;
		requests.RemoveFirst();
		return request;
	}

	public static void Clear()
	{
		requests.Clear();
	}

	// The commandId of the next request to go, or -1 when none waits.
	public static int FirstRequestTypeOnQueue()
	{
		if (requests.Count == 0)
		{
			return -1;
		}
		ServerRequest request = requests.First.Value;
		if (request.type != ServerRequest.Type.EXTENSION || request.requestData == null || !request.requestData.ContainsKey("commandId"))
		{
			return -1;
		}
		return request.requestData.GetInt("commandId");
	}
}
