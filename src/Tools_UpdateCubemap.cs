/*
 * Renders cubemaps for objects using a single hidden camera that each instance creates, reuses for
 * every call and destroys in Dispose. For each object, the camera is placed at the center of the
 * object's bounds. A new Cubemap, sized from those bounds, is set as the _Cube texture of the
 * object's shared material and then rendered into.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Brateza.Extension.Unity;

/// <summary>
/// 动态加载贴图的身份的Camera       
/// </summary>
public class Tools_UpdateCubemap : IDisposable {

	/// <summary>
	/// Callback signature for a cubemap once it is made; nothing in the program sets or invokes
	/// the static field below.
	/// </summary>
	public delegate void OnUpdateCubemap( GameObject go, RenderTexture rt );

	/// <summary>
	/// 更新完贴图的回调, 用于体验模式下放置cubemap
	/// </summary>
	public static OnUpdateCubemap onUpdateCubemap = null;

    GameObject cameraGO;
    Camera camera;

    /// <summary>
    /// The camera starts inactive and is switched on only while a cubemap renders.
    /// </summary>
    public Tools_UpdateCubemap(){
        cameraGO = new GameObject("CubemapCamera_RuntimeInstantiate");
        camera = cameraGO.AddComponent<Camera>();
        cameraGO.SetActive(false);
    }

    public void UpdateAllCubemap(List<GameObject> cubemapGOList,int? cullingMask = null ) {
        if( null != cubemapGOList){
            for (int i = 0; i < cubemapGOList.Count; i++){
                GameObject cubemapGO = cubemapGOList[i];
                // Without a cullingMask, the camera keeps the mask set by an earlier call, since
                // one camera serves every call.
                if (cullingMask != null){
                    UpdateCubemap(cullingMask.Value, cubemapGO);
                }
                else{
                    UpdateCubemap(cubemapGO);
                }
            }
        }
    }

    /// <summary>
    /// 根据世界包围盒的大小重新设置CubemapTexture尺寸, 在函数运行结束之前cameraGO是可见的
    /// </summary>
    /// <param name="faceMask">面的位集，默认 6 个面， CubemapFace.XXX，如果不需要更新某个面传入去除指定面的位掩码 bit mask</param>
    public void UpdateCubemap(int cullingMask, GameObject cubemapGO, int faceMask = 63, int cubemapSize = 128){
        camera.cullingMask = cullingMask;
        UpdateCubemap(cubemapGO, faceMask, cubemapSize);
    }
    public void UpdateCubemap( GameObject cubemapGO, int faceMask = 63, int cubemapSize = 128){

        if(null == cubemapGO || null == cubemapGO.renderer){
            Assert.die(false, "UpdateCubemap cubemapGO is null!!");
            return;
        }

        try{
            cameraGO.SetActive(true);
            // 调整面适应对象的大小
            int sizeDivisor = 1;//根据包围盒大小减小贴图尺寸
            MyBound bound = Utils.findMinMaxRecursive(cubemapGO.transform, cubemapGO.transform.localToWorldMatrix, skipDisabled: false);
            float size = bound.Size().magnitude;
            // Small objects get smaller faces, judged by their bounds diagonal. For example, a
            // diagonal of 0.3 gives a divisor of 8, so the default 128 becomes 16-texel faces; a
            // diagonal of 2 or more keeps the full size.
            if (size < 0.1){
                sizeDivisor = 16;
            }
            else if (size < 0.5){
                sizeDivisor = 8;
            }
            else if (size < 1){
                sizeDivisor = 4;
            }
            else if (size < 2){
                sizeDivisor = 2;
            }
            cameraGO.transform.position = (bound.min + bound.max) * 0.5f;
            cameraGO.transform.rotation = Quaternion.identity;
            int length = cubemapSize / sizeDivisor;
            Cubemap cubemap = new Cubemap(length, TextureFormat.RGB24, false);
            cubemap.name = cubemapGO.name;
            // The material is shared, so every renderer using it sees the new cubemap.
            cubemapGO.renderer.sharedMaterial.SetTexture("_Cube", cubemap);
            if(false == camera.RenderToCubemap(cubemap, faceMask)){
                Debug.LogError(string.Format("Fail to Render {0} To Cubemap ", cubemapGO.transform.GetFullPath() ));
            }
        }
        finally{
            // The camera is hidden again even when rendering throws.
            cameraGO.SetActive(false);
        }
    }

    public void Dispose(){
        if(null != cameraGO){
            UnityEngine.Object.Destroy(cameraGO);
        }
    }
}
