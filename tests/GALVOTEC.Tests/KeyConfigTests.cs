using System;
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
        /// <summary>
        /// Starts KeyConfig in a fresh &lt;tmp&gt;/KeyConfig folder, presses the given buttons on the
        /// virtual pad and waits for it to exit. Returns the lines of &lt;tmp&gt;/script/keyconfig_pad.txt,
        /// or null when the file was not written.
        /// </summary>
        static string[] RunKeyConfig(string presses)
        {
            string tmp = Path.Combine(Path.GetTempPath(), "kctest-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(tmp, "KeyConfig"));
            Directory.CreateDirectory(Path.Combine(tmp, "script"));
            try
            {
                GameFixture.RunWithVirtualPad(Path.Combine("002_GALVOTEC", "bin", GameFixture.Configuration, "KeyConfig", "KeyConfig.dll"),
                    Path.Combine(tmp, "KeyConfig"), presses);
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
