/*
 * Gives every wall in each group a RelativeWallNode listing the other walls of that group, never
 * itself; for group [A, B, C], A gets [B, C] and B gets [A, C]. AddComponent always adds a new
 * component, so a second call puts a second node on each wall. Each wall gets its own list
 * instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class RelativeWallNode : MonoBehaviour
{
    public List<GameObject> relativeWalls;
    public static void AddRelativeWallNodeForExport(List<List<GameObject>> wallList)
    {
        int listCount = wallList.Count;
        for (int i = 0; i < listCount; ++i)
        {
            List<GameObject> wallGroup = wallList[i];
            int count = wallGroup.Count;
            for (int j = 0; j < count; ++j)
            {
                List<GameObject> otherWalls = new List<GameObject>();
                for (int iIndex = 0; iIndex < count; ++iIndex)
                {
                    if (iIndex != j)
                    {
                        otherWalls.Add(wallGroup[iIndex]);
                    }
                }

                GameObject curObj = wallGroup[j];
                RelativeWallNode wallNode = curObj.AddComponent<RelativeWallNode>();
                wallNode.relativeWalls = otherWalls;
            }
        }
    }
}
