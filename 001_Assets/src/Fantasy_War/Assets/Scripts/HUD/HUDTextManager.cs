using UnityEngine;
using System.Collections.Generic;

public class HUDTextManager : MonoBehaviour
{
	public static HUDTextManager _Instance;
	public static HUDTextManager Instance
	{
		get
		{
			// Lazily creates a GameObject holding this component and runs Init, so every call to
			// Add or Get through Instance finds the list and font ready.
			if(_Instance == null)
			{
				_Instance = new GameObject("HUDTextManager", typeof(HUDTextManager)).GetComponent<HUDTextManager>();
				_Instance.Init();
			}
			return _Instance;
		}
	}
	
	private List<UILabel> listTexts;
	private int listCount;
	
	private Transform thisTransform;
	private Font dynamicFont;
	private UIFont fontReference;
	
	public void Init()
	{
		this.gameObject.AddComponent<UIPanel>();
    
		listTexts = new List<UILabel>();
		listCount = 0;
		thisTransform = transform;
		transform.position = new Vector3(1000, 1000, 1000);
		
		// If the prefab is absent from Resources, or lacks a UIFont, this line throws and Init
		// stops here.
		fontReference = (Resources.Load("Fonts/FontReference") as GameObject).GetComponent<UIFont>();
	}
	
	/// <summary>
	/// Returns a label to the pool by moving its existing object under this one, so Get can hand it
	/// out again later.
	/// </summary>
	public void Add(UILabel label)
	{
		NGUITools.AddChildNoInstantiate(this.gameObject, label.gameObject, false);
		listTexts.Add(label);
		listCount++;
	}
	
	/// <summary>
	/// Hands out the oldest pooled label first, reactivating it if it was hidden. When the pool is
	/// empty it makes a new one instead.
	/// </summary>
	public UILabel Get(int width, int height, Color color)
	{
		if(listCount <= 0)
		{
			UILabel label = Create();
			label.width = width;
			label.height = height;
			label.color = color;
			
			return label;
		}
		
		UILabel labelGet = listTexts[0];
		if(labelGet.gameObject.activeSelf == false)
		{
			NGUITools.SetActive(labelGet.gameObject, true);
		}
		listTexts.RemoveAt(0);
		listCount--;
		labelGet.width = width;
		labelGet.height = height;
		labelGet.color = color;
		return labelGet;
	}
	
	public UILabel Get()
	{
		if(listCount <= 0)
		{
			UILabel label = Create();
			return label;
		}
		UILabel labelGet = listTexts[0];
		if(labelGet.gameObject.activeSelf == false)
		{
			NGUITools.SetActive(labelGet.gameObject, true);
		}
		listTexts.RemoveAt(0);
		listCount--;
		return labelGet;
	}
	
	/// <summary>
	/// New labels become children of this object and use the shared bitmap font at size 50.
	/// </summary>
	UILabel Create()
	{
		UILabel textNew = NGUITools.AddChild<UILabel>(this.gameObject);
		textNew.bitmapFont = fontReference;
		textNew.fontSize = 50;
		textNew.effectStyle = UILabel.Effect.OutlineAndShadow;
		textNew.overflowMethod = UILabel.Overflow.ClampContent;
		
		return textNew;
	}
}
