/*
 * Runs the in-game scene. Initialize loads the entry event script, creates the player at the
 * configured start, sets the six body-part flags true and prepares the gauge and map. Update then
 * advances one frame in a fixed order: map-mode check, events, sound, token routines, gravity,
 * floating, velocity refresh, movement, collisions, plate push-back, animation frames, camera, and
 * last TokenManager.CheckDeadToken. Plates are segments given by Start, Vec, Next and Prev. They
 * are resolved against moving obstacles by a segment intersection built on Cross, first as
 * vertical walls and then as floors and slopes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using GALVOTEC.Token;

namespace GALVOTEC.Scene
{
    /// <summary>
    /// ゲーム中シーンです。
    /// </summary>
    class SceneGame : AScene
    {

        public SceneGame(SceneManager in_manager)
        {
            sceneManager = in_manager;
        }

        /// <summary>
        /// イベントスクリプトの読み込み、各クラスの初期化を行います。
        /// </summary>
        public override void Initialize()
        {
            // Constants and Flags must already be initialized, because the lines below read
            // ConstDict and write FlagDict.
            EventManager.LoadScript("ENTRY");

            TokenManager.Player = new Player(Constants.ConstDict["PLAYER_X"], Constants.ConstDict["PLAYER_Y"]);

            // These writes go through the indexer, so they add the six keys even if the flag
            // script lacks them, before the player state is set to All.
            Flags.FlagDict["RIGHTHAND"] = true;
            Flags.FlagDict["LEFTHAND"] = true;
            Flags.FlagDict["RIGHTFOOT"] = true;
            Flags.FlagDict["LEFTFOOT"] = true;
            Flags.FlagDict["BODY"] = true;
            Flags.FlagDict["HEAD"] = true;
            TokenManager.Player.SetState(PlayerState.All);

            Gauge.Initialize();
            MapControler.Initialaize();
        }

        /// <summary>
        /// トークンの動きクラスで行うルーチン、動き、当たり判定、
        /// フレーム表示を行います。
        /// </summary>
        public override void Update()
        {
            // While pausing is suppressed, map mode is not checked. When map mode is on, the rest
            // of the frame is skipped and no token updates.
            if (!Input.KeyManager.SuppressPause)
            {
                MapControler.CheckMapModeInput();
                if (MapControler.IsMapMode)
                {
                    return;
                }
            }

            // Events run first, ahead of every token routine and all physics in this frame.
            EventManager.ProcessEvent();

            SoundManager.Rootine();

            RootineAll();

            TokenManager.ClearTempList();

            // Gravity and floating come after routines and before movement, and collisions are
            // judged only after every token has moved.
            GravityAll();

            FloatAll();

            // Only actuators and blocks get ReInputVel. It runs after gravity and floating and
            // just before MoveAll.
            foreach (Actuator act in TokenManager.ActuatorList)
            {
                act.ReInputVel();
            }

            foreach (Block block in TokenManager.BlockList)
            {
                block.ReInputVel();
            }

            MoveAll();

            // Triggers and damage are judged on post-move positions before plate push-back moves
            // obstacles out of walls and floors.
            CollisionAll();

            PushBackPlate();

            UpdateFrameAll();

            TokenManager.Camera.Rootine();

            // Dead-token handling runs last, after every loop over the token lists in this frame.
            TokenManager.CheckDeadToken();
        }

        /// <summary>
        /// トークンの動きクラスを行います。
        /// </summary>
        private void RootineAll()
        {
            // Each token runs its routine only when HasRootineStep is set. The order is player,
            // enemies, blocks, actuators, items, particles, weapons, water, then water flows.
            if (TokenManager.Player != null && TokenManager.Player.HasRootineStep)
            {
                TokenManager.Player.Rootine();
            }

            foreach (Enemy element in TokenManager.EnemyList)
            {
                if (element.HasRootineStep)
                {
                    element.Rootine();
                }
            }
            foreach (Block block in TokenManager.BlockList)
            {
                if (block.HasRootineStep)
                {
                    block.Rootine();
                }
            }
            foreach (Actuator act in TokenManager.ActuatorList)
            {
                if (act.HasRootineStep)
                {
                    act.Rootine();
                }
            }
            foreach (Item item in TokenManager.ItemList)
            {
                if (item.HasRootineStep)
                {
                    item.Rootine();
                }
            }
            foreach (Particle particle in TokenManager.ParticleList)
            {
                if (particle.HasRootineStep)
                {
                    particle.Rootine();
                }
            }
            foreach (Weapon weapon in TokenManager.WeaponList)
            {
                if (weapon.HasRootineStep)
                {
                    weapon.Rootine();
                }
            }
            foreach (Water water in TokenManager.WaterList)
            {
                if (water.HasRootineStep)
                {
                    water.Rootine();
                }
            }
            foreach (WaterFlow waterFlow in TokenManager.WaterFlowList)
            {
                if (waterFlow.HasRootineStep)
                {
                    waterFlow.Rootine();
                }
            }
        }

        /// <summary>
        /// 重力の処理を行います。
        /// </summary>
        private void GravityAll()
        {
            // Only the player, enemies, blocks, particles and weapons take gravity, each when
            // IsUnderGravity is set. Actuators, items and water are not visited.
            if (TokenManager.Player != null && TokenManager.Player.IsUnderGravity)
            {
                TokenManager.Player.Gravity();
            }

            foreach (Enemy enemy in TokenManager.EnemyList)
            {
                if (enemy.IsUnderGravity)
                {
                    enemy.Gravity();
                }
            }

            foreach (Block block in TokenManager.BlockList)
            {
                if (block.IsUnderGravity)
                {
                    block.Gravity();
                }
            }

            foreach (Particle particle in TokenManager.ParticleList)
            {
                if (particle.IsUnderGravity)
                {
                    particle.Gravity();
                }
            }

            foreach (Weapon weapon in TokenManager.WeaponList)
            {
                if (weapon.IsUnderGravity)
                {
                    weapon.Gravity();
                }
            }
        }

        /// <summary>
        /// 浮遊ブロックの処理を行います。
        /// </summary>
        private void FloatAll()
        {
            foreach (Block block in TokenManager.BlockList)
            {
                if (block.IsFloat)
                {
                    block.Float();
                }
            }
        }

        /// <summary>
        /// 動きを行います。
        /// </summary>
        private void MoveAll()
        {
            // Each type moves only when HasMoveStep is set, except water, whose WaterPosMove runs
            // for every instance. Water flows are not moved here.
            if (TokenManager.Player != null && TokenManager.Player.HasMoveStep)
            {
                TokenManager.Player.Move();
            }

            foreach (Enemy element in TokenManager.EnemyList)
            {
                if (element.HasMoveStep)
                {
                    element.Move();
                }
            }
            foreach (Block block in TokenManager.BlockList)
            {
                if (block.HasMoveStep)
                {
                    block.Move();
                }
            }
            foreach (Actuator act in TokenManager.ActuatorList)
            {
                if (act.HasMoveStep)
                {
                    act.Move();
                }
            }
            foreach (Item item in TokenManager.ItemList)
            {
                if (item.HasMoveStep)
                {
                    item.Move();
                }
            }
            foreach (Particle particle in TokenManager.ParticleList)
            {
                if (particle.HasMoveStep)
                {
                    particle.Move();
                }
            }
            foreach (Weapon weapon in TokenManager.WeaponList)
            {
                if (weapon.HasMoveStep)
                {
                    weapon.Move();
                }
            }
            foreach (Water water in TokenManager.WaterList)
            {
                water.WaterPosMove();
            }
        }

        /// <summary>
        /// Resolves plates in two passes. First every vertical plate pushes blocks, solid enemies
        /// without ThroughWall, solid weapons and the player out sideways. Then every plate is
        /// tested as a floor or slope, and each obstacle it catches is made to follow it. All wall
        /// corrections finish before any FollowPlate call, so floor contact is computed from
        /// positions already corrected for walls.
        /// </summary>
        private void PushBackPlate()
        {
            // t1 and t2 are outputs of ColPlate, overwritten by each call and handed straight to
            // FollowPlate as the hit parameters along the plate and along the motion.
            float t1 = 0;
            float t2 = 0;

            foreach (Plate plate in TokenManager.PlateList)
            {
                //床に対する壁押し戻し判定
                foreach (Block block in TokenManager.BlockList)
                {
                    PushBackByVerticalWall(plate, block);
                }
                foreach (Enemy enemy in TokenManager.EnemyList)
                {
                    // ThroughWall exempts an enemy only from this wall pass; the floor pass below
                    // tests every solid enemy.
                    if (enemy.IsSolid && !enemy.ThroughWall)
                    {
                        PushBackByVerticalWall(plate, enemy);
                    }
                }
                foreach (Weapon weapon in TokenManager.WeaponList)
                {
                    if (weapon.IsSolid)
                    {
                        PushBackByVerticalWall(plate, weapon);
                    }
                }
                PushBackByVerticalWall(plate, TokenManager.Player);
            }

            foreach (Plate plate in TokenManager.PlateList)
            {
                //床に対する床押し戻し判定
                foreach (Block block in TokenManager.BlockList)
                {
                    // Blocks are tested without an IsSolid check in both passes.
                    if (ColPlate(plate, block, ref t1, ref t2))
                    {
                        block.FollowPlate(plate, t1, t2);
                    }
                }
                foreach (Enemy enemy in TokenManager.EnemyList)
                {
                    if (enemy.IsSolid &&  ColPlate(plate, enemy, ref t1, ref t2))
                    {
                        enemy.FollowPlate(plate, t1, t2);
                    }
                }
                foreach (Weapon weapon in TokenManager.WeaponList)
                {
                    if (weapon.IsSolid && ColPlate(plate, weapon, ref t1, ref t2))
                    {
                        weapon.FollowPlate(plate, t1, t2);
                    }
                }
                if (ColPlate(plate, TokenManager.Player, ref t1, ref t2))
                {
                    TokenManager.Player.FollowPlate(plate, t1, t2);
                }
            }
        }

        /// <summary>
        /// 当たり判定を行います。
        /// </summary>
        private void CollisionAll()
        {
            // For each trigger the player is tested first. A Switch also counts as hit when any
            // block overlaps it, so a block alone can keep it triggered.
            foreach (Trigger trigger in TokenManager.TriggerList)
            {
                Switch sw = trigger as Switch;

                bool col = trigger.Collision(TokenManager.Player);
                if (sw != null && !col)
                {
                    foreach (Block block in TokenManager.BlockList)
                    {
                        if (trigger.Collision(block))
                        {
                            col = true;
                            break;
                        }
                    }
                }

                // Run is called only while RunLock is clear and there is contact, and RunUnlock
                // only while it is set and there is none. If contact persists with the lock set,
                // neither is called.
                if (!trigger.RunLock && col != false)
                {
                    trigger.Run();
                }
                else if (trigger.RunLock && col == false)
                {
                    trigger.RunUnlock();
                }
            }

            // Enemy contact is skipped while the player has invincibility time, debug
            // invincibility is on or input is locked. The same three-part guard comes before the
            // weapon and enemy-attack checks below.
            if (TokenManager.Player.InvincibleTime == 0 && !DebugManager.PlayerInvincible && !Input.KeyManager.LockFlag)
            {
                foreach (Enemy enemy in TokenManager.EnemyList)
                {
                    if (enemy.Collision(TokenManager.Player))
                    {
                        // A tackle defeats any enemy without TackleResist before touch damage is
                        // considered. Otherwise damage applies only when TouchDamage is nonzero
                        // and the enemy is not stunned.
                        if (!enemy.TackleResist && TokenManager.Player.IsTackling)
                        {
                            enemy.Die();
                        }
                        else if (enemy.TouchDamage != 0 && enemy.StunTime <= 0)
                        {
                            TokenManager.Player.Touched(enemy.TouchDamage);
                            // Turn(true) is passed when the enemy lies to the right of the player,
                            // and Turn(false) otherwise, including equal X.
                            if (TokenManager.Player.Pos.X < enemy.Pos.X)
                            {
                                TokenManager.Player.Turn(true);
                            }
                            else
                            {
                                TokenManager.Player.Turn(false);
                            }
                        }
                    }
                }
            }

            if (TokenManager.Player.InvincibleTime == 0 && !DebugManager.PlayerInvincible && !Input.KeyManager.LockFlag)
            {
                foreach (Weapon weapon in TokenManager.WeaponList)
                {
                    // PlayerPunch weapons are excluded here; they are matched against enemies at
                    // the end of this method.
                    if (!(weapon is PlayerPunch) && weapon.IsEffective && weapon.Collision(TokenManager.Player))
                    {
                        TokenManager.Player.Attacked(weapon.AttackPower);
                        Vector2 detectPos = CalcDamageEffectPos(weapon, TokenManager.Player);
                        TokenManager.ParticleList.AddLast(new DamgeEffect(detectPos.X, detectPos.Y));
                    }
                }
            }

            if (TokenManager.Player.InvincibleTime == 0 && !DebugManager.PlayerInvincible && !Input.KeyManager.LockFlag)
            {
                foreach (Enemy element in TokenManager.EnemyList)
                {
                    foreach (Attack attack in element.AttackList)
                    {
                        // InvincibleTime is read again for each attack, unlike in the weapon loop
                        // above, so any invincibility started by Attacked covers the rest of this
                        // frame's enemy attacks.
                        if (TokenManager.Player.InvincibleTime == 0 &&
                            attack.IsEffective && TokenManager.Player.Collision(attack))
                        {
                            TokenManager.Player.Attacked(attack.AttackPower);
                            Vector2 detectPos = CalcDamageEffectPos(attack, TokenManager.Player);
                            TokenManager.ParticleList.AddLast(new DamgeEffect(detectPos.X, detectPos.Y));
                        }

                    }
                }
            }

            foreach (Item item in TokenManager.ItemList)
            {
                // Items with ID "TAKENITEM" are skipped, so an item with that ID cannot be
                // collected again.
                if (item.ID != "TAKENITEM" && TokenManager.Player.Collision(item))
                {
                    item.Get();
                }
            }



            // Enemies already in AttackEnemyList are skipped, so an enemy is not hit again by the
            // player's attacks while it stays in that list.
            if (TokenManager.Player.IsAttacking)
            {
                foreach (Enemy element in TokenManager.EnemyList)
                {
                    if (element.IsDefeatable &&
                        !TokenManager.Player.AttackEnemyList.Contains(element))
                    {
                        foreach (Attack attack in TokenManager.Player.AttackList)
                        {
                            if (element.Collision(attack))
                            {
                                element.Attacked(attack.AttackPower);
                                TokenManager.Player.AttackEnemyList.AddLast(element);

                                Vector2 detectPos = CalcDamageEffectPos(attack, element);
                                TokenManager.ParticleList.AddLast(new DamgeEffect(detectPos.X, detectPos.Y));
                                // One swing hits an enemy once, however many of its boxes overlap.
                                break;
                            }
                        }
                    }
                }
            }

            foreach (Weapon weapon in TokenManager.WeaponList)
            {
                if (weapon is PlayerPunch)
                {
                    foreach (Enemy element in TokenManager.EnemyList)
                    {
                        // A PlayerPunch keeps no hit list here, so it damages each overlapped
                        // enemy on every frame in which it is effective.
                        if (weapon.IsEffective && weapon.Collision(element))
                        {
                            element.Attacked(weapon.AttackPower);
                            Vector2 detectPos = CalcDamageEffectPos(weapon, element);
                            TokenManager.ParticleList.AddLast(new DamgeEffect(detectPos.X, detectPos.Y));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Positions are bottom-centre, so a box centre is Pos minus half the height in Y. An
        /// attack's position is its owner's Pos plus PosRelative.
        /// </summary>
        private Vector2 CalcDamageEffectPos(Attack attack, Obstacle obs)
        {
            Vector2 obsCenter = new Vector2(obs.Pos.X, obs.Pos.Y - obs.Size.Y / 2);
            Vector2 attackCenter = new Vector2((attack.Owner.Pos + attack.PosRelative).X, 
                                               (attack.Owner.Pos + attack.PosRelative).Y - attack.Size.Y / 2);
            Vector2 obsSize = obs.Size;
            Vector2 atkSize = attack.Size;

            return InnerCalcDamageEffectPos(obsCenter, obsSize, attackCenter, atkSize);
        }


        /// <summary>
        /// A weapon has its own Pos, so no owner offset is added.
        /// </summary>
        private Vector2 CalcDamageEffectPos(Weapon weapon, Obstacle obs)
        {
            Vector2 obsCenter = new Vector2(obs.Pos.X, obs.Pos.Y - obs.Size.Y / 2);
            Vector2 weaponCenter = new Vector2(weapon.Pos.X, weapon.Pos.Y - weapon.Size.Y / 2);
            Vector2 obsSize = obs.Size;
            Vector2 weapSize = weapon.Size;

            return InnerCalcDamageEffectPos(obsCenter, obsSize, weaponCenter, weapSize);
        }

        /// <summary>
        /// Picks the effect point on each axis from two boxes given by centre and full size, with
        /// box 1 the target and box 2 the attacker. If either span lies strictly inside the other,
        /// box 2's centre is used. If box 1's high edge falls inside box 2, the point is the
        /// midpoint of that edge and box 2's low edge. Otherwise it is the midpoint of box 1's low
        /// edge and box 2's high edge.
        /// </summary>
        private Vector2 InnerCalcDamageEffectPos(Vector2 center1, Vector2 size1, 
                                                 Vector2 center2, Vector2 size2)
        {
            Vector2 detectPos = new Vector2();
            
            //すり抜け防止
            if ((center1.X - size1.X / 2 > center2.X - size2.X / 2 &&
                 center1.X + size1.X / 2 < center2.X + size2.X / 2) ||
                (center1.X - size1.X / 2 < center2.X - size2.X / 2 &&
                 center1.X + size1.X / 2 > center2.X + size2.X / 2))
            {
                // When one span contains the other, the edge midpoints below could fall outside
                // the overlap, so the attacker's centre is used instead.
                detectPos.X = center2.X;
            }
            else if ((center1 + size1 / 2).X > (center2 - size2 / 2).X &&
                (center1 + size1 / 2).X < (center2 + size2 / 2).X)
            {
                // Example: target X centre 100, width 40 (span 80 to 120); attack centre 125,
                // width 20 (span 115 to 135). The high edge 120 lies inside 115 to 135, so X =
                // (120 + 115) / 2 = 117.5, the middle of the overlap.
                detectPos.X = ((center1 + size1 / 2).X + (center2 - size2 / 2).X) / 2;
            }
            else
            {
                // This branch also applies when the boxes only touch or do not overlap at all,
                // since the tests above are strict.
                detectPos.X = ((center1 - size1 / 2).X + (center2 + size2 / 2).X) / 2;
            }

            //すり抜け防止
            if ((center1.Y - size1.Y / 2 > center2.Y - size2.Y / 2 &&
                    center1.Y + size1.Y / 2 < center2.Y + size2.Y / 2) ||
                (center1.Y - size1.Y / 2 < center2.Y - size2.Y / 2 &&
                 center1.Y + size1.Y / 2 > center2.Y + size2.Y / 2))
            {
                // The Y axis repeats the same three cases, using the centres raised by half the
                // height.
                detectPos.Y = center2.Y;
            }
            else if ((center1 + size1 / 2).Y > (center2 - size2 / 2).Y &&
                (center1 + size1 / 2).Y < (center2 + size2 / 2).Y)
            {
                detectPos.Y = ((center1 + size1 / 2).Y + (center2 - size2 / 2).Y) / 2;
            }
            else
            {
                detectPos.Y = ((center1 - size1 / 2).Y + (center2 + size2 / 2).Y) / 2;
            }

            return detectPos;
        }

        /// <summary>
        /// 各動作クラスのフレーム動作を行います。
        /// </summary>
        private void UpdateFrameAll()
        {
            // TokenManager.Player must be set here. Every token in these lists updates its frame
            // each time, while blocks and items are not visited.
            TokenManager.Player.UpdateFrame();

            foreach (Enemy element in TokenManager.EnemyList)
            {
                element.UpdateFrame();
            }
            foreach (Weapon weapon in TokenManager.WeaponList)
            {
                weapon.UpdateFrame();
            }
            foreach (Particle particle in TokenManager.ParticleList)
            {
                particle.UpdateFrame();
            }
            foreach (Trigger trigger in TokenManager.TriggerList)
            {
                trigger.UpdateFrame();
            }
            foreach (WaterFlow wf in TokenManager.WaterFlowList)
            {
                wf.UpdateFrame();
            }
            foreach (Water water in TokenManager.WaterList)
            {
                water.UpdateFrame();
            }
            foreach (Actuator act in TokenManager.ActuatorList)
            {
                act.UpdateFrame();
            }
        }

        /// <summary>
        /// ベクトル同士の外積を返します。
        /// </summary>
        public static float Cross(Vector2 a, Vector2 b)
        {
            // This is the z component of the 3D cross product; for a = (1, 0) and b = (0, 1) it is
            // 1, and it is 0 for parallel vectors.
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// Tests whether the obstacle's motion this frame, relative to the plate's own motion,
        /// crosses the plate. It solves Start + t1·Vec = previous point + t2·(obs.V − plate.V),
        /// giving t1 along the plate and t2 along the motion; both are returned through ref.
        /// </summary>
        private bool ColPlate(Plate plate, Obstacle obs, ref float t1, ref float t2)
        {
            // The plate the obstacle already follows and that plate's direct neighbours are not
            // reported, so an obstacle riding a chain of plates is not caught again by adjoining
            // segments.
            if (plate == obs.Follow)
            {
                return false;
            }

            if (obs.Follow != null)
            {
                if (plate == obs.Follow.Next || plate == obs.Follow.Prev)
                {
                    return false;
                }
            }

            Vector2 p1;
            // Plates running in +X test the obstacle's Pos, and plates running in −X test the
            // point offset by −Size.Y. Vertical plates return false and are left to
            // PushBackByVerticalWall.
            if (plate.Vec.X > 0)
            {
                // p1 is the tested point before this frame's relative move, measured from
                // plate.Start.
                p1 = obs.Pos - (obs.V - plate.V) - plate.Start;
            }
            else if (plate.Vec.X < 0)
            {
                p1 = obs.Pos + new Vector2(0, -obs.Size.Y) - (obs.V - plate.V) - plate.Start;
            }
            else
            {
                return false;
            }
            Vector2 d1 = plate.Vec;

            Vector2 d2 = obs.V - plate.V;

            // A zero Cross(d1, d2), meaning motion parallel to the plate, gives infinite or NaN
            // parameters. The > 0 test below rejects that case, as well as motion crossing from
            // the other side.
            t1 = Cross(p1, d2) / Cross(d1, d2);
            t2 = Cross(p1, d1) / Cross(d1, d2);

            if (Cross(d1, d2) > 0 && t2 >= 0 && t2 <= 1)
            {
                if (t1 >= 0 && t1 <= 1)
                {
                    return true;
                }
                else if (t1 > 1)
                {
                    // Past the plate's end, a hit still counts when the next plate turns with the
                    // X and Y signs given here and the overshoot in X, |Vec.X|·(t1 − 1), is at
                    // most half the obstacle width. For example, Vec.X = 100 and t1 = 1.1 give 10,
                    // which is accepted for a width of 20 or more.
                    if (plate.Next != null &&
                        (plate.Vec.X > 0 && plate.Next.Vec.X <= 0 && plate.Next.Vec.Y > 0 ||
                         plate.Vec.X < 0 && plate.Next.Vec.X >= 0 && plate.Next.Vec.Y < 0) &&
                        Math.Abs(plate.Vec.X) * (t1 - 1) <= obs.Size.X / 2)
                    {
                        return true;
                    }
                }
                else
                {
                    // This mirrors the end case for the plate's start: the previous plate must
                    // turn the opposite way and the overshoot |Vec.X|·(−t1) must be at most half
                    // the width.
                    if (plate.Prev != null &&
                        (plate.Vec.X > 0 && plate.Prev.Vec.X <= 0 && plate.Prev.Vec.Y < 0 ||
                         plate.Vec.X < 0 && plate.Prev.Vec.X >= 0 && plate.Prev.Vec.Y > 0) &&
                        Math.Abs(plate.Vec.X) * (-t1) <= obs.Size.X / 2)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void PushBackByVerticalWall(Plate plate, Obstacle obs)
        {
            // Only vertical plates are walls; any plate with an X component is left to ColPlate.
            if (plate.Vec.X != 0)
            {
                return;
            }

            // Plates shorter than 600 do not push obstacles of type Dulla, DullaChargeWave or
            // DullaWave.
            if (plate.Length < 600)
            {
                if (obs is Dulla || obs is DullaChargeWave || obs is DullaWave)
                {
                    return;
                }
            }

            Vector2 p1, d1;
            

            Vector2 d2 = obs.V - plate.V;
            
            if (plate.Vec.Y > 0)
            {
                // For a +Y plate the obstacle's −X edge is tested and the segment is lengthened by
                // Size.Y at its end. For a −Y plate the +X edge, offset by −Size.Y, is tested and
                // the segment is lengthened the other way. Either way, contact is sought over a
                // span longer by the obstacle's height.
                p1 = obs.Pos - new Vector2(obs.Size.X / 2, 0) - (obs.V - plate.V) - plate.Start;
                d1 = plate.Vec + new Vector2(0, obs.Size.Y);
            }
            else
            {
                p1 = obs.Pos + new Vector2(obs.Size.X / 2, 0) - (obs.V - plate.V) - plate.Start
                     + new Vector2(0, -obs.Size.Y);
                d1 = plate.Vec + new Vector2(0, -obs.Size.Y);
            }

            // Rounding p1 to four decimal places removes float residue below 0.0001 before the
            // crossing test.
            p1 = new Vector2((float)Math.Round(p1.X, 4), (float)Math.Round(p1.Y, 4));

            float t1 = Cross(p1, d2) / Cross(d1, d2);
            float t2 = Cross(p1, d1) / Cross(d1, d2);


            // Unlike ColPlate, t1 must lie strictly between 0 and 1 and there is no corner
            // tolerance. On a hit, the X passed is Start.X plus half the width for a +Y plate and
            // minus half otherwise, the centre that puts the matching edge on the wall line.
            if (Cross(d1, d2) > 0 && t1 > 0 && t1 < 1 && t2 >= 0 && t2 <= 1)
            {
                if (plate.Vec.Y > 0)
                {
                    obs.SetPosByVerticalWall(plate.Start.X + obs.Size.X / 2);
                }
                else
                {
                    obs.SetPosByVerticalWall(plate.Start.X - obs.Size.X / 2);
                }
            }
        }
    }
}
