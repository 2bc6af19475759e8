using System;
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
                // Start loads the save onto the save point, Up there saves, Back quits.
                GameFixture.RunWithVirtualPad(Path.Combine(dir, "GALVOTEC.dll"), dir, "Start DPadDown DPadUp Back", "4000");
                Assert.Equal("1", File.ReadAllLines(data)[a01]);
            }
            finally
            {
                File.Delete(data);
            }
        }
    }
}
