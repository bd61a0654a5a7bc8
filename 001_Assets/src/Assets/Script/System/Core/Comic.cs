/*
 * Plain data for comic pages: a page holds a texture name and its text entries, and each entry
 * holds text, color, head, music and transition strings.
 */
using System.Collections.Generic;

public class ComicInfor
{
	public string Texture;
	public List<TextInfor> Texts;
	public string Character;

	public ComicInfor()
	{
	}

	/// <summary>
	/// Character is left null here.
	/// </summary>
	public ComicInfor(string texture, List<TextInfor> texts)
	{
		this.Texture = texture;
		this.Texts = texts;
	}
}

public class TextInfor
{
	public string Text;
	public string Color;
	public string Head;
	public string Music;
	public string Transition;

	public TextInfor()
	{
	}

	public TextInfor(string text, string color, string head)
	{
		this.Text = text;
		this.Color = color;
		this.Head = head;
	}
}
