// The start: Unity's part of running the game. Registers the scenes' content, loads the first
// scene (Loading) and runs the player loop, 30 frames a second in real time, until stopped or
// for the number of frames given as the first argument; or a developer tool named as the first
// argument (Tools).
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Obbenor.Host
{
    public static class Program
    {
        public const float FrameSeconds = 1f / 30f;

        public static int Main(string[] args)
        {
            if (args.Length > 0 && Tools.Scenes.ContainsKey(args[0]))
            {
                return Tools.Run(args[0], args[1..]);
            }
            long frames = args.Length > 0 ? long.Parse(args[0]) : long.MaxValue;

            GameScenes.RegisterAll();
            SceneManager.LoadScene(Obbenor.Game.UI.Scene.Loading.ToString());

            Stopwatch clock = Stopwatch.StartNew();
            for (long frame = 0; frame < frames; frame++)
            {
                StandInPlayerLoop.RunFrame(FrameSeconds);
                TimeSpan next = TimeSpan.FromSeconds((frame + 1) * FrameSeconds);
                if (next > clock.Elapsed)
                {
                    Thread.Sleep(next - clock.Elapsed);
                }
            }
            Console.WriteLine("Stopped after " + frames + " frames in scene " + SceneManager.GetActiveScene().name);
            return 0;
        }
    }
}
