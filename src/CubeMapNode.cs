/*
 * Adds to the caller's list every active game object under the root, the root included, that has
 * both a Renderer and a CubeMapNode component.
 */
using System.Collections.Generic;
using UnityEngine;

public class CubeMapNode : MonoBehaviour
{
	public static void GrabCubeMapNodes (GameObject actualGameObject, List <GameObject> cubemapGOList)
	{
		var renders = actualGameObject.GetComponentsInChildren<Renderer>();
		foreach (var render in renders) {
			var go = render.gameObject;
			var node = go.GetComponent<CubeMapNode>();
			if (node != null) {
				cubemapGOList.Add(go);
			}
		}
	}
}
