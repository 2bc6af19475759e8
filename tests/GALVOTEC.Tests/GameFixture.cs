using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using GALVOTEC.Input;
using GALVOTEC.Resource;
using GALVOTEC.Scene;
using GALVOTEC.Token;
using Xunit;

namespace GALVOTEC.Tests
{
    /// <summary>
    /// The managers are static, so every test class that touches the game shares this collection
    /// and runs one at a time.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>
    /// One real Game1, started as the program starts it, in the test output folder (which holds the
    /// game's script/ and Content/).
    /// </summary>
    public class GameFixture : IDisposable
    {
        internal Game1 Game;

        public GameFixture()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            File.Delete("script/data.txt");
            Game = new Game1();
            // Initializes, loads content and runs the first Update (title scene -> game scene).
            Game.RunOneFrame();
        }

        public void Dispose()
        {
            File.Delete("script/data.txt");
            Game.Dispose();
        }

        internal SceneManager Scenes
        {
            get { return (SceneManager)typeof(Game1).GetField("sceneManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game); }
        }

        /// <summary>
        /// A new game from ENTRY, as SceneTitle starts it, with no save file.
        /// </summary>
        internal void Restart(bool keepSave = false)
        {
            if (!keepSave) { File.Delete("script/data.txt"); }
            // GAMESTART disposes the title and opening images; a test that starts again needs them.
            foreach (ImgName name in new[] { ImgName.titlelogo, ImgName.logo, ImgName.op_bg, ImgName.op_house, ImgName.op_tree, ImgName.op_rain,
                ImgName.op_thunder, ImgName.op_dullahan_stand, ImgName.op_body, ImgName.op_leftfoot, ImgName.op_rightfoot, ImgName.op_lefthand })
            {
                ImgManager.GetTexture(name);
            }
            ClearEventQueues();
            // A new process starts without the life gauge; only the scripts turn it on.
            Game1.DrawGauge = false;
            Flags.Initialize();
            KeyManager.Initialize();
            Scenes.ChangeScene("Game");
        }

        /// <summary>
        /// Enters an event script as a map change does, and runs its INIT.
        /// </summary>
        internal void Enter(string script)
        {
            ClearEventQueues();
            KeyManager.Initialize();
            EventManager.LoadScript(script);
            Frames(1);
        }

        /// <summary>
        /// Runs the game scene's frames. Input comes from KeyManager.KeyState, set between frames.
        /// </summary>
        internal void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Scenes.CurrentScene.Update();
            }
        }

        /// <summary>
        /// Presses or releases a keyboard key as SDL reports it to MonoGame's Keyboard.
        /// </summary>
        internal static void Keyboard(Microsoft.Xna.Framework.Input.Keys key, bool down)
        {
            var keys = (List<Microsoft.Xna.Framework.Input.Keys>)typeof(Microsoft.Xna.Framework.Input.Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (down) { keys.Add(key); } else { keys.Remove(key); }
        }

        internal static void Hold(KeyName key, bool down)
        {
            KeyManager.KeyState[key] = down ? KeyManager.KeyState[key] + 1 : 0;
        }

        /// <summary>
        /// Runs frames with the keys held as the key manager counts them.
        /// </summary>
        internal void FramesHolding(int n, params KeyName[] keys)
        {
            for (int i = 0; i < n; i++)
            {
                foreach (KeyName key in keys) { Hold(key, true); }
                Frames(1);
            }
            foreach (KeyName key in keys) { Hold(key, false); }
        }

        internal static int QueuedEvents(string id)
        {
            int n = 0;
            foreach (LinkedList<EventQueue> list in EventQueues())
            {
                foreach (EventQueue q in list) { if (q.ID == id) n++; }
            }
            return n;
        }

        private static void ClearEventQueues()
        {
            foreach (LinkedList<EventQueue> list in EventQueues()) { list.Clear(); }
        }

        // EventManager's queued events and those raised while it runs them.
        private static LinkedList<EventQueue>[] EventQueues()
        {
            return new[] { "QueueList", "InternalQueueList" }.Select(name =>
                (LinkedList<EventQueue>)typeof(EventManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).ToArray();
        }

        /// <summary>
        /// Runs a built program (a dll under the repository) in workingDirectory with the VirtualPad
        /// startup hook pressing the given buttons, and waits for it to exit by itself with code 0.
        /// </summary>
        internal static void RunWithVirtualPad(string dll, string workingDirectory, string presses, string delayMs = null)
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "GALVOTEC.slnx")))
                root = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(root));
            ProcessStartInfo info = new ProcessStartInfo("dotnet");
            info.ArgumentList.Add(Path.IsPathRooted(dll) ? dll : Path.Combine(root, dll));
            info.WorkingDirectory = workingDirectory;
            info.UseShellExecute = false;
            info.Environment["DOTNET_STARTUP_HOOKS"] =
                Path.Combine(root, "stubs", "VirtualPad", "bin", Configuration, "net10.0", "VirtualPad.dll");
            info.Environment["VIRTUAL_PAD"] = presses;
            if (delayMs != null) { info.Environment["VIRTUAL_PAD_DELAY_MS"] = delayMs; }
            using (Process process = Process.Start(info))
            {
                if (!process.WaitForExit(60000))
                {
                    process.Kill(true);
                    Assert.Fail(dll + " did not exit within 60 s after pressing " + presses);
                }
                Assert.Equal(0, process.ExitCode);
            }
        }

#if DEBUG
        internal const string Configuration = "Debug";
#else
        internal const string Configuration = "Release";
#endif
    }
}
