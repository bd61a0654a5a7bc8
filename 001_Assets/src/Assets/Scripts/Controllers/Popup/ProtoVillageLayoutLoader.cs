// Turns the saved village layouts (VillageLayout.LayoutMap) into protobuf bytes and back, through the generated VillageLayoutSerializer.
using System.IO;

public static class ProtoVillageLayoutLoader
{
	/// <summary>
	/// Created on first use and then shared by both methods.
	/// </summary>
	private static VillageLayoutSerializer serializer;

	private static VillageLayoutSerializer Serializer
	{
		get
		{
			if (serializer == null)
			{
				serializer = new VillageLayoutSerializer();
			}
			return serializer;
		}
	}

	public static byte[] serializeProtoObject<T>(T obj)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			Serializer.Serialize(stream, obj);
			return stream.ToArray();
		}
	}

	/// <summary>
	/// A null byte array gives default(T), which is null for a class type, without calling the
	/// serializer.
	/// </summary>
	public static T deserializeProtoObject<T>(byte[] bytes)
	{
		if (bytes == null)
		{
			return default(T);
		}
		using (MemoryStream stream = new MemoryStream(bytes))
		{
			return (T)Serializer.Deserialize(stream, null, typeof(T));
		}
	}
}
