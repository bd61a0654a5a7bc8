/*
 * Keeps TileNode objects in a fixed-capacity binary min-heap ordered by PathDistance, so the
 * smallest distance is always at index 0. Insert and HeapIncreaseDecreaseKey restore the order by
 * sifting one node up or down, and Pop moves the last element to the root and sifts it down.
 */
using System;

internal class Heap
{
	private TileNode[] heapArray;

	private int maxSize;

	private int heapSize;

	public TileNode[] ElementArray
	{
		get
		{
			return heapArray;
		}
	}

	public int Count
	{
		get
		{
			return heapSize;
		}
	}

	public Heap(int mx)
	{
		maxSize = mx;
		heapSize = 0;
		// Capacity is fixed here; Insert returns false once it is reached instead of growing the
		// array.
		heapArray = new TileNode[maxSize];
	}

	public void Clear()
	{
		if (heapSize > 0)
		{
			heapSize = 0;
			Array.Clear(heapArray, 0, heapArray.Length);
		}
	}

	public bool IsEmpty()
	{
		return heapSize == 0;
	}

	public bool Insert(TileNode node)
	{
		if (heapSize == maxSize)
		{
			return false;
		}
		heapArray[heapSize] = node;
		// Post-increment passes the new element's slot before the count grows.
		HeapifyUp(heapSize++);
		return true;
	}

	public void HeapifyUp(int index)
	{
		// The parent of slot i is (i-1)/2, so slot 5 climbs to 2, then 2 to 0.
		int num = (index - 1) / 2;
		TileNode tileNode = heapArray[index];
		// Parents are shifted down into the hole and the moving node is written once at the end;
		// an equal distance stops the climb.
		while (index > 0 && heapArray[num].PathDistance > tileNode.PathDistance)
		{
			heapArray[index] = heapArray[num];
			index = num;
			num = (num - 1) / 2;
		}
		heapArray[index] = tileNode;
	}

	public TileNode Pop()
	{
		TileNode result = heapArray[0];
		heapArray[0] = heapArray[--heapSize];
		HeapifyDown(0);
		return result;
	}

	public TileNode First()
	{
		return heapArray[0];
	}

	public TileNode ElementAt(int index)
	{
		return heapArray[index];
	}

	public void HeapifyDown(int index)
	{
		int num = default(int);
		TileNode tileNode = heapArray[index];
		// Only slots below heapSize/2 have a child, e.g. size 5 leaves slots 0 and 1 to check.
		while (index < heapSize / 2)
		{
			int num2 = 2 * index + 1;
			int num3 = num2 + 1;
			// Takes the smaller child, or the left one on a tie or when the right is past the end.
			num = ((num3 < heapSize && heapArray[num2].PathDistance > heapArray[num3].PathDistance) ? num3 : num2);
			if (tileNode.PathDistance <= heapArray[num].PathDistance)
			{
				break;
			}
			heapArray[index] = heapArray[num];
			index = num;
		}
		heapArray[index] = tileNode;
	}

	public bool HeapIncreaseDecreaseKey(TileNode node, float newValue)
	{
		// Searches the whole array, stale slots included, hence the heapSize check.
		int num = Array.IndexOf(heapArray, node);
		if (num < 0 || num >= heapSize)
		{
			return false;
		}
		float pathDistance = heapArray[num].PathDistance;
		// The new key is stored first; a larger key sinks, a smaller or equal one rises.
		heapArray[num].SetPathDistance(newValue);
		if (pathDistance < newValue)
		{
			HeapifyDown(num);
		}
		else
		{
			HeapifyUp(num);
		}
		return true;
	}

	public string DisplayHeap()
	{
		string text = string.Empty;
		text = "Heap Array: ";
		for (int i = 0; i < heapSize; i++)
		{
			if (heapArray[i] != null)
			{
				string text2 = text;
				text = text2 + "\n" + heapArray[i].PathDistance + " ";
			}
			else
			{
				text += "\n-- ";
			}
		}
		return text;
	}
}
