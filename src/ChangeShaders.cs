/*
 * Unity component that, in Start, collects renderers that pass the Ceiling, Wall or Floor ancestor
 * check but not the FeatureWall prefix check. It then reassigns their shared material's shader
 * every frame until it destroys itself 10 seconds later. Renderers must be set before Start runs.
 */
using System.Collections.Generic;
using Brateza.Extension.Unity;
using UnityEngine;

public class ChangeShaders : MonoBehaviour {
    public Renderer[] Renderers { get; set; }

	// Use this for initialization
	void Start () {
	    for (int i = 0; i < Renderers.Length; i++) {
            if (null == Renderers[i])
                continue;
            Transform transform = Renderers[i].transform;
            if (transform.IsMyAncestor("Ceiling") || transform.IsMyAncestor("Wall") || transform.IsMyAncestor("Floor")) {
                if (!transform.IsMyAncestorStartWith("FeatureWall")) {
                    Renderer renderer = Renderers[i];
                    if (null != renderer) {
                        toChangeMaterials.Add(renderer);
                    }
                }
            }
	    }
        Destroy(this, 10.0f);
	}

    private List<Renderer> toChangeMaterials = new List<Renderer>(); 

	// Update is called once per frame
	void Update () {
	    for (int i = 0, length = toChangeMaterials.Count; i < length; i++) {
            // sharedMaterial is shared, so every renderer that uses the same material also gets
            // the new shader.
            toChangeMaterials[i].sharedMaterial.shader = ShaderManager.GetShader("Mobile/Bumped Diffuse");
	    }
	}

}
