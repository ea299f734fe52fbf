/*
 * Empty component that acts only as a marker on a game object.
 */
using UnityEngine;

public class FakeLightNode : MonoBehaviour
{
}
