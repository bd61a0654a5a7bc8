/*
 * Wraps one HUD button that HUDRoot either builds from a prefab or registers, and shows it
 * instantly or with alpha fades. Init must run first, because every other member uses the
 * buttonMessage, sprites, background and collider it caches. FadeIn and FadeOut start a TweenAlpha
 * on each cached sprite and use Invoke to schedule a named callback after fadeTime. That callback
 * updates the inherited isActive flag, removes the tweens and sets alpha back to 1. Visibility is
 * switched by activating the parent of the button's object, and OnDestroy unregisters the button
 * from HUDRoot.
 */
using UnityEngine;

public class HUDButton : HUDObject
{
	/// <summary>
	/// Passed to HUDRoot.AddButton when no buttonMessage is assigned; Init logs an error if it is
	/// null but carries on.
	/// </summary>
	public GameObject buttonPrefab;
    /// <summary>
    /// Forwarded to HUDRoot on both the add and the register path.
    /// </summary>
    public int extraDepth;
	
    [HideInInspector]
	public UIButtonMessage buttonMessage;
	/// <summary>
	/// Filled only on the AddButton path of Init; the fade methods and SetSpritesZdepth loop over
	/// it.
	/// </summary>
	private UISprite[] uiSprites;
	/// <summary>
	/// Length of each fade tween in seconds, and also the delay before the Invoke callback.
	/// </summary>
	private float fadeTime = 0.25f;
	private TweenAlpha tween;
    public UISprite backgroundSprite;
    public TweenColor backgroundTweenColor;
    private UIPanel panel;
    private Color color;  
    /// <summary>
    /// Set only by FadeOut and cleared by Show, Hide and HideAfterHide, so a second FadeOut cannot
    /// start while one is running.
    /// </summary>
    private bool isAnimating;

    /// <summary>
    /// Cached only on the AddButton path of Init; Disable writes to it.
    /// </summary>
    private BoxCollider collider;
    
