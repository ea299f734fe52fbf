/*
 * Checks the scene's apartment hierarchy when constructed and records each broken rule as a
 * message in Errors. It finds the root and rooms nodes by name and stops with an error if either
 * is missing; otherwise it lists the rooms' direct children as SubRooms, checks node positions,
 * normalises room child names and sets IsHealthy. IsHealthy therefore reports only that both nodes
 * were found, since position and naming problems go to Errors while it still turns true.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ApartmentTools
{
  public class Apartment
  {
    // members
    public Transform Root;
    public Transform Rooms;

    /// <summary>
    /// Direct children of Rooms in sibling order; stays null when either node is missing.
    /// </summary>
    public List<Transform> SubRooms;

    public bool IsHealthy;
    public List<string> Errors;

    public Apartment()
    {      
      IsHealthy = false;
      Errors = new List<string>();
      
      InitApartment();
    }

    void InitApartment()
    {
      GameObject rootGO = GameObject.Find(InteConstants.ROOT_IN_SCENE);
      if (!rootGO)
      {
        Errors.Add(string.Format("不能找到节点： [{0}].", InteConstants.ROOT_IN_SCENE));
        return;
      }

      GameObject roomsGO = GameObject.Find(InteConstants.ROOMS_IN_SCENE);
      if (!roomsGO)
      {
        Errors.Add(string.Format("不能找到节点： [{0}].", InteConstants.ROOMS_IN_SCENE));
        return;
      }

      Root = rootGO.transform;
      Rooms = roomsGO.transform;
      SubRooms = new List<Transform>();
      for (int i = 0, cnt = Rooms.childCount; i < cnt; ++i)
      {
        Transform curRoom = Rooms.GetChild(i);
        SubRooms.Add(curRoom);
      }


      // Both checks only append to Errors, so every problem is reported in one pass.
      IsOffsetZeroPosition(Root);      
      GoodRoom();


      IsHealthy = true;
    }

    #region Rules for apartment "in scene"

    /// <summary>
    /// Recurses from the root down to depth 4, adding an error for each node not at world origin.
    /// Nodes with a FurnitureMarker, or named Initial_Position or Others, skip the check, but their
    /// children are still visited. Paths begin with "/" because the first prefix is empty.
    /// </summary>
    void IsOffsetZeroPosition(Transform parent, string transPath = "", int deep = 0)
    {
      // deal self
      string curTranPath = string.Format("{0}/{1}", transPath, parent.name);
      FurnitureMarker fm = parent.GetComponent<FurnitureMarker>();
      if(fm == null)
        if(parent.position != Vector3.zero && !parent.name.Equals("Initial_Position", System.StringComparison.Ordinal) &&!parent.name.Equals("Others", System.StringComparison.Ordinal))
      {
        Errors.Add(string.Format("目标: {0} 不在（0,0,0）的位置！", curTranPath));
      }

      // deal deeper
      if (deep < 4)
      {
        for (int i = 0, cnt = parent.childCount; i < cnt; ++i)
        {
          IsOffsetZeroPosition(parent.GetChild(i), curTranPath, deep + 1);
        }
      }
    }

    /// <summary>
    /// Renames each room child whose name starts with a known prefix, ignoring case, to that exact
    /// prefix, e.g. "wall_02" becomes "Wall"; the first match in array order wins. A Ceiling or
    /// Floor node lacking a child of that name adds an error, but a room with no such node adds
    /// none.
    /// </summary>
    void GoodRoom()
    {
      for (int i = 0, cnt = SubRooms.Count; i < cnt; ++i)
      {
        Transform curRoom = SubRooms[i];

        string[] nodeNames = new string[]
        {
          "Ceiling", "Floor", "Wall", "OuterWall", InteConstants.FURNITURES_NODE, InteConstants.INITIAL_POSITION_NODE,
          "Balcony", "Windowsill", "Handrail", "Doorframe", "WindowFrame",
        };
        int nodeNameCnt = nodeNames.Length;
        
        Transform ceilingTrans = null;
        Transform floorTrans = null;
        for (int j = 0, jn = curRoom.childCount; j < jn; ++j)
        {
          Transform child = curRoom.GetChild(j);

          for (int k = 0; k < nodeNameCnt; ++k)
          {
            string preName = nodeNames[k];
            if (child.name.StartsWith(preName, System.StringComparison.OrdinalIgnoreCase))
            {
              child.name = preName;
              if (k == 0)
              {
                ceilingTrans = child;
              }
              if (k == 1)
              {
                floorTrans = child;
              }
              break;
            }
          }
        }

        if(ceilingTrans && ! GoodChild(ceilingTrans, "ceiling"))
        {
          Errors.Add(curRoom.name + "中没有节点 Ceiling/ceiling");
        }
        if(floorTrans && !GoodChild(floorTrans, "floor"))
        {
          Errors.Add(curRoom.name + "中没有节点 Floor/floor");
        }
      }
    }

    /// <summary>
    /// Case-insensitive match over direct children only.
    /// </summary>
    bool GoodChild(Transform parent, string childName)
    {
      for (int i = 0, cnt = parent.childCount; i < cnt; ++i)
      {
        Transform child = parent.GetChild(i);
        if(child.name.Equals(childName,System.StringComparison.OrdinalIgnoreCase))
        {
          return true;
        }
      }
      return false;
    }
#endregion
  }
}
