/*
 * Wraps a HUD slider that is built or registered through HUDRoot, which must already be
 * initialised. Init caches the Foreground and Background sprites, picks the fight or normal atlas,
 * and fills the bar. Show, Hide and FadeOut then switch the slider's parent on and off, with a
 * LeanTween alpha fade in between, and the isActive and isFadeOut flags track which state it is
 * in.
 */
using UnityEngine;

public class HUDSlider : HUDObject
{
	public GameObject sliderPrefab;
	
	public Vector3 size;
	
	[HideInInspector]
	public UISlider slider;
	
	private UISprite foregroundSprite;
	
	private UISprite backgroundSprite;
	
	private bool isFadeOut;
	
	private string oldColorName = "Global_StatusMini_Green";
	
	/// <summary>
	/// The first call creates the slider and remembers its foreground sprite name. Later calls
	/// re-register the existing slider and restore that name. Every call ends by resetting Value to
	/// 1.
	/// </summary>
	public void Init(bool isAlwayVisible = true) {
		if (sliderPrefab == null) {
			Debug.LogError("sliderPrefab null in " + name);
		}
		
		transform.localScale = Vector3.one;
		transform.localEulerAngles = new Vector3(90, 0, 0);
		
		if (slider == null) {
			slider = HUDRoot.Instance.AddSlider(gameObject, sliderPrefab, size, isAlwayVisible);
			
			foregroundSprite = slider.transform.Find("Foreground").GetComponent<UISprite>();
			backgroundSprite = slider.transform.Find("Background").GetComponent<UISprite>();
			
			oldColorName = foregroundSprite.spriteName;
			
		} else {
			HUDRoot.Instance.RegisterSlider(slider, size, isAlwayVisible);

			foregroundSprite.spriteName  = oldColorName;
		}
		
		Utils.SetPositionY(transform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
		
		if(Global.isOnFightScreen) {
			foregroundSprite.atlas = AtlasManager.Instance.GetFightAtlasRef();
			backgroundSprite.atlas = AtlasManager.Instance.GetFightAtlasRef();
		} else {
			foregroundSprite.atlas = AtlasManager.Instance.GetAtlasRef();
			backgroundSprite.atlas = AtlasManager.Instance.GetAtlasRef();
		}

		Value = 1.0f;
	}
	
	public void Show() {
		if (!isActive) {
			slider.alpha = 1f;
			NGUITools.SetActive(slider.transform.parent.gameObject, true);
			isActive = true;
		} else {
			// An active slider that is fading is snapped back to full alpha and its tween is
			// cancelled.
			if (isFadeOut) {
				LeanTween.cancel(slider.gameObject);
				slider.alpha = 1f;
			}
		}
	}
	
	public bool IsActive() {
		return isActive;
	}
	
	public void Hide() {
		NGUITools.SetActive(slider.transform.parent.gameObject, false);
		isActive = false;
		isFadeOut = false;
	}
	
	public void FadeOut() {
		if (isActive) {
			isFadeOut = true;
			LeanTween.cancel(slider.gameObject);
			// Fades from the current alpha to 0 over one second, then FadeOutFinished hides the
			// slider.
			LeanTween.value(slider.gameObject, DoUpdateSliderAlpha, slider.alpha, 0f, 1f).setOnComplete(FadeOutFinished);
		}
	}
	
	private void FadeOutFinished() {
		LeanTween.cancel(slider.gameObject);
		Hide();
	}
	
	private void DoUpdateSliderAlpha(float updateVal) {
		slider.alpha = updateVal;
	}
	
	public void ChangeForeGroundSprite(bool isAttacker = true) {
		// At 0.5 or more the colour depends on isAttacker, blue or purple; below that it is
		// orange. For example, 0.6 with isAttacker false gives purple.
		if (slider.sliderValue >= 0.5f) {
			if (isAttacker) {
				foregroundSprite.spriteName = "Global_BarFill_Sm_Blue";
			} else {
				foregroundSprite.spriteName = "Global_BarFill_Sm_Purple";
			}
			
		} else if (slider.sliderValue >= 0.3f){
			foregroundSprite.spriteName = "Global_BarFill_Sm_Orange";
		} else {
			foregroundSprite.spriteName = "Global_BarFill_Sm_Orange";
		}
	}
	
	public float Value {
		get {
			return slider.sliderValue;
		}
		
		set {
			slider.sliderValue = value;
		}
	}
	
	public void RemoveSlider() {
		HUDRoot.Instance.RemoveSlider(slider);
	}
	
	private void OnDestroy() {
		if (slider != null) {
			HUDRoot.Instance.RemoveSlider(slider);
		}
	}
}
