using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace GALVOTEC.Tests
{
    /// <summary>
    /// Runs the built game with the VirtualPad startup hook standing in for a gamepad.
    /// </summary>
    [Collection("Game")]
    public class PadTests
    {
        [Fact]
        public void PadStartsLoadsSavesWithTheDPadAndQuitsWithBack()
        {
            string dir = AppContext.BaseDirectory;
            string[] flags = File.ReadAllLines(Path.Combine(dir, "script/flag.txt")).Select(l => l.Split(',')[0]).ToArray();
            int a01 = Array.IndexOf(flags, "A01");
            string data = Path.Combine(dir, "script/data.txt");
            File.WriteAllLines(data, flags.Select(f => f == "RIGHTHAND" ? "1" : "0"));
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("dotnet");
                info.ArgumentList.Add(Path.Combine(dir, "GALVOTEC.dll"));
                info.WorkingDirectory = dir;
                info.UseShellExecute = false;
                string root = dir;
                while (!File.Exists(Path.Combine(root, "GALVOTEC.slnx")))
                    root = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(root));
                info.Environment["DOTNET_STARTUP_HOOKS"] = Path.Combine(root, "stubs/VirtualPad/bin", Path.GetFileName(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(dir))), "net10.0/VirtualPad.dll");
                // Start loads the save onto the save point, Up there saves, Back quits.
                info.Environment["VIRTUAL_PAD"] = "Start DPadDown DPadUp Back";
                info.Environment["VIRTUAL_PAD_DELAY_MS"] = "4000";
                using (Process process = Process.Start(info))
                {
                    if (!process.WaitForExit(60000))
                    {
                        process.Kill(true);
                        Assert.Fail("the game did not quit on pad Back");
                    }
                    Assert.Equal(0, process.ExitCode);
                }
                Assert.Equal("1", File.ReadAllLines(data)[a01]);
            }
            finally
            {
                File.Delete(data);
            }
        }
    }
}
