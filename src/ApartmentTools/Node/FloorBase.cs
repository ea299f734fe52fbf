/*
 * Builds a floor's 2D outline on the XZ plane from its meshes, and lists the floor objects used by
 * raycasts elsewhere. Init2DShapeBase collects the MeshFilters of a Floor node's direct children.
 * InitByMeshFilters replaces each mesh with its MeshCollider mesh when one exists. InitByMesh
 * turns each mesh's triangles into one boundary loop of world points, and the loops together
 * become shape. FlattenFloorInAllRooms returns every child of each room's Floor node, and the
 * first-hit raycasts in DoorBase and ConnectedWall depend on that order.
 */
using AdvanceMath;
using ApartmentTools.Helper;
using ApartmentTools.Shape;
using ApartmentTools.Shape.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ApartmentTools.Node
{
    public class FloorBase
    {
        /// <summary>
        /// One boundary loop per mesh that produced one. It is assigned only after every mesh
        /// succeeds.
        /// </summary>
        public Polygon2D shape;

        public FloorBase()
        {
        }

        /// <summary>
        /// Returns false, after logging, when no child has a MeshFilter or when building the
        /// outline throws. In the failure case, shape keeps its previous value.
        /// </summary>
        public bool Init2DShapeBase(Transform aTrans)
        {
            // tmp variable
            List<MeshFilter> mfList = new List<MeshFilter>();

            // Collect all meshes (in current floor)
            foreach (Transform t in aTrans)
            {
                MeshFilter mf = t.GetComponent<MeshFilter>();

                if (mf == null)
                    continue;

                var name = t.name;
                if (name == "floor")
                {
                    // A child named exactly "floor" goes to the front, so its loop is first in
                    // shape. If there are several such children, the later one ends up before the
                    // earlier one.
                    mfList.Insert(0, mf);
                }
                else
                {
                    mfList.Add(mf);
                }
            }

            if (mfList.Count != 0)
            {
                try
                {
                    InitByMeshFilters(mfList.ToArray());
                }
                catch (Exception e)
                {
                    Debug.LogError("Error GameObject is: " + Utils.getChainName(aTrans) + ": " + e.ToString());
                    return false;
                }
            }
            else
            {
                Debug.LogWarning("Probably no floor node inside Floor node! Error GameObject is: " + Utils.getChainName(aTrans));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the collider's mesh only for a MeshCollider; any other collider type, or no
        /// collider, gives null.
        /// </summary>
        public Mesh GetColliderMesh(Transform transform)
        {
            Mesh ret = null;
            Collider col = transform.collider;
            if (col != null)
            {
                MeshCollider meshCol = col as MeshCollider;
                if (meshCol != null)
                {
                    ret = meshCol.sharedMesh;
                }
            }
            return ret;
        }

        /// <summary>
        /// A MeshCollider mesh takes precedence over the rendered mesh, but the transform still
        /// comes from the MeshFilter. Meshes that yield no boundary loop are left out rather than
        /// added as empty entries.
        /// </summary>
        public void InitByMeshFilters(MeshFilter[] mfs)
        {
            List<Vector2D[]> p2DList = new List<Vector2D[]>();
            for (int i = 0; i < mfs.Length; i++)
            {
                MeshFilter meshFilter = mfs[i];
                Mesh mesh = meshFilter.sharedMesh;
                Matrix4x4 locToWorldMatrix = meshFilter.transform.localToWorldMatrix;

                Mesh colliderMesh = GetColliderMesh(meshFilter.transform);
                if (colliderMesh != null)
                {
                    mesh = colliderMesh;
                }

                Vector2D[] p2D = null;
                try
                {
                    InitByMesh(mesh, locToWorldMatrix, out p2D);
                }
                catch (Exception e)
                {
                    // The message includes the index and mesh name so a failing child can be
                    // located. The exception propagates to Init2DShapeBase.
                    throw new Exception(string.Format("mfs[{0}]:  {1}, error: {2}", i, mesh.name, e.ToString()));
                }
                if (p2D != null)
                    p2DList.Add(p2D);
            }
            shape = new Polygon2D(p2DList.ToArray());

        }

        /// <summary>
        /// Vertices are flattened to 2D before the local-to-world matrix is applied. The boundary
        /// loop's vertex indices are then mapped to those world points. vec2d stays null when the
        /// mesh is null or the loop is empty.
        /// </summary>
        public void InitByMesh(Mesh mesh, Matrix4x4 locToWorldMatrix, out Vector2D[] vec2d)
        {
            vec2d = null;

            P2DInternalEdgeList edgeList = new P2DInternalEdgeList();
            LinkedList<Vector2> pList = new LinkedList<Vector2>();

            /*
             *  Processing with mesh vertex information and construct the rough polygon info
             *  使用Mesh信息提取粗略的Polygon信息
             */
            if (mesh != null)
            {
                int numVertices = mesh.vertexCount;

                for (int i = 0; i < numVertices; ++i)
                {
                    // only add points in XZ not Y, we want 2D frame (for walls only)
                    //排除Y轴
                    Vector2 v = mesh.vertices[i].ToVector2XZ();
                    pList.AddLast(v);
                }

                // Create the internal edge representation of the mesh.
                int lastTriangleIndex = mesh.triangles.Length;
                int[] edgeIndex = mesh.triangles;

                // Reads the indices in groups of three. A triangle that repeats an index is logged
                // and skipped, and the others add their three edges.
                for (int i = 0; i < (lastTriangleIndex - 2); i += 3)
                {
                    int p1 = edgeIndex[i];
                    int p2 = edgeIndex[i + 1];
                    int p3 = edgeIndex[i + 2];

                    if (p1 == p2 || p2 == p3 || p3 == p1)
                    {
                        // erorr & degenerated triangle
                        Debug.LogError("Degen triangle!!! found on: " + mesh.name);
                        continue;
                    }

                    P2DInternalEdge edge1 = new P2DInternalEdge(p1, p2);
                    P2DInternalEdge edge2 = new P2DInternalEdge(p2, p3);
                    P2DInternalEdge edge3 = new P2DInternalEdge(p3, p1);

                    edgeList.TryAddEdge(edge1);
                    edgeList.TryAddEdge(edge2);
                    edgeList.TryAddEdge(edge3);
                }

                // Determine the boundary loop (floor only has one valid loop)
                edgeList.ConstructBoundaryLoop();
            }

            Vector2[] pointArray = new Vector2[pList.Count];
            pList.CopyTo(pointArray, 0);

            // transform vertices from local to world coordinates
            Vector2[] worldPointList = new Vector2[pList.Count];
            for (int i = 0; i < pList.Count; i++)
            {
                worldPointList[i] = ((locToWorldMatrix.MultiplyPoint3x4(pointArray[i].ToVector3XZ()).ToVector2XZ())); // 1.3.0
            }

            // set member
            int[] boundary = edgeList.BoundaryLoop;

            int count = boundary.Length;
            // A positive count means the loop exists. Each entry is a vertex index into
            // worldPointList, so the output follows the loop's order.
            if (count > 0)
            {
                vec2d = new Vector2D[count];

                for (int i = 0; i < count; i++)
                {
                    vec2d[i] = worldPointList[boundary[i]].ToVector2D();
                }
                
            }
        }

        /// <summary>
        /// 获取对应Room节点下所有的Floor
        /// </summary>
        /// <param name="roomsTrans"></param>
        /// <returns></returns>
        public static List<Transform> FlattenFloorInAllRooms(Transform roomsTrans)
        {
            List<Transform> transList = new List<Transform>();

            foreach (var roomTrans in roomsTrans)
            {
                Transform floorFolderTrans = ((Transform)roomTrans).Find("Floor");
                if (floorFolderTrans != null)
                {
                    foreach (var floorTrans in floorFolderTrans)
                    {
                        if (floorTrans != null)
                        {
                            transList.Add((Transform)floorTrans);
                        }
                    }
                }
            }
            return transList;
        }

    }
}
