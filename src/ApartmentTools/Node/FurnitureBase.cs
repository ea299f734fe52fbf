/*
 * Holds the data gathered for one door or piece of furniture: its GameObject plus bounds, outline,
 * path, transform and, for doors, the span along the wall. DoorBase.initDoorFurnitureBase fills
 * the fields after construction; nothing here computes values.
 */
using ApartmentTools.Helper;
using ApartmentTools.Shape;
using ApartmentTools.Shape.Internal;

using System.Linq;
using UnityEngine;


namespace ApartmentTools.Node
{
    /// <summary>
    /// 家具的数据结构用来承载解析出的数据
    /// </summary>
    public class FurnitureBase
    {
        #region base info

        /// <summary>
        /// Set only by the constructor and exposed read-only, so a record stays tied to the
        /// GameObject it was built from.
        /// </summary>
        private GameObject originGO;
        public GameObject OriginGO
        {
            get { return originGO; }
        }

        #endregion

        public Polygon2D shape;
 

        public MyBound LocalBound; // member variable move here from CubeObject
        public Vector2[] WorldBoundPoints;//3d转成2d的点

        public string ObjectPath;//物体Path

        // door/window
        public Vector2 FurnRotation;//平移量
        //左右左下角的点
        private Vector2 furnLeftPoint;
        private Vector2 furnRightPoint;

        private Matrix4x4 localToWorldMatx;//坐标变换
        public Matrix4x4 LocalToWorldMatx{
            get { return localToWorldMatx; }
            set { localToWorldMatx = value; }
        }

        //窗子/门的前两个点
        public Vector2 FurnLeftPoint
        {
            get { return furnLeftPoint; }
            set { furnLeftPoint = value; }
        }

        public Vector2 FurnRightPoint
        {
            get { return furnRightPoint; }
            set { furnRightPoint = value; }
        }

        /// <summary>
        /// For doors, the midpoint of FurnLeftPoint and FurnRightPoint on the wall line.
        /// GetDoorOpenDirection starts its floor probe from it.
        /// </summary>
        private Vector2 furVerCenter;
        public Vector2 FurVerCenter
        {
            get { return furVerCenter; }
            set { furVerCenter = value; }
        }

        // Original Instance Id from the unity editor
        private int unityInstanceId;
        public int UnityInstanceId
        {
            get { return unityInstanceId; }
            set { unityInstanceId = value; }
        }
        /// <summary>
        /// Private, so every instance must be given its GameObject.
        /// </summary>
        private FurnitureBase() { }
        public FurnitureBase(GameObject originGO)
        {
            this.originGO = originGO;
        }



    }
}
