// Stand-in for the SmartFox client's events: BaseEvent with its Params, the SFSEvent names and the disconnection reasons.
using System.Collections.Generic;

namespace Sfs2X.Core
{
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent
	{
		protected string type;
		protected IDictionary<string, object> arguments;
		protected object target;

		public BaseEvent(string type, IDictionary<string, object> args)
		{
			this.type = type;
			arguments = args ?? new Dictionary<string, object>();
		}

		public BaseEvent(string type) : this(type, null)
		{
		}

		public string Type
		{
			get { return type; }
			set { type = value; }
		}

		public IDictionary<string, object> Params
		{
			get { return arguments; }
			set { arguments = value; }
		}

		public object Target
		{
			get { return target; }
			set { target = value; }
		}

		public override string ToString()
		{
			return type + " [" + (target == null ? "null" : target.ToString()) + "]";
		}
	}

	public class SFSEvent : BaseEvent
	{
		public static readonly string CONNECTION = "connection";
		public static readonly string CONNECTION_LOST = "connectionLost";
		public static readonly string CONNECTION_RETRY = "connectionRetry";
		public static readonly string CONNECTION_RESUME = "connectionResume";
		public static readonly string LOGIN = "login";
		public static readonly string LOGIN_ERROR = "loginError";
		public static readonly string ROOM_JOIN = "roomJoin";
		public static readonly string ROOM_JOIN_ERROR = "roomJoinError";
		public static readonly string PUBLIC_MESSAGE = "publicMessage";
		public static readonly string PRIVATE_MESSAGE = "privateMessage";
		public static readonly string MODERATOR_MESSAGE = "moderatorMessage";
		public static readonly string ADMIN_MESSAGE = "adminMessage";
		public static readonly string EXTENSION_RESPONSE = "extensionResponse";

		public SFSEvent(string type, IDictionary<string, object> args) : base(type, args)
		{
		}

		public SFSEvent(string type) : base(type, null)
		{
		}
	}
}

namespace Sfs2X.Util
{
	// The "reason" of a CONNECTION_LOST event; the event carries these very instances.
	public class ClientDisconnectionReason
	{
		public static readonly string IDLE = "idle";
		public static readonly string KICK = "kick";
		public static readonly string BAN = "ban";
		public static readonly string MANUAL = "manual";
		public static readonly string UNKNOWN = "unknown";
	}
}
