/*
 * Camera drag that scrolls one horizontal way only, mirrored for language code 1, once a press has
 * enabled it.
 */
using UnityEngine;

public class DraggableCameraStoryText : UIDraggableCamera 
{
	public bool canDrag;

	public override void Press(bool isPressed)
	{
		if (isPressed)
		{
			this.canDrag = true;
		}

		base.Press (isPressed);
	}

	public override void Drag (Vector2 delta)
	{
		if (!this.canDrag)
		{
			return;
		}

		// With code 1, negative-x drags are dropped; otherwise positive-x drags are.
		if ((Localization.GetLanguageCode() != 1 && delta.x > 0) || (Localization.GetLanguageCode() == 1 && delta.x < 0))
		{
			return;
		}


		base.Drag (delta);
	}
}
