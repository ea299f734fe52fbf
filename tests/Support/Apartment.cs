// Test support: the server's sample apartment (data/apartment.json) as the client holds it after the first-file import, with one furniture placeholder.
using System;
using ShopServer;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// Livingroom x -4..0 and Bedroom x 0..4, both z -2..2. Wall pieces: Livingroom wall_1,2
    /// south, 3,4 east, 5 north, 6 west; Bedroom wall_1 south, 2 east, 3 north, 4,5 west.
    /// Livingroom/Doorframe holds door_joint (the opening in x=0 at z -0.5..0.5, its collider
    /// filling it) and door_main (in z=-2 at x -2.5..-1.5). Every node carries an ApartmentNode.
    /// Bedroom/Furnitures/S1 is the placeholder "B/Sofa/S1" at (2,0,0) with Model/mesh/body.
    /// </summary>
    public sealed class Apartment : IDisposable
    {
        public static readonly ApartmentPlan Plan = SampleApartment.Read(System.IO.Path.Combine(AppContext.BaseDirectory, "data"));
        public readonly GameObject Root = SampleApartment.BuildRooms(Plan);
        public readonly Transform Rooms, Living, Bedroom, JointDoor, MainDoor, Sofa;

        public Apartment()
        {
            Rooms = Root.transform.Find("Apartment/Rooms");
            Living = Rooms.Find("Livingroom");
            Bedroom = Rooms.Find("Bedroom");
            JointDoor = Living.Find("Doorframe/door_joint");
            MainDoor = Living.Find("Doorframe/door_main");
            foreach (Transform t in Root.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.AddComponent<ApartmentNode>();
            }
            Sofa = SampleApartment.BuildPiece(new FurniturePlan { Piece = "B/Sofa/S1", Size = new[] { 1f, 0.5f, 0.8f }, Color = new[] { 0.5f, 0.5f, 0.5f, 1f } }).transform;
            Sofa.parent = Bedroom.Find("Furnitures");
            Sofa.position = new Vector3(2, 0, 0);
        }

        /// <summary>
        /// Switches off the joint door's collider, so the opening between the rooms is free.
        /// </summary>
        public void OpenJointDoor()
        {
            JointDoor.Find("collider").gameObject.SetActive(false);
        }

        public void Dispose()
        {
            Object.DestroyImmediate(Root);
        }
    }
}
