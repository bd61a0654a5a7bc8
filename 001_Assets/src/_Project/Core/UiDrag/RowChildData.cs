// One cached row view of a camera-scrolled list, and the row of the list that shows it now.
using UnityEngine;

public class RowChildData
{
	public int rowIndex;
	public GameObject childPrefab;

	public RowChildData(int rowIndex, GameObject childPrefab)
	{
		this.rowIndex = rowIndex;
		this.childPrefab = childPrefab;
	}

	public void UpdateRowIndex(int rowIndex)
	{
		this.rowIndex = rowIndex;
	}
}
