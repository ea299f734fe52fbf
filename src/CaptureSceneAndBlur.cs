/*
 * Swaps this object's material texture for a blurred snapshot of the scene, restores it on
 * request, and saves screenshots by several capture methods. When blur is turned on, two cameras
 * render into an offscreen texture and the image is shrunk to a quarter of the screen size on each
 * side. A coroutine then blurs it in four passes spread over frames. The texture and color read in
 * Start are what the material gets back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Brateza.Helper;
using UnityEngine;

public class CaptureSceneAndBlur : MonoBehaviour
{
	Material myMaterial;
	Texture originalTexture;
	Color originalColor;
	bool useBlur;

	Texture2D screenShot;
	public GameObject grid;

	/// <summary>
	/// Ping-pong buffers for the blur, each holding halfWidth*halfHeight pixels of the final
	/// snapshot.
	/// </summary>
	Color[] srcPixels;
	Color[] dstPixels;
	int width;
	int height;
	int halfWidth;
	int halfHeight;

	void Start()
	{
		myMaterial = renderer.material;
		originalTexture = myMaterial.mainTexture;
		originalColor = myMaterial.color;
	}
	
	void CaptureAndStartBlur( Camera bgCam, Camera mainCam )
	{	
		width = Screen.width;
		height = Screen.height;

		// The background camera renders first and the main camera renders over it into the same
		// target, so the capture layers the scene over its background.
		RenderTexture rt=  new RenderTexture( width, height, 24 );
		Texture2D sourceScreenShot = new Texture2D( width, height, TextureFormat.RGB24, false );

		//render the background image
		bgCam.targetTexture = rt;
		mainCam.targetTexture = rt;
		bgCam.Render();
		mainCam.Render();

		bgCam.targetTexture = null;
		mainCam.targetTexture = null;

		RenderTexture.active = rt;
		sourceScreenShot.ReadPixels( new Rect( 0, 0, width, height ), 0, 0);
		RenderTexture.active = null;

		// Sizes are halved twice. For a 1920x1080 screen, width and height become 960x540, the row
		// size the box filter below reads srcPix with. halfWidth and halfHeight become 480x270,
		// the size of the final snapshot.
		halfWidth = width/2;
		halfHeight = height/2;

		width = halfWidth;
		height = halfHeight;

		halfWidth = width/2;
		halfHeight = height/2;

		sourceScreenShot = TextureHelper.GetResizeTexture( sourceScreenShot, 0.5f );

		Color[] srcPix = sourceScreenShot.GetPixels();
		srcPixels = new Color[halfWidth*halfHeight];
		dstPixels = new Color[halfWidth*halfHeight];

		// Averages each 2x2 block of the larger image into one output pixel; for example, output
		// (j 3, i 2) averages source columns 6-7 of rows 4-5.
		for( int i=0; i<halfHeight; ++i )
		{
			for( int j=0; j<halfWidth; ++j )
			{
				float r = 0;
				float g = 0;
				float b = 0; 

				int src_x = j*2;
				int src_y = 2*i;

				Color p0 = srcPix[src_y*width + src_x];
				Color p1 = srcPix[src_y*width + (src_x+1) ];
				Color p2 = srcPix[(src_y+1)*width + src_x];
				Color p3 = srcPix[(src_y+1)*width + (src_x+1)];

				r = (p0.r + p1.r + p2.r + p3.r );
				g = (p0.g + p1.g + p2.g + p3.g );
				b = (p0.b + p1.b + p2.b + p3.b );

				int index = i*halfWidth + j;

				dstPixels[index] = new Color( r/4, g/4, b/4 );
			}
		}

		Destroy( rt );
		Destroy( sourceScreenShot);

		screenShot = new Texture2D( halfWidth, halfHeight, TextureFormat.RGB24, false );
		screenShot.filterMode = FilterMode.Bilinear;
		screenShot.SetPixels( dstPixels );
		screenShot.Apply( false );

		// Copies the downsampled pixels into srcPixels so the first blur pass reads them as its
		// input.
		Array.Copy(dstPixels, srcPixels, halfWidth*halfHeight);

		StartCoroutine( blurBitByBit() );
	}

	IEnumerator blurBitByBit()
	{
		// Runs four blur passes and waits two frames before each. After each pass the output is
		// shown and the buffers swap, so the next pass blurs the previous result.
		for( int i=0; i<4; ++i )
		{
			yield return null;
			yield return null;
			ImageProcess.blurSingle( 1, halfWidth, halfHeight, srcPixels, dstPixels );

			screenShot.SetPixels( dstPixels );
			screenShot.Apply();

			ImageProcess.Swap<Color[]>( ref srcPixels, ref dstPixels );
		}
	}

	public void SetUseBlurredScreenShot( bool enable, Camera bgCam = null, Camera mainCam = null, bool forceRecapture = false)
	{
		bool prevSetting = useBlur;
		useBlur = enable;

		// A capture happens only when blur goes from off to on or forceRecapture is set, and only
		// then are the cameras used; otherwise the previous snapshot is shown again.
		if( useBlur ) 
		{
			if( forceRecapture || prevSetting != useBlur )
			{
				CaptureAndStartBlur( bgCam, mainCam );
			}
			myMaterial.mainTexture = screenShot;
			myMaterial.color = Color.white;

			if(grid != null)
			{
				grid.SetActive(false);
			}
		}
		else
		{
			myMaterial.mainTexture = originalTexture;
			myMaterial.color = originalColor;
			
			if(grid != null)
			{
				grid.SetActive(true);
			}
		}
	}

	static int tempFileCount = 0;

	public void SaveScreenshot( CaptureMethod method, string filePath)
	{
		// The asynchronous methods return before the file exists. Any value not matched earlier
		// takes the synchronous render-to-texture branch.
		if (CaptureMethod.AppCapture_Asynch == method)
		{
			// this method has some restrictions: only one screenshot at each frame is allowed //
			Application.CaptureScreenshot(filePath);
		}
		else if (CaptureMethod.AppCapture_Synch == method)
		{
			// this method does not work inside Unity editor. Use it for standalone apps //
			Texture2D sshot = GetScreenshot(CaptureMethod.AppCapture_Synch);
			byte[] bytes = sshot.EncodeToPNG();
			CaptureSceneAndBlur.ByteArrayToFile(filePath, bytes);
		}
		else if (CaptureMethod.ReadPixels_Asynch == method)
		{
			StartCoroutine( SaveScreenshot_ReadPixelsAsynch( filePath ) );
		}
		else if (CaptureMethod.ReadPixels_Synch == method)
		{
			Texture2D sshot = GetScreenshot(CaptureMethod.ReadPixels_Synch);
			byte[] bytes = sshot.EncodeToPNG();
			CaptureSceneAndBlur.ByteArrayToFile(filePath, bytes);
			UnityEngine.Object.DestroyObject(sshot);
		}
		else if (CaptureMethod.RenderToTex_Asynch == method)
		{
			StartCoroutine( SaveScreenshot_RenderToTexAsynch( filePath ));
		}
		else
		{
			Texture2D sshot = GetScreenshot(CaptureMethod.RenderToTex_Synch);
			byte[] bytes = sshot.EncodeToPNG();
			CaptureSceneAndBlur.ByteArrayToFile(filePath, bytes);
		}
	}

	System.Collections.IEnumerator SaveScreenshot_ReadPixelsAsynch( string filePath )
	{
		// Waits until the frame is fully drawn before ReadPixels reads the screen.
		yield return new WaitForEndOfFrame();

		Texture2D sshot = new Texture2D( Screen.width, Screen.height, TextureFormat.RGB24, false);
		sshot.ReadPixels( new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		yield return 0;
		byte[] bytes = sshot.EncodeToPNG();
		CaptureSceneAndBlur.ByteArrayToFile(filePath, bytes);
		UnityEngine.Object.DestroyObject(sshot);
	}

	System.Collections.IEnumerator SaveScreenshot_RenderToTexAsynch( string filePath )
	{
		yield return new WaitForEndOfFrame();

		RenderTexture rt = new RenderTexture( Screen.width, Screen.height, 24 );

		Texture2D sshot = new Texture2D( Screen.width, Screen.height, TextureFormat.RGB24, false);

		// Renders every camera in turn into the same texture, so the result stacks them in the
		// order Camera.allCameras gives.
		Camera[] cams = Camera.allCameras;

		foreach (Camera cam in cams) 
		{
			cam.targetTexture = rt;
			cam.Render();
			cam.targetTexture = null;
		}
		RenderTexture.active = rt;
		sshot.ReadPixels( new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		Camera.main.targetTexture = null;
		RenderTexture.active = null;
		UnityEngine.Object.Destroy(rt);

		yield return 0;

		byte[] bytes = sshot.EncodeToPNG();
		CaptureSceneAndBlur.ByteArrayToFile(filePath, bytes);
	}

	public Texture2D GetScreenshot( CaptureMethod method )
	{
		if (CaptureMethod.AppCapture_Synch == method)
		{
			// this method does not work in editor //
			string tmpFilename = System.Environment.GetEnvironmentVariable("TEMP") + "/screenshotBuffer" + tempFileCount + ".png";
			tempFileCount++;
			Application.CaptureScreenshot(tmpFilename);
			
			WWW www = new WWW("file://" + tmpFilename.Replace(System.IO.Path.DirectorySeparatorChar.ToString(), "/"));	
			Texture2D sshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			while (!www.isDone) {}			
			www.LoadImageIntoTexture(sshot);
			System.IO.File.Delete(tmpFilename);			
			return sshot;
		}
		else if (CaptureMethod.ReadPixels_Synch == method)
		{
			Texture2D sshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			sshot.ReadPixels( new Rect(0, 0, Screen.width, Screen.height), 0, 0);	
			return sshot;
		}
		else if (CaptureMethod.RenderToTex_Synch == method)
		{
			RenderTexture rt = new RenderTexture( Screen.width, Screen.height, 24 );
			Texture2D sshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

			Camera[] cams = Camera.allCameras;

			foreach (Camera cam in cams) 
			{
				cam.targetTexture = rt;
				cam.Render();
				cam.targetTexture = null;
			}
			RenderTexture.active = rt;
			sshot.ReadPixels( new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			Camera.main.targetTexture = null;
			RenderTexture.active = null;
			UnityEngine.Object.Destroy(rt);

			return sshot;
		}

		// Returns null for the asynchronous methods, which give no direct texture.
		return null;
	}
	
	/// <summary>
	/// Returns true once the bytes are written; any exception is passed to
	/// ImageProcess.ExceptionDetails and yields false.
	/// </summary>
	public static bool ByteArrayToFile(string fileName, byte[] bytes)
	{
		try
		{
			System.IO.File.WriteAllBytes(fileName, bytes);
			return true;
		}
		catch (System.Exception e)
		{
			ImageProcess.ExceptionDetails(e);
			return false;
		}
	}
}
