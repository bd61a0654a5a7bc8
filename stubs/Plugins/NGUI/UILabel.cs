// Replacement for NGUI's UILabel: a text widget that keeps its text, font, size and effect, with the game's own flags.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		OutlineAndShadow,
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	public string text = "";
	public UIFont font;
	public int fontSize = 16;
	public Effect effectStyle = Effect.None;
	public Color effectColor = Color.black;
	public Vector2 effectDistance = Vector2.one;
	public Overflow overflowMethod = Overflow.ShrinkContent;

	// The game's own additions: the distance of the shadow when a label has both outline and shadow,
	// whether the label picks its font size by itself, whether its text was already put into Arabic shape,
	// and whether Arabic text on it is to be checked.
	public Vector2 shadowDistance = Vector2.one;
	public bool autoFontSize = true;
	public bool alreadyPatch = false;
	public bool ShouldCheckArabic = false;

	// The game's own: whether the text holds Arabic letters.
	public bool hasArabicChar
	{
		get
		{
			foreach (char c in text ?? "")
			{
				if ((c >= '\u0600' && c <= '\u06FF') || (c >= '\u0750' && c <= '\u077F') || (c >= '\uFB50' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF')) return true;
			}
			return false;
		}
	}

	public UIFont bitmapFont
	{
		get { return font; }
		set { font = value; }
	}
}
