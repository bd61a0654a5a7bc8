/*
 * Shows a fraction by shrinking the child Foreground along x from the x scale it had at Awake.
 */
using UnityEngine;

public class ProgressBar: MonoBehaviour {

	private Vector3 fillScale;
	private float fullFill;
	[HideInInspector]
	public UILabel label; 
	private Transform foreGround; 
	private float _fillValue = 1;
	
	void Awake() {	
		foreGround = transform.Find("Foreground");
		label = GetComponentInChildren<UILabel>();
		fillScale = foreGround.localScale;
		fullFill = fillScale.x;
	}
	
	// Update is called once per frame
	void Update () {	
	}
	
	public float fillValue {
		get {
			return _fillValue;
		}
		set {
			_fillValue = value;		
			// Not clamped: 0.25 of a full x of 4 gives 1.
			fillScale.x = _fillValue * fullFill;
			foreGround.localScale = fillScale;
		}
	}
	
}
