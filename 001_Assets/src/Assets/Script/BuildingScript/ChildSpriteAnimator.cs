using UnityEngine; 

public class ChildSpriteAnimator : MonoBehaviour {
	[SerializeField]
	private SpriteAnimator[] childrenWithAnimator;
	
	void Awake(){
		if (childrenWithAnimator == null) {
			childrenWithAnimator = GetComponentsInChildren<SpriteAnimator>();
		}
	}
	
	public void SetFrameOfChildren(int frame){
		foreach(SpriteAnimator spriteAnimator in childrenWithAnimator) {
			spriteAnimator.SetFrame(frame);
		}
	}
}
