// Stand-in for UnityEngine.WebCamTexture and WebCamDevice (Unity 4 API), headless: the camera device is not rebuilt; the one camera shows the image file named by the environment variable UNITY_WEBCAM_IMAGE as it is when a frame is read, and there is no camera when it is unset or the file is missing.
using System;
using System.IO;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        internal string deviceName;

        public string name
        {
            get { return deviceName; }
        }
    }

    public sealed class WebCamTexture : Texture
    {
        private const string ImageVariable = "UNITY_WEBCAM_IMAGE";

        private readonly string device;
        private bool playing;
        private int w = 16;
        private int h = 16;
        private byte[] frame;

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight)
        {
            device = deviceName;
        }

        public static WebCamDevice[] devices
        {
            get
            {
                string path = ImagePath();
                if (path == null)
                {
                    return new WebCamDevice[0];
                }
                WebCamDevice camera = new WebCamDevice();
                camera.deviceName = Path.GetFileName(path);
                return new WebCamDevice[] { camera };
            }
        }

        public override int width
        {
            get { return w; }
        }

        public override int height
        {
            get { return h; }
        }

        public bool isPlaying
        {
            get { return playing; }
        }

        public void Play()
        {
            playing = Capture();
            if (!playing)
            {
                Debug.LogError("Could not start graph");
            }
        }

        public void Pause()
        {
            playing = false;
        }

        public void Stop()
        {
            playing = false;
        }

        public Color32[] GetPixels32()
        {
            if (playing)
            {
                Capture();
            }
            Color32[] colors = new Color32[w * h];
            if (frame == null)
            {
                return colors;
            }
            for (int p = 0; p < colors.Length; p++)
            {
                int i = p * 4;
                colors[p] = new Color32(frame[i], frame[i + 1], frame[i + 2], frame[i + 3]);
            }
            return colors;
        }

        /// <summary>
        /// Takes the image file as it is now for the camera's frame; false, keeping the last frame,
        /// when it can't be read.
        /// </summary>
        private bool Capture()
        {
            string path = ImagePath();
            if (path == null || (!string.IsNullOrEmpty(device) && device != Path.GetFileName(path)))
            {
                return false;
            }
            int width, height;
            byte[] rgba;
            bool isJpg;
            byte[] data;
            try
            {
                data = File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                data = null;
            }
            if (!ImageCodec.Decode(data, out width, out height, out rgba, out isJpg))
            {
                return false;
            }
            w = width;
            h = height;
            frame = rgba;
            return true;
        }

        private static string ImagePath()
        {
            string path = Environment.GetEnvironmentVariable(ImageVariable);
            return !string.IsNullOrEmpty(path) && File.Exists(path) ? path : null;
        }
    }
}
