// A comic page as a chapter view holds it (its picture, the talking character, and a ComicText child per text in order), read into the ComicInfor that the comic reader takes.
using System.Collections.Generic;
using UnityEngine;

public class ComicPage : MonoBehaviour
{
	public string Texture;
	public string Character;

	public ComicInfor Infor()
	{
		List<TextInfor> texts = new List<TextInfor>();
		foreach (ComicText text in GetComponentsInChildren<ComicText>(true))
		{
			TextInfor infor = new TextInfor(text.Text, text.Color, text.Head);
			infor.Music = text.Music;
			infor.Transition = text.Transition;
			texts.Add(infor);
		}
		ComicInfor page = new ComicInfor(Texture, texts);
		page.Character = Character;
		return page;
	}
}
