/*
 * Edge2D holds a 2D segment with its unit tangent and a unit normal, which is either given or
 * computed and oriented by the polygon's loop direction, plus a parameter along the edge measured
 * from its start. P2DInternalEdge stores an edge as a sorted pair of vertex indexes with a count
 * of how often it was registered.
 */
using System;
using UnityEngine;
using ApartmentTools;
using ApartmentTools.Helper;

using ApartmentTools.Shape.Internal;
using ApartmentTools.Node;

using Brateza.Extension.Unity;
using Brateza.Helper;

namespace  ApartmentTools.Shape
{
    #region structure Edge2D
    public struct Edge2D
    {
        // 边线
        //边线的起点坐标
        private Vector2 startPt;

        //边线的终点坐标
        private Vector2 endPt;

        // 法线：归一化后的法线即为边线（3D）的四条边中的一个边线（2D）的法方向
        private Vector2 normal;

        // 法线与边线的方向关系：自身得属性，并无有数据计算出来
        private Edge2DNormalDirection normalDir;

        // 切线：即边线的向量
        private Vector2 tangent;

        #region 法线与边线的方向关系的前提下，所有值由外部传入
        /// <summary>
        /// The given normal is normalized as is and not checked against the tangent; a zero-length
        /// edge leaves the tangent zero, since Unity's Normalize yields zero for a tiny vector.
        /// </summary>
        public Edge2D(Vector2 startPt,Vector2 endPt,Vector2 normal,Edge2DNormalDirection dir)
        {
            this.startPt = startPt;
            this.endPt = endPt;

            this.normal = normal;
            this.normal.Normalize();

            this.normalDir = dir;

            this.tangent = endPt - startPt;
            tangent.Normalize();
        }
        #endregion

        #region 外部值传入的前提是：法线向量与边线构成的切线是垂直关系这个条件可能不满足，需要转换一次，矫正一下
        public Edge2D(Vector2 startPt, Vector2 endPt, Edge2DNormalDirection expectedDir, VertexLoopDir curVertexLoopDir)
        {
            this.startPt = startPt;
            this.endPt = endPt;

            tangent = endPt - startPt;
            tangent.Normalize();

            this.normalDir = expectedDir;
            // CalNormal turns the direction clockwise, so (0,0)-(1,0) gives (0,-1). For an
            // anticlockwise loop that points out of the polygon, so Toward flips it inward; for
            // any other loop value, Opposite is the case that flips.
            CalNormal(startPt, endPt, out this.normal);
            this.normal.Normalize();

            if (curVertexLoopDir == VertexLoopDir.AntiClockwise)
            {
                if (expectedDir == Edge2DNormalDirection.Toward)
                {
                    this.normal = this.normal.Flip();
                }
            }
            else
            {
                if(expectedDir == Edge2DNormalDirection.Opposite)
                {
                    this.normal = this.normal.Flip();
                }
            }


        }
        #endregion

        #region Interface
        // 起点
        public Vector2 StartPt { get { return this.startPt; } set { this.startPt = value; } }
        
        // 终点
        public Vector2 EndPt { get { return this.endPt; } set { this.endPt = value; } }        
        
        // 法线
        public Vector2 Normal { get { return this.normal; } }
        
        // 法线方向
        public Edge2DNormalDirection NormalDir { get { return this.normalDir; } }
        
        // 线段长度
        public float Length { get { return (endPt - startPt).magnitude; } }
        
        // 切线
        public Vector2 Tangent { get { return this.tangent; } }

        /// <summary>
        /// Measures against the current StartPt and EndPt, whose setters change the points without
        /// updating Tangent or Normal.
        /// </summary>
        public void CalDistanceSq(ref Vector2 refPt, out float distanceSq, out Vector2 closestPt)
        {
            AdvanceMath.Geometry2D.LineSegment.GetDistanceSqRefPt(ref this.startPt, ref this.endPt, ref refPt, out distanceSq, out closestPt);
        }
        #endregion

        //法线：由边线的方向计算得出
        public static void CalNormal(Vector2 startPt, Vector2 endPt, out Vector2 normal)
        {
            normal.x = endPt.y - startPt.y;
            normal.y = startPt.x - endPt.x;
        }

        /// <summary>
        /// Returns the unsigned distance from the start, so a point behind the start also gets a
        /// positive value, and ToPoint reverses it only for points ahead of the start on the edge's
        /// line. With start (1,1) and end (4,5), the tangent is (0.6,0.8) and ToPoint(2.5) is
        /// (2.5,3).
        /// </summary>
        public float ToParametricParameter(Vector2 pt)
        {
            return (pt - this.startPt).magnitude;
        }

        public Vector2 ToPoint(float param)
        {
            return startPt + param * tangent;
        }
    }
    #endregion
}

namespace ApartmentTools.Shape.Internal
{
    /// <summary>
    /// 表示一条线段的类。内部使用索引来表示线段的两端。
    /// </summary>
    public class P2DInternalEdge
    {
        /// <summary>
        /// Indexes are stored smallest first, so (3,1) and (1,3) build the same edge.
        /// </summary>
        private int v1Index;
        private int v2Index;
        /// <summary>
        /// Starts at 1 on construction and is raised by AddEdgeCnt each time the same edge is
        /// registered again.
        /// </summary>
        private int edgeCnt;

        #region ctors
        /// <summary>
        /// 构造一条边，由两个整数表示的索引组成。v1 和 v2 不能为相同的数字，否则将抛出异常。
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        public P2DInternalEdge(int v1, int v2)
        {
            // Equal indexes would make a zero-length edge, so they throw.
            if (v1 == v2)
            {
                throw new Exception("Both input index is equal, probably degenerated triangle? Both index are: " + v1);
            }

            if (v1 < v2)
            {
                this.v1Index = v1;
                this.v2Index = v2;
            }
            else
            {
                this.v1Index = v2;
                this.v2Index = v1;
            }
            this.edgeCnt = 1;
        }
        #endregion

        public int V1Index { get { return this.v1Index; } }

        public int V2Index { get { return this.v2Index; } }

        public int EdgeCnt { get { return this.edgeCnt; } }

        public void AddEdgeCnt()
        {
            this.edgeCnt++;
        }

        public bool IsSameEdge(P2DInternalEdge edge)
        {
            return IsSameEdge(edge.V1Index, edge.V2Index);
        }

        /// <summary>
        /// Compares without reordering, so callers must pass the smaller index first: for the edge
        /// (1,3), IsSameEdge(3,1) is false.
        /// </summary>
        public bool IsSameEdge(int v1, int v2)
        {
            if (v1 == this.v1Index && v2 == this.v2Index)
            {
                return true;
            }
            return false;
        }

        public string DebugString()
        {
            return "{v1=}" + this.v1Index + ";" + "v2=" + v2Index + ";" + "cnt=" + this.edgeCnt;
        }
    }
}
