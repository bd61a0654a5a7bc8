// Stand-in for the SmartFox client's entities: the Room and User of this session.
namespace Sfs2X.Entities
{
	public interface Room
	{
		int Id { get; }
		string Name { get; }
		string GroupId { get; }
		bool IsJoined { get; }
	}

	public interface User
	{
		int Id { get; }
		string Name { get; }
		bool IsItMe { get; }
	}

	public class SFSRoom : Room
	{
		private readonly int id;
		private readonly string name;
		private readonly string groupId;

		public SFSRoom(int id, string name, string groupId)
		{
			this.id = id;
			this.name = name;
			this.groupId = groupId;
		}

		public SFSRoom(int id, string name) : this(id, name, "default")
		{
		}

		public int Id
		{
			get { return id; }
		}

		public string Name
		{
			get { return name; }
		}

		public string GroupId
		{
			get { return groupId; }
		}

		public bool IsJoined { get; set; }

		public override string ToString()
		{
			return "[Room: " + name + ", Id: " + id + ", GroupId: " + groupId + "]";
		}
	}

	public class SFSUser : User
	{
		private readonly int id;
		private readonly string name;

		public SFSUser(int id, string name, bool isItMe)
		{
			this.id = id;
			this.name = name;
			IsItMe = isItMe;
		}

		public int Id
		{
			get { return id; }
		}

		public string Name
		{
			get { return name; }
		}

		public bool IsItMe { get; private set; }

		public override string ToString()
		{
			return "[User: " + name + ", Id: " + id + ", isMe: " + IsItMe + "]";
		}
	}
}
