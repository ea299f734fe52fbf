using UnityEngine;

public class CameraScript : MonoBehaviour
{
	public Material highlightMaterial;
	
	private Matrix4x4 transformMatrix = new Matrix4x4();
	
	/// <summary>
	/// Draws the highlighted furniture's meshes again with highlightMaterial after the camera has
	/// rendered. Setting highlightObject to null turns this off.
	/// </summary>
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
		
		MeshFilter[] meshs = meshTransform.GetComponentsInChildren<MeshFilter>();
		if(null == meshs)
		{
			return;
		}
		
		foreach(MeshFilter mesh in meshs)
		{
			// lossyScale is used so the world scale of each mesh's parents is applied.
			transformMatrix.SetTRS(mesh.transform.position, mesh.transform.rotation, mesh.transform.lossyScale);		
			Graphics.DrawMeshNow(mesh.sharedMesh, transformMatrix);
		}
	}

    public static Transform highlightObject;
}
