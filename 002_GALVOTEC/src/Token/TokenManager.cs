/*
 * Keeps the game's live tokens in static linked lists, one per kind, plus single references to
 * Player, Camera, Dark and Thunder. Initialize must run before anything touches the lists, since
 * they are null until then. Cleanup goes through CheckDeadToken, which prunes dead tokens and
 * ineffective enemy attacks, and ClearTempList, which moves enemies staged in TempEnemyList into
 * EnemyList; ClearForMoveMap stops sounds and then empties every list while keeping the single
 * references. GeneratePlates turns a chain of Plot points into bound Plate segments.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GALVOTEC.Resource;
using GALVOTEC.Token;

namespace GALVOTEC.Token
{
    // generate/search object
    static class TokenManager
    {
        // list
        public static LinkedList<Plate> PlateList
        {
            get
            {
                return m_PlateList;
            }
            private set
            {
                m_PlateList = value;
            }
        }
        public static LinkedList<Railway> RailwayList
        {
            get
            {
                return m_RailwayList;
            }
            private set
            {
                m_RailwayList = value;
            }
        }
        public static LinkedList<Block> BlockList
        {
            get
            {
                return m_BlockList;
            }
            private set
            {
                m_BlockList = value;
            }
        }
        public static LinkedList<Enemy> EnemyList
        {
            get
            {
                return m_EnemyList;
            }
            private set
            {
                m_EnemyList = value;
            }
        }
        public static LinkedList<Trigger> TriggerList
        {
            get
            {
                return m_TriggerList;
            }
            private set
            {
                m_TriggerList = value;
            }
        }
        public static LinkedList<Actuator> ActuatorList
        {
            get
            {
                return m_ActuatorList;
            }
            private set
            {
                m_ActuatorList = value;
            }
        }
        public static LinkedList<MapChip> MapChipList
        {
            get
            {
                return m_MapChipList;
            }
            private set
            {
                m_MapChipList = value;
            }
        }
        public static LinkedList<Item> ItemList
        {
            get
            {
                return m_ItemList;
            }
            private set
            {
                m_ItemList = value;
            }
        }
        public static LinkedList<Particle> ParticleList
        {
            get
            {
                return m_ParticleList;
            }
            private set
            {
                m_ParticleList = value;
            }
        }
        public static LinkedList<Weapon> WeaponList
        {
            get
            {
                return m_WeaponList;
            }
            private set
            {
                m_WeaponList = value;
            }
        }
        public static LinkedList<Water> WaterList
        {
            get
            {
                return m_WaterList;
            }
            private set
            {
                m_WaterList = value;
            }
        }
        public static LinkedList<WaterFlow> WaterFlowList
        {
            get
            {
                return m_WaterFlowList;
            }
            private set
            {
                m_WaterFlowList = value;
            }
        }

        // property
        static LinkedList<Plate> m_PlateList;
        /// <summary>
        /// Backing fields; the setters are private, and Initialize is the only place in this class
        /// that assigns them.
        /// </summary>
        static LinkedList<Railway> m_RailwayList;
        static LinkedList<Block> m_BlockList;
        static LinkedList<Enemy> m_EnemyList;
        static LinkedList<Trigger> m_TriggerList;
        static LinkedList<Actuator> m_ActuatorList;
        static LinkedList<MapChip> m_MapChipList;
        static LinkedList<Item> m_ItemList;
        static LinkedList<Particle> m_ParticleList;
        static LinkedList<Weapon> m_WeaponList;
        static LinkedList<Water> m_WaterList;
        static LinkedList<WaterFlow> m_WaterFlowList;

        // token to be singleton
        public static Player Player;
        /// <summary>
        /// Camera is not reset by Initialize, so it keeps whatever was last assigned.
        /// </summary>
        public static Camera Camera;
        public static Dark Dark;
        public static Thunder Thunder;

        // tempary enemy list
        public static LinkedList<Enemy> TempEnemyList;

        // initialize object lists
        public static void Initialize()
        {
            // Builds fresh empty lists and drops Player, Dark and Thunder; anything still holding
            // the old lists keeps the old objects.
            PlateList = new LinkedList<Plate>();
            RailwayList = new LinkedList<Railway>();
            BlockList = new LinkedList<Block>();
            EnemyList = new LinkedList<Enemy>();
            TriggerList = new LinkedList<Trigger>();
            ActuatorList = new LinkedList<Actuator>();
            MapChipList = new LinkedList<MapChip>();
            ItemList = new LinkedList<Item>();
            ParticleList = new LinkedList<Particle>();
            WeaponList = new LinkedList<Weapon>();
            WaterList = new LinkedList<Water>();
            WaterFlowList = new LinkedList<WaterFlow>();
            Player = null;
            Dark = null;
            Thunder = null;
            // Enemies added here reach EnemyList only when ClearTempList runs.
            TempEnemyList = new LinkedList<Enemy>();
        }

        // clear lists for moving map
        public static void ClearForMoveMap()
        {
            // Sounds are stopped before the lists are cleared because StopSoundCue finds the
            // tokens by walking these lists; Player is not cleared and must be non-null for that
            // call.
            StopSoundCue();

            PlateList.Clear();
            RailwayList.Clear();
            BlockList.Clear();
            EnemyList.Clear();
            TriggerList.Clear();
            ActuatorList.Clear();
            MapChipList.Clear();
            ItemList.Clear();
            ParticleList.Clear();
            WeaponList.Clear();
            WaterList.Clear();
            WaterFlowList.Clear();
            TempEnemyList.Clear();
        }

        // condition flag clearer
        public static void CheckDeadToken()
        {
            // remove dead tokens

            // plate
            LinkedList<Plate> DeadPlateList = new LinkedList<Plate>();
            // Dead tokens are gathered first and removed afterwards, since removing from a
            // LinkedList inside its own foreach makes the enumerator throw
            // InvalidOperationException. LinkedList.Remove(T) deletes the first match by a linear
            // search.
            foreach (Plate plate in PlateList)
            {
                if (plate.IsDead)
                    DeadPlateList.AddLast(plate);
            }
            foreach (Plate deadPlate in DeadPlateList)
                PlateList.Remove(deadPlate);

            // block
            LinkedList<Block> DeadBlockList = new LinkedList<Block>();
            foreach (Block block in BlockList)
            {
                if (block.IsDead)
                    DeadBlockList.AddLast(block);
            }
            foreach (Block deadBlock in DeadBlockList)
                BlockList.Remove(deadBlock);

            // enemy
            LinkedList<Enemy> DeadEnemyList = new LinkedList<Enemy>();
            foreach (Enemy enemy in EnemyList)
            {
                if (enemy.IsDead)
                    DeadEnemyList.AddLast(enemy);
            }
            foreach (Enemy deadEnemy in DeadEnemyList)
                EnemyList.Remove(deadEnemy);

            // trigger
            LinkedList<Trigger> DeadTriggerList = new LinkedList<Trigger>();
            foreach (Trigger trg in TriggerList)
            {
                if (trg.IsDead)
                    DeadTriggerList.AddLast(trg);
            }
            foreach (Trigger deadTrigger in DeadTriggerList)
                TriggerList.Remove(deadTrigger);

            // actuator
            LinkedList<Actuator> DeadActuatorList = new LinkedList<Actuator>();
            foreach (Actuator act in ActuatorList)
            {
                if (act.IsDead)
                    DeadActuatorList.AddLast(act);
            }
            foreach (Actuator deadActuator in DeadActuatorList)
                ActuatorList.Remove(deadActuator);

            // item
            LinkedList<Item> DeadItemList = new LinkedList<Item>();
            foreach (Item item in ItemList)
            {
                if (item.IsDead)
                    DeadItemList.AddLast(item);
            }
            foreach (Item deadItem in DeadItemList)
                ItemList.Remove(deadItem);

            // weapon
            LinkedList<Weapon> DeadWeaponList = new LinkedList<Weapon>();
            foreach (Weapon wp in WeaponList)
            {
                if (wp.IsDead)
                    DeadWeaponList.AddLast(wp);
            }
            foreach (Weapon deadWeapon in DeadWeaponList)
                WeaponList.Remove(deadWeapon);

            // particle
            LinkedList<Particle> DeadParticleList = new LinkedList<Particle>();
            foreach (Particle prtcl in ParticleList)
            {
                if (prtcl.IsDead)
                    DeadParticleList.AddLast(prtcl);
            }
            foreach (Particle deadParticle in DeadParticleList)
                ParticleList.Remove(deadParticle);

            // water
            LinkedList<Water> DeadWaterList = new LinkedList<Water>();
            foreach (Water wtr in WaterList)
            {
                if (wtr.IsDead)
                    DeadWaterList.AddLast(wtr);
            }
            foreach (Water deadWater in DeadWaterList)
                WaterList.Remove(deadWater);

            // water flow
            LinkedList<WaterFlow> DeadWaterFlowList = new LinkedList<WaterFlow>();
            // Railway and MapChip lists are not pruned by this method.
            foreach (WaterFlow wtrFlow in WaterFlowList)
            {
                if (wtrFlow.IsDead)
                    DeadWaterFlowList.AddLast(wtrFlow);
            }
            foreach (WaterFlow deadWaterFlow in DeadWaterFlowList)
                WaterFlowList.Remove(deadWaterFlow);            


            // remove ineffective attacks
            foreach (Enemy enemy in EnemyList)
            {
                // Each enemy's attacks with IsEffective false are dropped the same way, collect
                // first and then remove.
                LinkedList<Attack> DelAttackList = new LinkedList<Attack>();
                foreach (Attack atk in enemy.AttackList)
                {
                    if (!atk.IsEffective)
                        DelAttackList.AddLast(atk);
                }
                foreach (Attack deli in DelAttackList)
                    enemy.AttackList.Remove(deli);

                DelAttackList.Clear();
            }

        }

        // clear the tempary list
        public static void ClearTempList()
        {
            // add the tempary to the actual list
            foreach (Enemy enemy in TempEnemyList)
                EnemyList.AddLast(enemy);

            // Clearing after the copy moves each staged enemy once; staging lets code that is
            // looping over EnemyList add enemies without altering that list mid-loop.
            TempEnemyList.Clear();
        }

        // object generator and register
        public static Plate GeneratePlates(LinkedList<Plot> in_plots)
        {
            // Needs at least two plots, since the head plate reads First.Next. Each consecutive
            // pair of plots becomes one plate carrying the grabable flag of the pair's first plot,
            // and each new plate is bound to the one before. Plots A, B, C, A give plates AB, BC
            // and CA, and because the last plot equals the first, CA is also bound to AB, closing
            // the ring. With exactly two plots the loop never runs and only the head plate is
            // made.
            Plate HeadPlate = new Plate(in_plots.First.Value.pos, in_plots.First.Next.Value.pos,
                in_plots.First.Value.grabable);
            PlateList.AddLast(HeadPlate);

            Plate PrevPlate = HeadPlate;
            
             Plate TempPlate;

             LinkedListNode<Plot> TempPlot = in_plots.First.Next;
             // Stops when TempPlot reaches the last plot, because a plate needs a following point.
             while(TempPlot != in_plots.Last)
             {
                 TempPlate = new Plate(TempPlot.Value.pos, TempPlot.Next.Value.pos,
                     TempPlot.Value.grabable);
                 PlateList.AddLast(TempPlate);

                 PrevPlate.Bind(TempPlate);

                 // is the last exist ?
                 if (TempPlot.Next == in_plots.Last && in_plots.Last.Value.pos == in_plots.First.Value.pos)
                 {
                     // The closing bind happens only when the final plot repeats the first
                     // position exactly under Vector2 equality, and only with three or more plots.
                     TempPlate.Bind(HeadPlate);
                 }

                 // update prevPlate
                 PrevPlate = TempPlate;
                 TempPlot = TempPlot.Next;
             }

            // Returns the first plate; every plate is already in PlateList as well.
            return HeadPlate;
            
        }

        // give stop sign sonds
        static void StopSoundCue()
        {
            // Gathers blocks, enemies, triggers, actuators, items, particles, weapons, water and
            // water flows, plus Player, and tells each to stop its sound; plates, railways and map
            // chips are left out. Player is appended unconditionally, so it must be set when this
            // runs.
            LinkedList<Token> tokenList = new LinkedList<Token>();

            // collect tokens
            foreach (Block blk in BlockList)
                tokenList.AddLast( blk );

            foreach ( Enemy enm in EnemyList )
                tokenList.AddLast( enm );

            foreach ( Trigger trg in TriggerList )
                tokenList.AddLast( trg );

            foreach ( Actuator act in ActuatorList )
                tokenList.AddLast( act );

            foreach ( Item itm in ItemList )
                tokenList.AddLast( itm );

            foreach ( Particle prtcl in ParticleList )
                tokenList.AddLast( prtcl );

            foreach ( Weapon wpn in WeaponList )
                tokenList.AddLast( wpn );

            foreach ( Water wtr in WaterList )
                tokenList.AddLast( wtr );

            foreach ( WaterFlow wtrf in WaterFlowList )
                tokenList.AddLast( wtrf );

            tokenList.AddLast( Player );

            // give sign
            foreach ( Token tkn in tokenList ) {
                tkn.StopSoundCue();
            }
        }
    }

    // point of plate generation
    class Plot
    {
        /// <summary>
        /// One vertex of a plate chain: pos is where a plate starts or ends, and grabable is copied
        /// onto the plate that starts here.
        /// </summary>
        public Vector2 pos;
        public bool grabable;

        public Plot()
        {
            // A default plot sits at the origin and is not grabable.
            pos = new Vector2(0, 0);
            grabable = false;
        }

        public Plot(Vector2 in_pos, bool in_grabable)
        {
            pos = in_pos;
            grabable = in_grabable;
        }
    }
}
