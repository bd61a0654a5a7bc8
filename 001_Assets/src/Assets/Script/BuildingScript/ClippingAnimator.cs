using UnityEngine;

public class ClippingAnimator : MonoBehaviour {
	private tk2dClippedSprite sprite;
	private Animation anim;
	
	void Awake(){
		sprite = GetComponent<tk2dClippedSprite>();
		anim = GetComponentInParent<Animation>();
	}

	// Update is called once per frame
	void Update () {
		sprite.Build();

	}
}
