/*
 * Pairs a room with the total floor area of its children and sorts rooms largest first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RoomWithAreaComparer : IComparer<RoomWithArea>
{
    /// <summary>
    /// Scaling the difference by 1000 and truncating makes areas within 0.001 compare equal; with
    /// lhs 2.5 and rhs 3.0, (3.0 - 2.5) * 1000 = 500 is positive, so lhs sorts after rhs.
    /// </summary>
    public int Compare(RoomWithArea lhs, RoomWithArea rhs)
    {
        float val = rhs.area - lhs.area;
        return (int)(val * 1000);
    }
}
public class RoomWithArea
{
    public Transform room;
    public float area;
    /// <summary>
    /// Sums Utils.calArea over each child of the room's Floor node; when Floor is missing, an error
    /// is logged and area stays 0.
    /// </summary>
    public RoomWithArea(Transform room)
    {
        Transform floor = room.Find(InteConstants.FLOOR_GROUP_IN_ROOM_PATH);
        if (null == floor)
        {
            Debug.LogError("Strange room: " + room.name);
        }
        area = 0;
        if (null != floor)
        {
            for (int iIndex = floor.childCount - 1; iIndex >= 0; iIndex--)
            {
                Transform grandChild = floor.GetChild(iIndex);
                area += Utils.calArea(grandChild);
            }
        }
        this.room = room;
    }
}
