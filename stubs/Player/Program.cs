// Stands in for the Unity player (host): starts the scene, runs frames at about 30 per second and feeds standard input to the touch screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using UnityEngine;

namespace UnityPlayer
{
    public static class Program
    {
        public const float FrameTime = 1f / 30f;
        const float SettleSeconds = 1f;
        const double MaxLagSeconds = 0.25;
        static readonly Dictionary<string, NetworkReachability> connections = new Dictionary<string, NetworkReachability>
        {
            { "lan", NetworkReachability.ReachableViaLocalAreaNetwork },
            { "mobile", NetworkReachability.ReachableViaCarrierDataNetwork },
            { "none", NetworkReachability.NotReachable }
        };

        public static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--server" && i + 1 < args.Length)
                {
                    PlayerPrefs.SetString(AppConstant.Test_ServerDefault, args[++i]);
                }
                else if (args[i] == "--connection" && i + 1 < args.Length && connections.ContainsKey(args[i + 1]))
                {
                    // Unity's Application.internetReachability is read-only and reports the
                    // device's network, but here the --connection option sets it before the scene
                    // is built.
                    Application.internetReachability = connections[args[++i]];
                }
                else
                {
                    Console.Error.WriteLine("usage: Player [--server <url>] [--connection lan|mobile|none]");
                    return 2;
                }
            }

            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            PlayerScene.Build();
            TouchScreen screen = new TouchScreen(Console.Out, FrameTime);

            Stopwatch clock = Stopwatch.StartNew();
            double frameStart = 0.0;
            int settleFrames = -1;
            while (true)
            {
                screen.BeforeFrame();
                // Each frame advances by exactly FrameTime (1/30 s), whatever the wall clock
                // shows, unlike Unity's player, whose frame time is measured from real time.
                EngineLoop.Frame(FrameTime);

                frameStart += FrameTime;
                double ahead = frameStart - clock.Elapsed.TotalSeconds;
                if (ahead > 0.0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
                else if (ahead < -MaxLagSeconds)
                {
                    frameStart = clock.Elapsed.TotalSeconds;
                }

                if (Application.quitRequested)
                {
                    break;
                }
                if (screen.Busy)
                {
                    continue;
                }

                string line;
                if (lines.TryTake(out line))
                {
                    screen.Run(line);
                    if (screen.quit)
                    {
                        break;
                    }
                }
                else if (lines.IsCompleted)
                {
                    if (settleFrames < 0)
                    {
                        settleFrames = Mathf.CeilToInt(SettleSeconds / FrameTime);
                    }
                    if (settleFrames-- == 0)
                    {
                        break;
                    }
                }
            }
            Console.Out.Flush();
            return 0;
        }
    }
}
