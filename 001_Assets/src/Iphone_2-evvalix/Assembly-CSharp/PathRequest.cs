/// <summary>
/// Pairs a unit with the building type it asked to target.
/// </summary>
public class PathRequest
{
	public UnitBaseObject unitScript;

	public int preferredTarget;

	public PathRequest(UnitBaseObject unitBaseObject, int preferredBuilding)
	{
		unitScript = unitBaseObject;
		preferredTarget = preferredBuilding;
	}
}
