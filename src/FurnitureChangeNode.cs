/*
 * Component storing parallel arrays of local positions, rotations and scales.
 */
using UnityEngine;

public class FurnitureChangeNode : MonoBehaviour {
	public Vector3 [] localPosition;

	public Quaternion [] localRotation;

	public Vector3 [] localScale;
}
