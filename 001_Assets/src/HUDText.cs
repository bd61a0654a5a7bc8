/*
 * Wraps one HUD label that HUDRoot creates or adopts in Init, which must run before any other
 * method. The label can fade in and out with TweenAlpha, move up with tweens, or fly. FlyUpAndFade
 * starts an alpha tween, and after stayDuration Update pushes the object along z until duration
 * passes. It then unregisters the label and destroys the GameObject, and OnDestroy unregisters it
 * too.
 */
using UnityEngine;

public class HUDText : HUDObject
{
	public UIWidget.Pivot pivot;
    public HUDRoot.Font font = HUDRoot.Font.DYNAMIC;
	public bool hasOutline;
	public bool hasShadow;
	public int  depth ;
	
	
	public UILabel				label;
	public Transform				labelTransform;
	public TweenAlpha 			tweenAlpha;
	public TweenPosition 		tweenPos; 
	public Vector3 				oldPos;
	public	Transform 				thisTransform;
	private float 					tweenDuration = 0.5f;
	private float 					tweenPosLength = 30f;
	
	public string text = string.Empty;
	public float textSize = 1.0f;
	public Color color = Color.white;
	public Color outlineColor = new Color(0, 0, 0, 0.24f);
	public Vector2 outlineDistance = Vector2.one;
	public Vector2 shadowDistance = Vector2.one;
	public bool shouldCheckArab=true;
	
	private float speed = 60.3f;
	
	private bool startMove = false;
	private float totalSeconds = 0;
	private float duration = 0;
	private Vector3 pos;
	
	private float fadeTime = 0.25f;
	private TweenAlpha tween;
	private bool doingFadeOut = false;
	
	/// <summary>
	/// offsetY is added to the HUD_UI height from ZDepthMap; oldPos records the label's starting
	/// local position for the tweens.
	/// </summary>
	public UILabel Init(float offsetY=0f) {
		thisTransform = transform;
		transform.localScale = Vector3.one;
		transform.localEulerAngles = new Vector3(90, 0, 0);
		
		if (label == null) {
			label = HUDRoot.Instance.AddText(gameObject, text, color, font, hasOutline, outlineColor, outlineDistance, hasShadow, shadowDistance, textSize, pivot, depth);
		} else {
			HUDRoot.Instance.RegisterText(label, text, color, font, hasOutline, outlineColor, outlineDistance, hasShadow, shadowDistance, textSize, pivot, depth);
		}
		
		label.ShouldCheckArabic=shouldCheckArab;
		
		Utils.SetPositionY(transform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI) + offsetY);
		
		labelTransform = label.cachedTransform;
		
		oldPos = labelTransform.localPosition;

		label.enabled = true;
		
		return label;
	}
	
	public void FadeIn(){
		if (!isActive) {
			
			// A pending Hide from FadeOut is cancelled so it cannot switch the label off in the
			// middle of a fade-in.
			if (doingFadeOut) {
				doingFadeOut = false;
				CancelInvoke("Hide");
			}
			
			Show();
			isActive = true;
			label.alpha = 0f;
			tween = TweenAlpha.Begin(label.gameObject, fadeTime, 1f);
			tween.from = 0f;
		}
	}
	
	/// <summary>
	/// isActive drops at once, while the label is disabled only when Hide runs fadeTime seconds
	/// later.
	/// </summary>
	public void FadeOut(){
		doingFadeOut = true;
		isActive = false;
		tween = TweenAlpha.Begin(label.gameObject, fadeTime, 0f);
		tween.from = 1f;
		
		//desactive the HUDText after the tween finished
		Invoke("Hide", fadeTime);
	}
	
	public void Show() {
		
		label.enabled = true;
		isActive = true;
	}
	
	public void Hide() {
		CancelInvoke("Hide");
		doingFadeOut = false;
		label.enabled = false;
		isActive = false;
	}
	
	/// <summary>
	/// When keepAlphaDuration is positive, the alpha tween waits that long and then runs for
	/// duration minus keepAlphaDuration; otherwise it waits stayDuration and runs for duration.
	/// Example: duration 2 and keepAlphaDuration 0.5 give a fade of 1.5 seconds that starts at 0.5
	/// and ends at 2. Movement starts after stayDuration and lasts duration, so the object lives
	/// for stayDuration plus duration.
	/// </summary>
	public void FlyUpAndFade(float stayDuration, float duration, float alphaFrom = 1f, float alphaTo = 0f, float keepAlphaDuration = 0f, float speed = 80.3f) {
		this.speed = speed;
		this.duration = duration;
		
		TweenAlpha ta = TweenAlpha.Begin(label.gameObject, keepAlphaDuration > 0f ? duration - keepAlphaDuration : duration , alphaTo);
		ta.from = alphaFrom;
		ta.delay = keepAlphaDuration > 0f ? keepAlphaDuration : stayDuration;
		Invoke("StartFly", stayDuration);
	}
	
	private void StartFly() {
		totalSeconds = 0;
		startMove = true;
	}
	
	private void Update() {
		if (!startMove) {
			return;
		}
		
		totalSeconds += Time.deltaTime;
		
		pos = thisTransform.position;
		// Moves along world z at speed units per second; at the default of 80.3, a two-second
		// flight covers about 160.6 units.
		pos.Set(pos.x, pos.y, pos.z + speed * Time.deltaTime);
		thisTransform.position = pos;
		
		if (totalSeconds >= duration) {
			startMove = false;
			
			HUDRoot.Instance.RemoveText(label);
			
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Always adds a new plain label with no outline or shadow, then fades it from 1 to 0 while
	/// moving it tPosLength up local y over tDuration.
	/// </summary>
	public void SetFlyText1(float tDuration, float tPosLength, string textMsg) {
		
		text = textMsg;
		
		label = HUDRoot.Instance.AddText(gameObject, text, color, font, false, Color.black, Vector2.one, false, Vector2.zero, textSize, pivot, 0);
		labelTransform = label.cachedTransform;
		oldPos = labelTransform.localPosition;
		label.enabled = true;
		
		tweenAlpha = TweenAlpha.Begin(label.gameObject, tDuration, 0f);
		tweenAlpha.from = 1f;
		
		tweenPos = TweenPosition.Begin(label.gameObject, tDuration, new Vector3(labelTransform.localPosition.x, oldPos.y + tPosLength, labelTransform.localPosition.z));
		
		tweenPos.from = oldPos;
	}
	
	public void MoveUpAndFade1() {
		Show();
		tweenAlpha = TweenAlpha.Begin(label.gameObject, tweenDuration, 0f);
		tweenAlpha.from = 1f;
		
		tweenPos = TweenPosition.Begin(label.gameObject, tweenDuration, new Vector3(labelTransform.localPosition.x, oldPos.y + tweenPosLength, labelTransform.localPosition.z));
		
		tweenPos.from = oldPos;
		
		// Hide is called when the alpha tween ends, which switches the label off.
		tweenAlpha.eventReceiver = gameObject;
		tweenAlpha.callWhenFinished = "Hide";
	}
	
	public void SetText(string atext) {
		label.text = atext;
	}
	
	public void SetColor(Color c) {
		label.color = c;
	}
	
	public void SetOutline(Color c, Vector2 outlineSize) {
		label.effectColor = c;
		label.effectDistance = outlineSize;
	}
	
	public bool IsActive() {
		return isActive;
	}
	
	void OnDestroy() {
		if (HUDRoot.Instance != null && label != null) {
			HUDRoot.Instance.RemoveText(label);
		}
	}
}
