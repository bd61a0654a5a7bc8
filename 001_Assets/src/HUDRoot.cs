/*
 * Keeps one scene-wide HUD root that creates or adopts NGUI labels, buttons, images and sliders,
 * puts them on the "HUDText" layer, sets their depths and records them in one list per kind. Init
 * must run first: it publishes Instance, reads the screen camera and builds the fly-text manager
 * and a UIPanel holder for pooled fly labels. Add methods instantiate a prefab under a parent.
 * Register methods configure an existing component and, a frame later, tell NGUI its parent
 * changed. Objects that are not always visible also join a list that HideAll and ShowAll move off
 * screen and back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic; 


public class HUDRoot : MonoBehaviour
{
    /// <summary>
    /// Font choice passed to AddText and RegisterText; the DYNAMIC case assigns dynamicFont to the
    /// label.
    /// </summary>
    public enum Font
    {
        DYNAMIC,
    }
	
	/// <summary>
	/// Set by Init, so it stays null until Init has run; HUDSlider and HUDText reach this object
	/// through it.
	/// </summary>
	public static HUDRoot Instance
	{	
		get;
		private set;		
	}
	
	public UIFont dynamicFont;
	
	public GameObject		HUDFlyingTextPrefab;
	
	public GameObject		goOnTop;
	
	public UIPanel 			visiblePanel;
	public UIPanel 			dynamicVisiblePanel;

	/// <summary>
	/// Also set by Init to this component's GameObject; several methods take a parameter or local
	/// with the same name, which hides this field inside them.
	/// </summary>
	public static GameObject go;
	private GameObject child;
	
	public Camera uiCamera;
	
	private Camera mainCamera;
	
	private GameObject		instanceObject;
	private Transform		flyTextHolder;
	private UIWidget[] 		widgets;
	private HUDText			hudText;
	
	private UILabel 		label;
	private UIButtonMessage buttonMessage;
	private UISprite		sprite;
	private UISlider 		slider;
	
	private List<UILabel>			textList = new List<UILabel>();
	private List<UIButtonMessage> 	buttonList = new List<UIButtonMessage>();
	private List<UISprite> 			spriteList = new List<UISprite>();
	private List<UISlider> 			sliderList = new List<UISlider>();
		
	private List<Transform> dynamicObjects = new List<Transform>();
	
	/// <summary>
	/// HideAll moves dynamic objects to this local position, 1000 units back along z, instead of
	/// deactivating them. ShowAll puts them back at the local origin, so any other local position
	/// they had is lost.
	/// </summary>
	private Vector3 hidePosition = new Vector3(0f, 0f, -1000f);
	private Vector3 showPosition = new Vector3(0f, 0f, 0f);
	
	private HUDFlyTextManager flyTextManager;
	
	/// <summary>
	/// Depth bases: labels use the text values and other widgets the sprite values. The
	/// VisiblePanel pair is used for always-visible images and the DynamicVisiblePanel pair
	/// otherwise.
	/// </summary>
	private int zdepthTextVisiblePanel = -300; 			
	private int zdepthSpriteVisiblePanel = -350;
	private int zdepthTextDynamicVisiblePanel = -400; 			
	private int zdepthSpriteDynamicVisiblePanel = -450;
	
	/// <summary>
	/// Running depth base for SetZDepthSlider, which buttons and sliders use. It rises by one per
	/// call and is not reset anywhere here, so later objects get higher depths than earlier ones.
	/// </summary>
	private int currentZdepthSlider = -700;
	
	private float fontSize = 20f;
	
	/// <summary>
	/// Gives every widget under obj a fixed depth. Labels get the text base; each other widget gets
	/// the sprite base, plus one if its own depth was positive, then plus extraDepth. For an
	/// always-visible image, a sprite at depth 3 ends at -349 and one at depth 0 at -350, so the
	/// prefab's relative order collapses to two levels. The widgets field is reused as scratch
	/// storage.
	/// </summary>
	private void SetZDepth(GameObject obj, bool addToVisiblePanel = false, int extraDepth=0)
	{
		int zDepthSprite = 1;
		// The true argument includes inactive children, so widgets that are switched off still get
		// a depth.
		widgets = obj.GetComponentsInChildren<UIWidget>(true);
		
		for (int i = 0; i < widgets.Length; i ++) {
			UIWidget widget = widgets[i];
			if (widget is UILabel) {
				widget.depth = addToVisiblePanel ? zdepthTextVisiblePanel : zdepthTextDynamicVisiblePanel;
			} else {
				
				zDepthSprite = addToVisiblePanel ? zdepthSpriteVisiblePanel : zdepthSpriteDynamicVisiblePanel;
				widget.depth = widget.depth > 0 ? zDepthSprite+1: zDepthSprite;
				widget.depth += extraDepth;
			}
		}
	}
	
	/// <summary>
	/// Offsets every non-label widget under obj by currentZdepthSlider, keeping the prefab's
	/// relative order, and sets labels either to -300 or to one above the base. Example: on the
	/// first call the base is -700, so a sprite at depth 2 becomes -698 and a label with
	/// useDefaultZdepthForText false gets -699. The next object then uses base -699.
	/// </summary>
	private void SetZDepthSlider(GameObject obj, bool useDefaultZdepthForText = true)
	{
		widgets = obj.GetComponentsInChildren<UIWidget>(true);
		
		for (int i = 0; i < widgets.Length; i ++) {
			UIWidget widget = widgets[i];
			// Labels are found by component rather than by type, so a widget sharing its
			// GameObject with a UILabel is treated as text too.
			if (widget.GetComponent<UILabel>() != null) {
				widget.depth = useDefaultZdepthForText? zdepthTextVisiblePanel: currentZdepthSlider + 1;
			} else {
				
				widget.depth += currentZdepthSlider;
			}
		}
		
		currentZdepthSlider ++;
	}
	
	/// <summary>
	/// Order matters: Instance and go are published first, then the camera used by AddFlyText's
	/// default position is read. After that the fly-text prefab is added under goOnTop and its
	/// manager initialised.
	/// </summary>
	public void Init()
	{
		Instance = this;
		go = this.gameObject;
		mainCamera = Director.Instance.currentScreen.screenCamera;
		child = NGUITools.AddChild(goOnTop, HUDFlyingTextPrefab);
		
		flyTextManager = child.GetComponentInChildren<HUDFlyTextManager>();
        flyTextManager.Init();

        // The holder is a new root-level GameObject with its own UIPanel, not a child of this
        // object, so Reset destroys it separately.
        flyTextHolder = new GameObject("FlyTextHoler", typeof(UIPanel)).transform;
		flyTextHolder.gameObject.layer = 14;
	}
	
	public void HideAll() {
		// Entries whose objects were destroyed compare equal to null under Unity's equality and
		// are skipped, but stay in the list.
		for (int i = 0, count = dynamicObjects.Count; i < count; i ++) {
			if (dynamicObjects[i] != null) {
				dynamicObjects[i].localPosition = hidePosition;
			}
		}
	}
	
	public void ShowAll() {
		for (int i = 0, count = dynamicObjects.Count; i < count; i ++) {
			if (dynamicObjects[i] != null) {
				dynamicObjects[i].localPosition = showPosition;
			}
		}
	}
	
	/// <summary>
	/// Destroy is deferred to the end of the frame, so the children still exist for the rest of
	/// this frame, and the tracking lists are left as they are. Since the fly-text prefab under
	/// goOnTop and the holder both go, Init has to run again before fly text is used.
	/// </summary>
	public void Reset() {
		foreach (Transform child in goOnTop.transform) {
			Destroy(child.gameObject);
		}
		foreach (Transform child in transform) {
			Destroy(child.gameObject);
		}
		Destroy(flyTextHolder.gameObject);
	}
	
	public void SetCameraSize(float size)
	{
		if (uiCamera != null) {
			uiCamera.orthographicSize = size;
		}
	}
	
	/// <summary>
	/// Creates a UILabel as a child widget of go, styles it and records it in textList. A depth of
	/// 0 means the default text depth -300, and size is a uniform scale. The new label is also
	/// stored in the label field, which holds the last label created here.
	/// </summary>
	public UILabel AddText(GameObject go, System.Object obj, Color c, Font font, bool hasOutline, Color outlineColor, Vector2 outlineDistance, bool hasShadow, Vector2 shadowDistance, float size = 1f, UIWidget.Pivot p = UIWidget.Pivot.Center, int depth=0) {
		

		label = NGUITools.AddWidget<UILabel>(go);
		label.text = obj.ToString();
		label.pivot = p;
		label.depth = depth != 0 ? depth : zdepthTextVisiblePanel;
		label.color = c;
		label.overflowMethod = UILabel.Overflow.ResizeFreely;
		label.cachedTransform.localScale = new Vector3(size, size, size);
		
		// With both effects the combined style is used and with only one that style is set; with
		// neither, the label keeps its existing effect style.
		if (hasOutline && hasShadow) {
			label.effectStyle = UILabel.Effect.OutlineAndShadow;
			label.effectColor = outlineColor;
			label.effectDistance = outlineDistance;
			label.shadowDistance = shadowDistance;
		} else {
			if (hasOutline) {
				label.effectStyle = UILabel.Effect.Outline;
				label.effectColor = outlineColor;
				label.effectDistance = outlineDistance;
			}
			
			if (hasShadow) {
				label.effectStyle = UILabel.Effect.Shadow;
				label.shadowDistance = shadowDistance;
			}
		}
		

		switch (font)
		{
		case Font.DYNAMIC:
		{
			label.font = dynamicFont;
		}
			break;
		}
		
		textList.Add(label);
		
		return label;
	}
	
	/// <summary>
	/// Applies the same styling as AddText to a label that already exists, after setting the
	/// "HUDText" layer through Utils.SetLayerRecursively. It then queues a refresh that runs one
	/// frame later.
	/// </summary>
	public void RegisterText(UILabel label, System.Object obj, Color c, Font font, bool hasOutline, Color outlineColor, Vector2 outlineDistance, bool hasShadow, Vector2 shadowDistance, float size = 1f, UIWidget.Pivot p = UIWidget.Pivot.Center, int depth=0) {
		
		Utils.SetLayerRecursively(label.gameObject, "HUDText");
		
		label.text = obj.ToString();
		label.pivot = p;
		label.depth = depth != 0 ? depth : zdepthTextVisiblePanel;
		label.color = c;
		label.overflowMethod = UILabel.Overflow.ResizeFreely;
		label.cachedTransform.localScale = new Vector3(size, size, size);
		
		if (hasOutline && hasShadow) {
			label.effectStyle = UILabel.Effect.OutlineAndShadow;
			label.effectColor = outlineColor;
			label.effectDistance = outlineDistance;
			label.shadowDistance = shadowDistance;
		} else {
			if (hasOutline) {
				label.effectStyle = UILabel.Effect.Outline;
				label.effectColor = outlineColor;
				label.effectDistance = outlineDistance;
			}
			
			if (hasShadow) {
				label.effectStyle = UILabel.Effect.Shadow;
				label.shadowDistance = shadowDistance;
			}
		}
		

		switch (font)
		{
		case Font.DYNAMIC:
		{
			label.font = dynamicFont;
		}
			break;
		}
		
		textList.Add(label);

		StartCoroutine(RegisterTextCoroutine(label, obj, c, font, hasOutline, outlineColor, outlineDistance, hasShadow, shadowDistance, size, p, depth));
	}
	
	/// <summary>
	/// Waits one frame, then calls NGUITools.MarkParentAsChanged so NGUI looks up the label's panel
	/// again after its layer and setup changed.
	/// </summary>
	private IEnumerator RegisterTextCoroutine(UILabel label, System.Object obj, Color c, Font font, bool hasOutline, Color outlineColor, Vector2 outlineDistance, bool hasShadow, Vector2 shadowDistance, float size = 1f, UIWidget.Pivot p = UIWidget.Pivot.Center, int depth=0){
		yield return 0;
		NGUITools.MarkParentAsChanged(label.gameObject);
	}
	
	/// <summary>
	/// Drops only the first matching entry from textList and leaves the label's GameObject alone;
	/// an unknown label is ignored.
	/// </summary>
	public void RemoveText(UILabel aLabel) {
		int index = -1;
		
		for (int i = 0; i < textList.Count; i ++) {
			if (textList[i] == aLabel) {
				index = i;
				break;
			}
		}
		
		if (index != -1) {
			textList.RemoveAt(index);
		}
	}
	
	/// <summary>
	/// Instantiates the prefab obj under go, sets the layer and slider-style depths, makes sure a
	/// UIButtonMessage exists and places the instance at the parent's origin. Buttons that are not
	/// always visible join dynamicObjects so HideAll can move them.
	/// </summary>
	public UIButtonMessage AddButton(GameObject go, GameObject obj, bool isAlwayVisible = true, int extraDepth=0, bool useDefaultZdepthForText = true) {
		instanceObject = NGUITools.AddChild(go, obj);
		Utils.SetLayerRecursively(instanceObject, "HUDText");
		
		SetZDepthSlider(instanceObject, useDefaultZdepthForText);
		

		buttonMessage = instanceObject.GetComponent<UIButtonMessage>();
		
		if (buttonMessage == null) {
			buttonMessage = instanceObject.AddComponent<UIButtonMessage>();
		}
		
		instanceObject.transform.localPosition = Vector3.zero;
		
		buttonList.Add(buttonMessage);
		
		if (!isAlwayVisible) {
			dynamicObjects.Add(buttonMessage.transform);
		}
		
		// Both UIButtonMessage flags are turned off for every HUD button, whether added here or
		// registered.
		buttonMessage.disableUpdateTouchWhenHandleEvent = false;
		buttonMessage.canTriggerEventWhenDragWithinTheButton = false;
		
		return buttonMessage;
	}
	
	public void RegisterButton(UIButtonMessage buttonMessage, bool isAlwayVisible = true,  int extraDepth=0, bool useDefaultZdepthForText = true) {
		Utils.SetLayerRecursively(buttonMessage.gameObject, "HUDText");
		SetZDepthSlider(buttonMessage.gameObject, useDefaultZdepthForText);

		buttonList.Add(buttonMessage);
		
		buttonMessage.disableUpdateTouchWhenHandleEvent = false;
		buttonMessage.canTriggerEventWhenDragWithinTheButton = false;
		
		if (!isAlwayVisible) {
			dynamicObjects.Add(buttonMessage.transform);
		}
		
		StartCoroutine(RegisterButtonCoroutine(buttonMessage, isAlwayVisible, extraDepth, useDefaultZdepthForText));
	}
	
	private IEnumerator RegisterButtonCoroutine(UIButtonMessage buttonMessage, bool isAlwayVisible = true, int extraDepth=0, bool useDefaultZdepthForText = true){
		yield return 0;
		NGUITools.MarkParentAsChanged(buttonMessage.gameObject);
	}
	
	/// <summary>
	/// Removes the first matching entry from dynamicObjects and from buttonList, without destroying
	/// the button.
	/// </summary>
	public void RemoveButton(UIButtonMessage aButtonMessage) {			
		int index = -1;
		
		for (int i = 0; i < dynamicObjects.Count; i ++) {
			if (dynamicObjects[i] == aButtonMessage.transform) {
				index = i;
				break;
			}
		}
		
		if (index != -1) {
			dynamicObjects.RemoveAt(index);
		}
		
		index = -1;
		
		for (int i = 0; i < buttonList.Count; i ++) {
			if (buttonList[i] == aButtonMessage) {
				index = i;
				break;
			}
		}
		
		if (index != -1) {
			buttonList.RemoveAt(index);
		}
	}
	
	
	
	/// <summary>
	/// Passing isAlwayVisible as addToVisiblePanel means always-visible images use the -350 sprite
	/// base and the rest the -450 base. size becomes the sprite's local scale, not its pixel size.
	/// </summary>
	public UISprite AddImage(GameObject go, GameObject obj, Vector3 size, bool isAlwayVisible = true) {
		instanceObject = NGUITools.AddChild(go, obj);
		Utils.SetLayerRecursively(instanceObject, "HUDText");
		
		SetZDepth(instanceObject, isAlwayVisible);
		

		sprite = instanceObject.GetComponent<UISprite>();
		
		if (sprite == null) {
			sprite = instanceObject.AddComponent<UISprite>();
		}
		
		sprite.cachedTransform.localScale = size;
		
		instanceObject.transform.localPosition = Vector3.zero;
		
		spriteList.Add(sprite);
		
		if (!isAlwayVisible) {
			dynamicObjects.Add(sprite.transform);
		}
		
		// Any instance whose name starts with "HintArrow" is turned 315 degrees about z;
		// RegisterImage does the same for registered sprites.
		if (instanceObject.name.StartsWith("HintArrow")) {
			instanceObject.transform.localEulerAngles = new Vector3(0, 0, 315);
		}
		
		return sprite;
	}
	
	/// <summary>
	/// Same setup as AddImage for a sprite already in the hierarchy, followed by the parent refresh
	/// one frame later.
	/// </summary>
	public void RegisterImage(UISprite sprite, Vector3 size, bool isAlwayVisible = true) {
		Utils.SetLayerRecursively(sprite.gameObject, "HUDText");
		
		SetZDepth(sprite.gameObject, isAlwayVisible);
		
		sprite.cachedTransform.localScale = size;
		
		sprite.cachedTransform.localPosition = Vector3.zero;
		
		spriteList.Add(sprite);
		
		if (!isAlwayVisible) {
			dynamicObjects.Add(sprite.transform);
		}
		
		if (sprite.name.StartsWith("HintArrow")) {
			sprite.transform.localEulerAngles = new Vector3(0, 0, 315);
		}
		
		StartCoroutine(RegisterImageCoroutine(sprite, size, isAlwayVisible));
	}
	
	private IEnumerator RegisterImageCoroutine(UISprite sprite, Vector3 size, bool isAlwayVisible = true){
		yield return 0;
		NGUITools.MarkParentAsChanged(sprite.gameObject);
	}
	
	/// <summary>
	/// Removes the sprite from dynamicObjects and spriteList, where present, without destroying it.
	/// </summary>
	public void RemoveImage(UISprite sprite) {
		
		int index = -1;
		
		for (int i = 0; i < dynamicObjects.Count; i ++) {
			if (dynamicObjects[i] == sprite.transform) {
				index = i;
				break;
			}
		}
		
		if (index != -1) {
			dynamicObjects.RemoveAt(index);
		}
		
		index = -1;
		
		for (int i = 0; i < spriteList.Count; i ++) {
			if (spriteList[i] == sprite) {
				index = i;
				break;
			}
		}
		
		if (index != -1) {
			spriteList.RemoveAt(index);
		}
	}
	
	/// <summary>
	/// Sliders always use the default text depth for their labels and take the next slider depth
	/// base, so each new slider sits one level above earlier buttons and sliders.
	/// </summary>
	public UISlider AddSlider(GameObject go, GameObject obj, Vector3 size, bool isAlwayVisible = true) {
		instanceObject = NGUITools.AddChild(go, obj);
		Utils.SetLayerRecursively(instanceObject, "HUDText");
		
		SetZDepthSlider(instanceObject, true);
		
		slider = instanceObject.GetComponent<UISlider>();
		
		if (slider == null) {
			slider = instanceObject.AddComponent<UISlider>();
		}
		
		slider.transform.localScale = size;
		
		instanceObject.transform.localPosition = Vector3.zero;
		
		sliderList.Add(slider);
		
		if (!isAlwayVisible) {
			dynamicObjects.Add(slider.transform);
		}
		
		return slider;
	}
	
	/// <summary>
	/// Counterpart of AddSlider for a slider that already exists; HUDSlider.Init calls it when its
	/// slider field is already set.
	/// </summary>
	public void RegisterSlider(UISlider slider, Vector3 size, bool isAlwayVisible = true) {

		Utils.SetLayerRecursively(slider.gameObject, "HUDText");
		
		SetZDepthSlider(slider.gameObject, true);
		
		slider.transform.localScale = size;
		
		slider.transform.localPosition = Vector3.zero;
		
		sliderList.Add(slider);
		
		if (!isAlwayVisible) {
			dynamicObjects.Add(slider.transform);
		}
		
		StartCoroutine(RegisterSliderCoroutine(slider, size, isAlwayVisible));
	}
	
	private IEnumerator RegisterSliderCoroutine(UISlider slider, Vector3 size, bool isAlwayVisible = true){
		yield return 0;
		NGUITools.MarkParentAsChanged(slider.gameObject);
	}
	
	/// <summary>
	/// Removes the slider from both lists; HUDSlider calls it from RemoveSlider and OnDestroy.
	/// </summary>
	public void RemoveSlider(UISlider slider) {
		int index = -1;
		
		for (int i = 0; i < dynamicObjects.Count; i ++) {
			if (dynamicObjects[i] == slider.transform) {
				index = i;
				break;
			}
		}
		
		if (index != -1) {
			dynamicObjects.RemoveAt(index);
		}
		
		index = -1;
		
		for (int i = 0; i < sliderList.Count; i ++) {
			if (sliderList[i] == slider) {
				index = i;
				break;
			}
		}
		
		if (index != -1) {
			sliderList.RemoveAt(index);
		}
	}
	
	
	/// <summary>
	/// Takes a "LevelLabel" from MyPoolManager, parents it under the fly-text holder at world
	/// position pos, and lets its HUDText fly and fade. The hudText field keeps the last one
	/// started.
	/// </summary>
	public void AddFlyTextFollowObject(Vector3 pos, string text, Color textColor, float stayDuration, float duration, float alphaFrom = 1f, float alphaTo = 0f, float aSize = 0.5f, float keepAlphaDuration = 0f, float speed=80.3f)
	{
		Transform go = MyPoolManager.Spawn("LevelLabel");
		go.parent = flyTextHolder;
		
		hudText = go.GetComponent<HUDText>();
		hudText.transform.position = pos;
		hudText.Init();
		hudText.SetText(text);
		hudText.SetColor(textColor);
		hudText.FlyUpAndFade(stayDuration, duration, alphaFrom, alphaTo, keepAlphaDuration, speed);
	}
	
	/// <summary>
	/// Same as the overload above but also sets the outline, and keeps the HUDText in a local
	/// rather than the hudText field.
	/// </summary>
	public void AddFlyTextFollowObject(Vector3 pos, string text, Color textColor, float stayDuration, float duration, Color outlineColor, Vector3 outlineSize, float alphaFrom = 1f, float alphaTo = 0f, float aSize = 0.5f, float keepAlphaDuration = 0f, float speed=80.3f)
	{
		Transform go = MyPoolManager.Spawn("LevelLabel");
		go.parent = flyTextHolder;
		
		HUDText aHudText = go.GetComponent<HUDText>();
		aHudText.transform.position = pos;
		aHudText.Init();
		aHudText.SetText(text);
		aHudText.SetColor(textColor);
		aHudText.SetOutline(outlineColor, outlineSize);
		aHudText.FlyUpAndFade(stayDuration, duration, alphaFrom, alphaTo, keepAlphaDuration, speed);
	}
	
	/// <summary>
	/// A pos of Vector3.zero means the centre of the main camera's view. Everything else is handed
	/// to the fly-text manager unchanged.
	/// </summary>
	public void AddFlyText(Vector3 pos, string text, Color textColor, float stayDuration = 0f, float duration = 2f, bool isFlyText = false, float alphaFrom = 1f, float alphaTo = 0f, float aSize = 0.5f, float keepAlphaDuration = 0f, bool hasBackground=true)
	{
		if (pos == Vector3.zero) {
			pos = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0));
		}
		
		flyTextManager.Add(text, pos, textColor, stayDuration, duration, isFlyText, aSize, alphaFrom, alphaTo, keepAlphaDuration, hasBackground);
	}
	
	/// <summary>
	/// Same zero-position rule as AddFlyText, but routed to the manager's AddDev and without the
	/// background flag.
	/// </summary>
	public void AddFlyTextDev(Vector3 pos, string text, Color textColor, float stayDuration, float duration, bool isFlyText = false, float alphaFrom = 1f, float alphaTo = 0f, float aSize = 0.5f, float keepAlphaDuration = 0f)
	{
		if (pos == Vector3.zero) {
			pos = mainCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0));
		}
		
		flyTextManager.AddDev(text, pos, textColor, stayDuration, duration, isFlyText, aSize, alphaFrom, alphaTo, keepAlphaDuration);
	}
}
