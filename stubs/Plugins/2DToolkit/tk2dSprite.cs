// Replacement for 2D Toolkit's sprites: each keeps its sprite name, colour, scale, flip, sorting order and clip rectangle.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
	public string name;
	public Material material;
}

// Sprite names by id. There is no atlas data here, so a name gets an id the first time it is asked for.
public class tk2dSpriteCollectionData
{
	internal static readonly tk2dSpriteCollectionData shared = new tk2dSpriteCollectionData();
	readonly List<string> names = new List<string>();

	public int GetSpriteIdByName(string name)
	{
		int id = names.IndexOf(name);
		if (id < 0)
		{
			names.Add(name);
			id = names.Count - 1;
		}
		return id;
	}

	public string GetSpriteName(int id)
	{
		return id >= 0 && id < names.Count ? names[id] : null;
	}
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	static Material atlasMaterial;

	public string spriteName;
	Color _color = Color.white;
	Vector3 _scale = Vector3.one;
	int sortingOrder;

	// A sprite draws through a MeshRenderer with its collection's material, which all sprites share here.
	void Awake()
	{
		Renderer r = GetComponent<Renderer>();
		if (r == null) r = gameObject.AddComponent<MeshRenderer>();
		if (r.sharedMaterial == null)
		{
			if (atlasMaterial == null) atlasMaterial = new Material(Shader.Find("tk2d/BlendVertexColor"));
			r.sharedMaterial = atlasMaterial;
		}
	}

	public tk2dSpriteCollectionData Collection { get { return tk2dSpriteCollectionData.shared; } }

	public Color color { get { return _color; } set { _color = value; } }

	public Vector3 scale { get { return _scale; } set { _scale = value; } }

	public bool FlipX
	{
		get { return _scale.x < 0f; }
		set { _scale.x = value ? -Mathf.Abs(_scale.x) : Mathf.Abs(_scale.x); }
	}

	public bool FlipY
	{
		get { return _scale.y < 0f; }
		set { _scale.y = value ? -Mathf.Abs(_scale.y) : Mathf.Abs(_scale.y); }
	}

	public int SortingOrder { get { return sortingOrder; } set { sortingOrder = value; } }

	public int spriteId
	{
		get { return Collection.GetSpriteIdByName(spriteName ?? ""); }
		set { SetSprite(value); }
	}

	// The current sprite: its name, and the material its renderer draws with.
	public tk2dSpriteDefinition CurrentSprite
	{
		get
		{
			tk2dSpriteDefinition def = new tk2dSpriteDefinition();
			def.name = spriteName ?? "";
			Renderer r = GetComponent<Renderer>();
			if (r != null) def.material = r.sharedMaterial;
			return def;
		}
	}

	public tk2dSpriteDefinition GetCurrentSpriteDef() { return CurrentSprite; }

	public int GetSpriteIdByName(string name) { return Collection.GetSpriteIdByName(name); }

	public void SetSprite(int newSpriteId)
	{
		string name = Collection.GetSpriteName(newSpriteId);
		if (name != null) spriteName = name;
	}

	public bool SetSprite(string spriteName)
	{
		this.spriteName = spriteName;
		return true;
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		SetSprite(newSpriteId);
	}

	// Local bounds of the drawn quad; without atlas data the sprite has no size.
	public Bounds GetBounds()
	{
		return new Bounds(Vector3.zero, Vector3.zero);
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

// Legacy animated sprite, kept for old prefabs.
public class tk2dAnimatedSprite : tk2dSprite
{
}

public class tk2dClippedSprite : tk2dBaseSprite
{
	Rect clipRect = new Rect(0f, 0f, 1f, 1f);

	public Rect ClipRect { get { return clipRect; } set { clipRect = value; } }

	public void Build()
	{
	}
}
