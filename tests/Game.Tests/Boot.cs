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

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerLoop.Step(PlayerLoop.FrameTime);
            }
        }
    }
}
