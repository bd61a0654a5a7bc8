// The obstacle version of ShadowClient: the flat sprite of an obstacle drawn into its shadow receiver's shared mesh.
using UnityEngine;

/// <summary>
/// Registers itself with ShadowManager under its type while enabled and keeps its quad in the
/// public vertex, UV and colour arrays. OnEnable turns the sprite's texture rectangle into UVs,
/// takes its type's depth and builds the quad. OnUpdate rebuilds the corners only while isChanged
/// is set, so code that moves or changes the obstacle must set that flag first.
/// </summary>
public class ObstacleClient : MonoBehaviour
{
	public ShadowManager.Type type;
	public Material material;
	public Sprite sprite;
	public float size = 1f;
	public Vector3 offset = Vector3.zero;
	public Color color = Color.white;
	public bool isChanged = true;

	public Vector3[] verticeList = new Vector3[4];
	public Vector2[] uvList = new Vector2[4];
	public Color[] colors = new Color[4];

	private float depth;
	private Rect spriteRect;
	private float maxEdge = 1f;
	private bool applicationIsQuitting = false;

	public void OnEnable()
	{
		if (ShadowManager.Instance == null || sprite == null)
		{
			return;
		}
		spriteRect = sprite.textureRect;
		Vector2 textureSize = new Vector2(sprite.texture.width, sprite.texture.height);
		maxEdge = Mathf.Max(spriteRect.width, spriteRect.height, 1f);
		// UVs are the rectangle's corners divided by the texture size, in the vertices' corner
		// order: a 128-pixel-wide rectangle at x 64 in a 256-wide texture gives u from 0.25 to
		// 0.75.
		uvList[0].Set(spriteRect.x / textureSize.x, spriteRect.y / textureSize.y);
		uvList[1].Set(spriteRect.xMax / textureSize.x, spriteRect.y / textureSize.y);
		uvList[2].Set(spriteRect.xMax / textureSize.x, spriteRect.yMax / textureSize.y);
		uvList[3].Set(spriteRect.x / textureSize.x, spriteRect.yMax / textureSize.y);
		ShadowManager.Instance.AddObstacle(type, this);
		depth = ShadowManager.Instance.GetDepth(type);
		isChanged = true;
		OnUpdate();
	}

	public void OnDisable()
	{
		if (!applicationIsQuitting && ShadowManager.Instance != null)
		{
			ShadowManager.Instance.RemoveObstacle(type, this);
		}
	}

	public void OnDestroy()
	{
		applicationIsQuitting = true;
	}

	// Recomputes the quad under the obstacle when it moved or changed.
	public void OnUpdate()
	{
		if (!isChanged)
		{
			return;
		}
		isChanged = false;
		Vector3 pos = transform.position;
		// The quad keeps the sprite's aspect with its longer side equal to size, and maxEdge's
		// floor of 1 keeps the division off zero: a 128 by 64 sprite with size 2 gives halfX 1 and
		// halfZ 0.5.
		float halfX = size / 2f * (spriteRect.width / maxEdge);
		float halfZ = size / 2f * (spriteRect.height / maxEdge);
		verticeList[0].Set(pos.x - halfX + offset.x, depth + offset.y, pos.z - halfZ + offset.z);
		verticeList[1].Set(pos.x + halfX + offset.x, depth + offset.y, pos.z - halfZ + offset.z);
		verticeList[2].Set(pos.x + halfX + offset.x, depth + offset.y, pos.z + halfZ + offset.z);
		verticeList[3].Set(pos.x - halfX + offset.x, depth + offset.y, pos.z + halfZ + offset.z);
		for (int i = 0; i < 4; i++)
		{
			colors[i] = color;
		}
	}
}
