/*
 * Loads one room from its Transform into a RoomBase: floor outline, walls, doors, windows with
 * their opening directions, and neighbouring rooms among its siblings. RoomManager reads the
 * results through the accessors below after InitRoom succeeds.
 */
using System.Collections.Generic;
using UnityEngine;
using ApartmentTools;
using Brateza.Extension.Unity;
using ApartmentTools.Node;

namespace ApartmentTools
{
    public class RoomTools
    {
        private RoomBase room;

        /// <summary>
        /// Valid only after InitRoom; before it, room is null.
        /// </summary>
        public List<GameObject> GetRoomDoors
        {
            get { return room.doorListBase; }
        }

        public List<GameObject> GetRoomWindows
        {
            get { return room.windowListBase; }
        }

        //加载房间
        public bool InitRoom(Transform roomTrans)
        {
            room = new RoomBase();

            Transform floorTran = roomTrans.Find("Floor");
            FloorBase roomFloor = new FloorBase();

            // 状态检查：没有Floor？可能！
            if (!roomFloor.Init2DShapeBase(floorTran))
            {
                return false;
            }

            // Results of the later steps are not checked, so once the floor loads the method
            // returns true.
            room.AssignFloor(roomFloor);

            //创建三维墙体
            var wallTransforms = Utils.searchByFullPathOrAName(roomTrans, "Wall");

            foreach (Transform wallTran in wallTransforms)
            {
                room.AddWallObject(wallTran.gameObject);
            }

            // 状态检查：失败就算了，没有墙体了。不可能，早就发现了
            room.AssignWallBase(roomTrans);

            // 查找 Door Node

            List<GameObject> doorlist = room.FindAllDoor();
            room.AddDoor(doorlist);
            // 查找 Window Node

            List<GameObject> windowlist = room.FindAllWindow();
            room.AddWindow(windowlist);

            //查找 Door/Entrance
            DoorBase door = new DoorBase();

            //这里是墙面图元
            List<FurnitureBase> doorWallFurniture = door.InitDoorInfo(room);

            room.doorInfoList = door.GetDoorOpenDirection(roomTrans, doorWallFurniture);

            //房间Wall对应此房间内的Door的对应关系
            room.AssignDoorWallBase();

            // 状态检查
            room.GetRelativeRoom(roomTrans.parent, room.wallListBase, true, false);

            // Reaching here needs only a loaded floor; neighbours were searched among the children
            // of roomTrans.parent.
            return true;
        }

        public bool GetOneMainDoorEnterPos(ref Vector3 doorCenterPos, ref Vector3 doorInnerDir)
        {
            // A door with no room behind it leads out of the apartment; its wall normal points
            // into this room.
            foreach (DoorInfo doorInfo in room.doorInfoList)
            {
                if (doorInfo.otherRoomName != null)
                    continue;

                FurnitureBase door = doorInfo.door;
                // The footprint center's x and y become world x and z, with height from the door
                // object itself; the first door with no room behind it wins, and on false both ref
                // values stay as given.
                doorCenterPos = new Vector3(door.FurVerCenter.x, door.OriginGO.transform.position.y, door.FurVerCenter.y);
                Vector2 dir = door.FurnRotation.normalized;
                doorInnerDir = new Vector3(dir.x, 0, dir.y);
                return true;
            }

            return false;
        }

        public Transform[] GetRelativeRoomTransform()
        {
            return room.GetRelativeRoomTransArray();
        }
    }
}
