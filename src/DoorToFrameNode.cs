using UnityEngine;
using ApartmentTools.Helper;


using ApartmentTools.Shape;
using ApartmentTools.Node;
using ApartmentTools.Node.Extension;

public class DoorToFrameNode : MonoBehaviour
{
    // this path for wall find door frame path. 
    // When load,door relative to wall, because the parent wall transform may not init, door transform not found
    public string DoorFramePath = string.Empty; //whether is string.empty or null in file

    public DoorToFrameNode()
    {
    }
}
