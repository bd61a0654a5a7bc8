// Stand-in for ArabicSupport: the reshaping of Arabic letters only matters to drawing them, so the text is returned as it is.
namespace ArabicSupport
{
	public static class ArabicFixer
	{
		public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
		{
			// Returns str unchanged, unlike ArabicSupport, which reshapes the Arabic letters.
			return str;
		}
	}
}
