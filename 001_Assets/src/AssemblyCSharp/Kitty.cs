/// <summary>
/// Kitty character whose only customization is its display name.
/// </summary>
public class Kitty:DortefenCharacter
{
	public override void Substart ()
	{
		characterName = "Kitty";
	}
}
