/*
 * Gathers 2D edges, given as vertex-index pairs, into a list sorted by V1Index and then V2Index,
 * and folds a repeated edge into a count on the stored entry. It then chains the edges whose count
 * is exactly one into a single loop of vertex indices. Every TryAddEdge call must come before
 * ConstructBoundaryLoop, which rebuilds the loop from scratch each time, and BoundaryLoop returns
 * a copy of that loop. Boundary edges that cannot be attached to either end of the growing chain
 * are left out of the loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ApartmentTools.Shape.Internal
{
    /// <summary>
    /// 2D Bounding list of edges
    /// Very useful when constructing a building's external boundary
    /// </summary>
    public class P2DInternalEdgeList
    {
        /// <summary>
        /// Sorted ascending by V1Index, with ties broken by V2Index. TryAddEdge keeps this order,
        /// so equal pairs sit next to each other.
        /// </summary>
        private List<P2DInternalEdge> edgeList2D;
        /// <summary>
        /// Vertex indices of the loop, held in a linked list so the chain can grow at either end in
        /// constant time.
        /// </summary>
        private LinkedList<int> boundaryLoopList;

        public P2DInternalEdgeList()
        {
            edgeList2D = new List<P2DInternalEdge>();
            edgeList2D.Clear();
            boundaryLoopList = new LinkedList<int>();
            boundaryLoopList.Clear();
        }

        /// <summary>
        /// Returns the total number of edges
        /// </summary>
        public int Length
        {
            get { return edgeList2D.Count; }
        }

        /// <summary>
        /// get edge by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public P2DInternalEdge this[int index]
        {
            get { return edgeList2D[index]; }
        }

        /// <summary>
        /// get boundary vertex index
        /// </summary>
        public int[] BoundaryLoop
        {
            get
            {
                // A new array is made on each call, so callers cannot change the stored loop
                // through it. It stays empty until ConstructBoundaryLoop has run.
                int[] boundaryLoop = new int[boundaryLoopList.Count];
                boundaryLoopList.CopyTo(boundaryLoop, 0);
                return boundaryLoop;
            }
        }

        /// <summary>
        /// check edge exist or not
        /// </summary>
        public void TryAddEdge(P2DInternalEdge edge)
        {
            // case not exist
            if (edgeList2D.Count == 0)
            {
                edgeList2D.Add(edge);
            }
            else
            {
                // Finds the last entry whose pair is not greater than the new one, comparing
                // V1Index first and V2Index second. For the list (0,1),(0,3),(2,5) and a new edge
                // (0,2), it returns 0.
                int index = edgeList2D.FindLastIndex(
                    (P2DInternalEdge inEdge) =>
                    {
                        if (inEdge.V1Index < edge.V1Index)
                        {
                            return true;
                        }
                        if ((inEdge.V1Index == edge.V1Index) &&
                            (inEdge.V2Index <= edge.V2Index))
                        {
                            return true;
                        }
                        return false;
                    });

                // Every stored pair is greater than the new one, as when adding (0,0) to the list
                // above.
                if (index == -1)
                {
                    // Add edge to the beginning because its first index is the minimum index
                    edgeList2D.Insert(0, edge);
                }
                else
                {
                    var prevEdge = edgeList2D[index];
                    // Only this one neighbour is checked: because the list is sorted, an equal
                    // pair, if stored, is the entry just found.
                    if (prevEdge.IsSameEdge(edge))
                    {
                        // A match adds no entry; AddEdgeCnt is called on the stored edge instead,
                        // so the count rather than copies records repeats.
                        prevEdge.AddEdgeCnt();
                    }
                    else
                    {
                        // Placing the edge right after the found entry keeps the sort; (0,2) goes
                        // to index 1, between (0,1) and (0,3).
                        edgeList2D.Insert(index + 1, edge);
                    }
                }
            }
        }

        /// <summary>
        /// Construct Boundary Loop with 2D Edge List
        /// </summary>
        public void ConstructBoundaryLoop()
        {
            var exceptionList = new List<P2DInternalEdge>();

            // Builds directly into the member list, so any previous loop is replaced.
            ConstructBoundaryLoopSingle(boundaryLoopList, exceptionList);

            // Runs on the finished chain, after the duplicated closing vertex has been dropped.
            RemoveDuplicateBoundaryLoopVertex(boundaryLoopList);
            return;
        }

        private void ConstructBoundaryLoopSingle(LinkedList<int> boundaryVertexList, List<P2DInternalEdge> exceptionList)
        {
            boundaryVertexList.Clear();

            // Only edges whose count is exactly one become candidates; an edge added two or more
            // times is left out.
            const int EDGE_BOUNDARY_TYPE = 1;

            // search boundary edge list
            var boundaryEdgeList = new List<P2DInternalEdge>();
            int length = this.edgeList2D.Count;
            for (int i = 0; i < length; i++)
            {
                var edge2D = this.edgeList2D[i];
                if (edge2D.EdgeCnt == EDGE_BOUNDARY_TYPE)
                {
                    boundaryEdgeList.Add(edge2D);
                }
            }

            // prevIndex tracks the vertex at the front of the chain and nextIndex the vertex at
            // the back.
            int prevIndex = -1;
            int nextIndex = -1;
            var isModify = true;

            // Each pass attaches at most one edge, removes it and restarts the scan from index 0,
            // and the loop ends after a pass that attached nothing. Tracing (0,1),(1,2),(2,0): the
            // chain becomes 0,1, then 0,1,2, then 2,0,1,2, because (2,0) matches the front vertex
            // 0 before the back one is tested.
            while (isModify)
            {
                // do the following repeat
                length = boundaryEdgeList.Count;
                isModify = false;
                for (int i = 0; i < length; i++)
                {
                    var edge2D = boundaryEdgeList[i];

                    if (edge2D.EdgeCnt != EDGE_BOUNDARY_TYPE)
                    {
                        continue;
                    }

                    // fill out the boundary list from the edge 
                    if (boundaryVertexList.Count == 0)
                    {
                        // The first remaining edge seeds the chain in its own stored orientation.
                        boundaryVertexList.AddLast(edge2D.V1Index);
                        boundaryVertexList.AddLast(edge2D.V2Index);
                        prevIndex = edge2D.V1Index;
                        nextIndex = edge2D.V2Index;
                        isModify = true;
                    }
                    else if (edge2D.V1Index == prevIndex)
                    {
                        // Front matches are tested before back matches, and the edge's other
                        // vertex is added outward, whichever way round the edge is stored.
                        boundaryVertexList.AddFirst(edge2D.V2Index);
                        prevIndex = edge2D.V2Index;
                        isModify = true;
                    }
                    else if (edge2D.V2Index == prevIndex)
                    {
                        boundaryVertexList.AddFirst(edge2D.V1Index);
                        prevIndex = edge2D.V1Index;
                        isModify = true;
                    }
                    else if (edge2D.V1Index == nextIndex)
                    {
                        boundaryVertexList.AddLast(edge2D.V2Index);
                        nextIndex = edge2D.V2Index;
                        isModify = true;
                    }
                    else if (edge2D.V2Index == nextIndex)
                    {
                        boundaryVertexList.AddLast(edge2D.V1Index);
                        nextIndex = edge2D.V1Index;
                        isModify = true;
                    }
                    
                    if (isModify == true)
                    {
                        boundaryEdgeList.RemoveAt(i);
                        break;
                    }
                }
            }

            // Edges that never touch either end of the chain, such as a second separate loop, are
            // passed out in exceptionList.
            if (boundaryEdgeList.Count > 0)
            {
                exceptionList.AddRange(boundaryEdgeList);
            }

            // With no boundary edge there is no loop, and the list stays empty.
            if (boundaryVertexList.Count == 0)
            {
                return;
            }

            // erase the last vertex to ignore trivial missing
            Assert.die(boundaryVertexList.First.Value == boundaryVertexList.Last.Value);
            // In a closed chain the start vertex appears at both ends, so 2,0,1,2 becomes 2,0,1.
            if (boundaryVertexList.First.Value == boundaryVertexList.Last.Value)
            {
                boundaryVertexList.RemoveLast();
            }
        }

        private void RemoveDuplicateBoundaryLoopVertex(LinkedList<int> boundaryVertexList)
        {
            // Collapses runs of equal neighbouring indices to one, so 3,3,4 becomes 3,4. The last
            // and first values are not compared with each other.
            LinkedListNode<int> currentNode = boundaryVertexList.First;
            LinkedListNode<int> traceNode = null;

            while (currentNode != null && currentNode.Next != null)
            {
                traceNode = currentNode.Next;
                // After a removal currentNode stays put, so a run of three equal values collapses
                // over two iterations.
                if (currentNode.Value == traceNode.Value)
                {
                    boundaryVertexList.Remove(traceNode);
                }
                else
                {
                    currentNode = traceNode;
                }
            }
        }
    }
}
