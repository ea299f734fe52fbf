using System;
using System.Diagnostics;
using System.Threading;
using Brateza.Web;
using UnityEngine;
using UnityPlayer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the player loop for a test, sleeping a little each frame so downloads can finish.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;

        /// <summary>
        /// Runs count frames; with a touch screen, its commands move the fingers before each frame.
        /// </summary>
        public static void Frames(int count, TouchScreen screen = null)
        {
            for (int i = 0; i < count; i++)
            {
                if (screen != null)
                {
                    screen.BeforeFrame();
                }
                EngineLoop.Frame(FrameTime);
            }
        }

        public static bool RunUntil(Func<bool> done, float timeoutSeconds = 15f)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > timeoutSeconds)
                {
                    return false;
                }
                EngineLoop.Frame(FrameTime);
                Thread.Sleep(2);
            }
            return true;
        }
    }

    /// <summary>
    /// Notes whether the download manager exists; Dispose destroys the one that the test made.
    /// </summary>
    public sealed class DownloadManagerScope : IDisposable
    {
        readonly bool existed = Singleton<DownloadManager>.IsExist;

        public void Dispose()
        {
            if (!existed && Singleton<DownloadManager>.IsExist)
            {
                UnityEngine.Object.DestroyImmediate(Singleton<DownloadManager>.Instance.gameObject);
            }
        }
    }
}
