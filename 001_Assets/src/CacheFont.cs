/*
 * On start, renders printable ASCII and codes 1536–1791, appended to text, into the font texture
 * at the set size and style.
 */
using UnityEngine;

public class CacheFont : MonoBehaviour
{
	public Font font;

	public string text = string.Empty;

	public int size = 50;

	public FontStyle style;

	private void Start()
	{
		for (int i = 33; i <= 126; i++)
		{
			text += (char)i;
		}
		for (int j = 1536; j <= 1791; j++)
		{
			text += (char)j;
		}
		if (font != null)
		{
			font.RequestCharactersInTexture(text, size, style);
		}
	}
}
