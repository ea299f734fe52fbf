/*
 * Works on a scene hierarchy with a rooms node whose children are rooms, each holding named groups
 * such as Floor, Wall, Ceiling and door or window frames. GetRoomsTransform locates that node, and
 * the other routines start from it. DetectRoom raycasts against group colliders, GetRoomArea and
 * GetApartmentInfo sum floor triangle areas, and FindDoorOrWindows moves frames between rooms by
 * overlap. ValidateRooms repairs an imported hierarchy in place: it normalizes names, adds missing
 * groups and rebuilds colliders and renderers per group, logging localized messages.
 */
using System.Collections.Generic;
using UnityEngine;
using Brateza.Extension.Unity;
using Brateza.Globalization;
using System.Text.RegularExpressions;
using Brateza.Log;

namespace Brateza.Helper
{
    public static class RoomHelper
    {
        /// <summary>
        /// Matches "floor" followed by whitespace or a digit anywhere in a name, case-sensitively:
        /// "floor 1" and "floor2" match, while "floor" alone and "Floor2" do not.
        /// </summary>
        private static readonly Regex floorRegex = new Regex(string.Format("({0}\\s|{0}\\d)", "floor"), RegexOptions.CultureInvariant);
        private static readonly Regex ceilingRegex = new Regex(string.Format("({0}\\s|{0}\\d)", "ceiling"), RegexOptions.CultureInvariant);

        /// <summary>
        /// parentTrans是带有一个子类Rooms的对象
        /// </summary>
        public static Transform GetRoomsTransform(this Transform parentTrans)
        {
            Transform roomsTransform = null;
            if (null != parentTrans)
            {
                // Drops the constant's first character so the name is looked up relative to
                // parentTrans, while the no-parent branch passes the full constant to
                // GameObject.Find.
                roomsTransform = parentTrans.Find(InteConstants.ROOMS_IN_SCENE.Substring(1));
            }
            else
            {
                GameObject roomsGO = GameObject.Find(InteConstants.ROOMS_IN_SCENE);
                if (null != roomsGO)
                {
                    roomsTransform = roomsGO.transform;
                }
            }

            if (null == roomsTransform)
            {
                // Both lookup paths end here when nothing is found, so callers get null after the
                // error is logged.
                Debug.LogError(Language.GetLocalizeString("RoomHelper.RoomsNotFound", InteConstants.ROOMS_IN_SCENE));
                return null;
            }

            return roomsTransform;
        }

        public static Transform GetRoomsTransform()
        {
            return GetRoomsTransform(null);
        }

