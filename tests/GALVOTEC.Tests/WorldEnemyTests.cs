using System;
using System.Linq;
using GALVOTEC.Input;
using GALVOTEC.Resource;
using GALVOTEC.Token;
using Xunit;

namespace GALVOTEC.Tests
{
    /// <summary>
    /// The enemies and bosses of the shipped maps A03, C01, C02 and D01, loaded through their event
    /// scripts and played with SceneGame frames.
    /// </summary>
    [Collection("Game")]
    public class WorldEnemyTests
    {
        private readonly GameFixture game;

        public WorldEnemyTests(GameFixture fixture)
        {
            game = fixture;
            game.Restart();
        }

        private static Player Player { get { return TokenManager.Player; } }

        private void EnterAt(string map, float x, float y)
        {
            // Placed before too: the INIT frame already checks the new map's doors.
            Player.SetPosByEventScript(x, y);
            game.Enter(map);
            Player.SetPosByEventScript(x, y);
            game.Frames(2);
        }

        private static T Find<T>(Func<T, bool> match = null) where T : Enemy
        {
            return TokenManager.EnemyList.OfType<T>().First(e => match == null || match(e));
        }

        /// <summary>
        /// Stands behind the enemy, facing it, and hits with keyA until done or the frames run out
        /// (other enemies may knock the player away, so it steps back each time).
        /// </summary>
        private void AttackFromBehind(Enemy enemy, Func<bool> done, int frames)
        {
            float side = enemy.IsFacingRight ? -1 : 1;
            for (int i = 0; i < frames && !done(); i += 10)
            {
                if (Math.Abs(Player.Pos.X - (enemy.Pos.X + side * 60)) > 8)
                {
                    Player.SetPosByEventScript(enemy.Pos.X + side * 60, enemy.Pos.Y - 1);
                }
                Player.Turn(side < 0);
                game.FramesHolding(1, KeyName.keyA);
                game.Frames(9);
            }
        }

        [Fact]
        public void EveryEnemyKeywordBuildsItsObjectFromTheMaps()
        {
            EnterAt("A03", 3100, 699);
            Assert.Equal(new[] { typeof(Skeleton), typeof(Archer), typeof(Boomerang), typeof(Saber), typeof(Bomb), typeof(Fly),
                typeof(Needle), typeof(Troll), typeof(Ghost), typeof(Squirrel) },
                TokenManager.EnemyList.Select(e => e.GetType()).ToArray());
            Assert.All(TokenManager.EnemyList, e => Assert.False(e.IsResurrectionable));
            Assert.Contains(TokenManager.ActuatorList, a => a is IronBallGenerator);
            Assert.Contains(TokenManager.ActuatorList, a => a is SlimeGenerator);
            // The generators put their enemies out within a second.
            game.Frames(60);
            Assert.Contains(TokenManager.EnemyList, e => e is IronBall);
            Assert.Contains(TokenManager.EnemyList, e => e is Slime);

            EnterAt("C01", 200, 479);
            Assert.Equal(new[] { typeof(Skeleton), typeof(Archer), typeof(Jack), typeof(Cage), typeof(Fish), typeof(CageBomb),
                typeof(Boomerang), typeof(Saber) },
                TokenManager.EnemyList.Select(e => e.GetType()).ToArray());
            Assert.All(TokenManager.EnemyList.Where(e => e is Skeleton || e is Archer || e is Boomerang || e is Saber),
                e => Assert.True(e.IsResurrectionable));
            // The fish swims in the pool that INIT filled, turning at its walls.
            Assert.Equal(100, TokenManager.WaterList.Single(w => w.ID == "POOL").WaterSize.Y);
            Fish fish = Find<Fish>();
            for (int i = 0; i < 10; i++)
            {
                game.Frames(60);
                Assert.True(fish.IsInWater);
            }
        }

        [Fact]
        public void AnEnemyHitByThePlayersAttackLosesLifeAndDies()
        {
            // The archer shoots to the right, so the player comes from its left.
            EnterAt("A03", 2990, 699);
            Archer archer = Find<Archer>();
            Assert.True(archer.IsFacingRight);

            AttackFromBehind(archer, () => archer.CurrentLife < archer.MaxLife, 30);
            Assert.Equal(archer.MaxLife - 10, archer.CurrentLife);

            AttackFromBehind(archer, () => !TokenManager.EnemyList.Contains(archer), 300);
            Assert.DoesNotContain(archer, TokenManager.EnemyList);
        }

        [Fact]
        public void AResurrectingEnemyComesBackAfterItIsBeaten()
        {
            EnterAt("C01", 1060, 699);
            Archer archer = Find<Archer>();
            Assert.True(archer.IsResurrectionable);

            AttackFromBehind(archer, () => !archer.IsDefeatable, 600);
            Assert.False(archer.IsDefeatable);
            Assert.Contains(archer, TokenManager.EnemyList);

            for (int i = 0; i < 300 && !archer.IsDefeatable; i++) { game.Frames(1); }
            Assert.True(archer.IsDefeatable);
            Assert.Equal(archer.MaxLife, archer.CurrentLife);
        }

        [Fact]
        public void ASkeletonStopsItsStepWhenThePlayerLeavesItsRange()
        {
            EnterAt("A03", 3150, 699);
            Skeleton skeleton = Find<Skeleton>();
            float x = skeleton.Pos.X;
            for (int i = 0; i < 120 && skeleton.Pos.X == x; i++) { game.Frames(1); }
            Assert.True(skeleton.Pos.X < x);

            Player.SetPosByEventScript(2900, 699);
            game.Frames(1);
            x = skeleton.Pos.X;
            game.Frames(30);
            Assert.Equal(x, skeleton.Pos.X);
        }

