// Keeps the JsonFx.Json namespace, which the game only names in a using directive.
namespace JsonFx.Json
{
	internal static class JsonFxPlaceholder
	{
	}
}
