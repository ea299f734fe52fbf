/*
 * Component that stores one integer priority on a GameObject.
 */
using UnityEngine;

public class PiorityRecord : MonoBehaviour
{
    public int piority;
}
