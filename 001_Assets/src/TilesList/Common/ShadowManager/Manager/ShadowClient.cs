/*
 * Builds one flat textured quad for its object and registers it with ShadowManager under its type.
 * OnEnable picks the sprite and computes UVs, quad size and corners at the type's depth. It also
 * sets the six triangle indices for the slot index that AddShadow returns. OnUpdate rebuilds the
 * corners only while isChanged is set; the property setters and OnEnable set it. OnDisable and
 * Destroy unregister the client unless OnDestroy has already run or no manager exists.
 */
using UnityEngine;

public class ShadowClient : MonoBehaviour {
	public ShadowManager.Type type;
	public Material material;
	public Sprite sprite;
	public string spriteName;
	public Sprite spriteMS2;
	public string spriteMS2Name;
	public Sprite spriteMS3;
	public string spriteMS3Name;
	public Sprite spriteMS4;
	public string spriteMS4Name;
	public Sprite spritePL2;
	public string spritePL2Name;
	public Sprite spritePL3;
	public string spritePL3Name;
	public Sprite spritePL4;
	public string spritePL4Name;
	/// <summary>
	/// In this class the only one of these public fields that feeds the quad is color, for the
	/// vertex colors. Size, offset, rotation and the Z offset come from the underscored fields
	/// behind the properties.
	/// </summary>
	public Vector3 offset = Vector3.zero;
	public float size;
	public Color color = Color.white;
	public bool isChanged = true;
	public float angleRotation;
	public bool isClanDonate;
	[SerializeField] private float _size;
	[SerializeField] private Color _color = Color.white;
	[SerializeField] private Vector3 _offset = Vector3.zero;
	public float tempOffsetZ;
	[SerializeField] private float _tempOffsetZ;
	[SerializeField] private float _angleRotation;
	/// <summary>
	/// Each setter raises isChanged so the next OnUpdate rebuilds the corners with the new value.
	/// </summary>
	public float Size{
		get{
			return _size;
		}
		set{
			isChanged = true;
			_size = value;
		}
	}
	
	public Color Color{
		get{
			return _color;
		}
		set{
			isChanged = true;
			_color = value;
		}
	}
	
	public Vector3 Offset{
		get{
			return _offset;
		}
		set{
			isChanged = true;
			_offset = value;
		}
	}
	
	public float TempOffsetZ{
		get{
			return _tempOffsetZ;
		}
		set{
			isChanged = true;
			_tempOffsetZ = value;
		}
	}
	
	public float AngleRotation{
		get{
			return _angleRotation;
		}
		set{
			isChanged = true;
			_angleRotation = value;
		}
	}
	
	/// <summary>
	/// Four corners, six triangle indices, four UVs and four colors describe this quad; the indices
	/// are offset by slot index * 4.
	/// </summary>
	public Vector3[] verticeList = new Vector3[4];
	public int[] triangleList = new int[6];
	public Vector2[] uvList = new Vector2[4];
	public Color[] colors = new Color[4];
	private Vector2 coordinate = new Vector2(0, 0);
	private Vector2 spriteCoordinate = new Vector2(0, 0);
	private Vector2 meshSize = new Vector2(0, 0);
	private Sprite currentSprite;
	private Transform trans;
	private Vector3 objPos;
	private Rect spriteRect;
	private float maxEdge;
	private Vector2 textureSize;
	private float depth;
	/// <summary>
	/// Set by OnDestroy; once true, Destroy and OnDisable skip unregistering.
	/// </summary>
	private bool applicationIsQuitting = false;
	public void Destroy(){
		if (applicationIsQuitting == false && ShadowManager.Instance != null) {
			ShadowManager.Instance.RemoveShadow (type, this);
		}
	}
	
	public void OnDestroy(){
		applicationIsQuitting = true;
	}
	
	public void OnDisable(){
		if (applicationIsQuitting == false && ShadowManager.Instance != null) {
			ShadowManager.Instance.RemoveShadow (type, this);
		}
	}
	
