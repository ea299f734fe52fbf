/*
 * Builds a room model from the children of a rooms node that have a Floor child. It then fills
 * doors, windows and room relations either from each room's geometry through RoomTools or from a
 * saved ApartmentInfo. Related rooms are merged into groups, and roomGroupsPool maps each grouped
 * room to one group array shared by all its members; the group lookups, CreateApartmentInfo and
 * SwitchToRoomGroup all read that pool. An Initialize overload must run first: FindRooms fills
 * subRooms and roomCount, then DefineRelatives or ParseApartmentInfo fills the per-room arrays,
 * indexed like subRooms. Static helpers toggle ceilings and pick a first-person start pose from a
 * marker node or from the main door.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Brateza.Extension.Unity;
using Brateza.Helper;
using System.Text;

namespace ApartmentTools
{
    public class RoomManager
    {
        // ApartmentInfo

        public Transform roomsNode;
        public Transform[] subRooms;
        /// <summary>
        /// relatives[i] holds the subRooms indexes, matched by name, of the rooms RoomTools reports
        /// as related to room i; it stays null for an unhealthy room and is never filled by
        /// ParseApartmentInfo.
        /// </summary>
        public int[][] relatives;
        /// <summary>
        /// isHealthyRooms[i] is true when InitRoom accepted room i; only DefineRelatives fills it.
        /// </summary>
        public bool[] isHealthyRooms;
        /// <summary>
        /// Every room of a group is a key mapped to the same array instance, so comparing
        /// references tells groups apart; rooms outside any group are not keys.
        /// </summary>
        Dictionary<Transform, Transform[]> roomGroupsPool;
        /// <summary>
        /// roomDoors and roomWindows are indexed like subRooms; an entry can be a null object when
        /// a saved path no longer resolves.
        /// </summary>
        public GameObject[][] roomDoors;
        public GameObject[][] roomWindows;
        public int roomCount;
        /// <summary>
        /// Starts true and is cleared by DefineRelatives once any room fails InitRoom; nothing here
        /// sets it back to true.
        /// </summary>
        public bool IsHealthy = true;

        /// <summary>
        /// Check (GameObject.Find(InteConstants.ROOMS_IN_SCENE) != null).
        /// </summary>
        public static RoomManager GetRoomManager()
        {
            // Returns null when no object of that name exists; otherwise the manager has gone
            // through the geometry-based Initialize, so relatives, health flags and groups are
            // computed.
            var roomsObj = GameObject.Find(InteConstants.ROOMS_IN_SCENE);
            if (roomsObj != null)
            {
                var roomMgr = new RoomManager();
                roomMgr.Initialize(roomsObj.transform);
                return roomMgr;
            }
            return null;
        }

        /// <summary>
        /// Just for detail info.
        /// </summary>
        public ApartmentInfo CreateApartmentInfo(string apartmentType, string style, string subStyle)
        {
            // Reads roomWindows, roomDoors and roomGroupsPool, so an Initialize overload must have
            // succeeded first; every per-room array is sized by roomCount and filled by room
            // index.
            var apartmentInfo = new ApartmentInfo();
            apartmentInfo.OriginalPath = string.Format("{0}/{1}/{2}", apartmentType, style, subStyle);
            apartmentInfo.ApartmentType = apartmentType;
            apartmentInfo.ApartmentStyle = style;
            apartmentInfo.RoomNames = new string[roomCount];
            apartmentInfo.roomAreas = new string[roomCount];
            apartmentInfo.Windows = new string[roomCount][];
            apartmentInfo.Doors = new string[roomCount][];
            apartmentInfo.MarkerInfos = new string[roomCount][];
            // One separator joins both marker fields and group names and is stored in the info, so
            // ParseApartmentInfo can split the saved groups with it.
            var separator = "__";
            apartmentInfo.Separator = separator;
            float apartmentArea = 0;
            for (var roomIndex = 0; roomIndex < roomCount; roomIndex++)
            {
                var subRoom = subRooms[roomIndex];
                apartmentInfo.RoomNames[roomIndex] = subRoom.name;
                // Each room's area is kept as text, and the running sum becomes ApartmentArea
                // after the loop.
                var roomArea = subRoom.GetRoomArea();
                apartmentInfo.roomAreas[roomIndex] = roomArea.ToString();
                apartmentArea += roomArea;

                // Window:
                var thisRoomWindows = roomWindows[roomIndex];
                // A null slot, left by a room that failed InitRoom, becomes an empty array so
                // every Windows entry is non-null; doors below follow the same rule.
                if (thisRoomWindows != null)
                {
                    var thisCount = thisRoomWindows.Length;
                    apartmentInfo.Windows[roomIndex] = new string[thisCount];
                    for (var i = 0; i < thisCount; i++)
                    {
                        var win = thisRoomWindows[i];
                        // Windows are stored by full hierarchy path, which ParseApartmentInfo
                        // later resolves with GameObject.Find.
                        apartmentInfo.Windows[roomIndex][i] = win.transform.GetFullPath();
                    }
                }
                else
                {
                    apartmentInfo.Windows[roomIndex] = new string[0];
                }

                // Door:
                var thisRoomDoors = roomDoors[roomIndex];
                if (thisRoomDoors != null)
                {
                    var thisCount = thisRoomDoors.Length;
                    apartmentInfo.Doors[roomIndex] = new string[thisCount];
                    for (var i = 0; i < thisCount; i++)
                    {
                        var door = thisRoomDoors[i];
                        apartmentInfo.Doors[roomIndex][i] = door.transform.GetFullPath();
                    }
                }
                else
                {
                    apartmentInfo.Doors[roomIndex] = new string[0];
                }

                // Only markers on active objects are found, since includeInactive is left false;
                // each becomes brand__type__prefabName.
                var markers = subRoom.GetComponentsInChildren<FurnitureMarker>();
                var markerCount = markers.Length;
                apartmentInfo.MarkerInfos[roomIndex] = new string[markerCount];
                for (var i = 0; i < markerCount; i++)
                {
                    var marker = markers[i];
                    apartmentInfo.MarkerInfos[roomIndex][i] = string.Format("{0}{1}{2}{3}{4}", marker.brand, separator, marker.type, separator, marker.prefabName);
                }
            }
            apartmentInfo.ApartmentArea = apartmentArea.ToString();

            // Each group is written once, because FindAllRoomGroups removes the repeats the pool
            // holds for every member key.
            var allGroups = FindAllRoomGroups();
            var allGroupsCount = allGroups.Count;
            apartmentInfo.RoomGroups = new string[allGroupsCount];
            for (var currGroupIndex = 0; currGroupIndex < allGroupsCount; currGroupIndex++)
            {
                var roomGroup = allGroups[currGroupIndex];
                // Names are sorted, so a group of Kitchen and Diningroom becomes
                // "Diningroom__Kitchen", while a one-room group is just its name.
                apartmentInfo.RoomGroups[currGroupIndex] = FormatTransformNames(roomGroup, separator);
            }
            return apartmentInfo;
        }

        /// <summary>
        /// Restores the manager from saved info instead of running RoomTools on the geometry;
        /// relatives and isHealthyRooms stay unset on this path, and a null rooms node sets
        /// nothing.
        /// </summary>
        public void Initialize(Transform rooms, ApartmentInfo apartmentInfo)
        {
            if (FindRooms(rooms))
            {
                ParseApartmentInfo(apartmentInfo);
            }
        }

        /// <summary>
        /// Derives everything from the scene geometry; a null rooms node leaves the manager unset.
        /// </summary>
        public void Initialize(Transform rooms)
        {
            if (FindRooms(rooms))
            {
                DefineRelatives();
            }
        }

        private bool FindRooms(Transform rooms)
        {
            // Children without a "Floor" are left out, so subRooms holds roomCount rooms in child
            // order, with no null slot.
            roomsNode = rooms;
            if (roomsNode != null)
            {
                roomCount = roomsNode.childCount;
                subRooms = new Transform[roomCount];
                for (int index = 0, count = roomsNode.childCount; index < count; index++)
                {
                    var room = roomsNode.GetChild(index);
                    if (room.FindChild("Floor"))
                    {
                        // count - roomCount is how many children were skipped so far: with
                        // children A, B (no Floor) and C, C at index 2 goes to slot 2 - (3 - 2) =
                        // 1.
                        subRooms[index - (count - roomCount)] = room;
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("{0} 并不是一个房间，如果不为它添加地板（Floor），在一些处理中它将被忽略.", room.GetFullPath()));
                        roomCount--;
                    }
                }
                // Drops the unused tail slots left by the skipped children.
                Array.Resize(ref subRooms, roomCount);
                return true;
            }
            return false;
        }

        public void ParseApartmentInfo(ApartmentInfo apartmentInfo)
        {
            // roomGroupsPool:
            roomGroupsPool = new Dictionary<Transform, Transform[]>();
            var allRoomGroupsText = apartmentInfo.RoomGroups;
            for (int currGroupIndex = 0, allGroupCnt = allRoomGroupsText.Length; currGroupIndex < allGroupCnt; currGroupIndex++)
            {
                var roomGroupText = allRoomGroupsText[currGroupIndex];
                // RemoveEmptyEntries drops empty pieces, so a doubled or trailing separator adds
                // no name.
                var roomItemText = roomGroupText.Split(new string[] { apartmentInfo.Separator }, StringSplitOptions.RemoveEmptyEntries);
                var roomItemCount = roomItemText.Length;
                var roomGroup = new List<Transform>();
                for (int roomIndex = 0; roomIndex < roomItemCount; roomIndex++)
                {
                    var roomItem = roomItemText[roomIndex];
                    // Names are resolved against the current subRooms; a name that no longer
                    // exists is logged and left out of its group.
                    var roomTranIndex = IndexOf(roomItem);
                    if (roomTranIndex >= 0)
                    {
                        roomGroup.Add(subRooms[roomTranIndex]);
                    }
                    else
                    {
                        Debug.LogError(string.Format("房间：{0} 找不到了。", roomItem));
                    }
                }
                var groupCount = roomGroup.Count;
                var roomGroupArray = new Transform[groupCount];
                // All members share this one array, which FindAllRoomGroups relies on to tell
                // groups apart.
                roomGroup.CopyTo(roomGroupArray);
                for (int roomIndex = 0; roomIndex < groupCount; roomIndex++)
                {
                    var roomTran = roomGroupArray[roomIndex];
                    // Dictionary.Add throws if a room is already a key, so each room name may
                    // appear in only one saved group and only once in it.
                    roomGroupsPool.Add(roomTran, roomGroupArray);
                }
            }

            // Windows:
            var windows = apartmentInfo.Windows;
            // This local shadows the field: the window and door arrays take their length from the
            // saved info, not from the rooms found in the scene.
            var roomCount = windows.Length;
            roomWindows = new GameObject[roomCount][];
            for (var roomIndex = 0; roomIndex < roomCount; roomIndex++)
            {
                var wins = windows[roomIndex];
                var winCnt = wins.Length;
                roomWindows[roomIndex] = new GameObject[winCnt];
                for (var winIndex = 0; winIndex < winCnt; winIndex++)
                {
                    var winPath = wins[winIndex];
                    // A path that no longer resolves leaves a null slot, which SwitchToRoomGroup
                    // logs and skips.
                    var win = GameObject.Find(winPath);
                    roomWindows[roomIndex][winIndex] = win;
                    if (!win)
                    {
                        Debug.LogError(string.Format("路径：{0}，找不到了。", winPath));
                    }
                }
            }

            // Doors:
            var doors = apartmentInfo.Doors;
            roomCount = doors.Length;
            roomDoors = new GameObject[roomCount][];
            for (var roomIndex = 0; roomIndex < roomCount; roomIndex++)
            {
                var doorPaths = doors[roomIndex];
                var doorCnt = doorPaths.Length;
                roomDoors[roomIndex] = new GameObject[doorCnt];
                for (var doorIndex = 0; doorIndex < doorCnt; doorIndex++)
                {
                    var doorPath = doorPaths[doorIndex];
                    var door = GameObject.Find(doorPath);
                    roomDoors[roomIndex][doorIndex] = door;
                    if (!door)
                    {
                        Debug.LogError(string.Format("路径：{0}，找不到了。", doorPath));
                    }
                }
            }
        }

        /// <summary>
        /// For each room RoomTools reads walls, doors, windows and neighbours; the results are
        /// stored by room index, and the neighbour lists are then merged into groups.
        /// </summary>
        private void DefineRelatives()
        {
            // Each slot stays null for a room that fails InitRoom; SwitchToRoomGroup counts such a
            // slot as no doors or windows.
            roomDoors = new GameObject[roomCount][];
            roomWindows = new GameObject[roomCount][];
            // get isHealthyRoom
            isHealthyRooms = new bool[roomCount];
            relatives = new int[roomCount][];
            for (var roomIndex = 0; roomIndex < roomCount; roomIndex++)
            {
                var room = subRooms[roomIndex];

                var roomTools = new RoomTools();

                // 状态检查：对基础标准的检查，进入检查体系
                if (!roomTools.InitRoom(room))
                {
                    isHealthyRooms[roomIndex] = false;
                    Debug.LogError(string.Format("对房间： {0} 的初始化操作失败了，请严格按照规定的标准对房间进行设计！---这个错误发生时，渲染以及导出操作将被禁止！---", room.GetFullPath()));
                    IsHealthy = false;
                    // A failed room keeps null relatives, which GetRoomGroupPools never reads
                    // because it skips unhealthy rooms.
                    continue;
                }
                isHealthyRooms[roomIndex] = true;

                // relative
                var relativeArray = roomTools.GetRelativeRoomTransform();
                var doorsList = roomTools.GetRoomDoors;
                if (doorsList.Count > 0)
                {
                    // Empty lists become empty arrays, so a healthy room never has a null slot.
                    roomDoors[roomIndex] = doorsList.ToArray();
                }
                else
                {
                    roomDoors[roomIndex] = new GameObject[0];
                }

                var windowList = roomTools.GetRoomWindows;
                if (windowList.Count > 0)
                {
                    roomWindows[roomIndex] = windowList.ToArray();
                }
                else
                {
                    roomWindows[roomIndex] = new GameObject[0];
                }

                var relativeCnt = relativeArray.Length;
                var indexes = new int[relativeCnt];
                for (int rel = 0; rel < relativeCnt; rel++)
                {
                    Transform relative = relativeArray[rel];
                    // Neighbours are matched by name, so two rooms sharing a name both map to the
                    // first; -1 means no room of that name.
                    indexes[rel] = this.IndexOf(relative);
                }
                relatives[roomIndex] = indexes;
            }

            // Runs after the loop because grouping needs every room's relatives and health flag.
            roomGroupsPool = RoomManager.GetRoomGroupPools(subRooms, relatives, isHealthyRooms);
        }

        /// <summary>
        /// Both overloads compare names, not references, and return the first match or -1; a null
        /// subRoom throws on .name.
        /// </summary>
        public int IndexOf(Transform subRoom)
        {
            for (int roomIndex = 0; roomIndex < roomCount; roomIndex++)
            {
                if (subRooms[roomIndex].name.Equals(subRoom.name))
                {
                    return roomIndex;
                }
            }
            return -1;
        }

        public int IndexOf(string roomName)
        {
            for (int roomIndex = 0; roomIndex < roomCount; roomIndex++)
            {
                if (subRooms[roomIndex].name.Equals(roomName))
                {
                    return roomIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// 获得将room按关系组合的字典。
        /// </summary>
        public static Dictionary<Transform, Transform[]> GetRoomGroupPools(Transform[] rooms, int[][] relatives, bool[] isHealthyRooms)
        {
            var pool = new Dictionary<Transform, Transform[]>();

            // 0. 将每一个致命关系都组合成一个名为 group 的数组。其内部使用x索引代表实际的Room。
            var arranges = new List<List<int>>();
            // Each healthy room starts a list of itself plus its relatives, and MakeArrange merges
            // that list with every earlier list it overlaps, so the lists stay pairwise disjoint.
            // For example, relatives 0:{1}, 1:{0}, 2:{}, 3:{1} end as [2] and [3,1,1,0,0,1].
            for (int roomIndex = 0, roomCount = relatives.Length; roomIndex < roomCount; roomIndex++)
            {
                // An unhealthy room joins a group only when a healthy room lists it as a relative.
                if (isHealthyRooms[roomIndex])
                {
                    int[] relative = relatives[roomIndex];
                    var arrange = new List<int>();
                    arrange.Add(roomIndex);
                    arrange.AddRange(relative);
                    RoomManager.MakeArrange(arranges, arrange);
                }
            }
            foreach (var arrange in arranges)
            {
                // 1. 每组就是一个数组。
                var roomsCopy = new Transform[rooms.Length];
                // A fresh copy per list lets nulling a slot mark a room as taken, so repeated
                // indexes are added once: [3,1,1,0,0,1] gives rooms 3, 1, 0 in that order.
                rooms.CopyTo(roomsCopy, 0);
                var groupRooms = new List<Transform>();
                foreach (var roomIndex in arrange)
                {
                    var room = roomsCopy[roomIndex];
                    if (room != null)
                    {
                        groupRooms.Add(room);
                        roomsCopy[roomIndex] = null;
                    }
                }
                var roomArray = groupRooms.ToArray();
                // 2. 将每组中的每一个元素作为Key，存入字典。
                for (int roomIndex = 0, roomCount = roomArray.Length; roomIndex < roomCount; roomIndex++)
                {
                    // Because the lists are disjoint, no room becomes a key twice, and all members
                    // of a group share one array.
                    pool.Add(roomArray[roomIndex], roomArray);
                }
            }

            return pool;
        }

        /// <summary>
        /// Show / hide Ceiling
        /// </summary>
        public static void DisplayCeiling(bool active, Transform apartmentExportTrans = null)
        {
            // With the default null argument the extension finds the rooms node in the scene by
            // its path.
            Transform roomsTran = apartmentExportTrans.GetRoomsTransform();
            // Only each room's direct child named Ceiling is toggled here; the tag-based call
            // below runs as well, even when no rooms node is found.
            if (null != roomsTran)
            {
                foreach (Transform room in roomsTran)
                {
                    // 房间一层
                    Transform ceilingTran = room.Find("Ceiling");
                    if (null != ceilingTran)
                    {
                        Utils.setRendererState(ceilingTran.gameObject, active);
                    }
                }
            }
            Utils.EnableRendererByTag("Ceiling", active);
        }

        /// <summary>
        /// 获得包含subRoom 的 roomgroup
        /// </summary>
        public Transform[] FindRoomGroup(Transform subRoom)
        {
            Transform[] ret;
            // A room missing from the pool, such as an unhealthy or ungrouped one, gets a new
            // one-element array that is not stored, so FindAllRoomGroups never lists it.
            if (this.roomGroupsPool.TryGetValue(subRoom, out ret))
            {
                return ret;
            }
            return new Transform[] { subRoom };
        }

        public Transform[] FindRoomGroupAt(int roomIndex)
        {
            // An out-of-range index returns null, while a valid index always yields at least the
            // room itself.
            if (0 <= roomIndex && roomIndex < roomCount)
            {
                var room = subRooms[roomIndex];
                var roomGroup = this.FindRoomGroup(room);
                return roomGroup;
            }
            return null;
        }

        public Transform[] FindRoomGroupByName(string roomName)
        {
            foreach (var room in subRooms)
            {
                // Unlike FindRoomGroup, an unknown name returns null rather than a one-room group.
                if (room.name.Equals(roomName, StringComparison.Ordinal))
                {
                    return this.FindRoomGroup(room);
                }
            }
            return null;
        }

        public List<Transform[]> FindAllRoomGroups()
        {
            var allGroups = new List<Transform[]>();
            foreach (var roomGroups in roomGroupsPool.Values)
            {
                // Contains on arrays compares references, and each group's members share one
                // array, so every group appears once; the order follows the dictionary's
                // enumeration.
                if (!allGroups.Contains(roomGroups))
                {
                    allGroups.Add(roomGroups);
                }
            }
            return allGroups;
        }

        private static bool HasIntersection(List<int> arrange1, List<int> arrange2)
        {
            // The first list is hashed once, so the check is linear in both lengths and stops at
            // the first shared index.
            var arrangeSetFromArrange1 = new HashSet<int>();
            foreach (var item in arrange1)
            {
                arrangeSetFromArrange1.Add(item);
            }

            foreach (var item in arrange2)
            {
                if (arrangeSetFromArrange1.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }

        private static void MakeArrange(List<List<int>> arranges, List<int> newArrange)
        {
            // Walks backwards so RemoveAt does not shift entries not yet visited. newArrange grows
            // in place as it absorbs each overlapping list, so later checks also see the absorbed
            // indexes, and the merged list is appended last.
            for (int index = arranges.Count - 1; index >= 0; index--)
            {
                var oneArrange = arranges[index];
                if (HasIntersection(oneArrange, newArrange))
                {
                    newArrange.AddRange(oneArrange);
                    arranges.RemoveAt(index);
                }
            }
            arranges.Add(newArrange);
        }

        public static string FormatTransformNames(Transform[] rooms, string separator)
        {
            // A one-room group returns its name unchanged; larger groups are sorted by name, so
            // the text does not depend on member order.
            if (rooms.Length == 1)
            {
                return rooms[0].name;
            }
            else
            {
                if (string.IsNullOrEmpty(separator))
                {
                    separator = "/";
                }
                var format = new StringBuilder();
                foreach (var roomTrans in rooms.OrderBy(room => room.name))
                {
                    format.Append(roomTrans.name);
                    format.Append(separator);
                }
                if (format.Length > 0)
                {
                    // Removes the separator left after the last name, so A__B__ becomes A__B; an
                    // empty array skips this and yields an empty string.
                    format.Remove(format.Length - separator.Length, separator.Length);
                }
                return format.ToString();
            }
        }

        public void SwitchToRoomGroup(Transform[] currRoomGroup)
        {
            // Moves every door and window of each group room under that room. Once
            // OnlyShowTheseRoomsInScene deactivates the other rooms, these objects therefore stay
            // under active parents. A room not found by name is skipped.
            for (int transIndex = 0, transCount = currRoomGroup.Length; transIndex < transCount; transIndex++)
            {
                var roomTran = currRoomGroup[transIndex];
                var roomInd = this.IndexOf(roomTran);

                if (roomInd < 0) { continue; }

                var doors = roomDoors[roomInd];
                for (int doorInd = 0, doorCnt = null == doors ? 0 : doors.Length; doorInd < doorCnt; doorInd++)
                {
                    var door = doors[doorInd];
                    if (door == null) { Debug.LogError("door 's null !"); continue; }
                    // The return value of match is not used here.
                    match(roomTran, door.transform);
                }

                var windows = roomWindows[roomInd];
                for (int winInd = 0, winCnt = null == windows ? 0 : windows.Length; winInd < winCnt; winInd++)
                {
                    var window = windows[winInd];
                    if (window == null) { Debug.LogError("window 's null !"); continue; }
                    match(roomTran, window.transform);
                }
            }
        }

        private Transform match(Transform room, Transform doorOrWindow)
        {
            // Climbs from the object until its parent is roomsNode, so end becomes the room that
            // holds it now; if the climb reaches the top without meeting roomsNode, the object is
            // only logged.
            var end = doorOrWindow;
            var parent = end.parent;
            while (parent != null && parent != roomsNode)
            {
                end = parent;
                parent = end.parent;
            }
            if (parent == roomsNode)
            {
                // The object is already under the target room, so nothing moves.
                if (end == room)
                {
                    return null;
                }
                // The object's current direct parent acts as a label node found by name:
                // Rooms/A/L/D with room B moves D under B/L, creating L in B if it is missing.
                var parentInRoom = room.FindChild(doorOrWindow.parent.name);
                if (parentInRoom)
                {
                    doorOrWindow.parent = parentInRoom;
                }
                else
                {
                    // The new label is placed at the world origin before parenting; since setting
                    // parent keeps world position, the moved object keeps its own world position.
                    var newLabelTran = new GameObject(doorOrWindow.parent.name).transform;
                    newLabelTran.position = Vector3.zero;
                    newLabelTran.parent = room;
                    doorOrWindow.parent = newLabelTran;
                }
                // Returns the room the object was taken from, or null when nothing moved.
                return end;
            }
            else
            {
                Debug.LogError(string.Format("{0} is out of controls", doorOrWindow.name));
                return null;
            }
        }

        /// <summary>
        /// 只显示这些房间
        /// </summary>
        public void OnlyShowTheseRoomsInScene(Transform[] roomGroup)
        {
            // All rooms are hidden first and the group is shown after, so the group's rooms end
            // active whatever their earlier state.
            for (int roomIndex = 0; roomIndex < roomCount; roomIndex++)
            {
                subRooms[roomIndex].gameObject.SetActive(false);
            }
            for (int groupIndex = 0, groupCnt = roomGroup.Length; groupIndex < groupCnt; groupIndex++)
            {
                roomGroup[groupIndex].gameObject.SetActive(true);
            }
        }

        public void EnsureShowAllRooms()
        {
            for (int roomIndex = 0; roomIndex < roomCount; roomIndex++)
            {
                subRooms[roomIndex].gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Works on a sorted copy, so subRooms keeps its order. Each room is analysed afresh with
        /// RoomTools rather than from stored arrays, rooms failing InitRoom are skipped, and the
        /// first room with an outward door wins.
        /// </summary>
        public  bool GetOneMainDoorEnterPos(ref Vector3 doorCenterPos, ref Vector3 doorInnerDir)
        {
            List<Transform> tempRooms = new List<Transform>();
            tempRooms.AddRange(subRooms);
            
            // Entrance rooms come first, then Livingroom, then Diningroom, then all others;
            // List.Sort is unstable, so the order among equal rooms is not fixed.
            tempRooms.Sort(MainDoorRoomCompare);

            for (int i = 0; i < tempRooms.Count; i++)
            {
                Transform roomTrans = tempRooms[i];

                RoomTools roomTools = new RoomTools();

                // 状态检查：对基础标准的检查，进入检查体系
                if (!roomTools.InitRoom(roomTrans))
                {
                    continue;
                }

                if (roomTools.GetOneMainDoorEnterPos(ref doorCenterPos, ref doorInnerDir))
                    return true;
            }

            return false;
        }
        private static int MainDoorRoomCompare(Transform room1, Transform room2)
        {
            String[] candidate = { "Entrance",  "Livingroom" ,"Diningroom" };

            String room1Name = room1.name;
            String room2Name = room2.name;

            int len = candidate.Length;

            // A name matching no prefix keeps len and ranks after all candidates: Livingroom2
            // against Bedroom gives 1 - 3 = -2, so the living room sorts first.
            int index1 = len, index2 = len;

            for (int i = 0; i < len; i++)
            {
                String can = candidate[i];

                if (room1Name.StartsWith(can, StringComparison.OrdinalIgnoreCase))
                {
                    index1 = i;
                }

                if (room2Name.StartsWith(can, StringComparison.OrdinalIgnoreCase))
                {
                    index2 = i;
                }
            }

            return index1 - index2;
        }

        public static void SetFpsInitialPosition(Transform apartmentTrans, Transform initialPositionRoom, RoomManager roomMgr, bool isDesignScene, ref Vector3 initPos, ref Vector3 initEulerAngles)
        {
            //先从房间里找
            Transform initPosNode = null;
            // Priority is the given room's initial-position node; otherwise, in a design scene,
            // the first Livingroom-prefixed room with that node; otherwise a point beside the main
            // door. A given room without the node gets no fallback, and when every step fails
            // initPos and initEulerAngles keep their incoming values.
            if (null == initialPositionRoom)
            {
                //如果是设计场景，默认为客厅
                if (isDesignScene)
                {
                    Transform roomsTrans = apartmentTrans.Find(InteConstants.ROOMS_IN_ROOT);
                    foreach (Transform room in roomsTrans)
                    {
                        if (room.name.StartsWith("Livingroom", StringComparison.OrdinalIgnoreCase))
                        {
                            initPosNode = room.Find(InteConstants.INITIAL_POSITION_NODE);
                            if (null != initPosNode)
                            {
                                // Position is taken in world space, but the angles are the node's
                                // local ones.
                                initPos = initPosNode.position;
                                initEulerAngles = initPosNode.localEulerAngles;
                                break;
                            }
                        }
                    }

                    if (null == initPosNode)
                    {
                        Debug.LogError("full house has no Livingroom??? why???");
                    }
                }
                 
                if(null == initPosNode)
                {
                    Vector3 doorCenterPos = Vector3.zero;

                    Vector3 doorInnerDir = Vector3.zero;

                    // With a null roomMgr the door fallback is skipped and only the error is
                    // logged.
                    if (roomMgr !=null && roomMgr.GetOneMainDoorEnterPos(ref doorCenterPos, ref doorInnerDir))
                    {
                        // Steps half a unit inward from the door center and turns to face inward:
                        // center (2,0,5) with direction (0,0,1) gives (2,0,5.5) and angles
                        // (0,0,0), while direction (1,0,0) gives angles (0,90,0).
                        initPos =doorCenterPos+ doorInnerDir* 0.5f;

                        Quaternion rot = Quaternion.FromToRotation(Vector3.forward, doorInnerDir);

                        initEulerAngles = rot.eulerAngles;

                    }
                    else
                       Debug.LogError("Can't find main big Door!!");
                }

            }
            else
            {
                initPosNode = initialPositionRoom.Find(InteConstants.INITIAL_POSITION_NODE);
                if (null != initPosNode)
                {
                    initPos = initPosNode.position;
                    initEulerAngles = initPosNode.localEulerAngles;
                }
                else
                {
                    Debug.LogError("\"Initial_Position\" not found");
                }
            }
        }
    }
}
