/*
 * Schedules grid path searches for units across a small pool of worker threads and keeps the grids
 * those threads search in step with building placement. Init builds one FloorMap per finder, and
 * InitFloorMapWall adds a wall-aware map. maps[0] is the master copy that PrepareMap clones into
 * the others before a search round. GetPath either answers from the cache filled by RememberPath
 * or queues a PathRequest. DoProcess hands queued requests to idle PathFinderProcess instances and
 * starts their threads, and FinderEndTask frees a slot and dispatches again. UpdateFloorMap,
 * TargetDestroy and the ReUpdate methods write building footprints into every finder map, the wall
 * map and the static TileMap, converting coordinates through two pairs of offset helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DijkstraFinder : MonoBehaviour
{

    /// <summary>
    /// Destinations passed to every finder in PrepareData. TargetDestroy removes destroyed entries,
    /// and PreCheckExistPreferTarget scans the list for building types 0, 1 and 2.
    /// </summary>
    public List<TileNode> targets = new List<TileNode>() ;
    /// <summary>
    /// Shared by every request whose unit reports IsWallBlock, whichever finder runs it;
    /// IsPathCorrect also tests against it. It is null until InitFloorMapWall runs.
    /// </summary>
    public FloorMap floorMapWithWall;

    private Floor floor;

    /// <summary>
    /// Subtracted from floor tile indices to get finder-map indices, as done by PathXPos and
    /// PathYPos.
    /// </summary>
    private int START_TILE_X_INDEX;
    private int START_TILE_Y_INDEX;

    /// <summary>
    /// Subtracted from floor tile indices to get TileMap indices, as done by InMapXPos and
    /// InMapYPos.
    /// </summary>
    private int START_X_POS_INDEX;
    private int START_Y_POS_INDEX;

    /// <summary>
    /// Pending searches in arrival order. DoProcess always dispatches index 0 first and prunes
    /// stale entries during its throttled check.
    /// </summary>
    private List<PathRequest> processQueue = new List<PathRequest>();
    /// <summary>
    /// Cache of finished paths that LoadOldPath tries to reuse. TargetDestroy and
    /// RemoveObsoletePath prune it.
    /// </summary>
    private List<CurrentPath> existPaths = new List<CurrentPath>();

    private PathRequest pathRequest;
    /// <summary>
    /// Re-entrancy guard for DoProcess, cleared before each recursive dispatch and again on exit.
    /// </summary>
    private bool isProcessing = false;   

    private bool isFightScreen = false;
    /// <summary>
    /// Pool size; Init lowers it to 3 off the fight screen. It sizes maps, finders and
    /// pathFindThreads alike.
    /// </summary>
    private int maxCurrentProcess = 5;
    private UnityThreading.ActionThread[] pathFindThreads;

    private int numWallsInBlock = 0;

    /// <summary>
    /// Finders started by DoProcess that have not yet reported back through FinderEndTask; never
    /// allowed above maxCurrentProcess.
    /// </summary>
    private int numCurrentProcess = 0;

    private FloorMap[] maps;
    private PathFinderProcess[] finders;
    /// <summary>
    /// Loop counters kept as fields. DoProcess scans the queue with tmpVar and calls LoadOldPath,
    /// which loops with iVar, so the two must stay separate.
    /// </summary>
    private int tmpVar;
    private int iVar;
    private int finderIndex;

    private int numNodeInTargets = 0;
    /// <summary>
    /// One flag per building type 0, 1 and 2, set to 1 when targets holds at least one building of
    /// that type.
    /// </summary>
    private int[] listExistTarget=new int[3];

    public void Init(Floor aFloor)
    {
        floor = aFloor;
        // The finder grid is 40 tiles per side plus the drop area on both sides; rows and columns
        // use the same size.
        int aMapSize = 40 + Floor.DROP_EXTEND_AREA * 2;
        
        int finderMapSize = aMapSize;
        isFightScreen = Director.Instance.IsFightScreen();
        if (!isFightScreen)
        {
            maxCurrentProcess = 3; // Home screen does not need much power cpu
        }

        maps = new FloorMap[maxCurrentProcess];
        pathFindThreads = new UnityThreading.ActionThread[maxCurrentProcess];

        maps[0] = new FloorMap(aMapSize, finderMapSize);


		finders = new PathFinderProcess[maxCurrentProcess]; 
		finders[0] = new PathFinderProcess(this, floor, aMapSize, finderMapSize, 0);

		
        // Threads are created with false and not run here; DoProcess calls Start on a finder's
        // thread each time that finder accepts a request.
        pathFindThreads[0] = UnityThreadHelper.CreateThread(() =>
            {
			finders[0].FindPathToTarget();
		}, false);

        for (int i = 1; i < maxCurrentProcess; i++)
        {
            maps[i] = new FloorMap(aMapSize, finderMapSize);
            finders[i] = new PathFinderProcess(this, floor, maps[0].GetNumRows(), maps[0].GetNumCols(), i);
        }

        // The thread indices below are fixed, so they must match maxCurrentProcess: 5 threads on
        // the fight screen and 3 elsewhere. Changing either count means editing both places.
        if (isFightScreen)
        {
            pathFindThreads[1] = UnityThreadHelper.CreateThread(() =>
            {
                finders[1].FindPathToTarget();
            }, false);

            pathFindThreads[2] = UnityThreadHelper.CreateThread(() =>
                {
                    finders[2].FindPathToTarget();                    
                }, false);

            pathFindThreads[3] = UnityThreadHelper.CreateThread(() =>
                {
                    finders[3].FindPathToTarget();                    
                }, false);

            pathFindThreads[4] = UnityThreadHelper.CreateThread(() =>
                {
                    finders[4].FindPathToTarget();
                }, false);

        }
        else
        {
            pathFindThreads[1] = UnityThreadHelper.CreateThread(() =>
                {
                    finders[1].FindPathToTarget();                    
                }, false);

            pathFindThreads[2] = UnityThreadHelper.CreateThread(() =>
                {
                    finders[2].FindPathToTarget();
                }, false);
        }

        numCurrentProcess = 0;


        START_TILE_X_INDEX = floor.GetXFightScreenOffset();
        START_TILE_Y_INDEX = floor.GetYFightScreenOffset();


        START_X_POS_INDEX = floor.GetXTileOffset();
        START_Y_POS_INDEX = floor.GetYTileOffset();

        // Only the master map is filled from the floor here; PrepareMap copies it into the other
        // finder maps before searching.
        floor.CloneToFloorMap(maps[0]);

        StopCoroutine("QueueForSearch");
    }

    /// <summary>
    /// Needs Init to have run first, because it reads the master map's dimensions and the floor set
    /// there.
    /// </summary>
    public void InitFloorMapWall()
    {
        floorMapWithWall = new FloorMap(maps[0].GetNumRows(), maps[0].GetNumCols());
        floor.CloneToFloorMap(floorMapWithWall);
    }

    public FloorMap GetBaseMap()
    {
        return maps[0];
    }

    /// <summary>
    /// Drops pending requests, then for each live thread asks its finder to stop before aborting
    /// the thread. Cached paths and numCurrentProcess are left as they are.
    /// </summary>
    public void StopThread()
    {
        processQueue.Clear();

        for (int i = 0; i < maxCurrentProcess; i++)
        {
            if(pathFindThreads[i] != null && pathFindThreads[i].IsAlive)
            {
                finders[i].StopWork();
                pathFindThreads[i].Abort();
            }
        }                
    }

    public void SetWallConnect(int numWalls)
    {
        this.numWallsInBlock = numWalls;
    }

    /// <summary>
    /// Runs map cloning and then the target-type scan on a helper thread, in that order, so that
    /// searches see fresh maps and current preference flags.
    /// </summary>
    public void BeforeSearch()
    {
        UnityThreadHelper.CreateThread(() =>
        {
            PrepareMap();
            PreCheckExistPreferTarget();
        });
    }

    /// <summary>
    /// Copies the master map into every other finder map; index 0 is skipped because it is the
    /// source.
    /// </summary>
    private void PrepareMap()
    {
        for(int i = 1;i < maxCurrentProcess; i++)
        {
            maps[i].Clone(maps[0]);
        }
    }

    /// <summary>
    /// Rebuilds the per-type presence flags and caches targets.Count in numNodeInTargets, which
    /// ReUpdateWalls later iterates.
    /// </summary>
    public void PreCheckExistPreferTarget()
    {
        Array.Clear(listExistTarget,0,listExistTarget.Length);
        int numCountExistBuilding = 0;
        numNodeInTargets = targets.Count;
        for(int i = 0;i < numNodeInTargets; i++){
            // Each target can set at most one flag. Once a type's flag is set, later targets of
            // that type fall through every branch without effect.
            if(listExistTarget[0] == 0 && targets[i].buildingType == 0)
            {
                listExistTarget[0] = 1;
                numCountExistBuilding++;
            }
            else if( listExistTarget[1] == 0 && targets[i].buildingType == 1)
            {
                listExistTarget[1] = 1;
                numCountExistBuilding++;
            }
            else if( listExistTarget[2] == 0 && targets[i].buildingType == 2)
            {
                listExistTarget[2] = 1;
                numCountExistBuilding++;
            }

            // Stops the scan as soon as all three types have been found.
            if(numCountExistBuilding == listExistTarget.Length)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Returns -1 for "no preference" or when the asked-for type has no target. For example, with
    /// flags {1,0,1} a request for 1 returns -1 and a request for 2 returns 2. Values other than
    /// -1, 0, 1 and 2 pass through unchanged.
    /// </summary>
    public int SetPreferredTarget(int preferredBuilding)
    {
        return preferredBuilding == -1 ||
            ( listExistTarget[0] == 0 && preferredBuilding == 0 ) ||
            ( listExistTarget[1] == 0 && preferredBuilding == 1 ) ||
            ( listExistTarget[2] == 0 && preferredBuilding == 2) ? -1 : preferredBuilding;            
    }

    /// <summary>
    /// Adds a finished path to the cache without checking for duplicates.
    /// </summary>
    public void RememberPath(int unitType, Vector3 startPos, Vector3 endPos,Vector3 attackPos, List<Vector3> movePath, List<Vector3> jumpPath, bool isWallOnWay, bool isWallEffect, int pBuilding, TileObject buildingScript)
    {
        existPaths.Add(new CurrentPath(unitType, startPos, endPos, attackPos, movePath, jumpPath, isWallOnWay, isWallEffect, pBuilding, buildingScript));
    }

    /// <summary>
    /// Callback when a finder finishes. It frees one slot and then tries to dispatch more queued
    /// work, immediately on the fight screen and on the next frame elsewhere.
    /// </summary>
    public void FinderEndTask(int finderIndex)
    {
        // Guards against the counter going negative if a finder reports after StopThread or more
        // times than it was started.
        if ( numCurrentProcess > 0 )
        {
            numCurrentProcess--;
            if ( isFightScreen )
            {
                DoProcess(true);
            } else if ( gameObject ) {
                StartCoroutine(QueueForSearch(true));
            }
        }  
    }

    public void GetPath(Vector3 startPos, UnitBaseObject unitScript, int preferredBuilding, bool isLoadPath)
    {
        // Parsed as !continue || (isLoadPath && cacheHit): a unit that no longer searches is
        // dropped, and a cache hit is only tried when isLoadPath is set.
        if(!unitScript.isContinueSearch() || isLoadPath && this.LoadOldPath(startPos, unitScript))
        {            
            return;
        }

        processQueue.Add(new PathRequest(unitScript, preferredBuilding));

        // The fight screen dispatches at once. Elsewhere dispatch waits one frame through the
        // coroutine, which can collect several requests before a DoProcess runs.
        if (isFightScreen)
        {
            DoProcess(true);
        }
        else{             
            StartCoroutine( QueueForSearch(false) );
        }
    }

    /// <summary>
    /// Returns true on the first cached path whose ReloadPath accepts this unit and position. Units
    /// reporting IsIdenticalSearch never use the cache.
    /// </summary>
    private bool LoadOldPath(Vector3 startPos, UnitBaseObject unitScript)
    {
        if(!unitScript.IsIdenticalSearch())
        {
            int numPath = existPaths.Count;
            for(iVar = 0;iVar < numPath;iVar++)
            {
                if(existPaths[iVar].ReloadPath(startPos, unitScript))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Earliest Time.time at which the queue may be pruned again.
    /// </summary>
    float lastCheckPath;

    /// <summary>
    /// Waits one frame, then dispatches.
    /// </summary>
    IEnumerator QueueForSearch(bool isCheckPath)
    {
        yield return null;
        DoProcess(isCheckPath);
    }

    /// <summary>
    /// Pruning pass first (when asked and not throttled), then dispatches the front request and
    /// recurses to fill further idle finders. The recursion ends when no finder is idle, the queue
    /// is empty or the slot limit is reached.
    /// </summary>
    private void DoProcess(bool isCheckPath)
    {
        if(!isProcessing)
        {
            isProcessing = true;            
            // Throttles pruning to at most once per 0.2 s. For example, a check at Time.time 10.0
            // sets lastCheckPath to 10.2, so checks before then skip the scan.
            if (isCheckPath && Time.time > lastCheckPath)
            {
                lastCheckPath = Time.time + 0.2f;
                for (tmpVar = 0; tmpVar < processQueue.Count; tmpVar++)
                {
                    pathRequest = processQueue[tmpVar];
                    // Drops a request whose unit is gone or has stopped searching, or whose unit
                    // wants a cached path and LoadOldPath finds one.
                    if (pathRequest.unitScript == null || !pathRequest.unitScript.isContinueSearch() ||pathRequest.unitScript.IsLoadPath() && LoadOldPath(pathRequest.unitScript.GetCurrentOffsetPos(), pathRequest.unitScript))
                    {
                        processQueue.RemoveAt(tmpVar);
                        // Steps back so the element shifted into this index by RemoveAt is also
                        // examined.
                        tmpVar--;
                    }
                }
            }
            
          
            finderIndex = AvailableFinder();
            // AvailableFinder returns the lowest index whose isProcessing is false, so a finder is
            // only passed over on the next recursion once its own flag reads busy.
            if (finderIndex >= 0 && processQueue.Count > 0 && numCurrentProcess < maxCurrentProcess)
            {
                    pathRequest = processQueue[0];
                    processQueue.RemoveAt(0);

                    // The request is already off the queue. If PrepareData returns false, it is
                    // not re-queued and no thread starts for it.
                    if ( finders[finderIndex].PrepareData(GetMap(pathRequest.unitScript.IsWallBlock(), finderIndex), targets, pathRequest.unitScript, pathRequest.preferredTarget, numWallsInBlock))
                    {
                        numCurrentProcess++;
                        pathFindThreads[finderIndex].Start();                        
                    }


                    // The guard is cleared before recursing; otherwise the nested call would
                    // return immediately.
                    isProcessing = false;
                    DoProcess(false);
                
            }
            isProcessing = false;
        }
    }

    /// <summary>
    /// Returns -1 when every finder reports isProcessing.
    /// </summary>
    private int AvailableFinder()
    {
        for (int i = 0; i < maxCurrentProcess; i++)
        {
            if (!finders[i].isProcessing)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Wall-blocking units all share floorMapWithWall; other units get their finder's own copy.
    /// </summary>
    private FloorMap GetMap(bool isWallBlock, int index)
    {
        if (isWallBlock)
            return floorMapWithWall;
        else
            return maps[index];
    }

    /// <summary>
    /// Converts a floor tile index to a finder-map index. For example, with a fight-screen offset
    /// of 5, tile 12 maps to 7.
    /// </summary>
    private int PathXPos(int xPos)
    {
        return xPos - START_TILE_X_INDEX;
    }

    private int PathYPos(int yPos)
    {
        return yPos - START_TILE_Y_INDEX;
    }

    /// <summary>
    /// Converts a floor tile index to a TileMap index using the tile offset taken from the floor in
    /// Init.
    /// </summary>
    private int InMapXPos(int xPos)
    {
        return xPos - START_X_POS_INDEX;
    }

    private int InMapYPos(int yPos)
    {
        return yPos - START_Y_POS_INDEX;
    }

    /// <summary>
    /// Moves a building's footprint from oldTile to newTile in every finder map, the wall map and
    /// TileMap; either tile may be null for a pure removal or a pure placement. Walls, army camps
    /// and other buildings each use a different footprint shape.
    /// </summary>
    public void UpdateFloorMap(Tile oldTile, Tile newTile, int numTilesOneSideOccupied, TileObject tileObject)
    {
        // A wall changes wall data in the finder maps and full blocking in the wall map, and is
        // registered in TileMap at its anchor tile only.
        if (tileObject.IsWall())
        {
            if (oldTile != null)
            {
                for (int i = 0; i < maxCurrentProcess; i++)
                {
                    maps[i].ResetWallArea(PathXPos(oldTile.xPos), PathYPos(oldTile.yPos), numTilesOneSideOccupied);
                }
                floorMapWithWall.MarkAreaUnBlocked(PathXPos(oldTile.xPos), PathYPos(oldTile.yPos), numTilesOneSideOccupied);
                TileMap.ResetBuilding(InMapXPos(oldTile.xPos), InMapYPos(oldTile.yPos));
            }


            if (newTile != null)
            {
                for (int i = 0; i < maxCurrentProcess; i++)
                {
                    // A newly placed wall starts at strength 1.0; ReupdateWallStrength later
                    // rewrites this value.
                    maps[i].SetWallArea(PathXPos(newTile.xPos), PathYPos(newTile.yPos), numTilesOneSideOccupied, 1.0f, false);
                }
                floorMapWithWall.MarkAreaAsBlocked(PathXPos(newTile.xPos), PathYPos(newTile.yPos), numTilesOneSideOccupied);
                TileMap.SetBuilding(InMapXPos(newTile.xPos), InMapYPos(newTile.yPos), tileObject);
            }
        }else if (tileObject.IsArmyCamp())
        {
            // Army camp footprint uses offsets 0 to 4 from the anchor: a few single cells, the
            // four corner cells and four blocked diagonals forming a diamond around (2,2). Removal
            // and placement must touch the same cells.
            if (oldTile != null)
            {
                for (int i = 0; i < maxCurrentProcess; i++)
                {
                    maps[i].MarkAreaUnBlocked(PathXPos(oldTile.xPos + 2), PathYPos(oldTile.yPos + 2), 1);
                    maps[i].MarkAreaUnBlocked(PathXPos(oldTile.xPos + 3), PathYPos(oldTile.yPos + 1), 1);

                    // MarkPathUnblock takes one point per call. It is given the first point of
                    // each diagonal pair blocked in the placement branch below.
                    maps[i].MarkPathUnblock(PathXPos(oldTile.xPos + 2), PathYPos(oldTile.yPos + 1));
                    maps[i].MarkPathUnblock(PathXPos(oldTile.xPos + 1), PathYPos(oldTile.yPos + 2));
                    maps[i].MarkPathUnblock(PathXPos(oldTile.xPos + 2), PathYPos(oldTile.yPos + 3));
                    maps[i].MarkPathUnblock(PathXPos(oldTile.xPos + 3), PathYPos(oldTile.yPos + 2));


                    maps[i].MarkAreaUnBlocked(PathXPos(oldTile.xPos), PathYPos(oldTile.yPos), 1);
                    maps[i].MarkAreaUnBlocked(PathXPos(oldTile.xPos + 4), PathYPos(oldTile.yPos), 1);
                    maps[i].MarkAreaUnBlocked(PathXPos(oldTile.xPos), PathYPos(oldTile.yPos + 4), 1);
                    maps[i].MarkAreaUnBlocked(PathXPos(oldTile.xPos + 4), PathYPos(oldTile.yPos + 4), 1);
                }
                floorMapWithWall.MarkAreaUnBlocked(PathXPos(oldTile.xPos + 2), PathYPos(oldTile.yPos + 2), 1);
                floorMapWithWall.MarkAreaUnBlocked(PathXPos(oldTile.xPos + 3), PathYPos(oldTile.yPos + 1), 1);

                floorMapWithWall.MarkPathUnblock(PathXPos(oldTile.xPos + 2), PathYPos(oldTile.yPos + 1));
                floorMapWithWall.MarkPathUnblock(PathXPos(oldTile.xPos + 1), PathYPos(oldTile.yPos + 2));
                floorMapWithWall.MarkPathUnblock(PathXPos(oldTile.xPos + 2), PathYPos(oldTile.yPos + 3));
                floorMapWithWall.MarkPathUnblock(PathXPos(oldTile.xPos + 3), PathYPos(oldTile.yPos + 2));

                floorMapWithWall.MarkAreaUnBlocked(PathXPos(oldTile.xPos), PathYPos(oldTile.yPos), 1);
                floorMapWithWall.MarkAreaUnBlocked(PathXPos(oldTile.xPos + 4), PathYPos(oldTile.yPos), 1);
                floorMapWithWall.MarkAreaUnBlocked(PathXPos(oldTile.xPos), PathYPos(oldTile.yPos + 4), 1);
                floorMapWithWall.MarkAreaUnBlocked(PathXPos(oldTile.xPos + 4), PathYPos(oldTile.yPos + 4), 1);
            }


            if (newTile != null)
            {
                for (int i = 0; i < maxCurrentProcess; i++)
                {
                    maps[i].MarkAreaAsBlocked(PathXPos(newTile.xPos + 2), PathYPos(newTile.yPos + 2), 1);
                    maps[i].MarkAreaAsBlocked(PathXPos(newTile.xPos + 3), PathYPos(newTile.yPos + 1), 1);

                    // Each pair blocks the diagonal step between two cells, so together they close
                    // the diamond (2,1)-(1,2)-(2,3)-(3,2) back to (2,1).
                    maps[i].MarkPathBlock(PathXPos(newTile.xPos + 2), PathYPos(newTile.yPos + 1), PathXPos(newTile.xPos + 1), PathYPos(newTile.yPos + 2));
                    maps[i].MarkPathBlock(PathXPos(newTile.xPos + 1), PathYPos(newTile.yPos + 2), PathXPos(newTile.xPos + 2), PathYPos(newTile.yPos + 3));
                    maps[i].MarkPathBlock(PathXPos(newTile.xPos + 2), PathYPos(newTile.yPos + 3), PathXPos(newTile.xPos + 3), PathYPos(newTile.yPos + 2));
                    maps[i].MarkPathBlock(PathXPos(newTile.xPos + 3), PathYPos(newTile.yPos + 2), PathXPos(newTile.xPos + 2), PathYPos(newTile.yPos + 1));


                    maps[i].MarkAreaAsBlocked(PathXPos(newTile.xPos), PathYPos(newTile.yPos), 1);
                    maps[i].MarkAreaAsBlocked(PathXPos(newTile.xPos + 4), PathYPos(newTile.yPos), 1);
                    maps[i].MarkAreaAsBlocked(PathXPos(newTile.xPos), PathYPos(newTile.yPos + 4), 1);
                    maps[i].MarkAreaAsBlocked(PathXPos(newTile.xPos + 4), PathYPos(newTile.yPos + 4), 1);
                }
                floorMapWithWall.MarkAreaAsBlocked(PathXPos(newTile.xPos + 2), PathYPos(newTile.yPos + 2), 1);
                floorMapWithWall.MarkAreaAsBlocked(PathXPos(newTile.xPos + 3), PathYPos(newTile.yPos + 1), 1);

                floorMapWithWall.MarkPathBlock(PathXPos(newTile.xPos + 2), PathYPos(newTile.yPos + 1), PathXPos(newTile.xPos + 1), PathYPos(newTile.yPos + 2));
                floorMapWithWall.MarkPathBlock(PathXPos(newTile.xPos + 1), PathYPos(newTile.yPos + 2), PathXPos(newTile.xPos + 2), PathYPos(newTile.yPos + 3));
                floorMapWithWall.MarkPathBlock(PathXPos(newTile.xPos + 2), PathYPos(newTile.yPos + 3), PathXPos(newTile.xPos + 3), PathYPos(newTile.yPos + 2));
                floorMapWithWall.MarkPathBlock(PathXPos(newTile.xPos + 3), PathYPos(newTile.yPos + 2), PathXPos(newTile.xPos + 2), PathYPos(newTile.yPos + 1));


                floorMapWithWall.MarkAreaAsBlocked(PathXPos(newTile.xPos), PathYPos(newTile.yPos), 1);
                floorMapWithWall.MarkAreaAsBlocked(PathXPos(newTile.xPos + 4), PathYPos(newTile.yPos), 1);
                floorMapWithWall.MarkAreaAsBlocked(PathXPos(newTile.xPos), PathYPos(newTile.yPos + 4), 1);
                floorMapWithWall.MarkAreaAsBlocked(PathXPos(newTile.xPos + 4), PathYPos(newTile.yPos + 4), 1);
            }


            // Building offsets and TileMap ownership use the full square of
            // numTilesOneSideOccupied, not only the blocked cells.
            ReUpdateBuildingOffset(oldTile, newTile, numTilesOneSideOccupied, tileObject.GetBuildingOffset(), tileObject);

        }
        else
        {
            // Only the interior is fully blocked, leaving a one-tile rim. For example, side 4 at
            // (x,y) blocks the 2x2 square from (x+1,y+1) to (x+2,y+2).
            if (numTilesOneSideOccupied > 2)
            {
                if (oldTile != null)
                {
                    for (int i = 0; i < maxCurrentProcess; i++)
                    {
                        maps[i].MarkAreaUnBlocked(PathXPos(oldTile.xPos + 1), PathYPos(oldTile.yPos + 1), numTilesOneSideOccupied - 2);
                    }
                    floorMapWithWall.MarkAreaUnBlocked(PathXPos(oldTile.xPos + 1), PathYPos(oldTile.yPos + 1), numTilesOneSideOccupied - 2);
                }


                if (newTile != null)
                {
                    for (int i = 0; i < maxCurrentProcess; i++)
                    {
                        maps[i].MarkAreaAsBlocked(PathXPos(newTile.xPos + 1), PathYPos(newTile.yPos + 1), numTilesOneSideOccupied - 2);
                    }
                    floorMapWithWall.MarkAreaAsBlocked(PathXPos(newTile.xPos + 1), PathYPos(newTile.yPos + 1), numTilesOneSideOccupied - 2);
                }
            }

            // The rim's corner diagonals are handled per map by ReUpdatePathBlock, including the
            // wall map.
            for (int i = 0; i < maxCurrentProcess; i++)
            {
                ReUpdatePathBlock(maps[i], oldTile, newTile, numTilesOneSideOccupied);
            }
            ReUpdatePathBlock(floorMapWithWall, oldTile, newTile, numTilesOneSideOccupied);

            ReUpdateBuildingOffset(oldTile, newTile, numTilesOneSideOccupied, tileObject.GetBuildingOffset(), tileObject);
        }

    }

    /// <summary>
    /// Blocks diagonal moves that cut a footprint's corners. Clearing passes one point per
    /// diagonal, matching the first point that the blocking branch uses.
    /// </summary>
    public void ReUpdatePathBlock(FloorMap map, Tile oldTile, Tile newTile, int numTilesOneSideOccupied)
    {
        if (numTilesOneSideOccupied > 2)
        {
            if (oldTile != null)
            {
                map.MarkPathUnblock(PathXPos(oldTile.xPos), PathYPos(oldTile.yPos + 1));
                map.MarkPathUnblock(PathXPos(oldTile.xPos + numTilesOneSideOccupied - 2), PathYPos(oldTile.yPos));
                map.MarkPathUnblock(PathXPos(oldTile.xPos + numTilesOneSideOccupied - 1), PathYPos(oldTile.yPos + numTilesOneSideOccupied - 2));
                map.MarkPathUnblock(PathXPos(oldTile.xPos + 1), PathYPos(oldTile.yPos + numTilesOneSideOccupied - 1));

            }

            if (newTile != null)
            {
                // For side 3 at floor tile (10,10), the pairs before the offset shift are
                // (10,11)-(11,10), (11,10)-(12,11), (12,11)-(11,12) and (11,12)-(10,11), one
                // across each corner.
                map.MarkPathBlock(PathXPos(newTile.xPos), PathYPos(newTile.yPos + 1), PathXPos(newTile.xPos + 1), PathYPos(newTile.yPos));
                map.MarkPathBlock(PathXPos(newTile.xPos + numTilesOneSideOccupied - 2), PathYPos(newTile.yPos), PathXPos(newTile.xPos + numTilesOneSideOccupied - 1), PathYPos(newTile.yPos + 1));
                map.MarkPathBlock(PathXPos(newTile.xPos + numTilesOneSideOccupied - 1), PathYPos(newTile.yPos + numTilesOneSideOccupied - 2), PathXPos(newTile.xPos + numTilesOneSideOccupied - 2), PathYPos(newTile.yPos + numTilesOneSideOccupied - 1));
                map.MarkPathBlock(PathXPos(newTile.xPos + 1), PathYPos(newTile.yPos + numTilesOneSideOccupied - 1), PathXPos(newTile.xPos), PathYPos(newTile.yPos + numTilesOneSideOccupied - 2));
            }
        }
        else
        {
            // At side 1 or 2, both diagonals of the 2x2 cell at the anchor are blocked instead of
            // separate corners.
            if (oldTile != null)
            {
                map.MarkPathUnblock(PathXPos(oldTile.xPos), PathYPos(oldTile.yPos));
                map.MarkPathUnblock(PathXPos(oldTile.xPos + 1), PathYPos(oldTile.yPos));
            }

            if (newTile != null)
            {
                map.MarkPathBlock(PathXPos(newTile.xPos), PathYPos(newTile.yPos), PathXPos(newTile.xPos + 1), PathYPos(newTile.yPos + 1));
                map.MarkPathBlock(PathXPos(newTile.xPos + 1), PathYPos(newTile.yPos), PathXPos(newTile.xPos), PathYPos(newTile.yPos + 1));
            }
        }
    }

    /// <summary>
    /// Clears old TileMap ownership and offsets over the full old square, then sets edge offsets
    /// and ownership for every tile of the new square.
    /// </summary>
    public void ReUpdateBuildingOffset(Tile oldTile, Tile newTile, int numTilesOneSideOccupied, float buildingOffset, TileObject tileObject)
    {
        Tile oldTileEndPos;
        Tile newTileEndPos;
        if (oldTile != null)
        {
            // The end tile is inclusive: side 3 at (4,4) ends at (6,6).
            oldTileEndPos = new Tile(oldTile.xPos + numTilesOneSideOccupied - 1, oldTile.yPos + numTilesOneSideOccupied - 1);

            for (int x = oldTile.xPos; x <= oldTileEndPos.xPos; x++)
            {
                TileMap.ResetBuildingOffset(InMapXPos(x), InMapYPos(oldTile.yPos));
                TileMap.ResetBuildingOffset(InMapXPos(x), InMapYPos(oldTileEndPos.yPos));
            }
            for (int y = oldTile.yPos; y <= oldTileEndPos.yPos; y++)
            {
                TileMap.ResetBuildingOffset(InMapXPos(oldTile.xPos), InMapYPos(y));
                TileMap.ResetBuildingOffset(InMapXPos(oldTileEndPos.xPos), InMapYPos(y));
            }
            for (int x = oldTile.xPos; x <= oldTileEndPos.xPos; x++)
            {
                for (int y = oldTile.yPos; y <= oldTileEndPos.yPos; y++)
                {
                    // Ownership is cleared for every tile in the old square, interior included.
                    TileMap.ResetBuilding(InMapXPos(x), InMapYPos(y));
                }
            }
        }

        if (newTile != null)
        {
            newTileEndPos = new Tile(newTile.xPos + numTilesOneSideOccupied - 1, newTile.yPos + numTilesOneSideOccupied - 1);



            // The edge loops skip corners, which are set separately below. For side 3 at (0,0),
            // only x=1 gets offsets on rows 0 and 2, and only y=1 on columns 0 and 2.
            for (int x = newTile.xPos + 1; x < newTileEndPos.xPos; x++)
            {
                TileMap.SetBuildingOffset(InMapXPos(x), InMapYPos(newTile.yPos), new Vector3(-buildingOffset, 0, buildingOffset));
                TileMap.SetBuildingOffset(InMapXPos(x), InMapYPos(newTileEndPos.yPos), new Vector3(buildingOffset, 0, -buildingOffset));
            }

            for (int y = newTile.yPos + 1; y < newTileEndPos.yPos; y++)
            {
                TileMap.SetBuildingOffset(InMapXPos(newTile.xPos), InMapYPos(y), new Vector3(-buildingOffset, 0, -buildingOffset));
                TileMap.SetBuildingOffset(InMapXPos(newTileEndPos.xPos), InMapYPos(y), new Vector3(buildingOffset, 0, buildingOffset));
            }

            // Each corner gets a single-axis offset. At side 1 all four calls hit the same tile,
            // so the last one, (0,0,offset), is the value kept.
            TileMap.SetBuildingOffset(InMapXPos(newTile.xPos), InMapYPos(newTile.yPos), new Vector3(-buildingOffset, 0, 0));
            TileMap.SetBuildingOffset(InMapXPos(newTileEndPos.xPos), InMapYPos(newTileEndPos.yPos), new Vector3(buildingOffset, 0, 0));

            TileMap.SetBuildingOffset(InMapXPos(newTile.xPos), InMapYPos(newTileEndPos.yPos), new Vector3(0, 0, -buildingOffset));
            TileMap.SetBuildingOffset(InMapXPos(newTileEndPos.xPos), InMapYPos(newTile.yPos), new Vector3(0, 0, buildingOffset));



            // Every tile of the new square points to this building in TileMap.
            for (int x = newTile.xPos; x <= newTileEndPos.xPos; x++)
            {
                for (int y = newTile.yPos; y <= newTileEndPos.yPos; y++)
                {
                    TileMap.SetBuilding(InMapXPos(x), InMapYPos(y), tileObject);
                }
            }
        }

    }

    /// <summary>
    /// Rewrites wall strength only in the finder maps; floorMapWithWall is not touched.
    /// </summary>
    public void ReupdateWallStrength(Tile tile, int numTilesOneSideOccupied, float newStrength)
    {
        for (int i = 0; i < maxCurrentProcess; i++)
        {
            maps[i].SetWallArea(tile.xPos - START_TILE_X_INDEX, tile.yPos - START_TILE_Y_INDEX, numTilesOneSideOccupied, newStrength, true);
        }
    }

    /// <summary>
    /// Clears a destroyed building from the finder maps only, then drops its targets, refreshes the
    /// type flags and removes cached paths that no longer report valid.
    /// </summary>
    public void TargetDestroy(Tile tile, int numTilesOneSideOccupied, int buildingIndex, bool isWall)
    {
        for (int i = 0; i < maxCurrentProcess; i++)
        {
            if (isWall)
                maps[i].ResetWallArea(tile.xPos - START_TILE_X_INDEX, tile.yPos - START_TILE_Y_INDEX, numTilesOneSideOccupied);
            else if (numTilesOneSideOccupied > 2)
            {
                // Mirrors the interior blocked in UpdateFloorMap: inset by one and side minus two.
                maps[i].MarkAreaUnBlocked(tile.xPos - START_TILE_X_INDEX + 1, tile.yPos - START_TILE_Y_INDEX + 1, numTilesOneSideOccupied - 2);
            }
            else
            {
                // Passing the tile as old and null as new only unblocks the two diagonals.
                ReUpdatePathBlock(maps[i], tile, null, numTilesOneSideOccupied);
            }
        }
        // Every target for which IsDestroy returns true is removed; the index steps back after
        // each removal so that no neighbour is skipped.
        for (int i = 0; i < targets.Count; i++)
        {
            if (targets[i].IsDestroy(buildingIndex))
            {
                targets.RemoveAt(i);
                i--;
            }
        }
        // Run after removal so that SetPreferredTarget stops offering a building type whose last
        // target is gone.
        PreCheckExistPreferTarget();
        for (int i = 0; i < existPaths.Count; i++)
        {
            if (!existPaths[i].IsValid())
            {
                existPaths.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Removes every cached path matching this unit type and position, not just the first.
    /// </summary>
    public void RemoveObsoletePath(int uType, Vector3 aPos)
    {
        for (int i = 0; i < existPaths.Count; i++)
        {
            if ( existPaths[i].IsPath(uType, aPos))
            {
                existPaths.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Iterates numNodeInTargets, the count cached by the last PreCheckExistPreferTarget, so that
    /// count must match targets when this is called.
    /// </summary>
    public void ReUpdateWalls(int buildingIndex, int newWallsConnected)
    {
        for (int i = 0; i < numNodeInTargets; i++)
        {
            targets[i].UpdateWallBlock(buildingIndex, newWallsConnected);
        }
    }

    /// <summary>
    /// Every waypoint must be walkable in the wall map; an empty path returns true.
    /// </summary>
    public bool IsPathCorrect(List<Vector3> movePath)
    {
        {
            int num = movePath.Count;
            Tile pathTile;
            for(int i = 0;i < num; i++)
            {
                pathTile = floor.WorldToTile(movePath[i].x, movePath[i].z);
                if (floorMapWithWall.IsPointWalkable(PathXPos(pathTile.xPos), PathYPos(pathTile.yPos)))
                    continue;
                else
                    return false;
            }
        }

        return true;

    }

    public bool IsPosWalkable(Vector3 checkPos)
    {
        return IsTileWalkable(GetTileFromPos(checkPos));
    }

    public bool IsFightScreen()
    {
        return isFightScreen;
    }

    /// <summary>
    /// Tests the master map only, which Init and UpdateFloorMap keep current.
    /// </summary>
    public bool IsTileWalkable(Tile checkTile)
    {
        return maps[0].IsPointWalkable(checkTile.xPos - START_TILE_X_INDEX, checkTile.yPos - START_TILE_Y_INDEX);
    }

    public bool IsStepOnBuilding(Vector3 checkPos, GameObject checkObject)
    {
        Tile checkTile = floor.WorldToTile(checkPos.x, checkPos.z);

        // TileMap indices here are taken as tile minus the fight-screen offset minus the drop
        // area. They are not passed through InMapXPos.
        TileObject building = TileMap.GetBuilding(checkTile.xPos - START_TILE_X_INDEX - Floor.DROP_EXTEND_AREA, checkTile.yPos - START_TILE_Y_INDEX - Floor.DROP_EXTEND_AREA);
        if (building != null)
        {
            return checkObject == building.gameObject;
        }
        else
            return false;
    }

    /// <summary>
    /// True when the tile falls outside the master map's bounds.
    /// </summary>
    public bool IsOutOfMap(Vector3 checkPos)
    {
        Tile checkTile = floor.WorldToTile(checkPos.x, checkPos.z);
        return !maps[0].IsValid(checkTile.xPos - START_TILE_X_INDEX, checkTile.yPos - START_TILE_Y_INDEX);
    }

    /// <summary>
    /// False for -1 and for any type 0, 1 or 2 with no target; other values pass through and count
    /// as existing.
    /// </summary>
    public bool IsPreferedTargetExist(int preferredBuilding)
    {
        return SetPreferredTarget(preferredBuilding) >= 0;
    }

    /// <summary>
    /// Converts using height 0.
    /// </summary>
    public Vector3 GetPosFromTile(Tile tile)
    {
        return floor.TileToWorld(tile, 0f);
    }

    public Tile GetTileFromPos(Vector3 pos)
    {
        return floor.WorldToTile(pos.x, pos.z);
    }
}
