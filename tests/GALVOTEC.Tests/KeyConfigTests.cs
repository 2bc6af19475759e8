using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GALVOTEC.Tests
{
    /// <summary>
    /// Runs the built KeyConfig tool with the VirtualPad startup hook (stubs/VirtualPad) standing in
    /// for a gamepad, and checks the pad config it writes. Needs a display (run under xvfb-run -a).
    /// </summary>
    [Collection("Game")]
    public class KeyConfigTests
    {
#if DEBUG
        const string Configuration = "Debug";
#else
        const string Configuration = "Release";
#endif

        /// <summary>
        /// Starts KeyConfig in a fresh &lt;tmp&gt;/KeyConfig folder, presses the given buttons on the
        /// virtual pad and waits for it to exit. Returns the lines of &lt;tmp&gt;/script/keyconfig_pad.txt,
        /// or null when the file was not written.
        /// </summary>
        static string[] RunKeyConfig(string presses)
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "GALVOTEC.slnx")))
                root = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(root));
            string tmp = Path.Combine(Path.GetTempPath(), "kctest-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(tmp, "KeyConfig"));
            Directory.CreateDirectory(Path.Combine(tmp, "script"));
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("dotnet");
                info.ArgumentList.Add(Path.Combine(root, "002_GALVOTEC", "bin", Configuration, "KeyConfig", "KeyConfig.dll"));
                info.WorkingDirectory = Path.Combine(tmp, "KeyConfig");
                info.UseShellExecute = false;
                info.Environment["DOTNET_STARTUP_HOOKS"] =
                    Path.Combine(root, "stubs", "VirtualPad", "bin", Configuration, "net10.0", "VirtualPad.dll");
                info.Environment["VIRTUAL_PAD"] = presses;
                using (Process process = Process.Start(info))
                {
                    if (!process.WaitForExit(60000))
                    {
                        process.Kill(true);
                        Assert.Fail("KeyConfig did not exit within 60 s after pressing " + presses);
                    }
                    Assert.Equal(0, process.ExitCode);
                }
                string file = Path.Combine(tmp, "script", "keyconfig_pad.txt");
                return File.Exists(file) ? File.ReadAllLines(file) : null;
            }
            finally
            {
                Directory.Delete(tmp, true);
            }
        }

        [Fact]
        public void BindsActionsInOrderThenWritesOnNextPress()
        {
            string[] lines = RunKeyConfig("A B X Y RightShoulder A");
            Assert.Equal(new[] { "A Attack", "B Jump", "X Dash", "Y ChangePositive", "R ChangeNegative" }, lines);
        }

        [Fact]
        public void ButtonAlreadyBoundIsNotBoundAgain()
        {
            string[] lines = RunKeyConfig("A A B X Y LeftShoulder B");
            Assert.Equal(new[] { "A Attack", "B Jump", "X Dash", "Y ChangePositive", "L ChangeNegative" }, lines);
        }

        [Fact]
        public void BackQuitsWithoutWriting()
        {
            Assert.Null(RunKeyConfig("A B Back"));
        }
    }
}
