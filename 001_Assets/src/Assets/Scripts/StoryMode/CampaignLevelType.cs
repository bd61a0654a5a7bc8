// Campaign levels the story points at by number (the map's Level_<n> nodes).
public static class CampaignLevelType
{
	public const int COLONIAL_ARMY = 11;
}
