/*
 * Models a rectangular block of tiles between an inclusive start and end corner, together with a
 * ring of directed path segments around it. FindSegments builds four perimeter segments, and
 * intersectSegments starts as a copy of them. FindIntersectSegments then cuts those pieces against
 * each neighbouring rect's segments, and records the neighbour in intersectRects with its
 * SegmentGroup at the same index in segmentGroups. RemoveIntersectRect returns a group's segments
 * and re-merges them by direction. Other helpers shift the block by its own size inside a 0..90
 * index range, test adjacency, overlap and placement on a Floor, and join two aligned neighbours
 * into one rect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TileRect
{
    /// <summary>
    /// Minimum corner; Contains, the size formulas and the loops assume startTile is not past
    /// endTile on either axis.
    /// </summary>
    public Tile startTile;
    public Tile endTile;
    public List<PathSegment> segments;
    /// <summary>
    /// Perimeter pieces still left after cutting against the rects in intersectRects; FindSegments
    /// resets it to the four full sides.
    /// </summary>
    public List<PathSegment> intersectSegments;
    /// <summary>
    /// Parallel to segmentGroups: index i of each list belongs to the same neighbour, so both lists
    /// must always be added to and removed from together.
    /// </summary>
    public List<TileRect> intersectRects;
    public List<SegmentGroup> segmentGroups;

    /// <summary>
    /// Leaves all lists empty without calling FindSegments, so this rect has no segments until Copy
    /// or FindSegments runs.
    /// </summary>
    public TileRect()
    {
        startTile = new Tile();
        endTile = new Tile();

        segments = new List<PathSegment>();
        intersectSegments = new List<PathSegment>();
        intersectRects = new List<TileRect>();
        segmentGroups = new List<SegmentGroup>();
    }

    public TileRect(Tile aStartTile, Tile aEndTile)
    {
        startTile = aStartTile;
        endTile = aEndTile;

        segments = new List<PathSegment>();
        intersectSegments = new List<PathSegment>();
        intersectRects = new List<TileRect>();
        segmentGroups = new List<SegmentGroup>();

        FindSegments();
    }

    public TileRect Clone()
    {
        return new TileRect(startTile.Clone(), endTile.Clone());
    }

    /// <summary>
    /// Overwrites the existing tiles in place and rebuilds the segments; intersectRects and
    /// segmentGroups are left as they were.
    /// </summary>
    public void Copy(Tile aStartTile, Tile aEndTile)
    {
        startTile.Copy(aStartTile);
        endTile.Copy(aEndTile);

        FindSegments();
    }

    /// <summary>
    /// The other rect counts as adjacent if it shares this rect's start x and its start y is
    /// exactly one height away, or shares start y and is one width away. For example, (2,3)-(4,5)
    /// is next to a rect starting at (2,6) because |3-6| = 3 = height.
    /// </summary>
    public bool IsNextTo(TileRect another)
    {
        if ((startTile.xPos == another.startTile.xPos && Mathf.Abs(startTile.yPos - another.startTile.yPos) == endTile.yPos - startTile.yPos + 1) ||
            (startTile.yPos == another.startTile.yPos && Mathf.Abs(startTile.xPos - another.startTile.xPos) == endTile.xPos - startTile.xPos + 1))
        {
            return true;
        }
        return false;
    }

    public bool CanBePlaced(Floor floor)
    {
        // row walks x and col walks y; the scan stops at the first tile the floor reports as
        // outside the map.
        for (int row = startTile.xPos; row <= endTile.xPos; row++)
        {
            for (int col = startTile.yPos; col <= endTile.yPos; col++)
            {
                if (floor.IsTileInMap(row, col) == false)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Returns eight rects of the same size, in the order down, up, right, left, then the four
    /// diagonals. An entry is null wherever the move would push the start tile out of range.
    /// </summary>
    public List<TileRect> GetSurroundRects()
    {
        List<TileRect> rects = new List<TileRect>();
        int size = endTile.yPos - startTile.yPos + 1;
        int width = endTile.xPos - startTile.xPos + 1;
        rects.Add(Down());
        rects.Add(Up());
        rects.Add(Right());
        rects.Add(Left());
        rects.Add(Translate(-width, -size));
        rects.Add(Translate(width, -size));
        rects.Add(Translate(-width, size));
        rects.Add(Translate(width, size));
        return rects;
    }

    public TileRect Translate(int numXTiles, int numYTiles)
    {
        // Only the shifted start tile is checked against 0..90.
        if (startTile.xPos + numXTiles < 0 || startTile.xPos + numXTiles > 90 ||
            startTile.yPos + numYTiles < 0 || startTile.yPos + numYTiles > 90)
        {
            return null;
        }

        return new TileRect(startTile.Translate(numXTiles, numYTiles), endTile.Translate(numXTiles, numYTiles));
    }

    public TileRect Up()
    {
        int size = endTile.yPos - startTile.yPos + 1;
        // Up lowers y by the rect's height; the result is null only when the new start y would be
        // negative.
        int newIndex = startTile.yPos - size;
        if (newIndex < 0)
        {
            return null;
        }

        return new TileRect(startTile.Up(size), endTile.Up(size));
    }

    public TileRect Down()
    {
        int size = endTile.yPos - startTile.yPos + 1;
        // Down raises y by the height, so Tile.Down moves toward larger y; only the start y is
        // tested against 90.
        int newIndex = startTile.yPos + size;
        if (newIndex > 90)
        {
            return null;
        }

        return new TileRect(startTile.Down(size), endTile.Down(size));
    }

    public TileRect Left()
    {
        int size = endTile.xPos - startTile.xPos + 1;
        int newIndex = startTile.xPos - size;
        if (newIndex < 0)
        {
            return null;
        }

        return new TileRect(startTile.Left(size), endTile.Left(size));
    }

    public TileRect Right()
    {
        int size = endTile.xPos - startTile.xPos + 1;
        // Right raises x by the width, so Tile.Right moves toward larger x.
        int newIndex = startTile.xPos + size;
        if (newIndex > 90)
        {
            return null;
        }

        return new TileRect(startTile.Right(size), endTile.Right(size));
    }

    /// <summary>
    /// Only the y coordinates are put back in order; x is not swapped.
    /// </summary>
    public void SelfCorrect()
    {
        if (startTile.yPos > endTile.yPos)
        {
            int temp = startTile.yPos;
            startTile.yPos = endTile.yPos;
            endTile.yPos = temp;
        }
    }

    public void Validate()
    {
    }

    /// <summary>
    /// Given Down and Right step toward larger y and x, the rect (2,3)-(4,5) yields DOWN
    /// (2,3)-&gt;(2,5), RIGHT (2,6)-&gt;(4,6), UP (5,5)-&gt;(5,3) and LEFT (4,3)-&gt;(2,3). The
    /// left column and top row lie inside the rect, while the bottom row and right column lie one
    /// tile outside it.
    /// </summary>
    public void FindSegments()
    {
        segments.Clear();
        intersectSegments.Clear();

        segments.Add(new PathSegment(startTile.Clone(), GetBottomTile(), TilePath.Direction.DOWN));
        segments.Add(new PathSegment(GetBottomTile().Down(1), endTile.Down(1), TilePath.Direction.RIGHT));
        segments.Add(new PathSegment(endTile.Right(1), GetTopTile().Right(1), TilePath.Direction.UP));
        segments.Add(new PathSegment(GetTopTile(), startTile.Clone(), TilePath.Direction.LEFT));

        // intersectSegments starts as the uncut perimeter, ready for FindIntersectSegments.
        intersectSegments.AddRange(segments);
    }

    public void RefindIntersectSegments()
    {
        int count = intersectRects.Count;
        for (int i = 0; i < count; i++)
        {
            // isAlreadyInList is true, so each existing SegmentGroup is reused in place and
            // nothing is appended to the parallel lists.
            FindIntersectSegments(intersectRects[i], true, true);
        }
    }

    public void RemoveIntersectRect(TileRect tileRect)
    {
        // TileRect does not override Equals, so the lookup matches by reference, not by
        // coordinates.
        int removeIndex = intersectRects.IndexOf(tileRect);
        if (removeIndex != -1)
        {
            // The pieces held in the neighbour's group become free perimeter again before the
            // entries are removed.
            intersectSegments.AddRange(segmentGroups[removeIndex].segments);
            segmentGroups.RemoveAt(removeIndex);
            intersectRects.RemoveAt(removeIndex);
            MergeIntersectSegments();
        }
    }

    /// <summary>
    /// Segments are bucketed by direction, each bucket is joined by PathSegment.Merge, and the
    /// buckets are re-added in the same DOWN, RIGHT, UP, LEFT order that FindSegments uses. A
    /// segment whose direction matches none of the four cases is not bucketed, so it does not come
    /// back after the Clear.
    /// </summary>
    public void MergeIntersectSegments()
    {
        List<PathSegment> sortSegmentsDown = new List<PathSegment>();
        List<PathSegment> sortSegmentsUp = new List<PathSegment>();
        List<PathSegment> sortSegmentsRight = new List<PathSegment>();
        List<PathSegment> sortSegmentsLeft = new List<PathSegment>();
        int segmentNumber = intersectSegments.Count;
        for (int j = 0; j < segmentNumber; j++)
        {
            switch (intersectSegments[j].direction)
            {
                case TilePath.Direction.DOWN:
                    sortSegmentsDown.Add(intersectSegments[j]);
                    break;
                case TilePath.Direction.UP:
                    sortSegmentsUp.Add(intersectSegments[j]);
                    break;
                case TilePath.Direction.LEFT:
                    sortSegmentsLeft.Add(intersectSegments[j]);
                    break;
                case TilePath.Direction.RIGHT:
                    sortSegmentsRight.Add(intersectSegments[j]);
                    break;
            }

        }

        intersectSegments.Clear();

        PathSegment.Merge(TilePath.Direction.DOWN, ref sortSegmentsDown);
        PathSegment.Merge(TilePath.Direction.RIGHT, ref sortSegmentsRight);
        PathSegment.Merge(TilePath.Direction.UP, ref sortSegmentsUp);
        PathSegment.Merge(TilePath.Direction.LEFT, ref sortSegmentsLeft);

        intersectSegments.AddRange(sortSegmentsDown);
        intersectSegments.AddRange(sortSegmentsRight);
        intersectSegments.AddRange(sortSegmentsUp);
        intersectSegments.AddRange(sortSegmentsLeft);

        sortSegmentsDown.Clear();
        sortSegmentsUp.Clear();
        sortSegmentsRight.Clear();
        sortSegmentsLeft.Clear();
    }

    /// <summary>
    /// Vertical segments get the rect's width and horizontal ones its height; for (2,3)-(5,4), DOWN
    /// gives 4 and LEFT gives 2.
    /// </summary>
    public int GetThickness(PathSegment segment)
    {
        switch (segment.direction)
        {
            case TilePath.Direction.UP:
            case TilePath.Direction.DOWN:
                return endTile.xPos - startTile.xPos + 1;
            default:
                return endTile.yPos - startTile.yPos + 1;
        }
    }

    public void FindIntersectSegments(TileRect another, bool isIntersect, bool isAlreadyInList = false)
    {
        // An existing group is reused only when the caller says the rect is already listed and it
        // is found. Otherwise a new group is used, and in the listed-but-missing case nothing is
        // registered afterwards.
        SegmentGroup segGroup = null;
        if (isAlreadyInList == true)
        {
            int index = intersectRects.IndexOf(another);
            if (index != -1)
            {
                segGroup = segmentGroups[index];
            }
        }

        if (segGroup == null)
        {
            segGroup = new SegmentGroup();
        }

        List<PathSegment> resultSegments = new List<PathSegment>();
        PathSegment seg;
        PathSegment anotherSeg;
        int anotherSegCount;
        bool isChanged = true;
        bool isIntersected = false; // Flag used to check this rect is touch another or not.
        // Whenever a piece is split, it is replaced at its own index by the pieces Intersect
        // returned, and the scan restarts from the first piece. The loop ends only once every
        // piece comes back from Intersect against every segment of another as exactly itself.
        while (isChanged == true)
        {
            isChanged = false;
            int segCount = intersectSegments.Count;
            for (int i = 0; i < segCount; i++)
            {
                bool isBreak = false;
                seg = intersectSegments[i];
                anotherSegCount = another.segments.Count;
                for (int j = 0; j < anotherSegCount; j++)
                {
                    anotherSeg = another.segments[j];
                    resultSegments.Clear();
                    resultSegments.AddRange(seg.Intersect(anotherSeg, another.GetThickness(anotherSeg), ref segGroup));
                    // Any result other than the one unchanged segment counts as a cut; an empty
                    // result simply deletes the piece.
                    if (resultSegments.Count != 1 || resultSegments[0].IsEqual(seg) == false)
                    {
                        isIntersected = true;
                        isBreak = true;
                        break;
                    }
                }

                if (isBreak == true)
                {
                    intersectSegments.RemoveAt(i);
                    intersectSegments.InsertRange(i, resultSegments);
                    isChanged = true;
                    break;
                }
            }
        }

        // isIntersect lets the caller register the neighbour even when no piece was cut.
        if (isIntersected == true || isIntersect == true)
        {
            if (isAlreadyInList == false)
            {
                intersectRects.Add(another);
                segmentGroups.Add(segGroup);
            }
        }

        resultSegments.Clear();
        resultSegments = null;
    }

    /// <summary>
    /// Corner with the largest x and smallest y, where the LEFT segment starts.
    /// </summary>
    public Tile GetTopTile()
    {
        return new Tile(endTile.xPos, startTile.yPos);
    }

    /// <summary>
    /// Corner with the smallest x and largest y, where the DOWN segment ends.
    /// </summary>
    public Tile GetBottomTile()
    {
        return new Tile(startTile.xPos, endTile.yPos);
    }

    public bool CanMerge(TileRect other)
    {
        return CanMergeDown(other) || CanMergeRight(other);
    }

    public bool CanMergeDown(TileRect other)
    {
        // Both rects must span the same x range, and one must end exactly one row before the other
        // starts.
        if (startTile.xPos == other.startTile.xPos && endTile.xPos == other.endTile.xPos &&
            (endTile.yPos == other.startTile.yPos - 1 || other.endTile.yPos == startTile.yPos - 1))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The rect with the smaller start y supplies the start, and the other supplies the end.
    /// </summary>
    public TileRect MergeDown(TileRect other)
    {
        if (startTile.yPos < other.startTile.yPos)
        {
            return new TileRect(startTile.Clone(), other.endTile.Clone());
        }

        return new TileRect(other.startTile.Clone(), endTile.Clone());
    }

    public bool CanMergeRight(TileRect other)
    {
        if (startTile.yPos == other.startTile.yPos && endTile.yPos == other.endTile.yPos &&
            (endTile.xPos == other.startTile.xPos - 1 || other.endTile.xPos == startTile.xPos - 1))
        {
            return true;
        }

        return false;
    }

    public TileRect MergeRight(TileRect other)
    {
        // Assumes this rect is the left one; Merge chooses the order before calling it.
        return new TileRect(startTile.Clone(), other.endTile.Clone());
    }

    /// <summary>
    /// The right merge is tried before the down merge, and null is returned when neither fits. For
    /// example, (0,0)-(1,2) and (2,0)-(3,2) share y 0..2 with end x 1 = 2 - 1, giving (0,0)-(3,2).
    /// </summary>
    public TileRect Merge(TileRect other)
    {
        if (CanMergeRight(other) == true)
        {
            if (startTile.xPos < other.startTile.xPos)
            {
                return MergeRight(other);
            }

            return other.MergeRight(this);
        }
        else if (CanMergeDown(other) == true)
        {
            if (startTile.yPos < other.startTile.yPos)
            {
                return MergeDown(other);
            }
            return other.MergeDown(this);
        }

        return null;
    }

    public bool IsEqual(TileRect another)
    {
        return startTile.IsEqual(another.startTile) && endTile.IsEqual(another.endTile);
    }

    /// <summary>
    /// Bounds are inclusive on both ends of each axis.
    /// </summary>
    public bool Contains(Tile tile)
    {
        if (tile.xPos < startTile.xPos || tile.xPos > endTile.xPos ||
            tile.yPos < startTile.yPos || tile.yPos > endTile.yPos)
        {
            return false;
        }

        return true;
    }

    public bool IsIntersectWith(TileRect other)
    {
        // This condition included meaning even the two rects are touched.
        if (startTile.xPos <= other.endTile.xPos + 1 && endTile.xPos >= other.startTile.xPos - 1 && startTile.yPos <= other.endTile.yPos + 1 && endTile.yPos >= other.startTile.yPos - 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// It is declared without override, so only calls made through a TileRect-typed reference reach
    /// it.
    /// </summary>
    public string ToString()
    {
        return startTile.ToString() + "-" + endTile.ToString();
    }

    public void Print()
    {
    }
}
