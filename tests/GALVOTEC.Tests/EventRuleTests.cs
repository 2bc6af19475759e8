/*
 * Runs the event interpreter against labelled events of a test script and checks flags, the event
 * queue and the player's position. xUnit builds the class anew for each test, so the constructor
 * restarts the shared GameFixture, enters RULES and clears the seven flags the events set. The
 * Game collection keeps these tests from running in parallel with other tests that share the
 * fixture. Most tests queue a label and advance frames through Run. One calls the private
 * EvaluateIfStatement by reflection, and one calls ProcessEvent directly.
 */
using System.Reflection;
using GALVOTEC.Token;
using Microsoft.Xna.Framework;
using Xunit;

namespace GALVOTEC.Tests
{
    /// <summary>
    /// The event interpreter's rules, through the test script script/event/RULES.txt.
    /// </summary>
    [Collection("Game")]
    public class EventRuleTests
    {
        private readonly GameFixture game;

        public EventRuleTests(GameFixture fixture)
        {
            game = fixture;
            game.Restart();
            game.Enter("RULES");
            foreach (string flag in new[] { "A01", "A02", "A03", "B01", "C01", "C02", "D01" })
            {
                Flags.FlagDict[flag] = false;
            }
        }

        private void Run(string label)
        {
            // One frame is enough for an event that runs straight to its end; waiting events need
            // the extra Frames calls made below.
            EventManager.InputQueue(label);
            game.Frames(1);
        }

        [Fact]
        public void IfElseEndifAndFileexistBranch()
        {
            Flags.FlagDict["A01"] = true;
            Run("BRANCH");
            Assert.True(Flags.FlagDict["A02"]);
            Assert.True(Flags.FlagDict["C02"]);
            Assert.False(Flags.FlagDict["C01"]);
            Assert.False(Flags.FlagDict["A03"]);
            Assert.True(Flags.FlagDict["D01"]);
            Assert.True(Flags.FlagDict["B01"]);

            Flags.FlagDict["A01"] = false;
            Flags.FlagDict["A02"] = false;
            Run("BRANCH");
            Assert.True(Flags.FlagDict["A03"]);
            Assert.False(Flags.FlagDict["A02"]);
        }

        [Fact]
        public void IfExpressionsNegateAndGroupToTheRight()
        {
            // Found by name with non-public static binding. Any exception it throws reaches the
            // test wrapped in TargetInvocationException.
            MethodInfo evaluate = typeof(EventManager).GetMethod("EvaluateIfStatement", BindingFlags.NonPublic | BindingFlags.Static);
            System.Func<string, bool> eval = s => (bool)evaluate.Invoke(null, new object[] { s });
            Flags.FlagDict["A01"] = true;

            Assert.True(eval("A01"));
            Assert.False(eval("!A01"));
            Assert.True(eval("!A02"));
            Assert.False(eval("A01&&A02"));
            Assert.True(eval("A02||A01"));
            // One precedence, grouped to the right: A02&&A03||A01 is A02&&(A03||A01).
            Assert.False(eval("A02&&A03||A01"));
            // Parentheses group first: (false || true) && !false is true.
            Assert.True(eval("(A02||A01)&&!A03"));
            Assert.True(eval("(A01)&&(!A02)"));
        }

        [Fact]
        public void WaitParksTheQueueUntilItsSign()
        {
            // After one frame A02 is still false and PARK stays queued; ten more frames let the
            // wait finish and empty the queue.
            Run("PARK");
            Assert.False(Flags.FlagDict["A02"]);
            Assert.Equal(1, GameFixture.QueuedEvents("PARK"));
            game.Frames(10);
            Assert.True(Flags.FlagDict["A02"]);
            Assert.Equal(0, GameFixture.QueuedEvents("PARK"));

            // A camera target beyond the map's edge is reached where the camera stops.
            Run("CAMEDGE");
            game.Frames(60);
            Assert.Equal(0, GameFixture.QueuedEvents("CAMEDGE"));

            // A fade ordered during a move leaves the move's queue to be signalled.
            Run("MOVE");
            Run("FADE");
            game.Frames(30);
            Assert.Equal(0, GameFixture.QueuedEvents("MOVE"));
        }

        [Fact]
        public void AnEventWithoutReturnEndsAtItsLastLine()
        {
            Run("NORETURN");
            Assert.True(Flags.FlagDict["A03"]);
            Assert.Equal(0, GameFixture.QueuedEvents("NORETURN"));
        }

        [Fact]
        public void KeyeventCountsFlagsContainingEachName()
        {
            // With one KEYA flag and one HEAL flag, COUNT4 queues no HIT; a second HEAL flag makes
            // the same label queue one.
            Flags.FlagDict["KEYA1"] = true;
            Flags.FlagDict["HEAL1"] = true;
            Run("COUNT4");
            Assert.Equal(0, GameFixture.QueuedEvents("HIT"));

            Flags.FlagDict["HEAL2"] = true;
            Run("COUNT4");
            Assert.Equal(1, GameFixture.QueuedEvents("HIT"));

            // With a count, the first name must be on exactly count - 1 times.
            Run("COUNT5");
            Assert.Equal(1, GameFixture.QueuedEvents("HIT"));
            Flags.FlagDict["KEYA2"] = true;
            Flags.FlagDict["HEAL3"] = true;
            Run("COUNT5");
            Assert.Equal(0, GameFixture.QueuedEvents("HIT"));
        }

        [Fact]
        public void LoadeventPlacesThePlayerBySide()
        {
            Player player = TokenManager.Player;
            Vector2 arrive = new Vector2(1400, 300);

            // Each tuple holds the label, the start x and y, and the expected offset from arrive.
            // For example, GOV from x 900 ends at (1420, 300), and from x 1100 at (1380, 300).
            foreach (var side in new[] { ("GOV", 900f, 850f, new Vector2(20, 0)), ("GOV", 1100f, 850f, new Vector2(-20, 0)),
                ("GOH", 300f, 450f, new Vector2(0, 80)), ("GOH", 300f, 700f, new Vector2(0, 0)) })
            {
                player.SetPosByEventScript(side.Item2, side.Item3);
                // Zeroed before each case, so every case starts from the same value.
                EventManager.LoadEventDistance = Vector2.Zero;
                EventManager.InputQueue(side.Item1);
                // Called directly instead of advancing a frame, so the position is compared right
                // after the event runs.
                EventManager.ProcessEvent();
                Assert.Equal(arrive + side.Item4, player.Pos);
            }
            // Entering a floor exit from below jumps.
            Assert.True(player.V.Y < 0);
        }
    }
}
