/*
 * Finds doors that join two rooms and tells whether a position and view ray are at such a door,
 * giving the matching point on its far side. A door is joint when the same GameObject appears in
 * the roomDoors lists of two rooms; each joint door gets a box in its collider node's local space,
 * stretched 0.5 beyond both faces. IsLookAt and GetLookAtJointDoor test a position against that
 * box and the ray against the door's colliders, then mirror the position through the door.
 * PushDoorsToRelativeDoorFrame re-parents door items under the joint door whose bound holds them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ApartmentTools
{
  public class DoorManager
  {
    
    /// <summary>
    /// Keyed by door transform; filled once in the constructor.
    /// </summary>
    Dictionary<Transform, JointDoor> jointDoors = new Dictionary<Transform, JointDoor>();

    RoomManager roomMgr;

    public DoorManager(Transform roomsTrans, RoomManager roomMgr)
    {
      this.roomMgr = roomMgr;
      jointDoors = FindJointDoors(roomsTrans, roomMgr);
    }

    Dictionary<Transform, JointDoor> FindJointDoors(Transform roomsTrans, RoomManager roomMgr)
    {
      Dictionary<Transform, JointDoor> tempJointDoors = new Dictionary<Transform, JointDoor>();

      // A door's first sighting goes into this set, its second makes it a joint door, and any
      // later one logs an error and is ignored.
      HashSet<Transform> tempDoorSet = new HashSet<Transform>();
      for (int i = 0; i < roomsTrans.childCount; i++)
      {
        Transform curRoomTrans = roomsTrans.GetChild(i);
        int roomIndex = roomMgr.IndexOf(curRoomTrans);
        if (roomIndex < 0)
        {
          continue;
        }
        // Rooms unknown to roomMgr, null door lists and null entries are skipped.
        GameObject[] doorsGOs = roomMgr.roomDoors[roomIndex];
        if (null == doorsGOs)
        {
          Debug.LogError("Doors obj is null !");
          continue;
        }

        for (int j = 0; j < doorsGOs.Length; j++)
        {
          if (null == doorsGOs[j])
          {
            continue;
          }
          Transform curDoorTrans = doorsGOs[j].transform;
          if (!tempDoorSet.Contains(curDoorTrans))
          {
            tempDoorSet.Add(curDoorTrans);
            continue;
          }

          // join door, find it.
          if (!tempJointDoors.ContainsKey(curDoorTrans))
          {
            Transform colliderTrans = curDoorTrans.Find(InteConstants.FURNITURE_COLLIDER);
            if (null == colliderTrans)
            {
              Debug.LogWarning(string.Format("{0} surpose to have {1} node.", curDoorTrans.name, InteConstants.FURNITURE_COLLIDER));
              colliderTrans = curDoorTrans;
            }

            // Bound under the identity matrix, in the collider node's own space; the thinner
            // horizontal axis is pushed out, e.g. size x 1.0, z 0.1 centred at 0 gives isFaceZ and
            // z from -0.55 to 0.55.
            MyBound localBound = Utils.findMinMaxRecursive(colliderTrans, Matrix4x4.identity, true, false);
            Vector3 boundSize = localBound.max - localBound.min;
            bool bIsFaceZ = boundSize.x > boundSize.z;
            Vector3 borderShift = (bIsFaceZ ? Vector3.forward : Vector3.right) * .5f;
            localBound.max += borderShift;
            localBound.min -= borderShift;

            JointDoor door = new JointDoor();
            door.door = curDoorTrans;
            door.collidersTrans = colliderTrans;
            door.doorNearLocalBound = localBound;
            door.isFaceZ = bIsFaceZ;

            tempJointDoors.Add(curDoorTrans, door);
          }
          else
          {
            Debug.LogError(string.Format("Door : {0} connect too much rooms!", curDoorTrans.name));
          }
        }
      }

      return tempJointDoors;
    }

    /// <summary>
    /// New list of the keys; order follows the dictionary.
    /// </summary>
    public List<Transform> GetAllJointDoorsTrans()
    {
      var keys = jointDoors.Keys;
      Transform[] transArray = new Transform[keys.Count];
      keys.CopyTo(transArray, 0);
      List<Transform> retTrans = new List<Transform>(transArray);
      return retTrans;
    }

    /// <summary>
    /// A door is added once for each passed room that lists it, so it appears twice when both rooms
    /// it joins are passed.
    /// </summary>
    public List<Transform> GetJointDoorsTrans(Transform[] showRooms)
    {
      List<Transform> retTransList = new List<Transform>();

      for (int i = 0; i < showRooms.Length; i++)
      {
        Transform curRoomTrans = showRooms[i];
        int roomIndex = roomMgr.IndexOf(curRoomTrans);
        GameObject[] doorsGO = roomIndex < 0 ? null : roomMgr.roomDoors[roomIndex];
        if (null == doorsGO)
        {
          continue;
        }

        foreach (var doorGO in doorsGO)
        {
          if (null == doorGO)
          {
            Debug.LogError("door null !!");
            continue;
          }
          Transform curDoorTrans = doorGO.transform;

          if (jointDoors.ContainsKey(curDoorTrans))
          {
            retTransList.Add(curDoorTrans);
          }
        }
      }

      return retTransList;
    }

    
    /// <summary>
    /// False for unknown doors. Only X and Z are tested, strictly inside the box, and the ray must
    /// hit one of the door's colliders within 3 units. enterPos is written only when returning
    /// true.
    /// </summary>
    public bool IsLookAt(Transform jointDoorTrans, Vector3 pos, Ray ray, ref Vector3 enterPos)
    {
      if (!jointDoors.ContainsKey(jointDoorTrans))
      {
        return false;
      }
      JointDoor jointDoor = jointDoors[jointDoorTrans];
      Transform collidersTrans = jointDoor.collidersTrans;
      MyBound localDoorBound = jointDoor.doorNearLocalBound;

      Vector3 localPos = collidersTrans.worldToLocalMatrix.MultiplyPoint3x4(pos);

      bool bInLocalBound = localDoorBound.min.x < localPos.x && localPos.x < localDoorBound.max.x
        && localDoorBound.min.z < localPos.z && localPos.z < localDoorBound.max.z;
      if (bInLocalBound)
      {
        bool bShoot = false;
        Collider[] colliders = collidersTrans.GetComponentsInChildren<Collider>();
        foreach (var collider in colliders)
        {
          RaycastHit hitInfo;
          if (collider.Raycast(ray, out hitInfo, 3f))
          {
            bShoot = true;
            break;
          }
        }

        if (!bShoot)
        {
          return false;
        }
        Vector3 mid = (localDoorBound.min + localDoorBound.max) * .5f;
        Vector3 localEnterPos;
        // Mirrors the position through the box's middle along the thin axis and centres it along
        // the other: isFaceZ with mid x and z at 0 and local z -0.4 gives local (0, 0, 0.4). Y is
        // then replaced by the input height.
        if (jointDoor.isFaceZ)
        {
          localEnterPos = new Vector3(mid.x, 0, mid.z * 2f - localPos.z);
        }
        else
        {
          localEnterPos = new Vector3(mid.x * 2f - localPos.x, 0, mid.z);
        }
        enterPos = collidersTrans.localToWorldMatrix.MultiplyPoint3x4(localEnterPos);

        enterPos.y = pos.y;
        return true;
      }


      return false;
    }

    /// <summary>
    /// Returns the first door in list order that IsLookAt accepts, or null. An exception from one
    /// door is logged, and that door counts as not looked at, so the search goes on.
    /// </summary>
    public Transform GetLookAtJointDoor(List<Transform> jointDoorsTransList, Vector3 pos, Ray ray, ref Vector3 enterPos)
    {
      for (int i = 0; i < jointDoorsTransList.Count; i++)
      {
        Transform doorTrans = jointDoorsTransList[i];
        bool bIsLookAt = false;
        try
        {
          bIsLookAt = IsLookAt(doorTrans, pos, ray, ref enterPos);
        }
        catch (System.Exception e)
        {
          Debug.LogError(e);
        }
        if (bIsLookAt)
        {
          return doorTrans;
        }
      }
      return null;
    }



    /// <summary>
    /// Returns at once if allDoorsTrans or doorMgr is null. With the flag set it first deactivates
    /// every furniture's slicer node. Each door with a REL_FURNITURE_COLLIDER node is then parented
    /// to the FURNITURE_COLLIDER node of the first joint door whose bound holds the door's centre
    /// strictly in X and Z; a door matching none keeps its parent.
    /// </summary>
    public static void PushDoorsToRelativeDoorFrame(List<Transform> allFursTrans, List<Transform> allDoorsTrans, DoorManager doorMgr, bool destroyAllFurnitureSlicerNode = true)
    {
      if (null == allDoorsTrans || null == doorMgr)
      {
        return;
      }

      if(destroyAllFurnitureSlicerNode && null != allFursTrans)
      {
				foreach (Transform fur in allFursTrans)
        {
          Transform furSlicerNode = fur.FindChild(InteConstants.FURNITURE_SLICER_MODEL);
					if(null != furSlicerNode)
					{
						furSlicerNode.gameObject.SetActive(false);
					}
				}
			}
			
      List<Transform> jointDoorsTrans = doorMgr.GetAllJointDoorsTrans();

      foreach (Transform doorTrans in allDoorsTrans)
      {
        Transform doorCol = doorTrans.Find(InteConstants.REL_FURNITURE_COLLIDER);
        if (null == doorCol)
        {
          continue;
        }
        // Both bounds use the node's localToWorldMatrix, so centre and joint-door box are compared
        // in world space.
        MyBound doorBound = Utils.findMinMaxRecursive(doorCol, doorCol.localToWorldMatrix, true, true);
        Vector3 center = (doorBound.max + doorBound.min) * .5f;
        foreach (Transform jDoorTrans in jointDoorsTrans)
        {
          Transform jDrColTrans = jDoorTrans.Find(InteConstants.FURNITURE_COLLIDER);
          if (null == jDrColTrans)
          {
            continue;
          }
          MyBound jDoorLocalBound = Utils.findMinMaxRecursive(jDrColTrans, jDrColTrans.localToWorldMatrix, true, true);
          if (jDoorLocalBound.min.x < center.x && center.x < jDoorLocalBound.max.x
            && jDoorLocalBound.min.z < center.z && center.z < jDoorLocalBound.max.z)
          {
            doorTrans.parent = jDrColTrans;
            break;
          }
        }
      }
    }



    /// <summary>
    /// Cached per joint door: the door, the node whose colliders are tested (the door itself when
    /// FURNITURE_COLLIDER is missing), the widened bound in that node's local space, and whether
    /// the door is thinner along Z.
    /// </summary>
    public class JointDoor
    {
      public Transform door;
      public Transform collidersTrans;

      public MyBound doorNearLocalBound;

      public bool isFaceZ;
    }
  }
}