        /// <summary>
        /// Returns the first room, in child order, that has a mesh collider hit by the ray within
        /// 1000 units. Within a room the patternGroup group is tried first, then Balcony,
        /// Windowsill and Wall, unless includeDetectWall limits the search to patternGroup. Returns
        /// null when there is no rooms node or no hit.
        /// </summary>
        public static Transform DetectRoom(Ray ray, string patternGroup, bool includeDetectWall = true
            , bool includeInactive = true)
        {
            Transform roomsTrans = GetRoomsTransform();
            if (null == roomsTrans)
            {
                return null;
            }

            RaycastHit floorHit;

            string[] wallTypes = new string[] { patternGroup, "Balcony", "Windowsill", "Wall" };

            // When this is 1, only wallTypes[0], the patternGroup name, is searched.
            int wallTypesLength = includeDetectWall ? wallTypes.Length : 1;

            for (int i = 0; i < roomsTrans.childCount; i++)
            {
                Transform roomTrans = roomsTrans.GetChild(i);
                for (int j = 0; j < wallTypesLength; j++)
                {
                    Transform wallTypeTrans = roomTrans.Find(wallTypes[j]);
                    if (null == wallTypeTrans)
                    {
                        continue;
                    }
                    MeshCollider[] wallColliders = wallTypeTrans.GetComponentsInChildren<MeshCollider>(includeInactive);

                    for (int k = wallColliders.Length, l = 0; l < k; l++)
                    {
                        MeshCollider wallCollider = wallColliders[l];
                        if (null == wallCollider)
                        {
                            Debug.LogWarning(Language.GetLocalizeString("RoomHelper.FloorColliderNotFound", roomsTrans.name));
                            continue;
                        }
                        bool changedActive = false;
                        GameObject go = null;
                        // Inactive collider objects are switched on for the raycast and switched
                        // off again on both the hit and the miss path below, so active states end
                        // as they began.
                        if (includeInactive)
                        {
                            go = wallCollider.gameObject;
                            changedActive = false == go.activeSelf;
                            if (changedActive)
                            {
                                go.SetActive(true);
                            }
                        }

                        if (wallCollider.Raycast(ray, out floorHit, 1000.0f))
                        {
                            if (changedActive && go)
                            {
                                go.SetActive(false);
                            }
                            return roomTrans;
                        }

                        if (changedActive && go)
                        {
                            go.SetActive(false);
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Gets the apartment information.
        /// </summary>
        /// <param name="apartmentGO">Aparment Game Object.</param>
        public static List<string> GetApartmentInfo(GameObject apartmentGO)
        {
            // Yields two tab-separated lines with single-quoted fields, or none if the rooms node
            // is missing. For example, rooms Kitchen (12.5) and Bath (4) give
            // 'ApartmentArea'\t'16.5' and 'Rooms'\t'Kitchen,Bath'; the area is the sum of
            // GetRoomArea over every room.
            List<string> tsvText = new List<string>();

            Transform roomsTransform = GetRoomsTransform();

            if (null != roomsTransform)
            {
                int roomIndex;
                Transform roomTransform;
                float apartmentArea = 0;

                for (roomIndex = 0; roomIndex < roomsTransform.childCount; roomIndex++)
                {
                    roomTransform = roomsTransform.GetChild(roomIndex);

                    apartmentArea += GetRoomArea(roomTransform);
                }

                // The float is formatted with the current culture.
                string area = string.Format("'ApartmentArea'\t'{0}'", apartmentArea);

                tsvText.Add(area);

                string[] roomNames = new string[roomsTransform.childCount];

                for (int i = 0; i < roomsTransform.childCount; i++)
                {
                    Transform room = roomsTransform.GetChild(i);
                    roomNames[i] = room.name;
                }

                tsvText.Add(string.Format("'Rooms'\t'{0}'", string.Join(",", roomNames)));

            }

            return tsvText;
        }

        /// <summary>
        /// Gets the room area.
        /// </summary>
        /// <param name="roomTrans">Room transform.</param>
        public static float GetRoomArea(this Transform roomTrans)
        {
            // Sums the area of every triangle in the meshes under the room's Floor child,
            // projected onto the XZ plane from the meshes' own vertex coordinates, so height is
            // ignored and transform scale is not applied; a missing Floor logs an error and gives
            // 0.
            float roomArea = 0f;
            Transform floorTrans = roomTrans.Find("Floor");
            if (null == floorTrans)
            {
                LogManager.Log(Language.GetLocalizeString("RoomHelper.MissingTransform", roomTrans.name, "Floor"), Level.Error);
                return roomArea;
            }

            MeshFilter[] meshFilters = floorTrans.GetComponentsInChildren<MeshFilter>();

            for (int j = meshFilters.Length, k = 0; k < j; k++)
            {
                MeshFilter meshFilter = meshFilters[k];
                Vector3[] vertices = meshFilter.sharedMesh.vertices;
                int[] triangles = meshFilter.sharedMesh.triangles;

                // Each step of 3 reads one triangle's vertex indices; position holds x0, z0, x1,
                // z1, x2, z2.
                for (int l = triangles.Length, m = 0; m < l; m += 3)
                {
                    int n = 0;
                    float[] position = new float[6];
                    position[n] = vertices[triangles[m + n]].x;
                    position[2 * n + 1] = vertices[triangles[m + n]].z;
                    n++;
                    position[2 * n] = vertices[triangles[m + n]].x;
                    position[2 * n + 1] = vertices[triangles[m + n]].z;
                    n++;
                    position[2 * n] = vertices[triangles[m + n]].x;
                    position[2 * n + 1] = vertices[triangles[m + n]].z;
                    n++;


                    // Shoelace formula, with Abs making winding order irrelevant; e.g. (0,0),
                    // (2,0), (0,3) give 0*(0-3)+2*(3-0)+0*(0-0)=6, so an area of 3.
                    roomArea += Mathf.Abs(position[0] * (position[3] - position[5]) + position[2] * (position[5] - position[1]) + position[4] * (position[1] - position[3])) / 2;
                }
            }
            return roomArea;
        }

        /// <summary>
        /// Renames descendants of one room for which IsMyAncestor(FURNITURES_NODE) is false. A name
        /// starting with a prefix, compared ordinally and case-sensitively, becomes exactly that
        /// prefix, and the first match in array order wins; e.g. prefix P turns "P.001" into "P".
        /// Other names matching the floor or ceiling pattern become "floor" or "ceiling".
        /// </summary>
        private static void FixImportChangedName(Transform trans, string[] prefixArray)
        {
            Transform[] transChildren = trans.GetAllChild();
            int childrenLen = transChildren.Length;
            int prefixArrayLen = prefixArray.Length;

            for (int i = 0; i < childrenLen; i++)
            {
                Transform childTrans = transChildren[i];
                if (!childTrans.IsMyAncestor(InteConstants.FURNITURES_NODE))
                {
                    string name = childTrans.name;
                    bool isFixed = false;
                    for (int j = 0; j < prefixArrayLen; j++)
                    {
                        if (name.StartsWith(prefixArray[j],System.StringComparison.Ordinal))
                        {
                            childTrans.name = prefixArray[j];
                            isFixed = true;
                            break;
                        }
                    }

                    // The regex renames apply only when no prefix matched.
                    if (!isFixed)
                    {
                        if (floorRegex.IsMatch(name))
                        {
                            childTrans.name = "floor";
                        }
                        else if(ceilingRegex.IsMatch(name))
                        {
                            childTrans.name = "ceiling";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 修复exheibition导入的带有 x 或者 x.001 等等的给类别节点
        /// </summary>
        public static void FixImportChangeName()
        {
            FixImportChangeName(GetRoomsTransform());
        }

        /// <summary>
        /// Skips a null rooms node; otherwise it runs the name fix on each direct child room with
        /// the fixed list of group prefixes.
        /// </summary>
        public static void FixImportChangeName(Transform roomsTrans)
        {
            if (null == roomsTrans)
            {
                return;
            }

            string[] namePrefixes = new string[] { InteConstants.FURNITURE_MESH ,InteConstants.FURNITURE_COLLIDER ,InteConstants.FURNITURE_PLACEMENT 
                                ,InteConstants.FURNITURE_SLICER ,InteConstants.FRONT_SLICER ,InteConstants.BACK_SLICER
                                ,InteConstants.LEFT_SLICER,InteConstants.RIGHT_SLICER ,InteConstants.SLICER_BOUNDINGBOX ,InteConstants.FRONT_NORMAL};

            foreach (Transform roomTrans in roomsTrans)
            {
                FixImportChangedName(roomTrans, namePrefixes);
            }
        }

        /// <summary>
        /// Moves each child of another room's Doorframe or WindowFrame group into the same-named
        /// group of myRoom when its XZ bounds touch the XZ rectangle of myRoom's Ceiling bounds,
        /// creating that group under myRoom if needed. It logs an error and moves nothing when
        /// myRoom or its Ceiling is missing.
        /// </summary>
        public static void FindDoorOrWindows(Transform myRoom)
        {
            string[] holeTypes = new string[] { "Doorframe", "WindowFrame" };
            Transform roomsTrans = GetRoomsTransform();

            if (null == myRoom)
            {
                Debug.LogError(string.Format("CANT FIND ROOM"));
                return;
            }

            Transform ceilingTrans = myRoom.Find("Ceiling");

            if (null == ceilingTrans)
            {
                Debug.LogError(string.Format("CANT FIND {0}", "Ceiling"));
                return;
            }

            Bounds ceilingBounds = Utils.GetBounds(ceilingTrans);
            // The Rect's y axis carries the bounds' z, so overlap is tested in the XZ plane.
            Rect myRect = new Rect(ceilingBounds.min.x, ceilingBounds.min.z, ceilingBounds.size.x, ceilingBounds.size.z);

            for (int roomIndex = 0; roomIndex < roomsTrans.childCount; roomIndex++)
            {
                Transform room = roomsTrans.GetChild(roomIndex);
                if (room.Equals(myRoom))
                {
                    continue;
                }

                for (int holeIndex = 0; holeIndex < holeTypes.Length; holeIndex++)
                {
                    string holeType = holeTypes[holeIndex];
                    Transform holeContainer = room.Find(holeType);//Find Doorframe or WindowFrame
                    if (null != holeContainer)
                    {
                        for (int childIndex = 0; childIndex < holeContainer.childCount; childIndex++)
                        {
                            Transform hole = holeContainer.GetChild(childIndex);
                            Bounds holeBounds = Utils.GetBounds(hole);
                            Rect holeRect = new Rect(holeBounds.min.x, holeBounds.min.z, holeBounds.size.x, holeBounds.size.z);

                            if (Intersects(holeRect, myRect))
                            {
                                Transform clonedHoleTrans = myRoom.Find(holeType);
                                if (null == clonedHoleTrans)
                                {
                                    clonedHoleTrans = new GameObject(holeType).transform;
                                    clonedHoleTrans.parent = myRoom;
                                    clonedHoleTrans.Reset();
                                }
                                hole.parent = clonedHoleTrans;
                                // Reparenting removed hole from holeContainer and shifted the next
                                // child into this index; stepping back keeps that child from being
                                // skipped.
                                childIndex--;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Edges are inclusive, so rectangles that only touch count as intersecting; e.g. one with
        /// xMax 2 and another with xMin 2 pass the x checks.
        /// </summary>
        public static bool Intersects(Rect rect, Rect other)
        {
            if (rect.xMax < other.xMin)
                return false;
            if (rect.xMin > other.xMax)
                return false;

            if (rect.yMax < other.yMin)
                return false;
            if (rect.yMin > other.yMax)
                return false;

            return true;
        }

        /// <summary>
        /// Validates all rooms.
        /// </summary>
        public static bool ValidateRooms()
        {
            Transform roomsTransform = GetRoomsTransform();
            return ValidateRooms(roomsTransform);
        }

        /// <summary>
        /// Applies the rule of the first group, in the order below, for which IsMyAncestor is true.
        /// Mesh loses its collider; collider gets a fresh MeshCollider and a hidden renderer;
        /// placement is hidden; slicer and normal are hidden and lose their collider. Returns false
        /// when no group matches, which makes ValidateRooms run its default collider rebuild
        /// instead.
        /// </summary>
        public static bool FixFunctionalGroup(Transform meshFilterTrans)
        {
            bool isContinue = true;

            if (meshFilterTrans.IsMyAncestor(InteConstants.FURNITURE_MESH))
            {
                if (null != meshFilterTrans.collider)
                    GameObject.DestroyImmediate(meshFilterTrans.collider, true);
            }
            else if (meshFilterTrans.IsMyAncestor(InteConstants.FURNITURE_COLLIDER))
            {
                if (null != meshFilterTrans.collider)
                    GameObject.DestroyImmediate(meshFilterTrans.collider, true);
                meshFilterTrans.gameObject.AddComponent<MeshCollider>();

                if (null != meshFilterTrans.renderer)
                    meshFilterTrans.renderer.enabled = false;
            }
            else if (meshFilterTrans.IsMyAncestor(InteConstants.FURNITURE_PLACEMENT))
            {
                if (null != meshFilterTrans.renderer)
                    meshFilterTrans.renderer.enabled = false;
            }
            else if (meshFilterTrans.IsMyAncestor(InteConstants.FURNITURE_SLICER))
            {
                if (null != meshFilterTrans.renderer)
                    meshFilterTrans.renderer.enabled = false;
                if (null != meshFilterTrans.collider)
                    GameObject.DestroyImmediate(meshFilterTrans.collider, true);
            }
            else if (meshFilterTrans.IsMyAncestor(InteConstants.FURNITURE_NORMAL))
            {
                if (null != meshFilterTrans.renderer)
                    meshFilterTrans.renderer.enabled = false;
                if (null != meshFilterTrans.collider)
                    GameObject.DestroyImmediate(meshFilterTrans.collider, true);
            }
            else
            {
                isContinue = false;
            }

            return isContinue;
        }



        /// <summary>
        /// Returns false for a null node; otherwise it repairs every room in place and returns
        /// false only when some mesh filter had a missing or empty mesh.
        /// </summary>
        public static bool ValidateRooms(Transform roomsTrans)
        {
            if (null == roomsTrans)
            {
                return false;
            }

            bool isValid = true;
            int childrenCount = 0;
            string[] slicerPrefixes = new string[] { "box", "slicer" };

            // Renaming runs first so the Find calls, IsMyAncestor checks and prefix tests below
            // see normalized names.
            FixImportChangeName(roomsTrans);

            // An object found under the initial-position name is destroyed before the rooms are
            // checked.
            GameObject initialPositionGO = GameObject.Find(InteConstants.INITIAL_POSITION_IN_SCENE);

            if (null != initialPositionGO)
            {
                GameObject.DestroyImmediate(initialPositionGO);
            }
            // The count is read once; the loop adds children only inside rooms, never directly
            // under roomsTrans, so the count stays valid.
            childrenCount = roomsTrans.childCount;
            for (int i = 0; i < childrenCount; i++)
            {
                Transform roomTrans = roomsTrans.GetChild(i);

                //Fix Room Hierarchy
                string[] firstSubNodeNames = new string[] { "Floor", "Wall", "OuterWall", "Ceiling", InteConstants.FURNITURES_NODE, InteConstants.INITIAL_POSITION_NODE };
                string[] subNodeNames = new string[] { "Balcony", "Windowsill", "Handrail", "Doorframe", "WindowFrame" };

                // Each missing top-level group is logged as a warning and created as an empty
                // child, so later lookups find it.
                foreach (string firstSubNodeName in firstSubNodeNames)
                {
                    Transform firstSubNode = roomTrans.Find(firstSubNodeName);
                    if(null == firstSubNode)
                    {
                        LogManager.Log(Language.GetLocalizeString("RoomHelper.MissingTransform", roomTrans.name, firstSubNodeName), Level.Warning);
                        firstSubNode = new GameObject(firstSubNodeName).transform;
                        firstSubNode.parent = roomTrans;
                        firstSubNode.Reset();
                    }
                }

                // Collected after the groups are added, and covers every mesh filter in the room,
                // furniture included.
                MeshFilter[] meshFilters = roomTrans.GetComponentsInChildren<MeshFilter>();

                int length = meshFilters.Length;
                for (int meshIndex = 0; meshIndex < length; meshIndex++)
                {
                    //fix mesh
                    Transform meshTrans = meshFilters[meshIndex].transform;
                    MeshFilter meshFilter = meshTrans.GetComponent<MeshFilter>();
                    if (null != meshFilter)
                    {
                        Mesh m = meshFilter.sharedMesh;
                        // A null or vertex-less mesh deactivates its object, marks the whole
                        // result invalid and skips the collider fixes.
                        if (null == m || m.vertexCount == 0)
                        {
                            LogManager.Log(Language.GetLocalizeString("ValidateRoom.InvalidMesh", meshTrans.GetFullPath()), Level.Error);
                            meshTrans.gameObject.SetActive(false);
                            isValid = false;
                            continue;
                        }
                    }

                    if (!meshTrans.IsMyAncestor(InteConstants.FURNITURES_NODE))
                    {
                        // Only when FixFunctionalGroup matched no group does the default rebuild
                        // run: an existing MeshCollider's mesh is kept, the old collider is
                        // destroyed, and a new MeshCollider is added with that mesh.
                        if (!FixFunctionalGroup(meshTrans))//fix functional group
                        {
                            //fix collider
                            Mesh sharedMesh = null;

                            MeshCollider meshCollider = null;
                            if (null != meshTrans.collider)
                            {
                                meshCollider = meshTrans.collider as MeshCollider;
                                if (null != meshCollider)
                                {
                                    sharedMesh = meshCollider.sharedMesh;
                                }

                                GameObject.DestroyImmediate(meshTrans.collider, true);
                            }

                            meshCollider = meshTrans.gameObject.AddComponent<MeshCollider>();
                            if (null != sharedMesh)
                            {
                                meshCollider.sharedMesh = sharedMesh;
                            }

                            Mesh m2 = meshCollider.sharedMesh;
                            // This second check only deactivates the object; unlike the check
                            // above, it leaves isValid unchanged.
                            if (null == m2 || m2.vertexCount == 0)
                            {
                                LogManager.Log(Language.GetLocalizeString("ValidateRoom.InvalidMesh", meshTrans.GetFullPath()), Level.Error);
                                meshTrans.gameObject.SetActive(false);
                            }
                        }
                    }
                }

                // Within each frame-like group, the children of each hole whose names start with
                // "box" or "slicer", ignoring case, lose their collider and are hidden, unless the
                // hole's own name starts with the collider or mesh group constant.
                foreach (string subNodeName in subNodeNames)
                {
                    Transform subNode = roomTrans.Find(subNodeName);

                    if (null == subNode)
                        continue;

                    foreach (Transform holeTrans in subNode)
                    {
                        if (null == holeTrans)
                            continue;

                        foreach (Transform t in holeTrans)
                        {
                            foreach (string prefix in slicerPrefixes)
                            {
                                if (t.name.StartsWith(prefix,System.StringComparison.OrdinalIgnoreCase))
                                {
                                    // t came from iterating holeTrans, so parent is the hole
                                    // itself.
                                    Transform parent = t.parent;
                                    if (null != parent && !parent.name.StartsWith(InteConstants.FURNITURE_COLLIDER)
                                        && !parent.name.StartsWith(InteConstants.FURNITURE_MESH))
                                    {
                                        if (null != t.collider)
                                            GameObject.DestroyImmediate(t.collider, true);
                                        if (null != t.renderer)
                                            t.renderer.enabled = false;
                                        // Stops testing the other prefix once this child has been
                                        // handled.
                                        break;
                                    }
                                }
                            }
                        }

                    }
                }

            }

            return isValid;
        }
    }
}
