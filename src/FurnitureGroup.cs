/*
 * Component tagging a game object with a group type, BedSet by default.
 */
using UnityEngine;

public class FurnitureGroup : MonoBehaviour
{
    public GroupType type = GroupType.BedSet;
}
