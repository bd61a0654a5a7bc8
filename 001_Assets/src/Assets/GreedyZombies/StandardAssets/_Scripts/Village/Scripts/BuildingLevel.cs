// The village backgrounds, numbered as Floor.BG_Type (level 1 to 4) hands them to BackgroundPrefab.SetLevel.
public enum BuildingLevel
{
	MAIN = 1,
	PARKING_LOT = 2,
	MOVIE_SET = 3,
	GARDEN = 4
}
