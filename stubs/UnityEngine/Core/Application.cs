// Stand-in for UnityEngine.Application, SystemInfo and Profiler (Unity 4 API), headless: reports an Android device; the host reads quitRequested and sets the connection type.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback logCallback;

        public static bool quitRequested { get; private set; }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "UnityPersistentData");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        public static void RegisterLogCallback(LogCallback handler)
        {
            logCallback = handler;
        }

        public static void Quit()
        {
            quitRequested = true;
        }

        /// <summary>
        /// Only logs the call, where Unity calls the named JavaScript function of the page that
        /// hosts a web player.
        /// </summary>
        public static void ExternalCall(string functionName, params object[] args)
        {
            Debug.Log(string.Format("Application.ExternalCall {0}({1})", functionName, string.Join(", ", args)));
        }

        /// <summary>
        /// Writes a frame filled with Camera.screenColor, not the rendered screen that Unity
        /// captures.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
            var shot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            shot.Fill(new Rect(0, 0, Screen.width, Screen.height), 0, 0, Camera.screenColor);
            File.WriteAllBytes(path, shot.EncodeToPNG());
        }

        /// <summary>
        /// Completes at once as granted, with none of the prompt to the user that Unity's web
        /// player shows.
        /// </summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            return new AsyncOperation(true);
        }

        public static bool HasUserAuthorization(UserAuthorization mode)
        {
            return true;
        }

        internal static void Reset()
        {
            quitRequested = false;
            logCallback = null;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum UserAuthorization
    {
        WebCam = 1,
        Microphone = 2
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public static class SystemInfo
    {
        public static string deviceModel
        {
            get { return "Headless Android player"; }
        }

        public static DeviceType deviceType
        {
            get { return DeviceType.Handheld; }
        }

        public static string operatingSystem
        {
            get { return "Android OS (" + System.Runtime.InteropServices.RuntimeInformation.OSDescription + ")"; }
        }

        public static string deviceUniqueIdentifier
        {
            get
            {
                // Built from the machine and user names, so every player run by one account on one
                // machine shares it, unlike Unity's per-device id.
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public static class Profiler
    {
        public static uint usedHeapSize
        {
            get { return Clamp(GC.GetGCMemoryInfo().HeapSizeBytes); }
        }

        public static uint GetTotalAllocatedMemory()
        {
            return Clamp(Environment.WorkingSet);
        }

        public static uint GetMonoUsedSize()
        {
            return Clamp(GC.GetTotalMemory(false));
        }

        public static uint GetMonoHeapSize()
        {
            return Clamp(GC.GetGCMemoryInfo().HeapSizeBytes);
        }

        static uint Clamp(long bytes)
        {
            return (uint)Math.Min(bytes, uint.MaxValue);
        }
    }
}
