/*
 * After this camera renders, redraws every mesh under the highlighted object's furniture-mesh
 * child with pass 0 of highlightMaterial, over the finished frame. Setting the shared static
 * highlightObject to null turns the highlight off.
 */
using UnityEngine;

public class CameraScript : MonoBehaviour
{
	public Material highlightMaterial;
	
	private Matrix4x4 transformMatrix = new Matrix4x4();
	
	void OnPostRender()
	{
		if(null == highlightObject)
		{
			return;
		}
		
		highlightMaterial.SetPass(0);
		
		Transform meshTransform = highlightObject.Find(InteConstants.REL_FURNITURE_MESH);
		if(null == meshTransform)
		{
			return; 
		}
		
		MeshFilter[] meshFilters = meshTransform.GetComponentsInChildren<MeshFilter>();
		if(null == meshFilters)
		{
			return;
		}
		
		foreach(MeshFilter meshFilter in meshFilters)
		{
			transformMatrix.SetTRS(meshFilter.transform.position, meshFilter.transform.rotation, meshFilter.transform.lossyScale);		
			Graphics.DrawMeshNow(meshFilter.sharedMesh, transformMatrix);
		}
	}

    public static Transform highlightObject;
}
