using UnityEngine;

/// <summary>
/// Character whose sprites and clips load under the name RobotSmall; all its behavior is inherited.
/// </summary>
public class RobotSmall : DortefenCharacter
{
	public override void Substart()
	{
		characterName = "RobotSmall";
	}
}
