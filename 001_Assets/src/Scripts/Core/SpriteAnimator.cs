/*
 * Holds small tk2d sprite helpers. SpriteAnimator picks frames by sprite name. The three animator
 * components copy a sprite's scale or colour into a public field at Start, or cache the
 * transform's rotation. Each Update, the scale and colour animators push their field back to the
 * sprite when it differs, so animating the field drives the sprite.
 */
using UnityEngine;

public class SpriteAnimator : MonoBehaviour
{
	private tk2dBaseSprite sprite;
	private string spriteName;
	public void SetFrame(int id)
	{
		if (sprite == null)
		{
			sprite = GetComponent<tk2dBaseSprite>();
		}

		// Frame from the current name: only the last character is dropped before the id is
		// appended, so "gun3" with id 7 gives "gun7", and "gun12" with id 3 gives "gun13".
		spriteName = sprite.GetCurrentSpriteDef().name;
		spriteName = spriteName.Substring(0, spriteName.Length - 1);
		sprite.SetSprite(sprite.GetSpriteIdByName(spriteName + id.ToString()));
	}

	public void SetFrame(string frameName)
	{
		if (sprite == null)
		{
			sprite = GetComponent<tk2dBaseSprite>();
		}
		sprite.SetSprite(sprite.GetSpriteIdByName(frameName));
	}

	public void SetFrame(string name, int id)
	{
		if (sprite == null)
		{
			sprite = GetComponent<tk2dBaseSprite>();
		}
		// Example: name "idle" with id 2 looks up "idle_2".
		sprite.SetSprite(sprite.GetSpriteIdByName(name + "_" + id.ToString()));
	}
}

[ExecuteInEditMode]
public class tk2dRotationAnimator : MonoBehaviour
{
	private Quaternion rotationQuaternion;
	private Transform thisTransform;

	private void Start()
	{
		thisTransform = transform;
		rotationQuaternion = thisTransform.rotation;
	}

	/// <summary>
	/// Writes the value into the y component of the quaternion cached at Start. The other three
	/// components keep their Start values.
	/// </summary>
	public void SetRotation(float rotation)
	{
		if (thisTransform.rotation.y != rotation)
		{
			rotationQuaternion.y = rotation;
			thisTransform.rotation = rotationQuaternion;
		}
	}
}

[ExecuteInEditMode]
public class tk2dScaleAnimator : MonoBehaviour
{
	public Vector3 scale;

	tk2dBaseSprite sprite;

	void Start()
	{
		sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null)
		{
			scale = sprite.scale;
		}
	}

	void Update()
	{
		if (sprite != null && sprite.scale != scale)
		{
			sprite.scale = scale;
		}
	}	
}

// Keeps the colour (and so the alpha) of its sprite at the animated value.
[ExecuteInEditMode]
public class tk2dAlphaAnimator : MonoBehaviour
{
	public Color color = Color.white;

	tk2dBaseSprite sprite;

	void Start()
	{
		sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null)
		{
			color = sprite.color;
		}
	}

	void Update()
	{
		if (sprite != null && sprite.color != color)
		{
			sprite.color = color;
		}
	}
}
