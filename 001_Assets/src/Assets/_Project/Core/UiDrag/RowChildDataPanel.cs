// One cached chat row view of a panel-scrolled list, the row that shows it now, and its fade-in tween.
using UnityEngine;

public class RowChildDataPanel
{
	public int rowIndex;
	public GameObject childPrefab;
	public UIPlayTween playTween;

	public RowChildDataPanel(int rowIndex, GameObject childPrefab)
	{
		this.rowIndex = rowIndex;
		this.childPrefab = childPrefab;
		playTween = childPrefab.GetComponent<UIPlayTween>();
	}

	public void UpdateRowIndex(int rowIndex)
	{
		this.rowIndex = rowIndex;
	}
}
