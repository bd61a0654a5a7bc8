/*
 * Builds ordered outlines out of straight runs of tiles. PathSegment stores a start tile, an end
 * tile and a direction. It can merge with a segment on the same line that overlaps or touches it,
 * and it can cut itself against another segment, passing the overlapping part to a SegmentGroup.
 * TilePath keeps one list per direction, filled by AddSegment, and Refine merges each list.
 * Arrange then drains those lists into its segments list, linking each segment whose start meets
 * the previous end into chains and setting isFirst on each chain head. The expected order is
 * AddSegment repeatedly, then Refine, then Arrange.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The merge and cut code treats DOWN and RIGHT segments as running toward larger yPos or xPos from
/// start to end, and UP and LEFT as running toward smaller ones. Both end tiles count as part of
/// the segment.
/// </summary>
public class PathSegment {
	public Tile startTile ;
	public Tile endTile ;
	public TilePath.Direction direction;
	/// <summary>
	/// Arrange sets this to true on the segment that opens each chain. Clone and both constructors
	/// leave it false.
	/// </summary>
	public bool isFirst ;
	
	/// <summary>
	/// A segment with NULL direction matches no case in Merge or Intersect. Intersect therefore
	/// passes it whole to the group.
	/// </summary>
	public PathSegment () {
		startTile = new Tile ();
		endTile = new Tile ();
		direction = TilePath.Direction.NULL;
		isFirst = false;
	}

	public PathSegment (Tile aStartTile, Tile aEndTile, TilePath.Direction pathDirection) {
		startTile = aStartTile;
		endTile = aEndTile;
		direction = pathDirection;
		isFirst = false;
	}

	/// <summary>
	/// Joins two collinear segments in one column that overlap or touch, where end yPos is at least
	/// start yPos. It returns a new segment spanning both, or null if the columns differ or there
	/// is a gap.
	/// </summary>
	public PathSegment MergeDown (PathSegment another) {
		if (startTile.xPos != another.startTile.xPos)
			return null;
		// Example: this runs y 5..8 and another runs y 2..4. Since 5 >= 2 and 5 <= 4 + 1, the
		// result spans y 2..8.
		if (startTile.yPos >= another.startTile.yPos && startTile.yPos <= another.endTile.yPos + 1) {
			return new PathSegment (another.startTile.Clone(), new Tile (startTile.xPos, Mathf.Max(endTile.yPos, another.endTile.yPos)), this.direction);
		} else if (another.startTile.yPos >= startTile.yPos && another.startTile.yPos <= endTile.yPos + 1) {
			return new PathSegment (startTile.Clone(), new Tile (startTile.xPos, Mathf.Max(endTile.yPos, another.endTile.yPos)), this.direction);
		} else {
			return null;
		}
	}

	/// <summary>
	/// This is the mirror of MergeDown for segments whose yPos falls from start to end. The +1
	/// tolerance becomes -1, and the merged end takes the smaller yPos.
	/// </summary>
	public PathSegment MergeUp (PathSegment another) {
		if (startTile.xPos != another.startTile.xPos)
			return null;
		// Example: this runs y 6..3 and another runs y 9..7. Since 6 <= 9 and 6 >= 7 - 1, the
		// result spans y 9..3.
		if (startTile.yPos <= another.startTile.yPos && startTile.yPos >= another.endTile.yPos - 1) {
			return new PathSegment (another.startTile.Clone(), new Tile (startTile.xPos, Mathf.Min(endTile.yPos, another.endTile.yPos)), this.direction);
		} else if (another.startTile.yPos <= startTile.yPos && another.startTile.yPos >= endTile.yPos - 1) {
			return new PathSegment (startTile.Clone(), new Tile (startTile.xPos, Mathf.Min(endTile.yPos, another.endTile.yPos)), this.direction);
		} else {
			return null;
		}
	}

	/// <summary>
	/// Same as MergeDown but along a row. It requires equal start yPos and compares xPos, keeping
	/// the larger end xPos.
	/// </summary>
	public PathSegment MergeRight (PathSegment another) {
		if (startTile.yPos != another.startTile.yPos)
			return null;
		if (startTile.xPos >= another.startTile.xPos && startTile.xPos <= another.endTile.xPos + 1) {
			return new PathSegment (another.startTile.Clone(), new Tile (Mathf.Max(endTile.xPos, another.endTile.xPos), startTile.yPos), this.direction);
		} else if (another.startTile.xPos >= startTile.xPos && another.startTile.xPos <= endTile.xPos + 1) {
			return new PathSegment (startTile.Clone(), new Tile (Mathf.Max(endTile.xPos, another.endTile.xPos), startTile.yPos), this.direction);
		} else {
			return null;
		}
	}

	/// <summary>
	/// Row version of MergeUp for segments whose xPos falls from start to end. The merged end takes
	/// the smaller xPos.
	/// </summary>
	public PathSegment MergeLeft (PathSegment another) {
		if (startTile.yPos != another.startTile.yPos)
			return null;
		if (startTile.xPos <= another.startTile.xPos && startTile.xPos >= another.endTile.xPos - 1) {
			return new PathSegment (another.startTile.Clone(), new Tile (Mathf.Min(endTile.xPos, another.endTile.xPos), startTile.yPos), this.direction);
		} else if (another.startTile.xPos <= startTile.xPos && another.startTile.xPos >= endTile.xPos - 1) {
			return new PathSegment (startTile.Clone(), new Tile (Mathf.Min(endTile.xPos, another.endTile.xPos), startTile.yPos), this.direction);
		} else {
			return null;
		}
	}

	/// <summary>
	/// Returns a copy with both tiles moved by Tile.Up(1). AddSegment applies it to every RIGHT
	/// segment before storing it.
	/// </summary>
	public PathSegment Up () {
		return new PathSegment (startTile.Up(1), endTile.Up(1), direction);
	}

	/// <summary>
	/// Returns a copy with both tiles moved by Tile.Left(1). AddSegment applies it to every UP
	/// segment before storing it.
	/// </summary>
	public PathSegment Left () {
		return new PathSegment (startTile.Left(1), endTile.Left(1), direction);
	}

	/// <summary>
	/// The copy gets cloned tiles, but isFirst is reset to false by the constructor.
	/// </summary>
	public PathSegment Clone () {
		return new PathSegment (startTile.Clone(), endTile.Clone(), direction);
	}

	/// <summary>
	/// Compares tiles and direction only and ignores isFirst. AddSegment relies on this to skip
	/// duplicates.
	/// </summary>
	public bool IsEqual (PathSegment another) {
		return startTile.IsEqual (another.startTile) && endTile.IsEqual (another.endTile) && this.direction == another.direction;
	}

	/// <summary>
	/// Merges the list in place until no pair in it can be joined. Each segment is tested only with
	/// the Merge method matching the given direction, so the list should hold segments of that
	/// direction.
	/// </summary>
	public static void Merge (TilePath.Direction direction, ref List<PathSegment> segments) {
		int i = 0;
		int j = 0;
		int length = segments.Count;

		bool running = true;
		PathSegment newPath = null;
		PathSegment pathA = null;

		// An empty list or a single segment is left as it is.
		if (length > 1) {
			while (running) {
				newPath = null;
				pathA = segments [j];
				// This tries segment j against every later segment and stops at the first merge.
				for (i = j + 1; i < length; i++) {
					switch (direction) {
					case TilePath.Direction.DOWN:
						newPath = pathA.MergeDown (segments[i]);
						break;
					case TilePath.Direction.UP:
						newPath = pathA.MergeUp (segments[i]);
						break;
					case TilePath.Direction.RIGHT:
						newPath = pathA.MergeRight (segments[i]);
						break;
					case TilePath.Direction.LEFT:
						newPath = pathA.MergeLeft (segments[i]);
						break;
					}
					if (newPath != null) {
						// Index i is removed before j. Because i is greater than j, removing i
						// first leaves j pointing at the same entry, and the merged segment then
						// replaces it.
						segments.RemoveAt (i);
						segments.RemoveAt (j);
						segments.Insert (j, newPath);
						break;
					}
				}
				length = segments.Count;
				if (length <= 1)
					break;
				// After a merge, j stays where it is, so the merged segment is tried again against
				// the rest. It may now reach segments it could not reach before. Example: 1..2,
				// 6..7, 3..5 merges into 1..5 and then into 1..7.
				if (newPath == null)
					j++;
				if (j >= length)
					running = false;
			}
		}
	}

	/// <summary>
	/// Cuts this segment against another one. The parts of this segment that lie outside another
	/// are returned as new segments. The parts that overlap another, or lie within numTilesThick
	/// tiles of a crossing, are added to segmentGroup with this segment's direction. If nothing is
	/// returned, the whole segment goes to the group.
	/// </summary>
	public List<PathSegment> Intersect (PathSegment another, int numTilesThick, ref SegmentGroup segmentGroup) {
		List<PathSegment> segments = new List<PathSegment>();
		switch (direction) {
		case TilePath.Direction.DOWN:
			switch (another.direction) {
			case TilePath.Direction.DOWN:
				// Same column, and another starts inside this segment. The part before another's
				// start and, if this segment runs further, the part after another's end are kept.
				// The shared stretch goes to the group.
				if (startTile.xPos == another.startTile.xPos && startTile.yPos <= another.startTile.yPos && another.startTile.yPos <= endTile.yPos) {
					if (startTile.yPos < another.startTile.yPos) {
						segments.Add (new PathSegment (startTile.Clone (), another.startTile.Up (1), direction));
						if (endTile.yPos > another.endTile.yPos) {
							segments.Add (new PathSegment (another.endTile.Down (1), endTile.Clone (), direction));
							segmentGroup.Add (another.Clone ());
						} else {
							segmentGroup.Add (new PathSegment (another.startTile.Clone (), endTile.Clone (), this.direction));
						}
					} else if (endTile.yPos >= another.endTile.yPos) {
						segments.Add (Clone ());
					}
				} else {
					segments.Add (Clone ());
				}
				break;
			case TilePath.Direction.UP:
				// An opposite-running segment in the same column lies inside this one. The part
				// before another's end tile and the part after another's start tile are kept, and
				// the stretch between them goes to the group.
				if (startTile.xPos == another.startTile.xPos && startTile.yPos <= another.startTile.yPos && endTile.yPos >= another.endTile.yPos) {
					if (another.endTile.yPos > startTile.yPos) {
						segments.Add (new PathSegment (startTile.Clone(), another.endTile.Up (1), direction));
						if (another.startTile.yPos < endTile.yPos) {
							segments.Add(new PathSegment (another.startTile.Down(1), endTile.Clone(), direction));
							segmentGroup.Add (new PathSegment (another.endTile.Clone(), another.startTile.Clone(), this.direction));
						} else {
							segmentGroup.Add (new PathSegment (another.endTile.Clone(), endTile.Clone(), this.direction));
						}
					} else {
						if (another.startTile.yPos < endTile.yPos) {
							segments.Add (new PathSegment (another.startTile.Down(1), endTile.Clone(), direction));
							segmentGroup.Add (new PathSegment (startTile.Clone(), another.startTile.Clone(), this.direction));
						}
					}
				} else {
					segments.Add (Clone ());
				}
				break;
			case TilePath.Direction.RIGHT:
				// Another crosses this column from the side, and its row lies within this segment
				// or one tile past its end. Example: this runs x=4, y 0..10, another starts at y=6
				// and spans x 2..8, and numTilesThick=2. The result keeps (4,6)..(4,10) and
				// (4,0)..(4,3), and the group gets (4,4)..(4,5).
				if (startTile.yPos < another.startTile.yPos && another.startTile.yPos <= endTile.yPos + 1 && startTile.xPos > another.startTile.xPos && startTile.xPos <= another.endTile.xPos) {
					if (another.startTile.yPos <= endTile.yPos) {
						segments.Add (new PathSegment (new Tile (startTile.xPos, another.startTile.yPos), endTile.Clone (), direction));
					}
					// This is the first row of the numTilesThick-tall band just before the
					// crossing row.
					int highHalfStart = another.startTile.yPos - numTilesThick;
					if (highHalfStart > startTile.yPos) {
						segments.Add (new PathSegment (startTile.Clone (), new Tile (startTile.xPos, highHalfStart - 1), direction));
						segmentGroup.Add (new PathSegment (new Tile (startTile.xPos, highHalfStart), new Tile (startTile.xPos, another.startTile.yPos - 1), this.direction));
					} else {
						segmentGroup.Add (new PathSegment (startTile.Clone (), new Tile (startTile.xPos, another.startTile.yPos - 1), this.direction));
					}
				} else if (another.startTile.yPos <= startTile.yPos || startTile.xPos > another.endTile.xPos || another.startTile.xPos >= startTile.xPos || another.startTile.yPos - numTilesThick >= startTile.yPos) {
					segments.Add (Clone ());
				}
				break;
			case TilePath.Direction.LEFT:
				// Another crosses this column at a row within the segment. Here the band of
				// numTilesThick rows starts at the crossing row and runs toward the segment's end
				// instead of before it.
				if (startTile.yPos <= another.startTile.yPos && another.startTile.yPos <= endTile.yPos && startTile.xPos <= another.startTile.xPos && startTile.xPos > another.endTile.xPos) {
					if (startTile.yPos < another.startTile.yPos) {
						segments.Add (new PathSegment (startTile.Clone (), new Tile (startTile.xPos, another.startTile.yPos - 1), direction));
					}
					// Example: crossing at y=6 with numTilesThick=2 and this running y 0..10. The
					// result keeps y 0..5 and y 8..10, and the group gets y 6..7.
					int lowHalfEnd = another.startTile.yPos + numTilesThick;
					if (lowHalfEnd <= endTile.yPos) {
						segments.Add (new PathSegment (new Tile (startTile.xPos, lowHalfEnd), endTile.Clone (), direction));
						segmentGroup.Add (new PathSegment (new Tile (startTile.xPos, another.startTile.yPos), new Tile (startTile.xPos, lowHalfEnd - 1), this.direction));
					} else {
						segmentGroup.Add (new PathSegment (new Tile (startTile.xPos, another.startTile.yPos), endTile.Clone (), this.direction));
					}
				} else if (another.startTile.yPos > endTile.yPos || another.startTile.xPos < startTile.xPos || startTile.xPos <= another.endTile.xPos || another.startTile.yPos + numTilesThick <= endTile.yPos) {
					segments.Add (Clone ());
				}
				break;
			}
			break;
		case TilePath.Direction.UP:
			switch (another.direction) {
			case TilePath.Direction.DOWN:
				// UP against DOWN, mirroring the DOWN against UP case above. Cut points use the
				// tiles just past another's end and start.
				if (startTile.xPos == another.startTile.xPos && startTile.yPos >= another.startTile.yPos && endTile.yPos <= another.endTile.yPos) {
					if (another.endTile.yPos < startTile.yPos) {
						segments.Add (new PathSegment (startTile.Clone(), another.endTile.Down(1), direction));
						if (endTile.yPos < another.startTile.yPos) {
							segments.Add (new PathSegment (another.startTile.Up(1), endTile.Clone(), direction));
							segmentGroup.Add (new PathSegment (another.endTile.Clone(), another.startTile.Clone(), this.direction));
						} else {
							segmentGroup.Add (new PathSegment (another.endTile.Clone(), endTile.Clone(), this.direction));
						}
					} else {
						if (endTile.yPos < another.startTile.yPos) {
							segments.Add (new PathSegment (another.startTile.Up(1), endTile.Clone(), direction));
							segmentGroup.Add (new PathSegment (startTile.Clone(), another.startTile.Clone(), this.direction));
						}
					}
				} else {
					segments.Add (Clone ());
				}
				break;
			case TilePath.Direction.UP:
				// Two UP segments in one column. This mirrors the DOWN/DOWN case with yPos falling
				// from start to end.
				if (startTile.xPos == another.startTile.xPos && endTile.yPos <= another.startTile.yPos && another.startTile.yPos <= startTile.yPos) {
					if (another.startTile.yPos < startTile.yPos) {
						segments.Add (new PathSegment (startTile.Clone(), another.startTile.Down(1), direction));
						if (endTile.yPos < another.endTile.yPos) {
							segments.Add (new PathSegment (another.endTile.Up(1), endTile.Clone(), direction));
							segmentGroup.Add (another.Clone ());
						} else {
							segmentGroup.Add (new PathSegment (another.startTile.Clone(), endTile.Clone(), this.direction));
						}
					} else if (endTile.yPos <= another.endTile.yPos) {
						segments.Add (Clone ());
					}
				} else {
					segments.Add (Clone ());
				}
				break;
			case TilePath.Direction.RIGHT:
				// UP segment crossed by a RIGHT segment. The band of numTilesThick rows lies on
				// the side of another's start row with larger yPos, matching the DOWN/RIGHT case.
				if (startTile.yPos >= another.startTile.yPos - 1 && another.startTile.yPos > endTile.yPos && startTile.xPos > another.startTile.xPos && startTile.xPos <= another.endTile.xPos) {
					if (startTile.yPos >= another.startTile.yPos) {
						segments.Add (new PathSegment (startTile.Clone (), new Tile (startTile.xPos, another.startTile.yPos), direction));
					}
					int highHalfEnd = another.startTile.yPos - numTilesThick;
					if (highHalfEnd > endTile.yPos) {
						segments.Add (new PathSegment (new Tile (startTile.xPos, highHalfEnd - 1), endTile.Clone (), direction));
						segmentGroup.Add (new PathSegment (new Tile (startTile.xPos, another.startTile.yPos - 1), new Tile (startTile.xPos, highHalfEnd), this.direction));
					} else {
						segmentGroup.Add (new PathSegment (new Tile (startTile.xPos, another.startTile.yPos - 1), endTile.Clone (), this.direction));
					}
				} else if (another.startTile.yPos <= endTile.yPos || another.startTile.xPos >= startTile.xPos || another.endTile.xPos < startTile.xPos || another.startTile.yPos - numTilesThick >= endTile.yPos) {
					segments.Add (Clone ());
				}
				break;
			case TilePath.Direction.LEFT:
				// UP segment crossed by a LEFT segment. The band starts at the crossing row and
				// extends numTilesThick rows toward larger yPos.
				if (startTile.yPos >= another.startTile.yPos && another.startTile.yPos >= endTile.yPos && startTile.xPos > another.endTile.xPos && startTile.xPos <= another.startTile.xPos) {
					if (another.startTile.yPos > endTile.yPos) {
						segments.Add (new PathSegment (new Tile (startTile.xPos, another.startTile.yPos - 1), endTile.Clone (), direction));
					}
					int highHalfEnd = another.startTile.yPos + numTilesThick;
					if (highHalfEnd <= startTile.yPos) {
						segments.Add (new PathSegment (startTile.Clone (), new Tile (startTile.xPos, highHalfEnd), direction));
						segmentGroup.Add (new PathSegment (new Tile (startTile.xPos, highHalfEnd - 1), new Tile (startTile.xPos, another.startTile.yPos), this.direction));
					} else {
						segmentGroup.Add (new PathSegment (startTile.Clone (), new Tile (startTile.xPos, another.startTile.yPos), this.direction));
					}
				} else if (another.startTile.yPos > startTile.yPos || another.endTile.xPos >= startTile.xPos || startTile.xPos > another.startTile.xPos || another.startTile.yPos + numTilesThick <= startTile.yPos) {
					segments.Add (Clone ());
				}
				break;
			}
			break;
		case TilePath.Direction.RIGHT:
			switch (another.direction) {
			case TilePath.Direction.DOWN:
				// RIGHT segment crossed by a DOWN segment. The band of numTilesThick columns
				// starts at the crossing column and runs toward this segment's end.
				if (startTile.xPos <= another.startTile.xPos && another.startTile.xPos <= endTile.xPos && startTile.yPos > another.startTile.yPos && startTile.yPos <= another.endTile.yPos) {
					if (startTile.xPos < another.startTile.xPos) {
						segments.Add (new PathSegment (startTile.Clone (), new Tile (another.startTile.xPos - 1, startTile.yPos), this.direction));
					}
					// Example: this runs x 0..10 on row 3, another is at x=4, and numTilesThick=2.
					// The result keeps x 0..3 and x 6..10, and the group gets x 4..5.
					int rightHalfEnd = another.startTile.xPos + numTilesThick;
					if (rightHalfEnd <= endTile.xPos) {
						segments.Add (new PathSegment (new Tile (rightHalfEnd, startTile.yPos), endTile.Clone (), direction));
						segmentGroup.Add (new PathSegment (new Tile (another.startTile.xPos, startTile.yPos), new Tile (rightHalfEnd - 1, startTile.yPos), this.direction));
					} else {
						segmentGroup.Add (new PathSegment (new Tile (another.startTile.xPos, startTile.yPos), endTile.Clone (), this.direction));
					}
				} else if (another.endTile.yPos < startTile.yPos || another.startTile.xPos >= endTile.xPos || another.startTile.yPos >= startTile.yPos || another.startTile.xPos + numTilesThick <= endTile.xPos) {
					segments.Add (Clone ());
				}
				break;
			case TilePath.Direction.UP:
				// RIGHT segment crossed by an UP segment. The crossing column may also be one past
				// this segment's end, and the band lies just before the crossing column.
				if (startTile.xPos < another.startTile.xPos && another.startTile.xPos <= endTile.xPos + 1 && startTile.yPos > another.endTile.yPos && startTile.yPos <= another.startTile.yPos) {
					if (another.startTile.xPos <= endTile.xPos) {
						segments.Add (new PathSegment (new Tile (another.startTile.xPos, startTile.yPos), endTile.Clone (), direction));
					}
					int rightHalfStart = another.startTile.xPos - numTilesThick;
					if (rightHalfStart > startTile.xPos) {
						segments.Add (new PathSegment (startTile.Clone (), new Tile (rightHalfStart - 1, startTile.yPos), direction));
						segmentGroup.Add (new PathSegment (new Tile (rightHalfStart, startTile.yPos), new Tile (another.startTile.xPos - 1, startTile.yPos), this.direction));
					} else {
						segmentGroup.Add (new PathSegment (startTile.Clone (), new Tile (another.startTile.xPos - 1, startTile.yPos), this.direction));
					}
				} else if (another.startTile.xPos <= startTile.xPos || another.endTile.yPos >= startTile.yPos || another.startTile.yPos < startTile.yPos || another.startTile.xPos - numTilesThick >= startTile.xPos) {
					segments.Add (Clone ());
				}
				break;
			case TilePath.Direction.RIGHT:
				// Two RIGHT segments on one row. This is the row version of the DOWN/DOWN case.
				if (startTile.yPos == another.startTile.yPos && another.startTile.xPos <= endTile.xPos && another.startTile.xPos >= startTile.xPos) {
					if (startTile.xPos < another.startTile.xPos) {
						segments.Add (new PathSegment (startTile.Clone(), another.startTile.Left(1), direction));
						if (endTile.xPos > another.endTile.xPos) {
							segments.Add (new PathSegment (another.endTile.Right(1), endTile.Clone(), direction));
							segmentGroup.Add (another.Clone ());
						} else {
							segmentGroup.Add (new PathSegment (another.startTile.Clone(), endTile.Clone(), this.direction));
						}
					} else if (endTile.xPos >= another.endTile.xPos) {
						segments.Add (Clone ());
					}
				} else {
					segments.Add (Clone ());
				}
				break;
			case TilePath.Direction.LEFT:
				// An opposite-running LEFT segment lies inside this row segment. This is the row
				// version of the DOWN/UP case.
				if (startTile.yPos == another.startTile.yPos && startTile.xPos <= another.startTile.xPos && endTile.xPos >= another.endTile.xPos) {
					if (another.endTile.xPos > startTile.xPos) {
						segments.Add (new PathSegment (startTile.Clone(), another.endTile.Left(1), direction));
						if (another.startTile.xPos < endTile.xPos) {
							segments.Add (new PathSegment (another.startTile.Right(1), endTile.Clone(), direction));
							segmentGroup.Add (new PathSegment (another.endTile.Clone(), another.startTile.Clone(), this.direction));
						} else {
							segmentGroup.Add (new PathSegment (another.endTile.Clone(), endTile.Clone(), this.direction));
						}
					} else {
						if (another.startTile.xPos < endTile.xPos) {
							segments.Add (new PathSegment (another.startTile.Right(1), endTile.Clone(), direction));
							segmentGroup.Add (new PathSegment (startTile.Clone(), another.startTile.Clone(), this.direction));
						}
					}
				} else {
					segments.Add (Clone ());
				}
				break;
			}
			break;
		case TilePath.Direction.LEFT:
			switch (another.direction) {
			case TilePath.Direction.DOWN:
				// LEFT segment crossed by a DOWN segment. The band starts at the crossing column
				// and runs numTilesThick columns toward larger xPos.
				if (startTile.xPos >= another.startTile.xPos && another.startTile.xPos >= endTile.xPos && startTile.yPos > another.startTile.yPos && another.endTile.yPos >= startTile.yPos) {
					if (another.startTile.xPos > endTile.xPos) {
						segments.Add (new PathSegment (new Tile (another.startTile.xPos - 1, startTile.yPos), endTile.Clone (), direction));
					}
					int rightHalfEnd = another.startTile.xPos + numTilesThick;
					if (rightHalfEnd <= startTile.xPos) {
						segments.Add (new PathSegment (startTile.Clone (), new Tile (rightHalfEnd, startTile.yPos), direction));
						segmentGroup.Add (new PathSegment (new Tile (rightHalfEnd - 1, startTile.yPos), new Tile (another.startTile.xPos, startTile.yPos), this.direction));
					} else {
						segmentGroup.Add (new PathSegment (startTile.Clone (), new Tile (another.startTile.xPos, startTile.yPos), this.direction));
					}
				} else if (another.startTile.xPos > startTile.xPos || another.startTile.yPos >= startTile.yPos || another.endTile.yPos < startTile.yPos || another.startTile.xPos + numTilesThick <= startTile.xPos) {
					segments.Add (Clone ());
				}
				break;
			case TilePath.Direction.UP:
				// LEFT segment crossed by an UP segment. The crossing column may be one past this
				// segment's start, and the band lies on the side of the crossing column with
				// smaller xPos.
				if (startTile.xPos >= another.startTile.xPos - 1 && another.startTile.xPos > endTile.xPos && startTile.yPos > another.endTile.yPos && startTile.yPos <= another.startTile.yPos) {
					if (startTile.xPos >= another.startTile.xPos) {
						segments.Add (new PathSegment (startTile.Clone (), new Tile (another.startTile.xPos, startTile.yPos), direction));
					}
					int rightHalfEnd = another.startTile.xPos - numTilesThick;
					if (rightHalfEnd > endTile.xPos) {
						segments.Add (new PathSegment (new Tile (rightHalfEnd - 1, startTile.yPos), endTile.Clone (), direction));
						segmentGroup.Add (new PathSegment (new Tile (another.startTile.xPos - 1, startTile.yPos), new Tile (rightHalfEnd, startTile.yPos), this.direction));
					} else {
						segmentGroup.Add (new PathSegment (new Tile (another.startTile.xPos - 1, startTile.yPos), endTile.Clone (), this.direction));
					}
				} else if (another.startTile.xPos <= endTile.xPos || another.startTile.yPos < startTile.yPos || another.endTile.yPos >= startTile.yPos || another.startTile.xPos - numTilesThick >= endTile.xPos) {
					segments.Add (Clone ());
				}
				break;
			case TilePath.Direction.RIGHT:
				// A RIGHT segment lies inside this LEFT segment on one row. This is the row
				// version of the UP/DOWN case.
				if (startTile.yPos == another.startTile.yPos && another.startTile.xPos <= startTile.xPos && another.endTile.xPos >= endTile.xPos) {
					if (another.endTile.xPos < startTile.xPos) {
						segments.Add (new PathSegment (startTile.Clone(), another.endTile.Right(1), direction));
						if (another.startTile.xPos > endTile.xPos) {
							segments.Add (new PathSegment (another.startTile.Left(1), endTile.Clone(), direction));
							segmentGroup.Add (new PathSegment (another.endTile.Clone(), another.startTile.Clone(), this.direction));
						} else {
							segmentGroup.Add (new PathSegment (another.endTile.Clone(), endTile.Clone(), this.direction));
						}
					} else {
						if (another.startTile.xPos > endTile.xPos) {
							segments.Add (new PathSegment (another.startTile.Left(1), endTile.Clone(), direction));
							segmentGroup.Add (new PathSegment (startTile.Clone(), another.startTile.Clone(), this.direction));
						}
					}
				} else {
					segments.Add (Clone ());
				}
				break;
			case TilePath.Direction.LEFT:
				// Two LEFT segments on one row. This is the row version of the UP/UP case.
				if (startTile.yPos == another.startTile.yPos && another.startTile.xPos <= startTile.xPos && another.startTile.xPos >= endTile.xPos) {
					if (startTile.xPos > another.startTile.xPos) {
						segments.Add (new PathSegment (startTile.Clone(), another.startTile.Right(1), direction));
						if (endTile.xPos < another.endTile.xPos) {
							segments.Add (new PathSegment (another.endTile.Left(1), endTile.Clone(), direction));
							segmentGroup.Add (another.Clone ());
						} else {
							segmentGroup.Add (new PathSegment (another.startTile.Clone(), endTile.Clone(), this.direction));
						}
					} else if (endTile.xPos <= another.endTile.xPos) {
						segments.Add (Clone ());
					}
				} else {
					segments.Add (Clone ());
				}
				break;
			}
			break;
		}
		// No part survived, or no case applied, so the whole segment counts as covered and goes to
		// the group.
		if(segments.Count == 0) segmentGroup.Add(Clone());
		return segments;
	}

	public string ToString () {
		return startTile.ToString () + " " + direction + " " + endTile.ToString () + " " + isFirst;
	}

	public void Print () {
	}
}

public class TilePath {
	public enum Direction { NULL, UP, DOWN, LEFT, RIGHT };

	/// <summary>
	/// Arrange fills this with the linked result. Segments with isFirst set begin a new chain.
	/// </summary>
	public List <PathSegment> segments;
	/// <summary>
	/// This list and the three that follow are working lists per direction. AddSegment fills them,
	/// Refine merges them, and Arrange empties them.
	/// </summary>
	public List <PathSegment> downs;
	public List <PathSegment> ups;
	public List <PathSegment> lefts;
	public List <PathSegment> rights;
	/// <summary>
	/// Holds every accepted segment as passed in, before any shift. It is used only to reject
	/// duplicates.
	/// </summary>
	public List <PathSegment> listAllSegments;

	public TilePath () {
		segments = new List <PathSegment> ();
		ups = new List <PathSegment> () ;
		downs = new List <PathSegment> ();
		lefts = new List <PathSegment> ();
		rights = new List <PathSegment> ();
		listAllSegments = new List <PathSegment> ();
	}

	public void Clear () {
		segments.Clear ();
		ups.Clear ();
		downs.Clear ();
		lefts.Clear ();
		rights.Clear ();
		listAllSegments.Clear ();
	}

	/// <summary>
	/// Ignores a segment equal in tiles and direction to one already accepted. The check is against
	/// unshifted segments, so duplicates are caught before the UP and RIGHT shifts.
	/// </summary>
	public void AddSegment (PathSegment segment) {
		int count = listAllSegments.Count;
		for (int i = 0; i < count; i++) {
			if (listAllSegments[i].IsEqual(segment)) {
				return;
			}
		}

		// DOWN and LEFT lists keep the caller's object, so Arrange's isFirst flag lands on that
		// object. UP and RIGHT lists hold shifted copies.
		switch (segment.direction) {
		case TilePath.Direction.UP:
			ups.Add (segment.Left ());
			break;
		case TilePath.Direction.DOWN:
			downs.Add (segment);
			break;
		case TilePath.Direction.LEFT:
			lefts.Add (segment);
			break;
		case TilePath.Direction.RIGHT:
			rights.Add (segment.Up());
			break;
		}
		// A segment with NULL direction is still recorded here but goes into no direction list.
		listAllSegments.Add (segment);
	}

	/// <summary>
	/// Each list is merged with its own direction's rule. Overlapping or touching collinear runs
	/// become single segments before Arrange links them.
	/// </summary>
	public void Refine () {
		PathSegment.Merge (TilePath.Direction.DOWN, ref downs);
		PathSegment.Merge (TilePath.Direction.RIGHT, ref rights);
		PathSegment.Merge (TilePath.Direction.UP, ref ups);
		PathSegment.Merge (TilePath.Direction.LEFT, ref lefts);
	}

	/// <summary>
	/// Only the per-direction lists are emptied. The arranged segments and the duplicate record are
	/// kept.
	/// </summary>
	public void RemoveUnusedSegments () {
		downs.Clear ();
		ups.Clear ();
		rights.Clear ();
		lefts.Clear ();
	}

	/// <summary>
	/// Links segments into chains. Starting from the current segment, it looks for a segment of a
	/// turning direction that begins where the current one ends, then continues from it. When no
	/// link is found, it starts a new chain.
	/// </summary>
	public void Arrange () {
		if (downs.Count + rights.Count + ups.Count + lefts.Count == 0)
			return;
		
		// Arrange always opens with the first DOWN segment, so downs must be non-empty whenever
		// any list is.
		PathSegment currentPath = downs [0];
		// previousPath is set only when a chain starts. It holds the chain's first segment, so
		// Arrange can tell when the chain has come back to its start.
		PathSegment previousPath = downs [0];
		
		currentPath.isFirst = true;
		segments.Add (currentPath);
		downs.RemoveAt (0);
		
		PathSegment newPath = null;
		bool isNewPathConnected;
		// Every pass either moves one segment into segments or starts a chain with one. Each list
		// shrinks, so the loop ends.
		while (downs.Count + rights.Count + ups.Count + lefts.Count > 0) {
			isNewPathConnected = false;
			switch (currentPath.direction) {
			case TilePath.Direction.DOWN:
				// If the chain began with a RIGHT segment that starts where this DOWN segment
				// ends, the loop is closed. No search is made, and a new chain starts.
				if (previousPath.direction != TilePath.Direction.RIGHT || !currentPath.endTile.IsEqual(previousPath.startTile)) {
					// A RIGHT segment starting exactly at this end is preferred. Only then does
					// the search try LEFT segments, whose start is compared after Translate(1,
					// -1).
					for (int i = 0; i < rights.Count; i++) {
						newPath = rights [i];
						if (currentPath.endTile.IsEqual (newPath.startTile)) {
							segments.Add (newPath);
							rights.RemoveAt (i);
							isNewPathConnected = true;
							break;
						}
					}
					if (!isNewPathConnected) {
						for (int i = 0; i < lefts.Count; i++) {
							newPath = lefts [i];
							if (currentPath.endTile.IsEqual (newPath.startTile.Translate (1, -1))) {
								segments.Add (newPath);
								lefts.RemoveAt (i);
								isNewPathConnected = true;
								break;
							}
						}
					}
				}
				break;
				
			case TilePath.Direction.UP:
				// For UP segments, a LEFT segment starting at this end is preferred, and a RIGHT
				// segment matched via Translate(-1, 1) is the fallback.
				if (previousPath.direction != TilePath.Direction.LEFT || !currentPath.endTile.IsEqual(previousPath.startTile)) {
					for (int i = 0; i < lefts.Count; i++) {
						newPath = lefts [i];
						if (currentPath.endTile.IsEqual (newPath.startTile)) {
							segments.Add (newPath);
							lefts.RemoveAt (i);
							isNewPathConnected = true;
							break;
						}
					}
					if (!isNewPathConnected) {
						for (int i = 0; i < rights.Count; i++) {
							newPath = rights [i];
							if (currentPath.endTile.IsEqual (newPath.startTile.Translate (-1, 1))) {
								segments.Add (newPath);
								rights.RemoveAt (i);
								isNewPathConnected = true;
								break;
							}
						}
					}
				}
				break;
				
			case TilePath.Direction.RIGHT:
			{
				// For RIGHT segments, an UP segment is preferred, and a DOWN segment matched via
				// Translate(-1, -1) is the fallback.
				if (previousPath.direction != TilePath.Direction.UP || !currentPath.endTile.IsEqual(previousPath.startTile)) {
					for (int i = 0; i < ups.Count; i++) {
						newPath = ups [i];
						if (currentPath.endTile.IsEqual (newPath.startTile)) {
							segments.Add (newPath);
							ups.RemoveAt (i);
							isNewPathConnected = true;
							break;
						}
					}
					if (!isNewPathConnected) {
						for (int i = 0; i < downs.Count; i++) {
							newPath = downs [i];
							if (currentPath.endTile.IsEqual (newPath.startTile.Translate (-1, -1))) {
								segments.Add (newPath);
								downs.RemoveAt (i);
								isNewPathConnected = true;
								break;
							}
						}
					}
				}
				break;
			}
			case TilePath.Direction.LEFT:
				// For LEFT segments, a DOWN segment is preferred, and an UP segment matched via
				// Translate(1, 1) is the fallback.
				if (previousPath.direction != TilePath.Direction.DOWN || !currentPath.endTile.IsEqual(previousPath.startTile)) {
					for (int i = 0; i < downs.Count; i++) {
						newPath = downs [i];
						if (currentPath.endTile.IsEqual (newPath.startTile)) {
							segments.Add (newPath);
							downs.RemoveAt (i);
							isNewPathConnected = true;
							break;
						}
					}
					if (!isNewPathConnected) {
						for (int i = 0; i < ups.Count; i++) {
							newPath = ups [i];
							if (currentPath.endTile.IsEqual (newPath.startTile.Translate (1, 1))) {
								segments.Add (newPath);
								ups.RemoveAt (i);
								isNewPathConnected = true;
								break;
							}
						}
					}
				}
				break;
			}
			// newPath is kept from the search only when a link was found, since the loops set it
			// on every candidate tried.
			if (isNewPathConnected) {
				currentPath = newPath;
			} else {
				// New chains are taken from the lists in a fixed order: downs, rights, ups, lefts.
				// The chain's first segment also becomes the new previousPath.
				currentPath = null;
				if (downs.Count > 0) {
					currentPath = downs [0];
					previousPath = downs[0];
					downs.RemoveAt (0);
					segments.Add (currentPath);
				} else if (rights.Count > 0) {
					currentPath = rights [0];
					previousPath = rights[0];
					rights.RemoveAt (0);
					segments.Add (currentPath);
				} else if (ups.Count > 0) {
					currentPath = ups [0];
					previousPath = ups[0];
					ups.RemoveAt (0);
					segments.Add (currentPath);
				} else if (lefts.Count > 0) {
					currentPath = lefts [0];
					previousPath = lefts[0];
					lefts.RemoveAt (0);
					segments.Add (currentPath);
				}
				// currentPath stays null only when every list is empty, and then the loop ends
				// without using it.
				if (currentPath != null) 
					currentPath.isFirst = true;
			}
		}
	}

	public void Print () {
	}

}
