/// <summary>
/// Ibrahim character whose only customization is its display name.
/// </summary>
public class Ibrahim:DortefenCharacter
{
	public override void Substart ()
	{
		characterName = "Ibrahim";
	}
}
