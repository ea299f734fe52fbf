/*
 * Turns a room's floor outline and its wall meshes into a list of typed wall segments. It then
 * resolves related rooms for the segments that need it. Callers set the floor with AssignFloor and
 * add meshes with AddWallObject. AssignWallBase then merges the floor's collinear bounding edges,
 * cuts each one where wall meshes lie along it, and marks each piece VALID when a wall mesh sits
 * on it or INVALID otherwise. AssignDoorWallBase cuts those pieces again at each door in
 * doorInfoList and marks the door's piece DOOR. GetRelativeRoom wraps the INVALID pieces, plus
 * DOOR pieces whose raycast check fails, in ConnectedWall objects and asks each to resolve its
 * related room, which GetRelativeRoomTransArray later reads back.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using AdvanceMath;
using ApartmentTools.Node;
using ApartmentTools.Node.Extension;
using ApartmentTools.Shape;
using ApartmentTools.Helper;

namespace ApartmentTools.Node
{
    public class RoomBase
    {
        /// <summary>
        /// Supplies the bounding edges, the loop direction and the intersection tests for every
        /// wall and door step, so it must be set through AssignFloor before AssignWallBase,
        /// MergeEdge, DivideWall, AddWindow or AddDoor run.
        /// </summary>
        public FloorBase floorBase;
        /// <summary>
        /// Holds only meshes accepted by AddWallObject: each has a mesh and at most 100 vertices.
        /// getDividePoints and AssignWallBase rely on this when they read vertices, bounds and
        /// normals.
        /// </summary>
        public List<GameObject> wallObjects;
        /// <summary>
        /// Current segmentation of the floor outline. AssignWallBase replaces it whole, and
        /// AssignDoorWallBase reads it and then replaces it with finer pieces.
        /// </summary>
        public WallBase[] wallListBase;
        /// <summary>
        /// Index-aligned with the wall array passed to GetRelativeRoom. An entry is null where that
        /// wall got no neighbour lookup, and the whole field is null when that array was null or
        /// empty.
        /// </summary>
        public ConnectedWall[] connectedWallList;
        public List<GameObject> doorListBase;
        public List<GameObject> windowListBase;
        /// <summary>
        /// Read by AssignDoorWallBase; the constructor leaves it null, so it has to be assigned
        /// before that call.
        /// </summary>
        public List<DoorInfo> doorInfoList;
        public RoomBase()
        {
            wallObjects = new List<GameObject>();
            
            doorListBase = new List<GameObject>();
            windowListBase = new List<GameObject>();
        }
        public void AssignFloor(FloorBase floorBase)
        {
            this.floorBase = floorBase;
        }
        public void AddWallObject(GameObject wallObject)
        {
            Transform objTransform = wallObject.transform;
            Mesh mesh = objTransform.GetMesh();
            if (mesh != null)
            {
                Vector3[] vertices = mesh.vertices;
                // Meshes above 100 vertices are logged and dropped instead of stored. A transform
                // with no mesh is ignored without a message, so every stored wall has a mesh.
                if (vertices.Length > 100)
                {
                    Debug.LogError("Tell them to simplify this mesh, too much vertex!!! Vertex num: "
                        +vertices.Length+" "+ objTransform.getChainName());
                }
                else
                {
                    wallObjects.Add(wallObject);
                }
            }
        }
        #region mergeWall
        /// <summary>
        /// Returns a flat list of point pairs, one pair for each wall mesh lying along the edge,
        /// each clamped to the edge. DivideWall reads them two at a time.
        /// </summary>
        protected List<Vector2> getDividePoints(Edge2D edge,List<GameObject> roomWallList)
        {
            // Left unnormalised, so the cross-product residual below scales with this edge's
            // length as well as the wall's.
            Vector2 edgeDirection = edge.EndPt - edge.StartPt;
            List<Vector2> dividePoints=new List<Vector2>();
            for (int i = 0; i < roomWallList.Count; i++)
            {
                Transform objTransform = roomWallList[i].transform;
                Matrix4x4 matrix = objTransform.localToWorldMatrix;
                Mesh mesh = objTransform.GetMesh();
                Vector3[] vertices = mesh.vertices;
                Vector3 max, min;
                // min and max are the two points GetLongestTwoPoints reports, moved to world
                // space. Only their x and z are used from here on as 2D coordinates.
                Utils.GetLongestTwoPoints(vertices, out min, out max);
                min = matrix.MultiplyPoint3x4(min);
                max = matrix.MultiplyPoint3x4(max);

                Vector2 point0, point1,max2d,min2d;
                min2d.x = min.x; min2d.y = min.z;
                max2d.x = max.x; max2d.y = max.z;
                // point0 and point1 are the inner third points of the span; with min (0,0) and max
                // (3,0) they come out as (2,0) and (1,0). Testing these instead of the ends lets a
                // wall whose ends overhang the edge, or sit exactly on its corners where isAtEdge
                // yields false, still match.
                point0.x = min.x / 3 + max.x * 2 / 3;
                point0.y = min.z / 3 + max.z * 2 / 3;
                point1.x = max.x / 3 + min.x * 2 / 3;
                point1.y = max.z / 3 + min.z * 2 / 3;
                Vector2 directionWallDirection = point1 - point0;
                // 2D cross product of the wall span and the edge. Near zero means parallel or
                // anti-parallel, and since neither vector is normalised, the 0.01 limit is
                // stricter for longer walls and edges.
                float residual = Mathf.Abs(directionWallDirection.x * edgeDirection.y - directionWallDirection.y * edgeDirection.x);
                if (residual < 0.01f)
                {
                    //likely that two wall are parallel
                    bool pt0AtEdge = isAtEdge(point0, edge, 0.01f);
                    bool pt1AtEdge = isAtEdge(point1, edge, 0.01f);
                    // Both inner points must lie within the segment, so a parallel wall on another
                    // line or past the edge's ends adds nothing.
                    if (pt0AtEdge)
                    {
                        if (pt1AtEdge)
                        {
                            float dircheck;
                            Vector2 tmp;
                            Vector2 min_max = max2d - min2d;
                            // A negative dot means the mesh's min-to-max runs against the edge, so
                            // the ends are swapped to make min2d the end nearer the edge's start.
                            dircheck = Vector2.Dot(min_max.normalized, (edge.EndPt - edge.StartPt).normalized);
                            if(dircheck < 0)
                            {
                                tmp = min2d;
                                min2d = max2d;
                                max2d = tmp;
                            }
                            //parallel ,find dividePoints
                            if (isAtEdge(min2d, edge))
                            {
                                // An end that overhangs the edge is replaced by the edge's own
                                // endpoint, clipping the pair to the segment. An end lying exactly
                                // on a corner also fails isAtEdge and is replaced by that same
                                // corner.
                                dividePoints.Add(min2d);
                            }
                            else
                            {
                                dividePoints.Add(edge.StartPt);
                            }

                            if (isAtEdge(max2d, edge))
                            {
                                dividePoints.Add(max2d);
                            }
                            else
                            {
                                dividePoints.Add(edge.EndPt);
                            }                            
                        }
                    }
                }
            }
            // Empty when no wall lies along the edge, which DivideWall treats as leaving the edge
            // whole.
            return dividePoints;
        }
        #endregion
        #region Assign Wall Base
        public void AssignWallBase(Transform roomTrans)
        {
            //1. Bounding edge
            var floor = floorBase;
            var wallList = wallObjects;
            // MergeEdge treats this array as a closed loop and joins trailing collinear edges onto
            // the first one.
            Edge2D[] bedgeList = floor.shape.GetBoundingEdge();
            Edge2D[] newEdgeListArray;
            //2. Merge edge, combine all connected collinear edge
            MergeEdge(bedgeList,out newEdgeListArray);
            int num = newEdgeListArray.Length;

            List<Edge2D> dividedEdgeList = new List<Edge2D>();
            List<WallBase.TypeBase> wallTypeList = new List<WallBase.TypeBase>();
            //3. Divide edge according to wall
            for (int i = 0; i < num; i++)
            {
                Edge2D edge = newEdgeListArray[i];
                List<Vector2> divideVertices = getDividePoints(edge, wallList);
                // Each merged edge yields its wall-covered spans and the uncovered pieces between
                // them, sorted from the edge's start, so dividedEdgeList follows each merged edge
                // in order.
                DivideWall(edge, divideVertices, out List<Edge2D> newEdgeList);
                dividedEdgeList.AddRange(newEdgeList);
            }
            //4. Find relation between wall and dividedEdge
            int n = dividedEdgeList.Count;
            for (int j = 0; j < n; j++)
            {
                // Every piece starts INVALID and is raised only when some wall mesh matches it, so
                // a stretch with no wall stays INVALID.
                wallTypeList.Add(WallBase.TypeBase.INVALID);
            }
            for (int i = 0; i < n; i++)
            {
                Vector2 pt0 = dividedEdgeList[i].StartPt;
                Vector2 pt1 = dividedEdgeList[i].EndPt;
                Vector2 check_pt = new Vector2((pt0.x + pt1.x) / 2f, (pt0.y + pt1.y) / 2f);
                Vector2 tmpEdgeNormal = dividedEdgeList[i].Normal;
                for (int j = 0; j < wallList.Count; j++)
                {
                    Matrix4x4 matrix = wallList[j].transform.localToWorldMatrix;
                    Mesh mesh= wallList[j].transform.GetMesh();
                    Bounds bound = mesh.bounds;
                    Vector3 wallCenter = bound.center;
                    wallCenter = matrix.MultiplyPoint3x4(wallCenter);
                    Vector2 wallCenter2D = new Vector2(wallCenter.x, wallCenter.z);
                    // A wall matches when the world-space centre of its mesh bounds lies within
                    // 0.3 of the piece's midpoint, which leaves room for the wall centre sitting
                    // off the floor edge.
                    bool posCheck = Vector2.Distance(wallCenter2D, check_pt) < 0.3f;
                    // Only the mesh's first normal is used as the wall's facing, transformed as a
                    // direction. It must lie within about 16 degrees (cosine 0.96) of the edge
                    // normal.
                    Vector3 wallNormal = mesh.normals[0];
                    wallNormal = matrix.MultiplyVector(wallNormal);
                    bool directionCheck = (Vector2.Dot(wallNormal.ToVector2XZ().normalized, tmpEdgeNormal) > 0.96f);
                    if (posCheck)
                    {
                        if (directionCheck)
                        {
                            // Several walls may match one piece; the result is the same VALID
                            // either way.
                            wallTypeList[i] = WallBase.TypeBase.VALID;
                        }
                    }
                }
            }
            List<WallBase> newWallBase = new List<WallBase>();
            for (int i = 0; i < n; i++)
            {
                // wallTypeList and dividedEdgeList share indices, so each piece is paired with its
                // own classification.
                newWallBase.Add(new WallBase(dividedEdgeList[i], wallTypeList[i]));
            }

            wallListBase = newWallBase.ToArray();
        }
        #endregion
        #region Assign Door Wall Base
        /// <summary>
        /// Two points for each door, left then right, in the pair layout DivideWall consumes;
        /// DivideWall orders each pair by distance itself.
        /// </summary>
        private List<Vector2> getDoorDividePoints(List<FurnitureBase> targetDoorList)
        {
            List<Vector2> dividePoints = new List<Vector2>();
            foreach (FurnitureBase door in targetDoorList)
            {
                dividePoints.Add(door.FurnLeftPoint);
                dividePoints.Add(door.FurnRightPoint);
            }
            return dividePoints;
        }
        public void AssignDoorWallBase()
        {
            // Each wall from AssignWallBase is split at the doors whose FurVerCenter lies inside
            // its segment; a wall with no such door passes through as a single piece.
            List<WallBase> newWallBase = new List<WallBase>();
            for (int i = 0; i < wallListBase.Length; i++)
            {
                WallBase wall = wallListBase[i];
                Edge2D edge = wall.Edge;
                List<FurnitureBase> tmpFur = new List<FurnitureBase>();
                for (int j = 0; j < doorInfoList.Count; j++)
                {
                    DoorInfo doorInfo = doorInfoList[j];
                    FurnitureBase furniture = doorInfo.door;
                    // The 0.01 tolerance is angular (see isAtEdge), and a centre exactly on a wall
                    // endpoint does not count.
                    if (isAtEdge(furniture.FurVerCenter, edge, 0.01f))
                    {
                        tmpFur.Add(furniture);
                    }
                }
                List<Vector2> divideVertices = getDoorDividePoints(tmpFur);
                DivideWall(edge, divideVertices, out List<Edge2D> newEdgeList);
                for (int j = 0; j < newEdgeList.Count; j++)
                {
                    // Every piece inherits its source wall's type, the door's own span included,
                    // until the pass below retypes it.
                    newWallBase.Add(new WallBase(newEdgeList[j], wall.WallTypeBase));
                }
            }
            // Each door retypes only the first piece in the new list that contains its
            // FurVerCenter.
            for (int i = 0; i < doorInfoList.Count; i++)
            {
                DoorInfo doorInfo = doorInfoList[i];
                FurnitureBase furniture = doorInfo.door;
                foreach (WallBase eachBase in newWallBase)
                {
                    Edge2D wallEdge = eachBase.Edge;
                    if (isAtEdge(furniture.FurVerCenter, wallEdge, 0.01f))
                    {
                        eachBase.WallTypeBase = WallBase.TypeBase.DOOR;
                        // The door bound's z size is stored boxed in UserData. GetRelativeRoom
                        // unboxes it as a float and passes it to checkDoorValid as the thickness.
                        eachBase.UserData = furniture.LocalBound.Size().z;
                        break;
                    }
                }
            }

            wallListBase = newWallBase.ToArray();
        }
        #endregion
        #region Edge Tools
        /// <summary>
        /// dot divided by both distances is the cosine of the angle start–point–end: -1 when the
        /// point is between the ends, +1 on the line outside them. For (0,0)-(10,0) and point
        /// (5,0.1) the cosine is -24.99/25.01, giving 0.0008, under 0.01, so it counts. The
        /// tolerance is angular, so the allowed off-line distance grows toward the middle of long
        /// segments. A point on an endpoint gives 0/0, which is NaN, and returns false.
        /// </summary>
        public static bool isAtEdge(Vector2 point, Edge2D edge, float epsilon = 0.01f)
        {
            float distanceAB = Vector2.Distance(edge.StartPt, point);
            float distanceBC = Vector2.Distance(point, edge.EndPt);
            float dot = Vector2.Dot(point - edge.StartPt, point - edge.EndPt);
            return (1 + dot / (distanceAB * distanceBC)) < epsilon;
        }

        public void MergeEdge(Edge2D[] EdgeList,out Edge2D[] newEdgeListArray)
        {
            // Collinearity is the cross product of unit directions under 0.01, about half a
            // degree, and opposite directions also pass. With edges (0,0)-(2,0), (2,0)-(4,0),
            // (4,0)-(4,3) the first two become (0,0)-(4,0).
            List<Edge2D> newEdgeList = new List<Edge2D>();

            int num = EdgeList.Length;
            int i = 0;
            int lastIndex = num - 1;
            while (i < num)
            {
                Edge2D currentEdge = EdgeList[i];
                Vector2 currentDirection = (currentEdge.EndPt - currentEdge.StartPt).normalized;
                Edge2D currentNewEdge = new Edge2D();
                if (i == 0)
                {
                    // First group only: walks back from the last edge while it stays collinear
                    // with edge 0, so a straight run split across the loop's seam becomes one
                    // edge. lastIndex > 0 keeps edge 0 itself out of this walk.
                    while (lastIndex > 0)
                    {
                        Vector2 edgeDirection = (EdgeList[lastIndex].EndPt - EdgeList[lastIndex].StartPt).normalized;
                        float residual = Mathf.Abs(currentDirection.x * edgeDirection.y - currentDirection.y * edgeDirection.x);
                        if (residual < 0.01f)
                        {
                            lastIndex--;
                            // A zero-length first edge has zero direction and passes the cross
                            // test against anything, so its direction is rebuilt from the end of
                            // the edge now at lastIndex to the first edge's start.
                            if (currentDirection.sqrMagnitude < Constants.EPSILON)
                            {
                                currentDirection = (EdgeList[lastIndex].EndPt - currentEdge.StartPt).normalized;
                            }
                        }
                        else break;
                    }
                    // The merged first edge then starts at the earliest wrapped edge. If e4 and e0
                    // both run along +x, it goes from e4's start to the end of e0's run.
                    if (lastIndex < num - 1)
                        currentEdge = EdgeList[lastIndex + 1];
                }
                // Shrinking num stops the forward scan before the wrapped edges, so they are not
                // emitted a second time.
                num = lastIndex + 1;
                int j = i + 1;
                // The group grows while later edges stay collinear with the group's first
                // direction, not with their neighbour.
                while (j < num)
                {
                    Vector2 edgeDirection = (EdgeList[j].EndPt - EdgeList[j].StartPt).normalized;
                    float residual = Mathf.Abs(currentDirection.x * edgeDirection.y - currentDirection.y * edgeDirection.x);
                    if (residual < 0.01f)
                    {
                        j++;
                    }
                    else break;
                }
                // Built with the Toward normal and the floor's loop direction, like every edge
                // DivideWall creates.
                currentNewEdge = new Edge2D(currentEdge.StartPt, EdgeList[j - 1].EndPt,
                    Edge2DNormalDirection.Toward, this.floorBase.shape.VertexLoopDirection);
                newEdgeList.Add(currentNewEdge);
                i = j;
            }
            newEdgeListArray = newEdgeList.ToArray();
        }
        /// <summary>
        /// This method will divide edges that may contain multiple choices
        /// </summary>
        /// <param name="edge"></param>
        /// <param name="divideVertices"></param>
        /// <param name="newEdgeList"></param>
        public void DivideWall(Edge2D edge, List<Vector2> divideVertices, out List<Edge2D> newEdgeList)
        {
            #region DivideWall
            // All distances are measured from the edge's start, which orders points correctly only
            // because every divide point lies on the edge's line. divideVertices must hold an even
            // count, read as (start, end) pairs.
            Vector2 origin = edge.StartPt;
            List<Edge2D> tmpEdgeList = new List<Edge2D>();
            List<Edge2D> newEdges = new List<Edge2D>();
            // newEdges holds the pieces still uncovered, starting with the whole edge, while
            // tmpEdgeList collects the covered spans.
            newEdges.Add(edge);
            for (int i = 0, iMax = divideVertices.Count; i < iMax; i += 2)
            {
                Vector2 a = divideVertices[i];
                Vector2 b = divideVertices[i + 1];
                //wrap point if necessary
                float length1 = (a - origin).magnitude;
                float length2 = (b - origin).magnitude;
                // Puts a nearer the origin, so [length1, length2] is an increasing interval along
                // the edge.
                if (length1 > length2)
                {
                    Vector2 tmp;
                    tmp = a;
                    a = b;
                    b = tmp;
                    float tmpLen;
                    tmpLen = length2;
                    length2 = length1;
                    length1 = tmpLen;
                }
                // add segment paint between sorted a and b
                Edge2D segWithPaint = new Edge2D(a, b,
                    Edge2DNormalDirection.Toward, floorBase.shape.VertexLoopDirection);
                tmpEdgeList.Add(segWithPaint);

                //cut original wall segment, and add new segment without paint
                int tmpEdgeNum = newEdges.Count;
                // tmpEdgeNum is fixed first, so pieces appended in this pass are not tested
                // against the same pair, and only the last matching piece is removed.
                int sameRoomEdgeIdx = -1;
                for (int j = 0; j < tmpEdgeNum; j++)
                {
                    Edge2D newEdge = newEdges[j];
                    float edgeLength1 = (newEdge.StartPt - origin).magnitude;
                    float edgeLength2 = (newEdge.EndPt - origin).magnitude;
                    // A piece is cut when it spans [length1, length2] with 0.01 slack at each end.
                    // For edge (0,0)-(10,0) and pair (2,0),(5,0), the whole edge is replaced by
                    // (0,0)-(2,0) and (5,0)-(10,0), and (2,0)-(5,0) goes to the covered list.
                    if ((edgeLength1 < length1 || Mathf.Abs(edgeLength1 - length1) < 0.01f)
                        && (edgeLength2 > length2 || Mathf.Abs(edgeLength2 - length2) < 0.01f))
                    {
                        // Leftovers before a or after b are added only when their length exceeds
                        // 0.01, so a span that reaches an end leaves no sliver.
                        if (Mathf.Abs(edgeLength1 - length1) > 0.01f)
                        {
                            Edge2D segToInsert1 = new Edge2D(newEdge.StartPt, a,
                                Edge2DNormalDirection.Toward, floorBase.shape.VertexLoopDirection);
                            newEdges.Add(segToInsert1);
                        }
                        if (Mathf.Abs(edgeLength2 - length2) > 0.01f)
                        {
                            Edge2D segToInsert2 = new Edge2D(b, newEdge.EndPt,
                            Edge2DNormalDirection.Toward, floorBase.shape.VertexLoopDirection);
                            newEdges.Add(segToInsert2);
                        }
                        sameRoomEdgeIdx = j;
                    }
                }
                if (newEdges.Count != 0 && sameRoomEdgeIdx != -1)
                    newEdges.RemoveAt(sameRoomEdgeIdx);
            }
            #endregion
            // Both lists are merged by insertion on start distance from the origin. With no pairs
            // the covered list is empty and the result is the original edge alone.
            newEdgeList = new List<Edge2D>();
            if ((tmpEdgeList != null) && (tmpEdgeList.Count != 0))
                newEdgeList.Add(tmpEdgeList[0]);
            //sort edge together
            for (int i = 1, iMax = tmpEdgeList.Count; i < iMax; i++)
            {
                Edge2D edgeToInsert = tmpEdgeList[i];
                int num = newEdgeList.Count;
                bool insert = false;
                for (int j = 0; j < num && (!insert); j++)
                {
                    Edge2D newEdge = newEdgeList[j];
                    // Insertion needs a strictly smaller start distance, so on a tie the entry
                    // already placed stays first.
                    if ((edgeToInsert.StartPt - origin).magnitude < (newEdge.StartPt - origin).magnitude)
                    {
                        newEdgeList.Insert(j, edgeToInsert);
                        insert = true;
                    }
                }
                if (!insert)
                    newEdgeList.Add(edgeToInsert);
            }
            //check edge 
            for (int i = 0, iMax = newEdges.Count; i < iMax; i++)
            {
                Edge2D edgeToInsert = newEdges[i];
                int num = newEdgeList.Count;
                bool insert = false;
                for (int j = 0; j < num && (!insert); j++)
                {
                    Edge2D newEdge = newEdgeList[j];
                    if ((edgeToInsert.StartPt - origin).magnitude < (newEdge.StartPt - origin).magnitude)
                    {
                        newEdgeList.Insert(j, edgeToInsert);
                        insert = true;
                    }
                }
                if (!insert)
                    newEdgeList.Add(edgeToInsert);
            }
        }
        #endregion

        #region Relation with other Room
        /// <summary>
        /// If a wall has its corresponding door...
        /// Assign the data for building the it later about the getting the relative room
        /// Divide wall according to does
        /// </summary>
        /// <param name="roomsTrans"> "Rooms"  </param>
        /// <param name="roomWallList"></param>
        public void GetRelativeRoom(Transform roomsTrans, WallBase[] roomWallList,bool checkValid=false,bool needFeedback=false )
        {
            // Null or empty input clears connectedWallList, which GetRelativeRoomTransArray then
            // reports as no related rooms.
            if (roomWallList == null || roomWallList.Length == 0)
            {
                connectedWallList = null;
                return;
            }
            ConnectedWall[] conWallList = new ConnectedWall[roomWallList.Length];
            for (int i = 0; i < roomWallList.Length; i++)
            {
                WallBase wall = roomWallList[i];
                // INVALID pieces get a ConnectedWall, and so a neighbour lookup, whatever
                // checkValid says.
                if (wall.WallTypeBase == WallBase.TypeBase.INVALID)
                {
                    conWallList[i] = (new ConnectedWall(wall));
                    continue;
                }
                // With checkValid, a DOOR piece gets one only when checkDoorValid finds nothing,
                // and VALID pieces stay null. Without it the else branch sets every non-INVALID
                // entry to null.
                if (checkValid == true)
                {
                    //because user might delete the signs, so need to delete again
                    if (wall.WallTypeBase == WallBase.TypeBase.DOOR)
                    {
                        // The cast unboxes the float stored by AssignDoorWallBase; any other
                        // UserData content makes it throw.
                        var isValid = this.checkDoorValid(wall, (float)wall.UserData);
                        if (isValid == false)
                        {
                            conWallList[i] = (new ConnectedWall(wall));
                        }
                    }
                }
                else
                {
                    conWallList[i] = null;
                }
            }
            for (int i = 0; i < conWallList.Length; i++)
            {
                ConnectedWall conWall = conWallList[i];
                if (conWall == null)
                    continue;
                // Null slots are skipped, so only the walls chosen above resolve a related room.
                conWall.GetRelativeRoom(roomsTrans);
            }
            this.connectedWallList = conWallList;
            if(needFeedback)
                debugRoomWallInfo(this.connectedWallList);
        }

        private bool checkDoorValid(WallBase wallBase,float thickness)
        {
            //because there might be some error for user to misguide user
            bool check = false;
            // Casts a ray across the wall line at the midpoint, 1 unit up. It starts thickness out
            // along the normal and runs back along the flipped normal for twice the thickness,
            // covering thickness on each side. With midpoint (0,0), normal (0,1) and thickness 0.2
            // it runs from (0,1,0.2) to (0,1,-0.2). Any collider hit returns true.
            var doorCenter = (wallBase.Edge.StartPt + wallBase.Edge.EndPt) / 2;
            doorCenter += wallBase.Edge.Normal.normalized * thickness;
            var origin = new Vector3(doorCenter.x, 1, doorCenter.y);
            var direction = wallBase.Edge.Normal.Flip().ToVector3XZ();
            var distanceToWall = thickness * 2;
            Ray line = new Ray(origin, direction);
            check = Physics.Raycast(line, distanceToWall);
            return check;
        }

        private void debugRoomWallInfo(ConnectedWall[] connectedWallList)
        {
            // Logs each looked-up wall, then each of its connected edges with the related room's
            // name, or "none" when there is no room.
            for (int i = 0; i < connectedWallList.Length; i++)
            {
                ConnectedWall conWall = connectedWallList[i];
                if (conWall == null)
                    continue;
                WallBase wall = conWall.wall;
                Debug.Log(i + " " + "start : (" + wall.Edge.StartPt.x + ", " + wall.Edge.StartPt.y + ")" + " " +
                    "end : (" + wall.Edge.EndPt.x + ", " + wall.Edge.EndPt.y + ") " + wall.WallTypeBase);
                foreach (ConnectedEdge edge in conWall.connectedEdgeArray)
                {
                    if (edge == null)
                        continue;
                    string roomName = "none";
                    if (edge.otherRoomTransform != null)
                        roomName = edge.otherRoomTransform.name;
                    Debug.Log(i + " " + "start : (" + edge.edge.StartPt.x + ", " + edge.edge.StartPt.y + ")" + " " +
                        "end : (" + edge.edge.EndPt.x + ", " + edge.edge.EndPt.y + ") " + roomName);
                }
            }
        }
        /// <summary>
        /// After Call the GetRelativeRoom Function, you can get the list of which room its walls connecting to
        /// </summary>
        /// <returns></returns>
        public Transform[] GetRelativeRoomTransArray()
        {
            // Collects the distinct otherRoomTransform values over all connected edges. The order
            // follows HashSet enumeration, not wall order, and the result is only meaningful after
            // GetRelativeRoom.
            HashSet<Transform> conRoomTrans = new HashSet<Transform>();
            // A room whose wall list was empty has no connected walls, so no related rooms.
            if (this.connectedWallList == null)
            {
                return new Transform[0];
            }
            foreach (ConnectedWall connectedWall in this.connectedWallList)
            {
                if (connectedWall == null)
                    continue;
                foreach (ConnectedEdge edge in connectedWall.connectedEdgeArray)
                {
                    Transform transform = edge.otherRoomTransform;
                    if (transform != null)
                    {
                        if (conRoomTrans.Contains(transform) == false)
                            conRoomTrans.Add(transform);
                    }
                }
            }
            Transform[] ret = new Transform[conRoomTrans.Count];
            conRoomTrans.CopyTo(ret);
            return ret;
        }
        #endregion
        #region objects
        public List<GameObject> FindAllWindow()
        {
            List<GameObject> windowGOList = new List<GameObject>();
            // Searches the whole scene by name on each call and returns an empty list when the
            // rooms object is absent. No field of this room is read or changed.
            GameObject roomsGo = GameObject.Find(InteConstants.ROOMS_IN_SCENE);
            if (roomsGo != null)
            {
                FindAllWindowCore(roomsGo.transform, windowGOList);
            }
            return windowGOList;
        }
        /// <summary>
        /// Walks only two levels, each room and then its children named WindowFrame or Windowsill,
        /// and takes their direct children as windows.
        /// </summary>
        private void FindAllWindowCore(Transform rooms, List<GameObject> windowGOList)
        {
            foreach (Transform roomTrans in rooms)
            {
                foreach (Transform roomChild in roomTrans)
                {
                    if (roomChild.name == "WindowFrame" || roomChild.name == "Windowsill")
                    {
                        foreach (Transform window in roomChild)
                        {
                            windowGOList.Add(window.gameObject);
                        }
                    }
                }
            }
        }
        public List<GameObject> FindAllDoor()
        {
            List<GameObject> doorGOList = new List<GameObject>();
            GameObject roomsGo = GameObject.Find(InteConstants.ROOMS_IN_SCENE);
            if (roomsGo != null)
            {
                FindAllDoorCore(roomsGo.transform, doorGOList);
            }
            return doorGOList;
        }
        /// <summary>
        /// Same two-level walk as for windows, but only children named Doorframe are searched for
        /// doors.
        /// </summary>
        private void FindAllDoorCore(Transform rooms, List<GameObject> doorGOList)
        {
            foreach (Transform roomTrans in rooms)
            {
                foreach (Transform roomChild in roomTrans)
                {
                    if (roomChild.name == "Doorframe")
                    {
                        foreach (Transform door in roomChild)
                        {
                            doorGOList.Add(door.gameObject);
                        }
                    }
                }
            }
        }


        public void AddWindow(List<GameObject> roomWindows)
        {
            foreach (GameObject window in roomWindows)
            {
                if (window != null)
                {
                    Vector2D[] furBoundVertices = GetBoundings(window);
                    Polygon2D polygon = new Polygon2D(furBoundVertices);
                    // A window is kept only when its footprint intersects the floor shape; AddDoor
                    // additionally accepts footprints the floor contains.
                    if (floorBase.shape.IsIntersect(polygon, true))
                    {
                        windowListBase.Add(window);
                    }
                }
            }
        }
        private Vector2D[] GetBoundings(GameObject componentGo)
        {
            // Turns the CubeObject's World2DPolygonLarge vertices into Vector2D so a Polygon2D
            // footprint can be built from them.
            CubeObject cube = new CubeObject(componentGo.transform);
            Vector2D[] vertices = new Vector2D[cube.World2DPolygonLarge.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = cube.World2DPolygonLarge[i].ToVector2D();
            }
            return vertices;
        }

        public void AddDoor(List<GameObject> roomDoors)
        {
            foreach (GameObject door in roomDoors)
            {
                if (door != null)
                {
                    Vector2D[] furBoundVertices = GetBoundings(door);
                    Polygon2D polygon = new Polygon2D(furBoundVertices);
                    // Doors pass on intersection or, failing that, containment in the floor shape.
                    // Nothing checks for repeats, so passing the same door twice adds it twice.
                    if (floorBase.shape.IsIntersect(polygon, true))
                    {
                        doorListBase.Add(door);
                    }else if (floorBase.shape.IsContain(polygon))
                    {
                        doorListBase.Add(door);
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Pairs a segment of the floor outline with its classification. RoomBase builds fresh
    /// instances at each splitting pass and retypes them in place for doors.
    /// </summary>
    public class WallBase
    {
        protected Edge2D edge;
        protected TypeBase wallTypeBase;
        public WallBase(Edge2D edge, TypeBase typeBase)
        {
            this.edge = edge;
            wallTypeBase = typeBase;
        }
        /// <summary>
        /// INVALID means no wall mesh matched the piece, VALID that one did, and DOOR is set by
        /// AssignDoorWallBase on the piece holding a door.
        /// </summary>
        public enum TypeBase
        {
            INVALID, VALID, DOOR
        }
        public Edge2D Edge
        {
            get { return edge; }
            set { edge = value; }
        }
        public TypeBase WallTypeBase
        {
            get { return wallTypeBase; }
            set { wallTypeBase = value; }
        }
        /// <summary>
        /// Untyped slot. RoomBase stores the door bound's z size here for DOOR pieces and reads it
        /// back as a float.
        /// </summary>
        public object UserData
        {
            get; set;
        }
    }
}
