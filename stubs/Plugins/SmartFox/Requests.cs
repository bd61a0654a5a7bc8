// Stand-in for the SmartFox client's requests: each keeps what it was made with, for the client stand-in and for tests to read.
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
	public interface IRequest
	{
	}

	public abstract class BaseRequest : IRequest
	{
	}

	public class LoginRequest : BaseRequest
	{
		public string UserName { get; private set; }
		public string Password { get; private set; }
		public string ZoneName { get; private set; }
		public ISFSObject Params { get; private set; }

		public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
		{
			UserName = userName;
			Password = password;
			ZoneName = zoneName;
			Params = parameters;
		}

		public LoginRequest(string userName, string password, string zoneName) : this(userName, password, zoneName, null)
		{
		}

		public LoginRequest(string userName) : this(userName, string.Empty, null, null)
		{
		}
	}

	public class JoinRoomRequest : BaseRequest
	{
		public object Id { get; private set; }
		public string Pass { get; private set; }

		public JoinRoomRequest(object id, string pass)
		{
			Id = id;
			Pass = pass;
		}

		public JoinRoomRequest(object id) : this(id, null)
		{
		}
	}

	public class PublicMessageRequest : BaseRequest
	{
		public string Message { get; private set; }
		public ISFSObject Params { get; private set; }
		public Room Room { get; private set; }

		public PublicMessageRequest(string message, ISFSObject parameters, Room targetRoom)
		{
			Message = message;
			Params = parameters;
			Room = targetRoom;
		}

		public PublicMessageRequest(string message, ISFSObject parameters) : this(message, parameters, null)
		{
		}

		public PublicMessageRequest(string message) : this(message, null, null)
		{
		}
	}

	public class ExtensionRequest : BaseRequest
	{
		public string ExtCmd { get; private set; }
		public ISFSObject Params { get; private set; }
		public Room Room { get; private set; }

		public ExtensionRequest(string extCmd, ISFSObject parameters, Room room)
		{
			ExtCmd = extCmd;
			Params = parameters ?? new SFSObject();
			Room = room;
		}

		public ExtensionRequest(string extCmd, ISFSObject parameters) : this(extCmd, parameters, null)
		{
		}

		public ExtensionRequest(string extCmd) : this(extCmd, null, null)
		{
		}
	}
}
