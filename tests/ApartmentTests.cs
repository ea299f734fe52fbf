/*
 * Checks RoomManager, DoorManager, ApartmentInfo and RoomHelper.DetectRoom against a two-room
 * Apartment, a living room and a bedroom joined by a joint door, with the main door listed for the
 * living room. Each test builds its own Apartment in a using block, changes it (opens the joint
 * door, adds or moves children, replaces a mesh) and then initialises a new RoomManager, whose
 * groups feed a DoorManager. No state is shared between tests.
 */
using System;
using System.Linq;
using ApartmentTools;
using Brateza.Helper;
using ShopServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    using static Checks;
    using Assert = Xunit.Assert;

    public class ApartmentTests
    {
        [Fact]
        public void RoomManagerGroupsTheRoomsThroughAnOpenJointDoor()
        {
            using (Apartment apt = new Apartment())
            {
                apt.OpenJointDoor();
                RoomManager rooms = new RoomManager();
                rooms.Initialize(apt.Rooms);
                Assert.True(rooms.IsHealthy);
                Assert.Equal(new[] { apt.Living, apt.Bedroom }, rooms.subRooms);
                Assert.Equal(new[] { apt.Bedroom, apt.Living }, rooms.FindRoomGroup(apt.Living).OrderBy(r => r.name));
                Assert.Same(rooms.FindRoomGroup(apt.Living), rooms.FindRoomGroup(apt.Bedroom));
                Assert.Equal(new[] { apt.JointDoor.gameObject, apt.MainDoor.gameObject }, rooms.roomDoors[0]);
                Assert.Equal(new[] { apt.JointDoor.gameObject }, rooms.roomDoors[1]);

                DoorManager doors = new DoorManager(apt.Rooms, rooms);
                Assert.Equal(new[] { apt.JointDoor }, doors.GetAllJointDoorsTrans());
                Assert.Equal(new[] { apt.JointDoor }, doors.GetJointDoorsTrans(new[] { apt.Bedroom }));

                Vector3 centre = Vector3.zero, inward = Vector3.zero;
                Assert.True(rooms.GetOneMainDoorEnterPos(ref centre, ref inward));
                Near(new Vector3(-2, 0, -2), centre);
                Near(Vector3.forward, inward);
            }
        }

        [Fact]
        public void AChildOfTheRoomsWithoutAFloorIsLeftOutAndTheRoomsAfterItStay()
        {
            using (Apartment apt = new Apartment())
            {
                apt.OpenJointDoor();
                // Notes has no Floor; detaching and reattaching the bedroom makes it the last
                // child, after Notes, so the children read Living, Notes, Bedroom.
                new GameObject("Notes").transform.parent = apt.Rooms;
                apt.Bedroom.parent = null;
                apt.Bedroom.parent = apt.Rooms;
                RoomManager rooms = new RoomManager();
                rooms.Initialize(apt.Rooms);
                Assert.Equal(new[] { apt.Living, apt.Bedroom }, rooms.subRooms);
                Assert.Equal(new[] { apt.Bedroom, apt.Living }, rooms.FindRoomGroup(apt.Bedroom).OrderBy(r => r.name));
                DoorManager doors = new DoorManager(apt.Rooms, rooms);
                Assert.Equal(new[] { apt.JointDoor }, doors.GetAllJointDoorsTrans());
                // Passing every child gives the joint door once per room that owns it, twice here,
                // and nothing for Notes.
                Assert.Equal(new[] { apt.JointDoor, apt.JointDoor }, doors.GetJointDoorsTrans(apt.Rooms.Children()));

                Vector3 centre = Vector3.zero, inward = Vector3.zero;
                Assert.True(rooms.GetOneMainDoorEnterPos(ref centre, ref inward));
                Near(new Vector3(-2, 0, -2), centre);
            }
        }

        [Fact]
        public void ARoomWhoseFloorHasNoMeshIsAGroupOfItsOwnWithNoDoors()
        {
            using (Apartment apt = new Apartment())
            {
                // A floor without a mesh makes the manager unhealthy and the room a group of its
                // own, and switching to that group finds no joint doors.
                Transform store = new GameObject("Storeroom").transform;
                store.parent = apt.Rooms;
                new GameObject("Floor").transform.parent = store;
                RoomManager rooms = new RoomManager();
                rooms.Initialize(apt.Rooms);
                Assert.False(rooms.IsHealthy);
                Transform[] group = rooms.FindRoomGroup(store);
                Assert.Equal(new[] { store }, group);

                rooms.SwitchToRoomGroup(group);
                Assert.Empty(new DoorManager(apt.Rooms, rooms).GetJointDoorsTrans(group));
            }
        }

        [Fact]
        public void ADoorBoxScaledUnevenlyFacesThroughItsWallByItsLargestFaceInTheWorld()
        {
            using (Apartment apt = new Apartment())
            {
                // A unit box scaled 0.2 by 2.1 by 1 has local faces of 0.42 (x by y), 2.1 (y by z)
                // and 0.2 (x by z); the test expects the facing to be judged in world space and
                // still come out forward.
                Transform box = apt.JointDoor.Find("slicer/boundingBox");
                box.GetComponent<MeshFilter>().sharedMesh = SampleApartment.Box(new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 1, 0.5f));
                box.localScale = new Vector3(0.2f, 2.1f, 1);
                RoomManager rooms = new RoomManager();
                rooms.Initialize(apt.Rooms);
                Vector3 centre = Vector3.zero, inward = Vector3.zero;
                Assert.True(rooms.GetOneMainDoorEnterPos(ref centre, ref inward));
                Near(new Vector3(-2, 0, -2), centre);
                Near(Vector3.forward, inward);
            }
        }

        [Fact]
        public void ApartmentInfoGivesGroupsAndDoorsAndSwitchingMovesTheDoor()
        {
            using (Apartment apt = new Apartment())
            {
                // Splitting Livingroom__Bedroom__ by __ gives both rooms and an empty last part;
                // the living room's second door path names no object, so its slot in roomDoors
                // stays null.
                string joint = "/ApartmentExport/Apartment/Rooms/Livingroom/Doorframe/door_joint";
                ApartmentInfo info = new ApartmentInfo
                {
                    Separator = "__",
                    RoomGroups = new[] { "Livingroom__Bedroom__" },
                    Windows = new[] { new string[0], new string[0] },
                    Doors = new[] { new[] { joint, "/ApartmentExport/Apartment/Rooms/Livingroom/Doorframe/gone" }, new[] { joint } }
                };
                RoomManager rooms = new RoomManager();
                rooms.Initialize(apt.Rooms, info);
                Assert.Equal(new[] { apt.Living, apt.Bedroom }, rooms.FindRoomGroup(apt.Bedroom));
                Assert.Null(rooms.roomDoors[0][1]);
                DoorManager doors = new DoorManager(apt.Rooms, rooms);
                Assert.Equal(new[] { apt.JointDoor }, doors.GetAllJointDoorsTrans());
                Assert.Equal(new[] { apt.JointDoor, apt.JointDoor }, doors.GetJointDoorsTrans(apt.Rooms.Children()));

                // Switching to the bedroom alone moves the joint door under the bedroom's
                // Doorframe, placed at the world origin.
                rooms.SwitchToRoomGroup(new[] { apt.Bedroom });
                Assert.Same(apt.Bedroom, apt.JointDoor.parent.parent);
                Assert.Equal("Doorframe", apt.JointDoor.parent.name);
                Near(Vector3.zero, apt.JointDoor.position);
            }
        }

        [Fact]
        public void DetectRoomFindsTheFloorUnderAPoint()
        {
            using (Apartment apt = new Apartment())
            {
                // Casts a ray straight down from (x, 1, 1): x = -3 lies over the living room, 2
                // over the bedroom and 5 over neither. The last argument decides whether inactive
                // floors count; with it a deactivated floor is still found and left inactive
                // afterwards.
                Func<float, bool, Transform> detect = (x, inactive) => RoomHelper.DetectRoom(new Ray(new Vector3(x, 1, 1), Vector3.down), "Floor", true, inactive);
                Assert.Same(apt.Living, detect(-3, true));
                Assert.Same(apt.Bedroom, detect(2, true));
                Assert.Null(detect(5, true));

                GameObject floor = apt.Bedroom.Find("Floor/floor").gameObject;
                floor.SetActive(false);
                Assert.Same(apt.Bedroom, detect(2, true));
                Assert.False(floor.activeSelf);
                Assert.Null(detect(2, false));
            }
        }

        [Fact]
        public void AClosedJointDoorKeepsTheRoomsApart()
        {
            using (Apartment apt = new Apartment())
            {
                // With the joint door closed each room is its own group, yet DoorManager still
                // lists the joint door, once for each of the two rooms.
                RoomManager rooms = new RoomManager();
                rooms.Initialize(apt.Rooms);
                Assert.Equal(new[] { apt.Living }, rooms.FindRoomGroup(apt.Living));
                Assert.Equal(new[] { apt.Bedroom }, rooms.FindRoomGroup(apt.Bedroom));
                DoorManager doors = new DoorManager(apt.Rooms, rooms);
                Assert.Equal(new[] { apt.JointDoor }, doors.GetAllJointDoorsTrans());
                Assert.Equal(new[] { apt.JointDoor, apt.JointDoor }, doors.GetJointDoorsTrans(apt.Rooms.Children()));
            }
        }
    }
}
