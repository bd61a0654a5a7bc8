/*
 * Sets every child SpriteAnimator to the same frame; if none are assigned in the inspector, Awake
 * collects them from the children.
 */
using UnityEngine; 

public class ChildSpriteAnimator : MonoBehaviour {
	[SerializeField]
	private SpriteAnimator[] childrenWithAnimator;
	
	void Awake(){
		if (childrenWithAnimator == null || childrenWithAnimator.Length == 0) {
			childrenWithAnimator = GetComponentsInChildren<SpriteAnimator>();
		}
	}
	
	/// <summary>
	/// Needs Awake to have run first, because that is where the animator array is filled.
	/// </summary>
	public void SetFrameOfChildren(int frame){
		foreach(SpriteAnimator spriteAnimator in childrenWithAnimator) {
			spriteAnimator.SetFrame(frame);
		}
	}
}