	public void OnEnable(){
		// Without a manager, the client is neither registered nor given geometry.
		if (ShadowManager.Instance == null)
			return;
		currentSprite = sprite;
		
		// Ground sprites are swapped by the pixel width of the texture rect for the current
		// background level. Widths 204, 252 and 319 pick the PL variants on LEVEL2 and the MS
		// variants on LEVEL3; any other width or level keeps sprite.
		if(type == ShadowManager.Type.BuildingGround ) {
			if(Floor.Instance.GetCurrentBackgroundType()==Floor.BG_Type.LEVEL2){
				if((int)sprite.textureRect.width==204)
					currentSprite = spritePL2;
				else if((int)sprite.textureRect.width==252)
					currentSprite = spritePL3;
				else if((int)sprite.textureRect.width==319)
					currentSprite = spritePL4;
			}else if(Floor.Instance.GetCurrentBackgroundType()==Floor.BG_Type.LEVEL3){
				if((int)sprite.textureRect.width==204)
					currentSprite = spriteMS2;
				else if((int)sprite.textureRect.width==252)
					currentSprite = spriteMS3;
				else if((int)sprite.textureRect.width==319)
					currentSprite = spriteMS4;
			}
		}
		
		isChanged = true;
		int index = 0;
		objPos = transform.position;
		spriteRect = currentSprite.textureRect;
		textureSize = new Vector2((float)currentSprite.texture.width, (float)currentSprite.texture.height);
		// UVs are the texture rect divided by texture size: a 128x64 rect at (256, 0) on a 512x512
		// texture gives start (0.5, 0) and span (0.25, 0.125).
		coordinate = new Vector2(spriteRect.x / textureSize.x,
		                         spriteRect.y / textureSize.y);
		spriteCoordinate = new Vector2(spriteRect.width / textureSize.x,
		                               spriteRect.height / textureSize.y);
		// The longer edge maps to _size and the other keeps the aspect ratio: _size 2 on a 128x64
		// rect gives half extents (1, 0.5), a quad 2 by 1.
		maxEdge = spriteRect.width >= spriteRect.height ? spriteRect.width : spriteRect.height; 
		meshSize.Set(_size / 2  * (spriteRect.width / maxEdge), _size / 2  * (spriteRect.height / maxEdge));
		index = ShadowManager.Instance.AddShadow (type, this);
		depth = ShadowManager.Instance.GetDepth (type);
		// The quad lies flat at height depth + _offset.y, centered on the object's x and z plus
		// offset, with corners (-x,-z), (+x,-z), (+x,+z), (-x,+z).
		if (_angleRotation == 0){
			verticeList [0].Set (objPos.x - meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z - meshSize.y + _offset.z + _tempOffsetZ);
			verticeList [1].Set (objPos.x + meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z - meshSize.y + _offset.z + _tempOffsetZ);
			verticeList [2].Set (objPos.x + meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z + meshSize.y + _offset.z + _tempOffsetZ);
			verticeList [3].Set (objPos.x - meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z + meshSize.y + _offset.z + _tempOffsetZ);
		} else {
			verticeList [0] = RotatePointAroundPivot(new Vector3 (objPos.x - meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z - meshSize.y + _offset.z + _tempOffsetZ),
			                 Quaternion.Euler(0, _angleRotation ,0) * -Vector3.up,
			                 objPos + _offset);
			verticeList [1] = RotatePointAroundPivot(new Vector3 (objPos.x + meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z - meshSize.y + _offset.z + _tempOffsetZ),
			                 Quaternion.Euler(0, _angleRotation ,0) * -Vector3.up,
			                 objPos + _offset);
			verticeList [2] = RotatePointAroundPivot(new Vector3 (objPos.x + meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z + meshSize.y + _offset.z + _tempOffsetZ),
			                 Quaternion.Euler(0, _angleRotation ,0) * -Vector3.up,
			                 objPos + _offset);
			verticeList [3] = RotatePointAroundPivot(new Vector3 (objPos.x - meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z + meshSize.y + _offset.z + _tempOffsetZ),
			                 Quaternion.Euler(0, _angleRotation ,0) * -Vector3.up,
			                 objPos + _offset);
		}
		uvList [0].Set (coordinate.x, coordinate.y);
		uvList [1].Set (coordinate.x + spriteCoordinate.x, coordinate.y);
		uvList [2].Set (coordinate.x + spriteCoordinate.x, coordinate.y + spriteCoordinate.y);
		uvList [3].Set (coordinate.x, coordinate.y + spriteCoordinate.y);
		// Triangles 0-1-3 and 1-2-3 cover the quad; slot 2 gives indices 8, 9, 11, 9, 10, 11.
		triangleList [0] = index * 4; 
		triangleList [1] = index * 4 + 1;
		triangleList [2] = index * 4 + 3;
		triangleList [3] = index * 4 + 1;
		triangleList [4] = index * 4 + 2;
		triangleList [5] = index * 4 + 3;
		// Vertex colors come from the public color field and are set nowhere else in this class.
		colors [0] = color;
		colors [1] = color;
		colors [2] = color;
		colors [3] = color;
	}
	
