// The object kinds of the data tables (BuildingReference.objectType) that the code names: the two tombstone kinds,
// which, like every obstacle kind, are no part of the town that a fight destroys.
public class ObjectReference
{
	public enum Type
	{
		TOMBSTONE_MEDIUM = 6,
		TOMBSTONE_SHORT = 7
	}
}
