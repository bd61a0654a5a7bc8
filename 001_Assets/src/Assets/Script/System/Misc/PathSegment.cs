using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class is for collecting a set of segments which represents terrain on which the castle is standing upon. 
/// </summary>
public class SegmentGroup
{
	public List<PathSegment> segments;

	public SegmentGroup()
	{
		segments = new List<PathSegment>();
	}

	public void Add(PathSegment segment)
	{
		for(int i = 0, length = segments.Count; i < length; i++)
		{
			if(segment.IsEqual(segments[i]))
			{
				return;
			}
		}

		segments.Add(segment);
	}

	public void Clear()
	{
		segments.Clear();
	}
}