	/// <summary>
	/// With no change flag nothing is recomputed, so the quad does not follow a moving transform
	/// until a setter or OnEnable marks it changed.
	/// </summary>
	public void OnUpdate() {
		if (!isChanged)
			return;
		objPos = transform.position;
		meshSize.Set(_size / 2  * (spriteRect.width / maxEdge), _size / 2  * (spriteRect.height / maxEdge));
		if (_angleRotation == 0){
			verticeList [0].Set (objPos.x - meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z - meshSize.y + _offset.z + _tempOffsetZ);
			verticeList [1].Set (objPos.x + meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z - meshSize.y + _offset.z + _tempOffsetZ);
			verticeList [2].Set (objPos.x + meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z + meshSize.y + _offset.z + _tempOffsetZ);
			verticeList [3].Set (objPos.x - meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z + meshSize.y + _offset.z + _tempOffsetZ);
		} else {
			// Each corner turns by _angleRotation degrees about the Y axis through objPos +
			// _offset, keeping its height.
			verticeList [0] = RotatePointAroundPivot(new Vector3 (objPos.x - meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z - meshSize.y + _offset.z + _tempOffsetZ),
			                 								new Vector3(0, _angleRotation, 0),
			                 								objPos + _offset);
			verticeList [1] = RotatePointAroundPivot(new Vector3 (objPos.x + meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z - meshSize.y + _offset.z + _tempOffsetZ),
			                 								new Vector3(0, _angleRotation, 0),
			                 								objPos + _offset);
			verticeList [2] = RotatePointAroundPivot(new Vector3 (objPos.x + meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z + meshSize.y + _offset.z + _tempOffsetZ),
			                 								new Vector3(0, _angleRotation, 0),
			                 								objPos + _offset);
			verticeList [3] = RotatePointAroundPivot(new Vector3 (objPos.x - meshSize.x + _offset.x, depth + _offset.y,
			                     objPos.z + meshSize.y + _offset.z + _tempOffsetZ),
			                 								new Vector3(0, _angleRotation, 0),
			                 								objPos + _offset);
		}
		// The temporary Z offset applies to one rebuild only.
		_tempOffsetZ = 0f;
		isChanged = false;
	}
	
	/// <summary>
	/// Moves the point into pivot-relative space, rotates it by Euler angles in degrees, and moves
	/// it back.
	/// </summary>
	public Vector3 RotatePointAroundPivot(Vector3 point,
		                                      Vector3 angles,
		                                      Vector3 pivot) {
		Vector3 dir = point - pivot;
		dir = Quaternion.Euler(angles) * dir;
		point = dir + pivot;
		return point;
	}
	
	/// <summary>
	/// Rewrites and returns the same triangleList array, so later calls overwrite a result a caller
	/// still holds.
	/// </summary>
	public int[] GetTriangleList(int index) {
		triangleList [0] = index * 4;
		triangleList [1] = index * 4 + 1;
		triangleList [2] = index * 4 + 3;
		triangleList [3] = index * 4 + 1;
		triangleList [4] = index * 4 + 2;
		triangleList [5] = index * 4 + 3;
		return triangleList;
	}
	
	/// <summary>
	/// Reads the live transform, unlike the objPos cached at the last rebuild.
	/// </summary>
	public Vector3 CurrentPosition
	{
		get{
			return transform.position + _offset;
		}
	}
}
