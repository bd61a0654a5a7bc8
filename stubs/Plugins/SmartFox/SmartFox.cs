// Stand-in for the SmartFox client: no server; connection and login are answered locally, room joins and public messages kept locally, extension requests recorded and answered only from the replies folder.
// A reply's "rooms" puts the player into those rooms after the reply, as the server does when the command succeeds; a public message reaches the room's users, the player included.
// It keeps the server's clock: a reply's ServerTime is the first login's time, run on by the engine's clock.
// Push raises what the server would send on its own, as a file of the replies folder holds it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
	public class SmartFox
	{
		// The folder that answers for the server: login.json is the LOGIN event's "data"; <extension command>.<commandId>.json
		// (for example user_service.1.json) the EXTENSION_RESPONSE's "params", or for a request with a saveType
		// <extension command>.<commandId>.<saveType>.json where there is one. Set by whoever runs the game.
		// A new folder is a new server, whose clock starts at its next login.
		public static string RepliesFolder
		{
			get { return repliesFolder; }
			set { repliesFolder = value; clockStart = null; }
		}

		const string TIME_FORMAT = "yyyy/MM/dd HH:mm:ss";
		static string repliesFolder;
		static DateTime? clockStart;
		static float clockStartedAt;

		// Every request sent while connected, oldest first, by any client.
		public static readonly List<IRequest> SentRequests = new List<IRequest>();

		// The client that connected last, which the server's pushes reach.
		static SmartFox connected;

		private readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
		private readonly List<BaseEvent> eventsQueue = new List<BaseEvent>();
		private readonly List<Room> joinedRooms = new List<Room>();
		private int nextRoomId = 1;

		public SmartFox()
		{
			ThreadSafeMode = true;
		}

		public bool ThreadSafeMode { get; set; }

		public bool UseBlueBox { get; set; }

		public bool IsConnected { get; private set; }

		public string ConnectionMode
		{
			get { return "socket"; }
		}

		public User MySelf { get; private set; }

		public Room LastJoinedRoom { get; private set; }

		public void AddEventListener(string eventType, EventListenerDelegate listener)
		{
			List<EventListenerDelegate> list;
			if (!listeners.TryGetValue(eventType, out list))
			{
				list = new List<EventListenerDelegate>();
				listeners[eventType] = list;
			}
			if (!list.Contains(listener))
			{
				list.Add(listener);
			}
		}

		public void RemoveEventListener(string eventType, EventListenerDelegate listener)
		{
			List<EventListenerDelegate> list;
			if (listeners.TryGetValue(eventType, out list))
			{
				list.Remove(listener);
			}
		}

		public void Connect(string host, int port)
		{
			Connect();
		}

		public void Connect()
		{
			if (IsConnected)
			{
				return;
			}
			IsConnected = true;
			connected = this;
			Raise(SFSEvent.CONNECTION, "success", true);
		}

		public void Disconnect()
		{
			if (!IsConnected)
			{
				return;
			}
			IsConnected = false;
			MySelf = null;
			LastJoinedRoom = null;
			joinedRooms.Clear();
			Raise(SFSEvent.CONNECTION_LOST, "reason", ClientDisconnectionReason.MANUAL);
		}

		// The server sends what that file of the replies folder holds: "event", the event's name (privateMessage,
		// moderatorMessage, adminMessage, extensionResponse), and its parameters: a text ("message", "cmd") or an
		// object ("data", "params"). False where no client is connected or the folder holds no such file.
		public static bool Push(string fileName)
		{
			string text = ReadReply(fileName);
			if (connected == null || !connected.IsConnected || text == null)
			{
				return false;
			}
			List<object> keysAndValues = new List<object>();
			ISFSObject file = SFSObject.NewFromJsonData(text);
			foreach (string key in file.GetKeys())
			{
				if (key != "event")
				{
					keysAndValues.Add(key);
					keysAndValues.Add(file.GetSFSObject(key) != null ? StampTime(file.GetSFSObject(key)) : (object)file.GetUtfString(key));
				}
			}
			connected.Raise(file.GetUtfString("event"), keysAndValues.ToArray());
			return true;
		}

		// Dispatches the events that waited for it (ThreadSafeMode); events raised meanwhile wait for the next call.
		public void ProcessEvents()
		{
			if (eventsQueue.Count == 0)
			{
				return;
			}
			BaseEvent[] events = eventsQueue.ToArray();
			eventsQueue.Clear();
			foreach (BaseEvent evt in events)
			{
				Dispatch(evt);
			}
		}

		public void Send(IRequest request)
		{
			if (!IsConnected || request == null)
			{
				return;
			}
			SentRequests.Add(request);

			if (request is LoginRequest)
			{
				HandleLogin((LoginRequest)request);
			}
			else if (request is JoinRoomRequest)
			{
				HandleJoinRoom((JoinRoomRequest)request);
			}
			else if (request is PublicMessageRequest)
			{
				HandlePublicMessage((PublicMessageRequest)request);
			}
			else if (request is ExtensionRequest)
			{
				HandleExtension((ExtensionRequest)request);
			}
		}

		private void HandleLogin(LoginRequest request)
		{
			string text = ReadReply("login.json");
			if (text == null)
			{
				Raise(SFSEvent.LOGIN_ERROR, "errorMessage", "Login failed: no reply for login", "errorCode", (short)2);
				return;
			}
			string userName = string.IsNullOrEmpty(request.UserName) ? "Guest#1" : request.UserName;
			MySelf = new SFSUser(1, userName, true);
			ISFSObject data = SFSObject.NewFromJsonData(text);
			if (clockStart == null)
			{
				clockStart = ReadTime(data);
				clockStartedAt = UnityEngine.Time.realtimeSinceStartup;
			}
			StampTime(data);
			Raise(SFSEvent.LOGIN, "user", MySelf, "data", data);
		}

		private void HandleJoinRoom(JoinRoomRequest request)
		{
			Room room = null;
			if (request.Id is int)
			{
				room = joinedRooms.Find(r => r.Id == (int)request.Id);
				if (room == null)
				{
					Raise(SFSEvent.ROOM_JOIN_ERROR, "errorMessage", "Room not found: " + request.Id, "errorCode", (short)19);
					return;
				}
			}
			else
			{
				string name = request.Id == null ? null : request.Id.ToString();
				room = joinedRooms.Find(r => r.Name == name);
				if (room == null)
				{
					SFSRoom newRoom = new SFSRoom(nextRoomId++, name);
					newRoom.IsJoined = true;
					room = newRoom;
					joinedRooms.Add(room);
				}
			}
			LastJoinedRoom = room;
			Raise(SFSEvent.ROOM_JOIN, "room", room);
		}

		private void HandlePublicMessage(PublicMessageRequest request)
		{
			Room room = request.Room ?? LastJoinedRoom;
			if (room == null || !joinedRooms.Exists(r => r.Id == room.Id))
			{
				return;
			}
			ISFSObject data = request.Params ?? new SFSObject();
			Raise(SFSEvent.PUBLIC_MESSAGE, "room", room, "sender", MySelf, "message", request.Message, "data", data);
		}

		private void HandleExtension(ExtensionRequest request)
		{
			if (!request.Params.ContainsKey("commandId"))
			{
				return;
			}
			int commandId = request.Params.GetInt("commandId");
			// A save is answered for its kind: <extension command>.<commandId>.<saveType>.json where the folder has one.
			string text = (request.Params.ContainsKey("saveType") ? ReadReply(request.ExtCmd + "." + commandId + "." + request.Params.GetInt("saveType") + ".json") : null)
				?? ReadReply(request.ExtCmd + "." + commandId + ".json");
			if (text == null)
			{
				return;
			}
			ISFSObject file = SFSObject.NewFromJsonData(text);
			ISFSObject reply = new SFSObject();
			foreach (string key in file.GetKeys())
			{
				if (key != "rooms")
				{
					reply.Put(key, file.GetData(key));
				}
			}
			reply.PutInt("commandId", commandId);
			StampTime(reply);
			Raise(SFSEvent.EXTENSION_RESPONSE, "cmd", request.ExtCmd, "params", reply);
			if (file.GetSFSArray("rooms") != null && reply.GetInt("errorCode") == 0)
			{
				JoinRooms(file.GetSFSArray("rooms"), request.Params, reply);
			}
		}

		// The server puts the player into the rooms that a reply names, [{"name": ..., "group": ...}], each not joined yet:
		// {key} in a name is the request's parameter of that name (or the reply's); a name left with an empty one is no room.
		private void JoinRooms(ISFSArray rooms, ISFSObject request, ISFSObject reply)
		{
			for (int i = 0; i < rooms.Size(); i++)
			{
				ISFSObject entry = rooms.GetSFSObject(i);
				bool empty = false;
				string name = Regex.Replace(entry.GetUtfString("name"), @"\{(\w+)\}", m =>
				{
					string value = request.ContainsKey(m.Groups[1].Value) ? request.GetUtfString(m.Groups[1].Value) : reply.GetUtfString(m.Groups[1].Value);
					empty |= string.IsNullOrEmpty(value);
					return value;
				});
				if (empty || joinedRooms.Exists(r => r.Name == name))
				{
					continue;
				}
				SFSRoom room = new SFSRoom(nextRoomId++, name, entry.GetUtfString("group"));
				room.IsJoined = true;
				joinedRooms.Add(room);
				LastJoinedRoom = room;
				Raise(SFSEvent.ROOM_JOIN, "room", room);
			}
		}

		private static DateTime? ReadTime(ISFSObject reply)
		{
			DateTime time;
			if (reply.ContainsKey("ServerTime") && DateTime.TryParseExact(reply.GetUtfString("ServerTime"), TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
			{
				return time;
			}
			return null;
		}

		// A reply that tells the time tells the server's time now.
		private static ISFSObject StampTime(ISFSObject reply)
		{
			if (clockStart != null && ReadTime(reply) != null)
			{
				DateTime now = clockStart.Value.AddSeconds(UnityEngine.Time.realtimeSinceStartup - clockStartedAt);
				reply.PutUtfString("ServerTime", now.ToString(TIME_FORMAT, CultureInfo.InvariantCulture));
			}
			return reply;
		}

		private static string ReadReply(string fileName)
		{
			if (string.IsNullOrEmpty(RepliesFolder))
			{
				return null;
			}
			string path = Path.Combine(RepliesFolder, fileName);
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		private void Raise(string type, params object[] keysAndValues)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
			{
				args[(string)keysAndValues[i]] = keysAndValues[i + 1];
			}
			SFSEvent evt = new SFSEvent(type, args);
			evt.Target = this;
			if (ThreadSafeMode)
			{
				eventsQueue.Add(evt);
			}
			else
			{
				Dispatch(evt);
			}
		}

		private void Dispatch(BaseEvent evt)
		{
			List<EventListenerDelegate> list;
			if (!listeners.TryGetValue(evt.Type, out list))
			{
				return;
			}
			foreach (EventListenerDelegate listener in list.ToArray())
			{
				listener(evt);
			}
		}
	}
}
