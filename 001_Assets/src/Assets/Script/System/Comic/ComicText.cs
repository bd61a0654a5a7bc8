// One text of a comic page as a chapter view holds it: the text id, its colour, the speaker's head picture, and the music that starts with it.
using UnityEngine;

public class ComicText : MonoBehaviour
{
	public string Text;
	public string Color;
	public string Head;
	public string Music;
	public string Transition;
}