	//---------------------------------------/ Init
    public void Init(
        bool isAlwayVisible = true,
        bool useDefaultZdepthForText = true)
	{
		if(buttonPrefab == null)
		    Debug.LogError("buttonPrefab null in "+this.name);

        // Scale and rotation are reset before the button is added under this object.
        transform.localScale = Vector3.one;
        transform.localEulerAngles = new Vector3(90,0,0);

		if(buttonMessage == null)
        {
            buttonMessage = HUDRoot.Instance.AddButton(gameObject, buttonPrefab, isAlwayVisible, extraDepth, useDefaultZdepthForText);
            
            collider = buttonMessage.gameObject.GetComponent<BoxCollider>();

            uiSprites = buttonMessage.gameObject.GetComponentsInChildren<UISprite>();

            // Expects the spawned button to have a child named "Background" with a UISprite.
            backgroundSprite = buttonMessage.transform.Find("Background").GetComponent<UISprite>();
            backgroundTweenColor = backgroundSprite.gameObject.GetComponent<TweenColor>();
        }
		else
        {
            HUDRoot.Instance.RegisterButton(buttonMessage, isAlwayVisible, extraDepth, useDefaultZdepthForText);
        }

        panel = transform.GetComponent<UIPanel>();


        // The height comes from the HUD_UI entry of ZDepthMap.
        Utils.SetPositionY(transform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));

		
		//set atlas
		if(Global.isOnFightScreen)
		{
			backgroundSprite.atlas = AtlasManager.Instance.GetFightAtlasRef();
                backgroundSprite.atlas = AtlasManager.Instance.GetFightAtlasRef();
		}
		else
		{
			backgroundSprite.atlas = AtlasManager.Instance.GetAtlasRef();
                backgroundSprite.atlas = AtlasManager.Instance.GetAtlasRef();
		}
        // Starts white, the same colour Disable uses for the enabled state.
        backgroundSprite.color = Color.white;
	}


    //set the spritezDepth
    public void SetSpritesZdepth(int depth)
    {
        for (int i = 0; i < uiSprites.Length; i++)
        {
            uiSprites[i].depth = depth;
        }
    }

    public void SetText(string text) { 
        // Looks up the child named "Label" on every call.
        buttonMessage.transform.Find("Label").GetComponent<UILabel>().text = text;
    }
	
	public void FadeIn()
	{
		// Acts only while hidden and not fading out. The parent is activated first so the tweens
		// can run, and each sprite is forced to start at 0.
		if(!IsActive() && !isAnimating){
            buttonMessage.transform.parent.gameObject.SetActive(true);			
			for(int i=0; i<uiSprites.Length; i++)
			{
				tween = TweenAlpha.Begin(uiSprites[i].gameObject, fadeTime, 1);
				tween.from = 0;
			}	
			// IsActive stays false until FadeInFinished runs after fadeTime.
			Invoke("FadeInFinished", fadeTime);
		}
	}
	
	//---------------------------------------/ FadeInFinished
	void FadeInFinished()
	{ 
		isActive = true;
		
		for(int i=0; i<uiSprites.Length; i++)
		{
			tween = uiSprites[i].transform.GetComponent<TweenAlpha>();
			// Leftover tween components are removed and alpha is pinned to 1, so the next fade
			// starts from a known state.
			if(tween != null) Destroy(tween);
			uiSprites[i].alpha = 1;
		}	
	}
	
	//---------------------------------------/ FadeOut
	public void FadeOut()
	{
		// isAnimating stays true until HideAfterHide runs, so FadeIn is also ignored during a
		// fade-out.
		if(IsActive() && !isAnimating)
		{
			isAnimating = true;
			
			for(int i=0; i<uiSprites.Length; i++)
			{
                    tween = TweenAlpha.Begin(uiSprites[i].gameObject, fadeTime, 0);
			}
			Invoke("HideAfterHide", fadeTime);
		}
	}

	
	//---------------------------------------/ Show w/o fading
	public void Show()
	{
        buttonMessage.transform.parent.gameObject.SetActive(true);
		isActive = true;
		isAnimating = false;
	}
	
	//---------------------------------------/ Hide w/o fading
	public void Hide()
	{
        buttonMessage.transform.parent.gameObject.SetActive(false);
		isActive = false;
		isAnimating = false;
	}

    /// <summary>
    /// The handler. It will remove the tweenalpha component.
    /// </summary>
    private void HideAfterHide()
    {
        buttonMessage.transform.parent.gameObject.SetActive(false);
        isActive = false;
        isAnimating = false;
        for (int i = 0; i < uiSprites.Length; i++)
        {
            tween = uiSprites[i].transform.GetComponent<TweenAlpha>();
            if (tween != null)
                Destroy(tween);
            // Alpha goes back to 1 while the object is inactive, so a later Show appears fully
            // opaque.
            uiSprites[i].alpha = 1;
        }
    }
	
	//---------------------------------------/ IsActive
	public bool IsActive()
	{
		return isActive;
	}
	
	//---------------------------------------/ Disable
	public void Disable(bool isActive, bool setcolorOnly = false)
	{   
        if (buttonMessage != null)
        {
            if (!setcolorOnly)
            {
                collider.enabled = isActive;
            }
            else {
                collider.enabled = true;
            }


            if (!isActive)
                backgroundSprite.color = Color.gray;
            else
                backgroundSprite.color = Color.white;

            
        }
	}

	public void RemoveButton()
	{
		HUDRoot.Instance.RemoveButton(buttonMessage);
	}
	//---------------------------------------/ Destroy
	void OnDestroy()
	{
		// The check on HUDRoot.Instance covers the case where the root no longer exists when this
		// object is destroyed.
		if(HUDRoot.Instance != null && buttonMessage != null) HUDRoot.Instance.RemoveButton(buttonMessage);
	}

    public void ChangeColor(Color aColor)
    {
        // Writes only when the colour actually changes.
        if (backgroundSprite != null && backgroundSprite.color != aColor)
            backgroundSprite.color = aColor;
    }
}