        [Fact]
        public void TheCagesSwingHitboxTurnsOnItsRadius()
        {
            EnterAt("C01", 1495, 699);
            Cage cage = Find<Cage>();
            // The player stays below and in front of the cage, so it drops, chases and strikes.
            for (int i = 0; i < 600 && cage.AttackList.Count == 0; i++)
            {
                Player.SetPosByEventScript(cage.Pos.X - 55, cage.Pos.Y + 150);
                Player.Heal(100);
                game.Frames(1);
            }
            Assert.Equal(Math.Sqrt(70 * 70 + 49 * 49), cage.AttackList.First.Value.PosRelative.Length(), 2);
        }

        [Fact]
        public void TaraFightsInHerArenaAndHerDeathRunsTheTaraEvent()
        {
            EnterAt("C02", 100, 1087);
            Tara tara = Find<Tara>(e => e.ID == "TARA");

            // Her webs land on the arena floor and she comes back down onto it to walk.
            Web web = null;
            for (int i = 0; i < 900 && web == null; i++)
            {
                game.Frames(1);
                web = TokenManager.EnemyList.OfType<Web>().FirstOrDefault(w => w.Follow != null);
                Player.Heal(100);
            }
            Assert.NotNull(web);
            Assert.Equal(1088, web.Pos.Y, 1);
            for (int i = 0; i < 900 && tara.Follow == null; i++)
            {
                game.Frames(1);
                Player.Heal(100);
            }
            Assert.Equal(1088, tara.Pos.Y, 1);

            tara.Attacked(tara.CurrentLife);
            game.Frames(1);
            Assert.Equal(1, GameFixture.QueuedEvents("TARA"));
            for (int i = 0; i < 400 && TokenManager.EnemyList.Contains(tara); i++) { game.Frames(1); }
            Assert.True(Flags.FlagDict["TARA_BEATEN"]);
            Assert.DoesNotContain(TokenManager.EnemyList, e => e is Tara);

            // Beaten, she stays away and the door to D01 opens.
            EnterAt("C02", 700, 1087);
            Assert.DoesNotContain(TokenManager.EnemyList, e => e is Tara);
            game.FramesHolding(30, KeyName.keyRight);
            game.Frames(1);
            Assert.Equal("D01", EventManager.CurrentEventScriptName);
        }

        [Fact]
        public void DullaFightsAndHisDeathOpensTheRightExitToTheTreeEvent()
        {
            EnterAt("D01", 400, 699);
            Dulla dulla = Find<Dulla>(e => e.ID == "DULLA");
            game.Frames(120);
            // dulla_start: in battle mode he drops blocks into the arena.
            Assert.Single(TokenManager.BlockList);

            dulla.Attacked(dulla.CurrentLife);
            game.Frames(1);
            Assert.Equal(1, GameFixture.QueuedEvents("DULLA"));
            game.Frames(5);
            Assert.True(Flags.FlagDict["DULLA_BEATEN"]);
            Assert.Contains(TokenManager.TriggerList, t => t.ID == "Right" && t.Pos.X == MapLoader.MapSize.X);

            Player.SetPosByEventScript(1500, 699);
            for (int i = 0; i < 60 && !TokenManager.ParticleList.Any(p => p is TreeEventController); i++)
            {
                game.FramesHolding(1, KeyName.keyRight);
            }
            game.Frames(2);
            Assert.Equal("D01", EventManager.CurrentEventScriptName);
            Assert.DoesNotContain(TokenManager.EnemyList, e => e is Dulla);
            Assert.Contains(TokenManager.ParticleList, p => p is TreeEventController);
            Assert.Equal(1216, Player.Pos.Y, 1);
            Assert.NotNull(Player.Follow);
        }

        [Fact]
        public void TheTreeEventDropsThePlayerToTheHeadThatStartsTheEnding()
        {
            Flags.FlagDict["DULLA_BEATEN"] = true;
            // A new game has lost the head (the opening's lostparts); only then the map places it.
            Flags.FlagDict["HEAD"] = false;
            // The ending images load once per process; another run of the head would add them twice.
            foreach (ImgName name in Enum.GetValues(typeof(ImgName)))
            {
                if (name.ToString().StartsWith("ed_")) { ImgManager.Texture.Remove(name); }
            }
            EnterAt("D01", 170, 1210);
            game.Frames(5);
            Plate treePlate = Player.Follow;
            Assert.NotNull(treePlate);
            Assert.Equal(1216, treePlate.Start.Y);

            for (int i = 0; i < 600 && TokenManager.PlateList.Contains(treePlate); i++) { game.Frames(1); }
            Assert.DoesNotContain(treePlate, TokenManager.PlateList);
            game.Frames(30);
            Assert.Equal(1400, Player.Pos.Y, 1);
            Assert.Contains(TokenManager.ItemList, item => item is Parts);

            for (int i = 0; i < 120 && EventManager.CurrentEventScriptName == "D01"; i++)
            {
                game.FramesHolding(1, KeyName.keyRight);
            }
            for (int i = 0; i < 300 && EventManager.CurrentEventScriptName == "D01"; i++) { game.Frames(1); }
            Assert.True(Flags.FlagDict["HEAD"]);
            Assert.Equal("ENDING", EventManager.CurrentEventScriptName);

            // The ending plays its ed_* images through to the last one.
            game.Frames(1300);
            Assert.Contains(TokenManager.ParticleList, p => p.ID == "EDSKY");
            Assert.Contains(TokenManager.ParticleList, p => p.ID == "EDTHEEND");
        }
    }
}
