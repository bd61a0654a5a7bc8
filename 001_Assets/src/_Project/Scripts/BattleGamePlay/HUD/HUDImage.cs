/*
 * Wraps one HUD sprite that HUDRoot either builds from a prefab at the given size or registers,
 * then moves it to the HUD depth and picks an atlas based on the current screen. Show and Hide
 * toggle the sprite's parent object and the inherited isActive flag. The other methods pass
 * straight through to the cached sprite, so Init must run first. Both RemoveImage and OnDestroy
 * hand the sprite back to HUDRoot.
 */
using UnityEngine;

public class HUDImage : HUDObject
{
	public GameObject ImagePrefab;
	/// <summary>
	/// Forwarded to HUDRoot when the sprite is added or registered.
	/// </summary>
	public Vector3 size;
	
	[HideInInspector]
    public UISprite sprite;
	
	public Transform thisTransform;
	
	//---------------------------------------/ Init
	public void Init(bool isAlwayVisible = true)
	{
		if(ImagePrefab == null)
		    Debug.LogError("buttonPrefab null in "+this.name);
        
		thisTransform = transform;
		
        transform.localScale = Vector3.one;
        transform.localEulerAngles = new Vector3(90,0,0);

		if(sprite == null)
			sprite = HUDRoot.Instance.AddImage(gameObject, ImagePrefab, size, isAlwayVisible);
		else
			HUDRoot.Instance.RegisterImage(sprite, size, isAlwayVisible);
		
		
		Utils.SetPositionY(transform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
		
		//set atlas
		if(Global.isOnFightScreen)
		{
			sprite.atlas = AtlasManager.Instance.GetFightAtlasRef();
			sprite.atlas = AtlasManager.Instance.GetFightAtlasRef();
		}
		else
		{
			sprite.atlas = AtlasManager.Instance.GetAtlasRef();
			sprite.atlas = AtlasManager.Instance.GetAtlasRef();
		}
	}
	
	//---------------------------------------/ Show w/o fading
	public void Show()
	{
        NGUITools.SetActive(sprite.transform.parent.gameObject, true);
		isActive = true;
	}
	
	//---------------------------------------/ IsActive
	public bool IsActive()
	{
		return isActive;
	}
	
	//---------------------------------------/ Hide w/o fading
	public void Hide()
	{
		// Hide can be called before Init; only the flag changes in that case.
		if(sprite != null)
            NGUITools.SetActive(sprite.transform.parent.gameObject, false);
		isActive = false;
	}

    //change sprite name
    public void ChangeSprite(string spriteName)
    {
        // Assigns only when the name differs.
        if (sprite.spriteName != spriteName)
        {
            sprite.spriteName = spriteName;
        }
    }

    //change sprite color
    public void ChangeColor(Color color)
    {
        sprite.color = color;
    }


    /// <summary>
    /// Gets the sprite scale.
    /// </summary>
    public Vector3 GetSpriteScale()
    {
        return sprite.gameObject.transform.localScale;
    }
    /// <summary>
    /// Gets the sprite's tweenScale component.
    /// </summary>
    public TweenScale GetTweenScaleComponent()
    {
        return sprite.gameObject.GetComponent<TweenScale>();
    }
    /// <summary>
    /// Changes the sprite's scale.
    /// </summary>
    /// <param name="scale">Scale.</param>
    public void ChangeSpriteScale(Vector3 scale)
    {
        sprite.gameObject.transform.localScale = scale;
    }


	public void RemoveImage()
	{
		HUDRoot.Instance.RemoveImage(sprite);
	}
	
	public void SetDepth(int depth)
	{
		sprite.depth = depth;
	}

	//---------------------------------------/ Destroy
	void OnDestroy()
	{
		// Unlike HUDButton, this does not check whether HUDRoot.Instance exists.
		if(sprite != null) 
		   HUDRoot.Instance.RemoveImage(sprite);
	}
}
