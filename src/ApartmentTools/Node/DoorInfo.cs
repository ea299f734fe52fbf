/*
 * Holds a door's furniture object, how it opens, the room on its other side, and its door type.
 */
using UnityEngine;

namespace ApartmentTools.Node
{
	public class DoorInfo
	{
		public FurnitureBase door;
		public enum DoorOpenType
		{
			PUSH,
			PULL,
			ALLFIT
		}
		public DoorOpenType doorOpenType;
		public string otherRoomName;
		public DoorType doorType;


		public DoorInfo()
		{

		}

		public DoorInfo(FurnitureBase roomdoor ,DoorOpenType roomdoorOpenType,string otherRoomName)
		{
			door = roomdoor;
			doorOpenType = roomdoorOpenType;
			this.otherRoomName = otherRoomName;
            // The three-argument constructor starts doorType at None.
            doorType = DoorType.None;
        }
	}
}
