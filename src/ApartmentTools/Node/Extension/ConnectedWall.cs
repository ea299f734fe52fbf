/*
 * Splits one wall into consecutive pieces according to which room's floor lies just behind it.
 * GetRelativeRoom steps along the wall every 0.01 units, moves each sample 0.01 against the wall
 * normal, and drops a ray from height 1 onto the floors of all rooms. A new piece starts wherever
 * the floor that is hit changes, and each piece records the room that owns the floor, or null.
 * FlattenValidConnectedEdge then collects only the pieces that have a room, from walls that have
 * already been processed.
 */
using UnityEngine;
using System.Collections.Generic;
using ApartmentTools.Helper;
using ApartmentTools.Shape;
using ApartmentTools.Node;
using ApartmentTools.Node.Extension;
using System.Linq;

namespace ApartmentTools.Node.Extension
{
    public class ConnectedWall
    {

        public WallBase wall;
        public ConnectedEdge[] connectedEdgeArray;

        /// <summary>
        /// The step size also sets where pieces can end: every piece boundary except the wall end
        /// falls on a multiple of 0.01 from the wall start.
        /// </summary>
        float step = 0.01f; // move in edge
        float raycastForwardDist = 0.01f; // offset of raycast starting position
        float raycastHeight = 1.0f; // start height of raycast
        float raycastDistance = 10.0f; // raycast max distance

        public ConnectedWall(WallBase wall)
        {
            this.wall = wall;
        }

        /// <summary>
        /// 获取对应墙体的连接情况，并结合room节点找到
        /// </summary>
        /// <param name="roomsTrans"></param>
        public void GetRelativeRoom(Transform roomsTrans)
        {
            // get wall basic info
            Edge2D edge = wall.Edge;
            Vector2 wallStartPt = edge.StartPt;
            Vector2 wallEndPt = edge.EndPt;
            Vector2 wallNormal = edge.Normal;
            Edge2DNormalDirection wallNormalDir = edge.NormalDir;

            // get valid floor transform list in rooms
            List<Transform> validFloorTranslist = FloorBase.FlattenFloorInAllRooms(roomsTrans);

            // prepare temp data
            List<ConnectedEdge> connectedEdgeList = new List<ConnectedEdge>();
            Vector2 lastRoomStartPt, currentRoomEndPt, lastRaycastStartPt, currentRaycastStartPt;
            Transform lastTransform;

            // [v1: 2014-01-26] init
            Vector2 vec = wallEndPt - wallStartPt;
            Vector2 direction = vec.normalized;
            lastRoomStartPt = wallStartPt;
            lastRaycastStartPt = wallStartPt;
            currentRaycastStartPt = wallStartPt + step / 2 * direction; // the step/2 initial offset
            lastTransform = null; // for detect border

            // [v1: 2014-01-26] project along the wall with specify step to get raycast start point
            // don't exceed the total length of the wall
            float totalLengthSq = edge.Length * edge.Length;
            // lastRaycastStartPt runs half a step behind the sample point, and a change is
            // recorded at its position. Example: a wall of length 0.045 is sampled at 0.005,
            // 0.015, 0.025 and 0.035, and the loop stops because the next boundary, 0.05, would
            // pass the end. If floor A is hit up to 0.015 and floor B from 0.025, the pieces are
            // [0, 0.02] for A's room and [0.02, 0.045] for B's. A wall shorter than 0.01 takes no
            // samples and yields one piece with a null room.
            while ((lastRaycastStartPt + step * direction - wallStartPt).sqrMagnitude < totalLengthSq)
            {
                // create raycast point (XZ plane)
                Vector3 raycastPt = (currentRaycastStartPt - raycastForwardDist * wallNormal).ToVector3XZ();
                raycastPt.y = raycastHeight;

                // find hit floor transform
                Transform foundFloorTransform = findHitFloorTransform(raycastPt, validFloorTranslist);

                if (foundFloorTransform != lastTransform)
                {
                    // 之前没命中到, 那么先创建connectedEdge存储对应数据
                    if (lastRoomStartPt != lastRaycastStartPt)
                    {
                        ConnectedEdge tempConnectedEdge = getConnectedEdge(lastTransform, lastRoomStartPt, lastRaycastStartPt, wallNormal, wallNormalDir);
                        connectedEdgeList.Add(tempConnectedEdge);
                        lastRoomStartPt = lastRaycastStartPt;
                    }

                    lastTransform = foundFloorTransform;
                }

                lastRaycastStartPt += step * direction;
                currentRaycastStartPt += step * direction;
            }

            // 最后一段单独处理:  转接生成最后一段
            ConnectedEdge lastTempConnectedEdge = getConnectedEdge(lastTransform, lastRoomStartPt, wallEndPt, wallNormal, wallNormalDir);
            connectedEdgeList.Add(lastTempConnectedEdge);

            // store result
            connectedEdgeArray = connectedEdgeList.ToArray();
        }

        private ConnectedEdge getConnectedEdge(Transform floorTrans, Vector2 startPt, Vector2 endPt, Vector2 normal, Edge2DNormalDirection normalDir)
        {
            Transform room = null;
            if (floorTrans != null)
            {
                room = getRoomFromFloor(floorTrans);
            }
            
            Edge2D partEdge = new Edge2D(startPt, endPt, normal, normalDir);
            ConnectedEdge ce = new ConnectedEdge(partEdge, room);
            return ce;
        }

        private Transform findHitFloorTransform(Vector3 raycastPt, List<Transform> floorTransList)
        {
            Ray ray = new Ray(raycastPt, Vector3.down);
            RaycastHit hitInfo;
            Transform found = null;

            // loop to test each floor
            foreach (var floorTrans in floorTransList)
            {
                Collider collider = floorTrans.GetComponent<Collider>();

                if (collider == null)
                    continue;

                if (collider.Raycast(ray, out hitInfo, raycastDistance))
                {
                    found = floorTrans;
                    break;
                }
            }

            return found;
        }

        private Transform getRoomFromFloor(Transform floorTrans)
        {
            // floorTrans: ROOTNAME/ROOMNAME/Floor/FloorOnlyOne
            Transform floorFolderTrans = floorTrans.parent;

            Transform roomTrans = floorFolderTrans.parent;

            return roomTrans;
        }

        /// <summary>
        /// GetRelativeRoom must already have run on every non-null wall, because a wall that hasn't
        /// been processed still has a null connectedEdgeArray. Pieces without a room are dropped,
        /// and the result follows wall order, then piece order.
        /// </summary>
        public static List<ConnectedEdge> FlattenValidConnectedEdge(ConnectedWall[] connectedWallArray)
        {
            List<ConnectedEdge> list = new List<ConnectedEdge>();
            foreach (ConnectedWall cWall in connectedWallArray)
            {
                if (cWall == null)
                    continue;
               
                ConnectedEdge[] edgeArray = cWall.connectedEdgeArray;
                foreach (var cedge in edgeArray)
                {
                    if (cedge.otherRoomTransform == null)
                        continue;

                    list.Add(cedge);
                }
            }

            return list;
        }
    }
}
