/*
 * Component tagging a scene object with a decoration name and kind.
 */
using UnityEngine;

public class DecoMarker : MonoBehaviour
{
    public string DecoName = string.Empty;
    public DecoType DecoType = DecoType.FlowPoint;
}
