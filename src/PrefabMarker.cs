/*
 * Component holding a reference to a prefab GameObject.
 */
using UnityEngine;

public class PrefabMarker : MonoBehaviour
{
    public GameObject prefabGameObject;
}
