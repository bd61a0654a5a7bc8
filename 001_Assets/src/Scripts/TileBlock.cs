/*
 * Keeps a set of tile rectangles, rebuilds the boundary path that their overlaps form, and from
 * that path works out the rectangles it encloses, so that CanDropSoldier can refuse tiles inside
 * them. Every rebuild follows the same order: find each rect's segments, intersect rects pairwise,
 * feed every rect's intersect segments into the path, then Refine, FindCoveredTiles, Arrange and
 * RemoveUnusedSegments. The path and coveredRects are shared state that each rebuild clears first.
 * Most entry points do this work on a UnityThreadHelper worker thread and dispatch the
 * ObjectManager updates back to the main thread; RemoveWalls runs entirely on the caller's thread.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tile block class.
/// </summary>
public class TileBlock
{
		/// <summary>
		/// The tiles of the tile block.
		/// </summary>
		public List<TileRect> tiles;
		
		/// <summary>
		/// The rects that has been already covered by the path.
		/// </summary>
		public List<TileRect> coveredRects;
		
		/// <summary>
		/// The path of the tile block.
		/// </summary>
		public TilePath path;
		
		private TileRect changedRect;
		/// <summary>
		/// Set by FindCoveredTiles when a row inside the path has no closing up segment; cleared by
		/// Clear and by RecalculatePath once the covered search has run.
		/// </summary>
		private bool shouldCalculateAgain;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TileBlock"/> class.
		/// </summary>
		public TileBlock ()
		{
				tiles = new List<TileRect> ();
				coveredRects = new List<TileRect> ();
				path = new TilePath ();
				// Unlike this constructor, the list constructor leaves shouldCalculateAgain at its
				// default of false.
				shouldCalculateAgain = false;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TileBlock"/> class.
		/// </summary>
		/// <param name='tileRects'>
		/// The tiles of the tile block.
		/// </param>
		public TileBlock (List<TileRect> tileRects)
		{
				// Stores the caller's list itself, so later Add, Remove and Clear calls also
				// change that list.
				tiles = tileRects;
				coveredRects = new List<TileRect> ();
				path = new TilePath ();
		}

		/// <summary>
		/// Clear the contents of the tile block.
		/// </summary>
		public void Clear ()
		{
				tiles.Clear ();
				coveredRects.Clear ();
				// The path gets a new TilePath instead of being emptied in place.
				path = new TilePath ();
				shouldCalculateAgain = false;
				changedRect = new TileRect ();
		}

		/// <summary>
		/// Adds a tile.
		/// </summary>
		/// <param name='tile'>
		/// The tile.
		/// </param>
		public void Add (TileRect tile)
		{
				tiles.Add (tile);
		}
		
		public void Print ()
		{
				
		}
		
		/// <summary>
		/// Returns true as soon as any rect in the list contains the tile; an empty list gives
		/// false.
		/// </summary>
		private bool Contains (List<TileRect> surroundTileList, Tile tile)
		{
				int count = surroundTileList.Count;
				for (int i = 0; i < count; i++) {
						if (surroundTileList [i].Contains (tile)) {
								return true;
						}
				}
				return false;
		}
		
		/// <summary>
		/// Calculates the path.
		/// </summary>
		public void CalculatePath ()
		{
				// Lowered on the calling thread before the worker starts and raised again only
				// through the dispatcher, so the main thread sees false for the whole calculation.
				ObjectManager.Instance.calculatedBlockPaths = false;
				UnityThreadHelper.CreateThread (delegate {
						path.Clear ();
						coveredRects.Clear ();
			
						int tCount = tiles.Count;
						for (int i = 0; i < tCount; i++) {
								// Segments must exist on every tile before any pair is
								// intersected.
								tiles [i].FindSegments ();
						}
			
						FindIntersectSegments ();
			
						for (int i = 0; i < tCount; i++) {
								int tIntSegCount = tiles [i].intersectSegments.Count;
								for (int j = 0; j < tIntSegCount; j++) {
										path.AddSegment (tiles [i].intersectSegments [j]);
								}
						}
			
						// Covered rects are found after Refine but before Arrange, so they are
						// built from the refined, not yet arranged, down and up segments.
						path.Refine ();
						FindCoveredTiles ();
						path.Arrange ();
						path.RemoveUnusedSegments ();
						UnityThreadHelper.Dispatcher.Dispatch (delegate {
								ObjectManager.Instance.calculatedBlockPaths = true;
						});
				});
		}
		
		/// <summary>
		/// Recalculates the path.
		/// </summary>
		/// <param name='changedRect'>
		/// Changed rectangle.
		/// </param>
		/// <param name='isNew'>
		/// Is new.
		/// </param>
		/// <param name='isRemoved'>
		/// Is removed.
		/// </param>
		public void RecalculatePath (TileRect changedRect, bool isNew, bool isRemoved, bool shouldRedrawNow = true)
		{
				UnityThreadHelper.CreateThread (delegate {
		
						path.Clear ();
						coveredRects.Clear ();
			
						// An existing rect is first detached: each neighbour forgets it and
						// rebuilds its own intersect segments without it, and the rect's own links
						// and segment groups are emptied before it is intersected again.
						if (!isNew) {
								List<TileRect> changedIntRects = changedRect.intersectRects;
								int changedIntRectCount = changedIntRects.Count;
								for (int i = 0; i < changedIntRectCount; i++) {
										changedIntRects [i].RemoveIntersectRect (changedRect);
								}
								for (int i = 0; i < changedIntRectCount; i++) {
										changedIntRects [i].RefindIntersectSegments ();
								}
								changedRect.intersectRects.Clear ();
			
								changedRect.segmentGroups.Clear ();
						}
			
						changedRect.FindSegments ();
			
						// A removed rect is taken out of tiles and gets no new intersections;
						// otherwise it is intersected in both directions with every other tile it
						// overlaps.
						if (isRemoved) {
								tiles.Remove (changedRect);
						} else {
				
								int tCount = tiles.Count;
								for (int i = 0; i < tCount; i++) {
										if (tiles [i] != changedRect) {
												if (tiles [i].IsIntersectWith (changedRect)) {
														tiles [i].FindIntersectSegments (changedRect, true, false);
														changedRect.FindIntersectSegments (tiles [i], true, false);
												}
										}
								}
						}
			
						int tilesCount = tiles.Count;
						for (int i = 0; i < tilesCount; i++) {
								if (tiles [i] != changedRect) {
										int tIntSegCount = tiles [i].intersectSegments.Count;
										for (int j = 0; j < tIntSegCount; j++) {
												path.AddSegment (tiles [i].intersectSegments [j]);
										}
								}
						}
			
						// The changed rect's own segments are added last and only when it stays in
						// the block.
						if (!isRemoved) {
								int changedRectIntSegCount = changedRect.intersectSegments.Count;
								for (int i = 0; i < changedRectIntSegCount; i++) {
										path.AddSegment (changedRect.intersectSegments [i]);
								}
						}
			
						path.Refine ();
						FindCoveredTiles ();

						// Any request raised by the covered search is dropped here; the path is
						// still arranged and drawn.
						if (shouldCalculateAgain) {
								shouldCalculateAgain = false;
						}
			
						path.Arrange ();
						path.RemoveUnusedSegments ();
						path.Print ();

						// In edit mode the block paths are always highlighted, whatever
						// shouldRedrawNow says.
						if (shouldRedrawNow || Global.isEditMode) {
								UnityThreadHelper.Dispatcher.Dispatch (delegate {
										if (Global.isEditMode) {
												ObjectManager.Instance.HighLightBlockPaths (true, true);
										} else {
												ObjectManager.Instance.HighlightBlock (false);
										}
								});
						}
				});
		}
		
		/// <summary>
		/// Processes the walls in order and synchronously, rebuilding the whole path once per wall,
		/// so the path and coveredRects left at the end reflect all removals.
		/// </summary>
		public void RemoveWalls (List<Wall> objs, bool shouldRedrawNow = true)
		{
				TileRect changedRect;
				List<TileRect> changedIntRects;

				for (int d = 0; d < objs.Count; d++) {
						changedRect = objs [d].rect;
						path.Clear ();
						coveredRects.Clear ();
			
						changedIntRects = changedRect.intersectRects;
						int changedIntRectCount = changedIntRects.Count;
						for (int i = 0; i < changedIntRectCount; i++) {
								changedIntRects [i].RemoveIntersectRect (changedRect);
						}
			
						for (int i = 0; i < changedIntRectCount; i++) {
								changedIntRects [i].RefindIntersectSegments ();
						}
			
						changedRect.intersectRects.Clear ();
						changedRect.segmentGroups.Clear ();

						changedRect.FindSegments ();
			
						tiles.Remove (changedRect);
			
						// changedIntRectCount is reused here to hold the tile count after the
						// removal.
						changedIntRectCount = tiles.Count;
						for (int i = 0; i < changedIntRectCount; i++) {
								if (tiles [i] != changedRect) {
										int tIntSegCount = tiles [i].intersectSegments.Count;
										for (int j = 0; j < tIntSegCount; j++) {
												path.AddSegment (tiles [i].intersectSegments [j]);
										}
								}
						}
			
						path.Refine ();
						FindCoveredTiles ();
						path.Arrange ();
						path.RemoveUnusedSegments ();
						path.Print ();
				}
			
				if (shouldRedrawNow || Global.isEditMode) {
						if (Global.isEditMode) {
								// Because no worker thread is used, the flag is set directly here
								// before the highlight.
								ObjectManager.Instance.calculatedBlockPaths = true;
								ObjectManager.Instance.HighLightBlockPaths (true, true);
						} else {
								ObjectManager.Instance.HighlightBlock (false);
						}
				}
		}
		
		/// <summary>
		/// Adds the new tiles.
		/// </summary>
		/// <param name='objs'>
		/// Objects to add.
		/// </param>
		public void AddNewTiles (List<TileObject> objs, bool shouldRedrawNow = true)
		{
				// Each object's rect is intersected with every other entry in tiles and its
				// segments are appended after theirs; the path is rebuilt once per object and a
				// single redraw is dispatched after the loop.
				UnityThreadHelper.CreateThread (delegate {
						for (int j = 0; j < objs.Count; j++) {
								TileRect changedRect = objs [j].rect;

								path.Clear ();
								coveredRects.Clear ();
				
								changedRect.FindSegments ();
				
								int tilesCount = tiles.Count;
								for (int i = 0; i < tilesCount; i++) {
										if (tiles [i] != changedRect) {
												if (tiles [i].IsIntersectWith (changedRect)) {
														tiles [i].FindIntersectSegments (changedRect, true, false);
														changedRect.FindIntersectSegments (tiles [i], true, false);
												}
										}
								}
				
								tilesCount = tiles.Count;
								for (int i = 0; i < tilesCount; i++) {
										if (tiles [i] != changedRect) {
												int tIntSegCount = tiles [i].intersectSegments.Count;
												for (int k = 0; k < tIntSegCount; k++) {
														path.AddSegment (tiles [i].intersectSegments [k]);
												}
										}
								}
						
								int changedRectIntSegCount = changedRect.intersectSegments.Count;
								for (int i = 0; i < changedRectIntSegCount; i++) {
										path.AddSegment (changedRect.intersectSegments [i]);
								}
						
								path.Refine ();
								FindCoveredTiles ();
						
								path.Arrange ();
								path.RemoveUnusedSegments ();
						}
						if (shouldRedrawNow || Global.isEditMode) {
								UnityThreadHelper.Dispatcher.Dispatch (delegate {
										if (Global.isEditMode) {
												ObjectManager.Instance.HighLightBlockPaths (true, true);
										} else {
												ObjectManager.Instance.HighlightBlock (false);
										}
								});
						}
				});
		}
		
		/// <summary>
		/// Like RecalculatePath for existing rects, but for a batch of walls whose rect is
		/// refreshed by FindRect first; it always dispatches a redraw.
		/// </summary>
		public void RecalculatePathWallRow (List<Wall> walls)
		{
				UnityThreadHelper.CreateThread (delegate {
						for (int j = 0; j < walls.Count; j++) {
								// FindRect runs before the rect is read, so the detach and
								// re-intersect steps use the wall's current rect.
								walls [j].FindRect ();
								TileRect changedRect = walls [j].rect;

								path.Clear ();
								coveredRects.Clear ();
				
								List<TileRect> changedIntRects = changedRect.intersectRects;
								int changedIntRectCount = changedIntRects.Count;
								for (int i = 0; i < changedIntRectCount; i++) {
										changedIntRects [i].RemoveIntersectRect (changedRect);
								}
								for (int i = 0; i < changedIntRectCount; i++) {
										changedIntRects [i].RefindIntersectSegments ();
								}
								changedRect.intersectRects.Clear ();
				
								changedRect.segmentGroups.Clear ();
				
								changedRect.FindSegments ();
				
								int tCount = tiles.Count;
								for (int i = 0; i < tCount; i++) {
										if (tiles [i] != changedRect) {
												if (tiles [i].IsIntersectWith (changedRect)) {
														tiles [i].FindIntersectSegments (changedRect, true, false);
														changedRect.FindIntersectSegments (tiles [i], true, false);
												}
										}
								}
				
								int tilesCount = tiles.Count;
								for (int i = 0; i < tilesCount; i++) {
										if (tiles [i] != changedRect) {
												int tIntSegCount = tiles [i].intersectSegments.Count;
												for (int k = 0; k < tIntSegCount; k++) {
														path.AddSegment (tiles [i].intersectSegments [k]);
												}
										}
								}
						
								int changedRectIntSegCount = changedRect.intersectSegments.Count;
								for (int i = 0; i < changedRectIntSegCount; i++) {
										path.AddSegment (changedRect.intersectSegments [i]);
								}
						
								path.Refine ();
								FindCoveredTiles ();
						
								path.Arrange ();
								path.RemoveUnusedSegments ();
								path.Print ();
						}
						UnityThreadHelper.Dispatcher.Dispatch (delegate {
								if (Global.isEditMode) {
										ObjectManager.Instance.HighLightBlockPaths (true, true);
								} else {
										ObjectManager.Instance.HighlightBlock (false);
								}
						});
				});
		}
		
		/// <summary>
		/// Visits each unordered pair once (i &lt; j) and records the intersection on both rects;
		/// for 4 tiles that is 6 pairs.
		/// </summary>
		private void FindIntersectSegments ()
		{
				int tCount = tiles.Count;
				for (int i = 0; i < tCount - 1; i++) {
						for (int j = i + 1; j < tCount; j++) {
								if (tiles [i].IsIntersectWith (tiles [j])) {
										tiles [i].FindIntersectSegments (tiles [j], true);
										tiles [j].FindIntersectSegments (tiles [i], true);
								}
						}
				}
		}
		
		/// <summary>
		/// For every row a down segment spans, makes a one-row rect from the down's x to the
		/// nearest up segment on its right, and merges consecutive rows into one rect while
		/// CanMergeDown allows.
		/// </summary>
		private void FindCoveredTiles ()
		{
				// The running rect is not reset between down segments, so rows of one down can
				// merge with the last rows of the previous one.
				TileRect coveredRect = null;
				TileRect newRect;
				int downsCount = path.downs.Count;
				for (int i = 0; i < downsCount; i++) {
						PathSegment d = path.downs [i];
						// Rows run inclusively from startTile.yPos to endTile.yPos; a down from
						// row 3 to row 5 gives rows 3, 4 and 5.
						for (int k = d.startTile.yPos; k <= d.endTile.yPos; k++) {
								int closest = FindClosestUpXPos (path.ups, d.startTile.xPos, k);
								// With no up segment to the right, the search stops at once:
								// coveredRects keeps only the rects already flushed and the
								// running rect is discarded.
								if (closest == 1000) {
										shouldCalculateAgain = true;
										return;
								}
								newRect = new TileRect (new Tile (d.startTile.xPos, k), new Tile (closest, k));
								newRect.SelfCorrect ();
								if (coveredRect == null) {
										coveredRect = newRect;
								} else {
										// If the new row cannot merge, the running rect is stored
										// and the new row starts the next one.
										if (newRect.CanMergeDown (coveredRect)) {
												coveredRect = coveredRect.MergeDown (newRect);
												coveredRect.SelfCorrect ();
										} else {
												coveredRects.Add (coveredRect);
												coveredRect = newRect;
										}
								}
						}
				}
				// Flushes the last running rect; with no down segments nothing is added.
				if (coveredRect != null) {
						coveredRects.Add (coveredRect);
				}
		}
		
		/// <summary>
		/// Returns false only for tiles inside a covered rect, so with an empty coveredRects every
		/// tile is allowed.
		/// </summary>
		public bool CanDropSoldier (Tile tile)
		{
				TileRect tr = null;
				int coveredRectsCount = coveredRects.Count;

				for (int i = 0; i < coveredRectsCount; i++) {
						tr = coveredRects [i];
						if (tr.Contains (tile)) {
								return false;
						}
				}
				return true;
		}
		
		/// <summary>
		/// Among up segments whose row span (startTile.yPos down to endTile.yPos) includes yPos,
		/// picks the smallest startTile.xPos strictly right of xPos; for xPos 2 and ups at x 7 and
		/// 5 it returns 5.
		/// </summary>
		private int FindClosestUpXPos (List<PathSegment> ups, int xPos, int yPos)
		{
				// 1000 is the result when no up segment matches, and FindCoveredTiles checks for
				// exactly that value.
				int closest = 1000;
				int upsCount = ups.Count;
				for (int i = 0; i < upsCount; i++) {
						PathSegment u = ups [i];
						if (u.startTile.yPos >= yPos) {
								if (u.endTile.yPos <= yPos) {
										if (u.startTile.xPos < closest) {
												if (xPos < u.startTile.xPos) {
														closest = u.startTile.xPos;
												}
										}
								}
						}
				}
				return closest;
		}
}
