// Keeps the ClashOfClans.TileMap namespace, which GameScreen only names in a using directive (the tile map itself is the global TileMap class).
namespace ClashOfClans.TileMap
{
	internal static class TileMapNamespace
	{
	}
}
