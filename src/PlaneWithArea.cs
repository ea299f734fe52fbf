/*
 * Pairs a plane transform with its Utils.calArea result; width and height start unset.
 */
using UnityEngine;

public class PlaneWithArea{

	public Transform plane;
	public float area;
	public float width;
	public float height;
	public bool widthHeightValid = false;

	public PlaneWithArea (Transform plane) {
		this.plane = plane;
		this.area = Utils.calArea(plane);
	}
}
