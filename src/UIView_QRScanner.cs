/*
 * Scans QR codes from the device camera. Start requests webcam permission and starts the first
 * camera at a requested 400x400, while OnEnable, OnDisable and OnDestroy play, pause and stop it.
 * OnUpdate shows the feed and calls DecodeQR at most every 0.2 seconds while shouldScan is true.
 * DecodeQR copies each frame into a buffer and shows any decoded text; text starting with "Scene:"
 * ends scanning.
 */
using AppModels;
using Brateza.Extension.Unity;
using Brateza.UI.Core;
using Brateza.UI.Model;
using Brateza.Web;
using Brateza.Melmelio.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class UIView_QRScanner : UIView
{
    [SerializeField]
    private UILabel lblScannerResult;
    [SerializeField]
    private Transform btnGoBack;
    [SerializeField]
    private Transform btnLightSwitch;
    private UITexture cameraPreviewTexture;

    WebCamDevice currentDevice;
    WebCamTexture camTexture;
    com.google.zxing.qrcode.QRCodeReader qrcodeReader = new com.google.zxing.qrcode.QRCodeReader();
    private bool shouldScan = true;

    sbyte[] buffer;
    int W, H, WxH;
    float lastScanTimestamp;
    
	IEnumerator Start ()
    {
        cameraPreviewTexture = GetComponentInChildren<UITexture>();
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        if(!Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            SetScanResult("CameraNotAllow");
        }
        // Calls OnEnable again after the permission prompt: it creates the camera texture if none
        // exists yet, otherwise plays it.
        OnEnable();
    }

    void OnEnable()
    {
        if (null == camTexture)
        {
            Init();
        }
        else
        {
            camTexture.Play();
        }
    }

    void OnDisable()
    {
        if(camTexture!=null)
        {
            camTexture.Pause();
        }
    }

    void OnDestroy()
    {
        if (null != camTexture)
        {
            camTexture.Stop();
        }
    }

    /// <summary>
    /// The buffer is reallocated only when the frame size changes. Rows are copied bottom-up
    /// because GetPixels32 starts at the bottom row, so the buffer runs top to bottom; a 400x300
    /// frame gives WxH 120000, and row 299 fills entries 0 to 399. Decode failures, including no
    /// code in view, are caught and logged, so scanning resumes at the next interval.
    /// </summary>
    void DecodeQR()
    {        
        try
        {
            var data = camTexture.GetPixels32();
            int len = camTexture.width * camTexture.height;
            if (WxH != len)
            {
                W = camTexture.width;
                H = camTexture.height;
                WxH = W * H;
                buffer = new sbyte[WxH];
            }

            int x;
            int y = H - 1;
            int n = 0;

            for (; y >= 0; --y)
            {
                for (x = 0; x < W; x++)
                {
                    buffer[n++] = (sbyte)((data[y * W + x].r << 16) | (data[y * W + x].g << 8) | (data[y * W + x].b));
                }
            }

            string text = qrcodeReader.decode(buffer, W, H).Text;
            SetScanResult(text);

            // A "Scene:" prefix stops further scans; the remainder after the prefix is kept in
            // text.
            if (text.StartsWith("Scene:"))
            {
                text = text.Replace("Scene:", string.Empty);
                shouldScan = false;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
    }

    private void SetScanResult(string msg)
    {
        lblScannerResult.text = msg;
    }

    private void Init()
    {
        // Uses the first listed camera; with none, only a message is shown and camTexture stays
        // null, so OnUpdate does nothing.
        if (WebCamTexture.devices.Length > 0)
        {
            currentDevice = WebCamTexture.devices[0];

            camTexture = new WebCamTexture(currentDevice.name, 400, 400);
            camTexture.Play();
        }
        else
            SetScanResult("NoCameraFound");
    }

    public void OnClick()
    {
        Transform button = EventHelper.GetClickButton();
        if (null == button)
        {
            return;
        }

        if (button == btnGoBack)
        {
            Close();
        }
        else if (button == btnLightSwitch)
        {
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (null != camTexture)
        {
            if (!camTexture.isPlaying)
            {
                SetScanResult("CameraNotPlaying");
            }
            else
            {
                cameraPreviewTexture.mainTexture = camTexture;
                // Because lastScanTimestamp starts at 0, the first decode happens once more than
                // 0.2 seconds of level time have passed.
                if (Time.timeSinceLevelLoad - lastScanTimestamp > 0.2f && shouldScan)
                {
                    DecodeQR();
                    lastScanTimestamp = Time.timeSinceLevelLoad;
                }
            }
        }
    }     
}
