/*
 * Works out where each door sits on a wall and which way it swings. InitDoorInfo wraps each door
 * GameObject of a room in a FurnitureBase and snaps it to the nearest wall that is parallel to its
 * facing, storing the door's end points, their midpoint and the wall normal. GetDoorOpenDirection
 * must run on those records afterwards. It probes the floor just off each door's midpoint, against
 * the wall normal, to find the room on that side, then looks up the room-name pair in the
 * GetDoorOpenDir table to choose PUSH or PULL.
 */
using ApartmentTools.Helper;
using ApartmentTools.Shape;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ApartmentTools.Node
{
    public class DoorBase
    {
        public DoorBase()
        {
        }

        /// <summary>
        /// Builds a new table on every call. Each entry is split on commas into [room A, room B,
        /// mode], and the mode applies to a door seen from room A toward room B.
        /// GetDoorOpenDirection inverts the mode when it finds the pair in reverse order. Any mode
        /// text other than "pull" counts as push.
        /// </summary>
        public List<string[]> GetDoorOpenDir()
        {
            List<string[]> list = new List<string[]>();
            list.Add("Livingroom,Bedroom,push".Split(','));
            list.Add("Livingroom,MasterBedroom,push".Split(','));
            list.Add("Diningroom,Bedroom,push".Split(','));
            list.Add("Diningroom,MasterBedroom,push".Split(','));
            list.Add("Diningroom,Livingroom,pull".Split(','));
            list.Add("Bathroom,Bedroom,pull".Split(','));
            list.Add("Bathroom,MasterBedroom,pull".Split(','));
            list.Add("Bathroom,Livingroom,pull".Split(','));
            list.Add("Bathroom,Diningroom,pull".Split(','));
            list.Add("Kitchen,Bedroom,push".Split(','));
            list.Add("Kitchen,MasterBedroom,push".Split(','));
            list.Add("Kitchen,Livingroom,pull".Split(','));
            list.Add("Kitchen,Diningroom,pull".Split(','));
            list.Add("Kitchen,Bathroom,push".Split(','));
            list.Add("Studyroom,Bedroom,pull".Split(','));
            list.Add("Studyroom,MasterBedroom,pull".Split(','));
            list.Add("Studyroom,Livingroom,pull".Split(','));
            list.Add("Studyroom,Diningroom,pull".Split(','));
            list.Add("Studyroom,Bathroom,push".Split(','));
            list.Add("Studyroom,Kitchen,pull".Split(','));
            list.Add("Balcony,Bedroom,pull".Split(','));
            list.Add("Balcony,MasterBedroom,pull".Split(','));
            list.Add("Balcony,Livingroom,pull".Split(','));
            list.Add("Balcony,Diningroom,pull".Split(','));
            list.Add("Balcony,Bathroom,pull".Split(','));
            list.Add("Balcony,Kitchen,pull".Split(','));
            list.Add("Balcony,Studyroom,pull".Split(','));
            list.Add("Hallway,Bedroom,push".Split(','));
            list.Add("Hallway,MasterBedroom,push".Split(','));
            list.Add("Hallway,Kitchen,push".Split(','));
            list.Add("Hallway,Studyroom,push".Split(','));
            list.Add("Hallway,Balcony,push".Split(','));
            list.Add("Hallway,Bathroom,push".Split(','));
            // The Cloakroom pairs are listed in both orders, and the scan stops at the first
            // match. Both orders agree: from MasterBedroom toward Cloakroom, this row matches in
            // reverse and pull inverts to PUSH, which is the same result as the
            // MasterBedroom,Cloakroom,push row.
            list.Add("Cloakroom,MasterBedroom,pull".Split(','));
            list.Add("Cloakroom,Bathroom,pull".Split(','));
            list.Add("MasterBedroom,Cloakroom,push".Split(','));
            list.Add("Bathroom,Cloakroom,push".Split(','));

            return list;
        }

        /// <summary>
        /// Every door in room.doorListBase yields one record, in the same order. This includes a
        /// door for which initDoorFurnitureBase finds no wall; its record keeps default geometry,
        /// with FurnRotation and FurVerCenter left at zero.
        /// </summary>
        public List<FurnitureBase> InitDoorInfo(RoomBase room)
        {
            List<FurnitureBase> furnListInRoom = new List<FurnitureBase>();

            List<GameObject> doorListInRoom = room.doorListBase;

            foreach (GameObject doorGO in doorListInRoom)
            {
                FurnitureBase furnBase = new FurnitureBase(doorGO);

                initDoorFurnitureBase(doorGO.transform, room.wallListBase, furnBase);

                furnListInRoom.Add(furnBase);
            }

            return furnListInRoom;
        }



        // find target floor for raycast from wall
        public List<DoorInfo> GetDoorOpenDirection(Transform roomTrans, List<FurnitureBase> doorFurnList)
        {
            // Floors of every room under the shared parent are candidates, including this room's
            // own floor. The first collider hit wins, so list order settles overlaps.
            List<Transform> allValidFloorTransform = FloorBase.FlattenFloorInAllRooms(roomTrans.parent);

            List<DoorInfo> doorInfoList = new List<DoorInfo>();

            List<string[]> list = GetDoorOpenDir();

            // Only the text before the first space or underscore is compared against the table, so
            // "Bedroom_2" and "Bedroom 1" both become "Bedroom".
            string roomName = roomTrans.name.Split(' ', '_')[0];
            
            for (int i = 0; i < doorFurnList.Count; i++)
            {
                FurnitureBase furn = doorFurnList[i];

                // set up raycast: project ray downwards
                // the raycast is form the small offset of furn
                Vector2 offset = furn.FurnRotation.normalized;
                // FurnRotation holds the wall normal, so the probe lands 0.2 units behind the wall
                // line. A zero normal, from a door that matched no wall, normalizes to zero and
                // gives no offset.
                offset = offset * 0.2f;

                Vector2 world2DCenter = furn.FurVerCenter;
                Transform floor = null;
                // The ray starts at height 0.1 and is tested over 10 units downward, so only
                // floors whose surface lies between 0.1 and -9.9 in Y can be hit.
                Vector3 raycastPos = new Vector3(world2DCenter.x - offset.x, 0.1f, world2DCenter.y - offset.y);//door偏移后的center
                Vector3 direction = Vector3.down;
                Ray foundDistanceRay = new Ray(raycastPos, direction);  
                      
                RaycastHit hit;

                foreach (Transform trans in allValidFloorTransform)
                {
                    Collider coll = trans.GetComponent<Collider>();
                    if (coll == null)
                        continue;

                    if (coll.Raycast(foundDistanceRay, out hit, 10.0f))
                    {
                        floor = trans;
                        break;
                    }
                }

                if (floor != null)
                {
                    // for door, assume only two rooms connect, at most.
                    // This assumes the floor sits at Room/Floor/<floor>, so its grandparent is the
                    // room.
                    Transform otherRoomTrans = floor.parent.parent;
                    string otherRoomName = otherRoomTrans.name.Split(' ', '_')[0];

                    bool decided = false;
                    // Example: from room "Livingroom" toward "Bedroom", the row
                    // Livingroom,Bedroom,push matches directly and gives PUSH. From "Bedroom"
                    // toward "Livingroom", the same row matches in reverse and gives PULL.
                    foreach (string[] names in list)
                    {
                        if (roomName == names[0] && otherRoomName == names[1])
                        {
                            string str = names[2];
                            if (str == "pull")
                            {
                                doorInfoList.Add(new DoorInfo(doorFurnList[i], DoorInfo.DoorOpenType.PULL, otherRoomName));
                                decided = true;
                                break;
                            }
                            else
                            {
                                doorInfoList.Add(new DoorInfo(doorFurnList[i], DoorInfo.DoorOpenType.PUSH, otherRoomName));
                                decided = true;
                                break;
                            }
                        }
                        else if (roomName == names[1] && otherRoomName == names[0])
                        {
                            string str = names[2];
                            if (str == "pull")
                            {
                                doorInfoList.Add(new DoorInfo(doorFurnList[i], DoorInfo.DoorOpenType.PUSH, otherRoomName));
                                decided = true;
                                break;
                            }
                            else
                            {
                                doorInfoList.Add(new DoorInfo(doorFurnList[i], DoorInfo.DoorOpenType.PULL, otherRoomName));
                                decided = true;
                                break;
                            }
                        }
                    }
                    // Pairs missing from the table, such as Bedroom to Bedroom, default to PULL
                    // but still record the other room's name.
                    if (!decided)
                    {
                        doorInfoList.Add(new DoorInfo(doorFurnList[i], DoorInfo.DoorOpenType.PULL, otherRoomName));
                    }

                }
                else
                {
                    // With no floor under the probe, the door still gets an entry: PULL, with a
                    // null room name.
                    doorInfoList.Add(new DoorInfo(doorFurnList[i], DoorInfo.DoorOpenType.PULL, null));
                }
            }

            return doorInfoList;
        }

        /// <summary>
        /// Returns the world-space unit normal of the largest triangle found in any MeshFilter on
        /// trans or its children, or Vector3.zero if no triangle has positive area. Because the
        /// comparison is strict, the first of several equal-area triangles is kept. The normal's
        /// sign follows the winding order through (v0-v1)x(v0-v2).
        /// </summary>
        public static Vector3 findMaxAreaNormal(Transform trans)
        {
            float maxArea = 0.0f;
            Vector3 maxNormalVector = Vector3.zero;

            MeshFilter[] mfArray = trans.GetComponentsInChildren<MeshFilter>();

            for (int j = 0; j < mfArray.Length; j++)
            {
                Matrix4x4 toWorld = mfArray[j].transform.localToWorldMatrix;

                Mesh mesh = mfArray[j].sharedMesh;

                if (mesh == null)
                    continue;

                Vector3[] meshVertex = mesh.vertices;
                int[] triangle = mesh.triangles; //3 vertex to a line

                int triangleCount = (triangle.Length / 3);

                for (int i = 0; i < triangleCount; i++)
                {
                    int firstIndex = i * 3;

                    Vector3 v0 = meshVertex[triangle[firstIndex]];
                    Vector3 v1 = meshVertex[triangle[firstIndex + 1]];
                    Vector3 v2 = meshVertex[triangle[firstIndex + 2]];

                    // MultiplyVector ignores translation, so the edges reach world space with
                    // rotation and scale, and scale counts in both the area and the normal.
                    Vector3 normal = Vector3.Cross(toWorld.MultiplyVector(v0 - v1), toWorld.MultiplyVector(v0 - v2));

                    // Half the cross product's length is the triangle's area. For example, edges
                    // (1,0,0) and (0,0,2) give a cross product of (0,-2,0), so the area is 1.
                    float area = Mathf.Abs(normal.magnitude * 0.5f);

                    if (area > maxArea)
                    {
                        maxArea = area;
                        maxNormalVector = normal.normalized;
                    }
                }
            }

            return maxNormalVector;
        }

        /// <summary>
        /// The door's local +Z direction selects candidate walls, and its box centre picks the
        /// nearest one. The box outline, projected onto that wall, gives the door's span. If no
        /// wall matches, the method logs an error and returns without setting any field.
        /// </summary>
        public void initDoorFurnitureBase(Transform furnTrans, WallBase[] wallBaseList, FurnitureBase furnBase)
        {
            // 1. get box info
            CubeObject box = new CubeObject(furnTrans);
            // 2. find door orient
            Vector3 doorFurnDir = box.LocalToWorldMatrix.MultiplyVector(Vector3.forward);
            Vector3 doorWorldCenter = box.LocalToWorldMatrix.MultiplyPoint3x4((box.LocalBound.min + box.LocalBound.max) / 2.0f);
            float minDist = float.MaxValue;
            WallBase targetWall = null;
            foreach (WallBase wall in wallBaseList)
            {
                Edge2D wallEdge = wall.Edge;
                Vector2 wallNormal = wallEdge.Normal;

                // A wall qualifies when its normal is parallel or opposite to the door's XZ
                // facing. For unit vectors, a difference below 0.1 means an angle under about 5.7
                // degrees, since 2·sin(θ/2) < 0.1.
                if ((wallNormal.normalized - doorFurnDir.ToVector2XZ().normalized).magnitude < 0.1f
                    || (wallNormal + doorFurnDir.ToVector2XZ().normalized).magnitude < 0.1f)
                {
                    // then the door orientation and wall normal is match
                }
                else
                    continue;

                // The distance is the XZ distance from the box centre to the wall segment. The
                // closest qualifying wall wins, and on a tie the earlier wall is kept.
                float distance = Utils.GetDistanceFromPointToSegment(doorWorldCenter.ToVector2XZ(), wallEdge.StartPt, wallEdge.EndPt);

                if (minDist > distance)
                {
                    minDist = distance;
                    targetWall = wall;
                }
            }// end each wall

            if (targetWall == null)
            {
                Debug.LogError("Not found target wall : " + Utils.getChainName(furnTrans));
                return;
            }

            // project the box points to the wall edge
            List<Vector2> boxProjVertexList = projectPointsToEdge(box.World2DPolygon, targetWall.Edge);
            // get two farthest point
            Vector2 left, right;
            // The two projected points farthest apart are the door's ends along the wall line.
            // Example: on wall (0,0)-(4,0), projected corners at x = 1, 1, 2, 2 give ends (1,0)
            // and (2,0).
            Utils.GetLongestTwoPoints(boxProjVertexList.ToArray(), out left, out right);


            // adjust two point to wall start, end points
            if (!RoomBase.isAtEdge(left,targetWall.Edge, 0.01f))
                left = (left - targetWall.Edge.StartPt).magnitude < (left - targetWall.Edge.EndPt).magnitude ? targetWall.Edge.StartPt : targetWall.Edge.EndPt;

            // The projection is onto the infinite wall line, so, as with left above, an end that
            // lies off the wall is moved to the nearer wall endpoint. For example, (4.3,0) on wall
            // (0,0)-(4,0) becomes (4,0).
            if (!RoomBase.isAtEdge(right,targetWall.Edge, 0.01f))
                right = (right - targetWall.Edge.StartPt).magnitude < (right - targetWall.Edge.EndPt).magnitude ? targetWall.Edge.StartPt : targetWall.Edge.EndPt;
            
            furnBase.LocalBound = box.LocalBound;
            furnBase.WorldBoundPoints = box.World2DPolygon;
            furnBase.FurnLeftPoint = left;
            furnBase.FurnRightPoint = right;
            furnBase.FurnRotation = targetWall.Edge.Normal;
            furnBase.LocalToWorldMatx = furnTrans.localToWorldMatrix;
            // FurVerCenter lies on the wall line, for example (1.5,0) for ends (1,0) and (2,0).
            // Together with FurnRotation, it is the input GetDoorOpenDirection uses to build its
            // probe.
            furnBase.FurVerCenter = (left + right) / 2;
                                  
            furnBase.UnityInstanceId = furnTrans.gameObject.GetInstanceID();
            furnBase.ObjectPath = furnTrans.name;
        }

        private static List<Vector2> projectPointsToEdge(Vector2[] points, Edge2D edge)
        {
            List<Vector2> list = new List<Vector2>();

            foreach (Vector2 pt in points)
            {
                Vector2 ret = projectPointToEdge(pt, edge);
                list.Add(ret);
            }
            return list;
        }

        /// <summary>
        /// Projects the point perpendicularly onto the infinite line through the edge; the result
        /// is not clamped to the segment. If |dx| ≤ 0.001, the edge counts as vertical and the
        /// point keeps its y. If the slope's magnitude is ≤ 0.001, the edge counts as horizontal
        /// and the point keeps its x but takes the start point's y.
        /// </summary>
        private static Vector2 projectPointToEdge(Vector2 point, Edge2D edge)
        {
            Vector2 ret = new Vector2();
            if (Mathf.Abs(edge.StartPt.x - edge.EndPt.x) <= 0.001)
            {
                // vertical
                ret.x = edge.StartPt.x;
                ret.y = point.y;
            }
            else
            {
                // calc line slope
                float m = (edge.EndPt.y - edge.StartPt.y)/(edge.EndPt.x - edge.StartPt.x);

                // check horizontal
                if (Mathf.Abs(m) <= 0.001)
                {
                    ret.x = point.x;
                    ret.y = edge.StartPt.y;
                }
                else
                {
                    // This is where the edge line meets the perpendicular through the point, which
                    // has slope -1/m. Example: edge (0,0)-(2,2) gives m = 1; for point (2,0), x =
                    // (0 + 2 + 0 - 0)/2 = 1 and y = -(1 - 2) + 0 = 1, so the result is (1,1).
                    ret.x = (m*edge.StartPt.x + point.x/m + point.y - edge.StartPt.y)/(1/m + m);
                    ret.y = -1/m*(ret.x - point.x) + point.y;
                }
            }

            return ret;
        }
    }


}
