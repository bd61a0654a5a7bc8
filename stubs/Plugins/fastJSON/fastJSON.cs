// Keeps the fastJSON namespace, which the game only names in using directives.
namespace fastJSON
{
	internal static class FastJsonPlaceholder
	{
	}
}
