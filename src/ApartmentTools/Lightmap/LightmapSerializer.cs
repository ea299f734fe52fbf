/*
 * Writes and reads a binary record of which lightmap each renderer uses, grouped by room. The
 * stream holds a room count, then for each room its name, its renderer paths with their lightmap
 * records, and then its furniture markers with their mesh renderers. ReadRooms must consume
 * exactly what WriteRooms produced, in the same order, so every read path moves past each record
 * even when the scene object is missing. An optional static cache, switched on through
 * IsUseBuffer, remembers the renderers resolved for each room name. Later reads of that room then
 * skip the scene search and match entries by position.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Brateza.Log;
using Brateza.Extension.Unity;

namespace ApartmentTools.Lightmap
{
    public static class LightmapSerializer
    {
        /// <summary>
        /// Rooms whose renderers have been fully cached; a room joins only after both its renderers
        /// and its furniture were read.
        /// </summary>
        private static HashSet<string> bufferRoomsSet = null;
        /// <summary>
        /// For each room name, the resolved renderers in stream order: room renderers first,
        /// furniture children after, with null for entries that could not be found.
        /// </summary>
        private static Dictionary<string, List<Renderer>> tmpBuffer = null;
        private static bool isUseBuffer = false;
        public static bool IsUseBuffer
        {
            get
            {
                return isUseBuffer;
            }
            // Setting true always replaces both caches with empty ones, even when buffering is
            // already on; setting false drops them.
            set
            {
                isUseBuffer = value;
                if (value)
                {
                    tmpBuffer = new Dictionary<string, List<Renderer>>();
                    bufferRoomsSet = new HashSet<string>();
                }
                else
                {
                    tmpBuffer = null;
                    bufferRoomsSet = null;
                }
            }
        }
        /// <summary>
        /// Returns the room's cache list, creating it on first use, or null when buffering is off;
        /// callers go through AddBufferRenderer, which ignores a null list.
        /// </summary>
        private static List<Renderer> GetTmpList(string roomName)
        {
            List<Renderer> rendererList = null;
            if (IsUseBuffer)
            {
                if (!tmpBuffer.ContainsKey(roomName))
                    tmpBuffer.Add(roomName, new List<Renderer>(100));
                rendererList = tmpBuffer[roomName];
            }
            return rendererList;
        }

        private static bool IsHasBuffer(string room)
        {
            if (null != bufferRoomsSet && bufferRoomsSet.Contains(room))
            {
                return true;
            }
            return false;
        }

        private static void BufferRoom(string room)
        {
            if (null != bufferRoomsSet)
            {
                bufferRoomsSet.Add(room);
            }
        }
        private static void AddBufferRenderer(List<Renderer> bufRdrList, Renderer r)
        {
            if (IsUseBuffer && null != bufRdrList)
                bufRdrList.Add(r);
        }

       

       

        public static void ClearBuffer()
        {
            // The setter discards the cache and, while buffering is on, starts an empty one.
            IsUseBuffer = isUseBuffer;
        }

        /*lightmap location (Can auto reference)
        app_root room_root(room) {fur_marker(furniture) {fur_mesh model1,model2,model3,*} } *motifs
        */
        public static void WriteRooms(Stream stream, Transform[] roomTransArray)
        {
            // The writer is not disposed, so the caller's stream stays open after writing.
            BinaryWriter writer = new BinaryWriter(stream);
            int roomCount = roomTransArray.Length;
            writer.Write(roomCount);
            for (int i = 0; i < roomCount; i++)
            {
                Transform trans = roomTransArray[i];

                // Each room's renderer block is followed directly by its furniture block, which is
                // the order ReadRooms expects.
                WriteRoom(writer, trans);
                FurnitureMarker[] markers = trans.GetComponentsInChildren<FurnitureMarker>();
                WriteFurnitures(writer, markers);
            }
        }


        static Transform FindRoomWithName(Transform[] rooms, string name)
        {
            for (int i = 0, imax = rooms.Length; i < imax; i++)
            {
                Transform rt = rooms[i];
                if (rt.name.Equals(name))
                {
                    return rt;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the room count, then for each room its renderer block and furniture block. A room
        /// missing from rooms still has its furniture block read with no markers, so every entry is
        /// skipped but the stream stays in step. Its name is collected and logged once at the end.
        /// </summary>
        public static void ReadRooms(Stream stream, Transform[] rooms, int lightmapIndexOffset)
        {
            BinaryReader reader = new BinaryReader(stream);

            int roomCount = reader.ReadInt32();
            StringBuilder noRoomBuilder = new StringBuilder();
            for (int i = 0; i < roomCount; i++)
            {
                // ReadRoom sets this to the room's renderer count when the room was cached, so the
                // furniture reader starts its cache position after the room's own renderers;
                // otherwise it stays 0 and is not used.
                int idxEnd = 0;
                string roomName = ReadRoom(reader, lightmapIndexOffset,ref idxEnd);
                Transform rt = FindRoomWithName(rooms, roomName);
                if (null == rt)
                {
                    noRoomBuilder.Append(roomName);
                    noRoomBuilder.Append(",");
                }
                FurnitureMarker[] markers = null;
                if (rt)
                {
                    markers = rt.GetComponentsInChildren<FurnitureMarker>();
                }
                ReadFurnitures(reader, lightmapIndexOffset, markers, roomName, idxEnd);
                // The room is marked only now, after its furniture was read, so ReadFurnitures
                // takes the resolving path on this first read.
                if (IsUseBuffer)
                {
                    BufferRoom(roomName);
                }
            }
            if (noRoomBuilder.Length > 0)
            {
				LogManager.Log(string.Format("Following Room is Not Found :{0}", noRoomBuilder.ToString()),Level.Error);
            }
        }
        public static void WriteRoom(BinaryWriter writer, Transform roomTrans)
        {
            writer.Write(roomTrans.name);
            // Keeps only enabled renderers; the second lambda tests children for a
            // FurnitureMarker, the objects whose renderers WriteFurnitures records instead.
            Renderer[] renderers = roomTrans.GetAllChildAs<Renderer>((Renderer renderer) => { return renderer.enabled; }, (child) => { return null != child.GetComponent<FurnitureMarker>(); });
            int renderCount = renderers.Length;
            writer.Write(renderCount);
            for (int j = 0; j < renderCount; j++)
            {
                Renderer renderer = renderers[j];
                // Each renderer is stored by its full transform path, which ReadRoom later looks
                // up with GameObject.Find.
                string tranPath = renderer.transform.GetFullPath();
                writer.Write(tranPath);
                MyIO.exportLightMapIdxAndOffset(renderer, writer);
            }
        }
        public static string ReadRoom(BinaryReader reader, int lightmapIndexOffset, ref int indexEnd)
        {
            string roomName = reader.ReadString();
            int renderCount = reader.ReadInt32();
            // Both values are taken before any entries are read. A cached room is replayed from
            // its list, while a new one is resolved by path and, when buffering is on, appended to
            // its list.
            bool isHasBuffer = IsHasBuffer(roomName);
            List<Renderer> rendererList = GetTmpList(roomName);
            if (!isHasBuffer)
            {
                StringBuilder builder = new StringBuilder();
                for (int j = 0; j < renderCount; j++)
                {
                    string trPath = reader.ReadString();
                    // GameObject.Find returns only active objects, so an inactive renderer is
                    // reported as missing here.
                    GameObject go = GameObject.Find(trPath);
                    Renderer rr = null;
                    if (null == go || null == (rr = go.GetComponent<Renderer>()))
                    {
                        builder.Append(trPath);
                        builder.Append(",");
                        // The record is still read, with a null renderer and offset 0, so the
                        // stream moves past it.
                        MyIO.importLightMapIdxAndOffset(null, reader, 0);
                    }
                    else
                    {
                        MyIO.importLightMapIdxAndOffset(rr, reader, lightmapIndexOffset);
                    }
                    // Null entries are cached too, which keeps list positions equal to stream
                    // positions.
                    AddBufferRenderer(rendererList, rr);
                }
                int n = builder.Length;
                if (n > 0)
                {
					// ToString(0, n - 1) drops the trailing comma; {1} is filled with the Renderer
					// type name and {2} with a line break.
					LogManager.Log( string.Format("Following CANT be found as {1},Lightmap Skipped.{2} {0}", builder.ToString(0, n - 1),typeof(Renderer).Name,System.Environment.NewLine) ,Level.Error);
                }
            }
            else
            {
                // Replays by position: entry j of the stream uses cached renderer j, and the
                // stored path is read only to move the reader past it.
                for (int j = 0; j < renderCount; j++)
                {
                    string trPath = reader.ReadString();
                    if (null != rendererList[j])
                    {
                        MyIO.importLightMapIdxAndOffset(rendererList[j], reader, lightmapIndexOffset);
                    }
                    else
                    {
                        MyIO.importLightMapIdxAndOffset(null, reader, 0);
                    }
                }
                // Tells the furniture reader that its cached renderers start at index renderCount,
                // for example at 5 for a room with five renderers.
                indexEnd = renderCount;
            }
            return roomName;
        }

        /// <summary>
        /// FurnitureMarker 数量
        /// 
        /// [FurnitureMarker数据]
        /// name 
        /// position
        /// markerChildrenCount 子节点数量
        /// 
        /// [子节点数据]
        /// 子节点路径
        /// lightmap index and offset
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="markers"></param>
        public static void WriteFurnitures(BinaryWriter writer, FurnitureMarker[] markers)
        {
            int markerCount = markers.Length;
            writer.Write(markerCount);
            for (int j = 0; j < markerCount; j++)
            {
                FurnitureMarker marker = markers[j];
                Transform markTrans = marker.transform;
                // The marker's prefabName is stored as its name; ReadFurnitures compares that
                // value against the scene marker's GameObject name, ignoring case.
                writer.Write(marker.prefabName);
                MyIO.exportVector3(markTrans.position, writer);
                // Renderer paths are taken relative to this mesh child, to match meshTrans.Find in
                // ReadFurnitures, where an empty path stands for the mesh child itself.
                Transform meshTrans = markTrans.Find(InteConstants.REL_FURNITURE_MESH);
                if (meshTrans)
                {
                    Renderer[] renderers = meshTrans.GetComponentsInChildren<Renderer>();
                    int renderCount = renderers.Length;
                    writer.Write(renderCount);
                    for (int k = 0; k < renderCount; k++)
                    {
                        Renderer renderer = renderers[k];
                        writer.Write(renderer.transform.GetFullPath(meshTrans));
                        MyIO.exportLightMapIdxAndOffset(renderer, writer);
                    }
                }
                else
                {
                    // Writing a count of 0 when there is no mesh child keeps the block well formed
                    // for the reader.
                    writer.Write(0);
                    Debug.LogError("错误的模型：" + markTrans.name);
                }
            }
        }


        /// <summary>
        /// 读取家具的 lightmap 信息
        /// </summary>
        /// <param name="reader">Reader.</param>
        /// <param name="lightmapIndexOffset">Lightmap index offset.</param>
        /// <param name="roomName">Room name.</param>
        /// <param name="bufIndex">Buffer index for Renderer </param>
        /// 
        public static void ReadFurnitures(BinaryReader reader, int lightmapIndexOffset, FurnitureMarker[] markers, string roomName, int bufIndex)
        {
            // Reads the marker count, then for each marker its name, position and child count,
            // before deciding whether the children's records are applied or skipped.
            int markerCount = reader.ReadInt32();

            bool isHasBuffer = IsHasBuffer(roomName);
            List<Renderer> rendererList = GetTmpList(roomName);
            if (!isHasBuffer)
            {
                // 没有找到，纪录一下
                StringBuilder notFoundRendererBuilder = new StringBuilder();
                // 没有找到，记录一下
                StringBuilder notFoundMarkerBuilder = new StringBuilder();
                for (int j = 0; j < markerCount; j++)
                {
                    string name = reader.ReadString();
                    Vector3 markerPos = MyIO.importVector3(reader);
                    int meshChildrenCount = reader.ReadInt32();
                    
                    // A saved marker matches a scene marker with the same name, ignoring case,
                    // whose world position lies within 0.001 on every axis; the first such marker
                    // wins.
                    bool markerFound = false;
                    if (markers != null)
                    {
                        for (int n = 0, nmax = markers.Length; n < nmax; n++)
                        {
                            FurnitureMarker fm = markers[n];
                            if (null != fm && name.Equals(fm.name, System.StringComparison.OrdinalIgnoreCase))
                            {
                                Transform fmTrans = fm.transform;
                                Vector3 t = fmTrans.position;
                                if (Mathf.Abs(t.x - markerPos.x) < 0.001 && Mathf.Abs(t.y - markerPos.y) < 0.001 && Mathf.Abs(t.z - markerPos.z) < 0.001)
                                {
                                    markerFound = true;
                                    Transform meshTrans = fmTrans.Find(InteConstants.REL_FURNITURE_MESH);
                                    if (null == meshTrans)
                                    {
                                        // A matched marker without its mesh child still consumes
                                        // all of its child records and caches a null for each.
                                        LogManager.Log(string.Format("Can't Find {0} in {1},Lightmap Skipped.",InteConstants.REL_FURNITURE_MESH,fm.ToString()),Level.Warning);
                                        for (int k = 0; k < meshChildrenCount; k++)
                                        {
                                            reader.ReadString();
                                            MyIO.importLightMapIdxAndOffset(null, reader, 0);
                                            AddBufferRenderer(rendererList, null);
                                        }
                                    }
                                    else
                                    {
                                        for (int k = 0; k < meshChildrenCount; k++)
                                        {
                                            string childName = reader.ReadString();

                                            Transform childTrans = null;
                                            // An empty stored path means the renderer sits on the
                                            // mesh child itself.
                                            if (string.IsNullOrEmpty(childName))
                                            {
                                                childTrans = meshTrans;
                                            }
                                            else
                                            {
                                                childTrans = meshTrans.Find(childName);
                                            }
                                            Renderer rr = null;
                                            if (null != childTrans && null != (rr = childTrans.GetComponent<Renderer>()))
                                            {
                                                MyIO.importLightMapIdxAndOffset(rr, reader, lightmapIndexOffset);
                                            }
                                            else
                                            {
                                                MyIO.importLightMapIdxAndOffset(null, reader, 0);
                                                notFoundRendererBuilder.Append(string.Format( "{0}:{1}," ,fm.ToString(),childName));
                                            }
                                            AddBufferRenderer(rendererList, rr);
                                        }
                                    }
                                    // 管理标记物，防止被重复使用
                                    markers[n] = null;
                                    break;
                                }
                            }
                        }
                    }
                    // Unmatched markers, including every marker when markers is null, skip their
                    // child records but still cache a null for each, so later cached reads stay
                    // aligned.
                    if (!markerFound)
                    {
                        for (int k = 0; k < meshChildrenCount; k++)
                        {
                            reader.ReadString();
                            MyIO.importLightMapIdxAndOffset(null, reader, 0);
                            AddBufferRenderer(rendererList, null);
                        }
                        // Entries are built as name@position and separated by commas; the final
                        // comma is cut when they are logged.
                        notFoundMarkerBuilder.Append(name);
                        notFoundMarkerBuilder.Append("@");
                        notFoundMarkerBuilder.Append(markerPos);
                        notFoundMarkerBuilder.Append(",");
                    }
                }
              
                int markLen = notFoundMarkerBuilder.Length;
                if (markLen > 0)
                {
                    LogManager.Log( string.Format("Following CANT FIND ,lightmap Skipped.{0}", notFoundMarkerBuilder.ToString(0, markLen - 1)),Level.Error);
                }

                int renLen = notFoundRendererBuilder.Length;
                if (renLen > 0)
                {
                    LogManager.Log( string.Format("Following Cant be found as Renderer.{0}{1}", System.Environment.NewLine,notFoundRendererBuilder.ToString(0, renLen - 1)),Level.Warning);
                }
            }
            else
            {
                // Continues through the room's cache list from bufIndex, one entry per child
                // record, with no check of name or position.
                int cacheIndex = bufIndex;
                for (int j = 0; j < markerCount; j++)
                {
                    string name = reader.ReadString();
                    Vector3 markerPos = MyIO.importVector3(reader);
                    int meshChildrenCount = reader.ReadInt32();
                   
                    for (int k = 0; k < meshChildrenCount; k++)
                    {
                        // cacheIndex advances for every child whether or not a renderer was found,
                        // mirroring how the first read appended nulls.
                        Renderer rr = rendererList[cacheIndex++];
                        if (null != rr)
                        {
                            string childName = reader.ReadString();
                            MyIO.importLightMapIdxAndOffset(rr, reader, lightmapIndexOffset);
                        }
                        else
                        {
                            reader.ReadString();
                            MyIO.importLightMapIdxAndOffset(null, reader, 0);
                        }
                    }
                }
            }
        }
    }
}
