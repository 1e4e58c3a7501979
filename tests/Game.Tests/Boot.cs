using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Starts the game as the player does, over a fresh persistent folder, and runs its frames.
    /// </summary>
    public static class Boot
    {
        public static string NewPersistentFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A fresh engine over the given folder (a new one when null), the scene loaded, and the
        /// first frames run.
        /// </summary>
        public static GameObject Start(string persistentFolder = null, int frames = 3)
        {
            System.Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", persistentFolder ?? NewPersistentFolder());
            PlayerLoop.Reset();
            GameObject root = Program.CreateScene();
            Frames(frames);
            return root;
        }

        /// <summary>
        /// The game-server stand-in on a free loopback port, with the game's server and catalog
        /// settings pointed at it.
        /// </summary>
        public static MayhemServer.Server StartServer(string deviceId = null)
        {
            MayhemServer.Server server = new MayhemServer.Server();
            string url = server.Start(0);
            System.Environment.SetEnvironmentVariable("MAYHEM_SERVER_URL", url + "/");
            System.Environment.SetEnvironmentVariable("UNITY_URL_MAP", "https://catalog.example/=" + url + "/");
            System.Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", deviceId ?? Guid.NewGuid().ToString("N"));
            return server;
        }

        /// <summary>
        /// Runs frames until the condition holds, at most for the given seconds of real time.
        /// </summary>
        public static bool Until(Func<bool> condition, double seconds = 30)
        {
            return PlayerLoop.RunUntil(condition, seconds, true);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerLoop.Step(PlayerLoop.FrameTime);
            }
        }
    }
}
