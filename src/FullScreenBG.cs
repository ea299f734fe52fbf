/*
 * Scales and places a plane in front of this camera so it covers the whole view, at Start and
 * whenever screenChanged is called.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class FullScreenBG : MonoBehaviour
{
	Camera myCamera;
	public Renderer blitToRenderer;

	int lastWidth;
	int lastHeight;

	void Start()
	{
		myCamera = camera;
		screenChanged();
	}
	
    public void screenChanged()
    {
		calBGPlaneWidthHeight( blitToRenderer.transform, myCamera );
	}

	void calBGPlaneWidthHeight(Transform plane, Camera theCam)
	{
		float camDist, camHeight, camWidth;
		float planeWidth, planeHeight;

		Vector3 pos = plane.localPosition;
		camDist    = Mathf.Abs( pos.z );	// 摄影机深度
		// The view height at the plane's depth is 2·tan(fov/2)·distance: a field of view of 60 at
		// distance 10 gives about 11.55, and a 16:9 aspect gives a width of about 20.53. Both
		// sizes get 1% extra so no edge shows.
		planeHeight   = Mathf.Tan(theCam.fieldOfView/2*Mathf.Deg2Rad)*camDist * 2;	// 长高
		planeWidth    = planeHeight * theCam.aspect;	// 宽度

		camWidth      = Screen.width;
		camHeight     = Screen.height;

		plane.localPosition = new Vector3( 0.5f/camWidth, 0.5f/camHeight, plane.localPosition.z );
		plane.localScale = new Vector3( planeWidth*1.01f, planeHeight*1.01f, 1 );
	}
}
