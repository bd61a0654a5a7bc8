// Keeps the ClashLike namespace, which the unit scripts only name in a using directive.
namespace ClashLike
{
	internal static class ClashLikeNamespace
	{
	}
}
