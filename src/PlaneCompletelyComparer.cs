/*
 * Orders planes by the centre of their mesh bounds in the first plane's parent space: higher y
 * first, then higher z, then higher x, then larger area, each difference scaled by 1000 and
 * truncated to int.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlaneCompletelyComparer : IComparer<PlaneWithArea> {
	public PlaneCompletelyComparer() {

	}
	public int Compare(PlaneWithArea lhs, PlaneWithArea rhs) 
	{
		// Both centres are mapped into lhs's parent space; rhs's own parent is not consulted.
		Transform commonParent = lhs.plane.parent;
		Matrix4x4 parentWtoLMatrix = commonParent.worldToLocalMatrix;

		Transform lhsPlane = lhs.plane;
		Transform rhsPlane = rhs.plane;

		Mesh lhsMesh = lhsPlane.GetComponent<MeshFilter>().sharedMesh;
		Vector3 lhsCenter = lhsMesh.bounds.center;
		Matrix4x4 lhsLtoWMatrix = lhsPlane.localToWorldMatrix;
		Matrix4x4 lhsLocalCvt = parentWtoLMatrix*lhsLtoWMatrix;
		Vector3 lhsCenterTransform = lhsLocalCvt.MultiplyPoint3x4(lhsCenter);

		Mesh rhsMesh = rhsPlane.GetComponent<MeshFilter>().sharedMesh;
		Vector3 rhsCenter = rhsMesh.bounds.center;
		Matrix4x4 rhsLtoWMatrix = rhsPlane.localToWorldMatrix;
		Matrix4x4 rhsLocalCvt = parentWtoLMatrix*rhsLtoWMatrix;
		Vector3 rhsCenterTransform = rhsLocalCvt.MultiplyPoint3x4(rhsCenter);


		float disY = rhsCenterTransform.y - lhsCenterTransform.y;
		// Differences under 0.001 count as equal and fall through to the next axis; y centres 1.0
		// for lhs and 1.2 for rhs give (int)(0.2*1000)=200, so rhs, the higher plane, sorts first.
		if(Mathf.Abs(disY) < 0.001) 
		{
			//y相同
			float disZ = rhsCenterTransform.z - lhsCenterTransform.z;
			if(Mathf.Abs(disZ) < 0.001) 
			{
				// z相同,按x排序
				float disX = rhsCenterTransform.x - lhsCenterTransform.x;
				if(Mathf.Abs(disX) < 0.001)
				{
					// Area differences below 0.001 truncate to 0, so such planes compare equal.
					return (int)((rhs.area - lhs.area)*1000);
				}
				else 
				{
					return (int)(disX*1000);
				}

			}
			else
			{
				return (int)(disZ*1000);
			}

		}
		else 
		{
			return (int)(disY*1000);
		}



	}

}
