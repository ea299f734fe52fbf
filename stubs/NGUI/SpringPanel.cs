// Stand-in for NGUI 3 SpringPanel: the target that the code sets on it; no prefab here carries one.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
}
