/*
 * A walking enemy that patrols around its spawn point and hunts the player along a grid path. At
 * construction, each plate in TokenManager.PlateList is rasterised into MapTable, a grid of
 * 64-pixel cells with blocked cells marked. On each Walk or Dash frame, DetectRoute runs a capped
 * A* search from Jack's cell to the player's cell, leaving the goal node in LastNode and the path
 * cost in RouteLength, or -1. Walk switches to Notice when the cost is short. Dash then steers by
 * the path's first step, jumping, turning, or starting a jump attack or close attack. The first
 * damage taken also spawns a separate JackHead enemy.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    class Jack : Enemy
    {
        enum JackState { Walk, Notice, Dash, JumpAttack, Attack }
        private JackState mState;
        private JackState State
        {
            get { return mState; }
            // Every state change zeroes Timer.
            set { mState = value; Timer = 0; }
        }
        Vector2 DefaultPos;
        int Timer;

        /// <summary>
        /// Indexed [row, column] = [Y/64, X/64]; true marks a cell covered by a plate.
        /// </summary>
        bool[,] MapTable;
        /// <summary>
        /// Steps from the goal along the last found path (0 at the player's cell), -1 elsewhere.
        /// </summary>
        int[,] RouteTable;
        /// <summary>
        /// Shared by every DetectRoute call, which clears both first.
        /// </summary>
        System.Collections.Generic.LinkedList<DetectNode> OpenList = new System.Collections.Generic.LinkedList<DetectNode>(),
                                                          CloseList = new System.Collections.Generic.LinkedList<DetectNode>();
        /// <summary>
        /// Cost of the last path in cells, 1 per straight and 1.4 per diagonal step, or -1 when
        /// none was found.
        /// </summary>
        float RouteLength;
        /// <summary>
        /// Goal node of the last successful search, null otherwise.
        /// </summary>
        DetectNode LastNode;

        JackHead Head;
        private bool HasHead
        {
            get { return mHasHead; }
            set
            {
                // Swaps the texture only when the value actually changes.
                if (mHasHead != value)
                {
                    mHasHead = value;
                    if (mHasHead)
                    {
                        Texture = ImgManager.Texture[ImgName.enemy_jack];
                    }
                    else
                    {
                        Texture = ImgManager.Texture[ImgName.enemy_jack_less];
                    }
                }
            }
        }
        bool mHasHead = true;
        bool JumpAttackFlag = true;
        public Jack(float x, float y, bool right)
        {
            Pos = new Vector2(x, y);
            DefaultPos = Pos;
            Turn(right);
            Size = new Vector2(35, 108);
            MaxLife = (int)Constants.ConstDict["JACK_LIFE"];
            CurrentLife = MaxLife;
            TouchDamage = (int)Constants.ConstDict["JACK_TOUCH_DAMAGE"];
            Texture = ImgManager.Texture[ImgName.enemy_jack];
            AnimeCont = AnimeLibrary.ContainerList["enemy_jack"];
            SetAnime("WALK", -1);
            IsUnderGravity = true;
            IsSolid = true;
            TackleResist = false;

            DefineMapTable();
        }

        public override void Turn(bool right)
        {
            base.Turn(right);
            if (right)
            {
                this.TexturePos = new Vector2(-101, -199);
            }
            else
            {
                this.TexturePos = new Vector2(-98, -199);
            }
        }

        public override void Rootine()
        {
            base.Rootine();

            if (StunTime > 0)
            {
                return;
            }

            // Runs once: Head stays set after the first damage, so only one JackHead is spawned,
            // 40 above Pos.
            if(Head == null && CurrentLife < MaxLife)
            {
                Texture = ImgManager.Texture[ImgName.enemy_jack_less];
                Head = new JackHead(Pos.X, Pos.Y - 40, IsFacingRight);
                TokenManager.TempEnemyList.AddLast(Head);
            }

            switch (State)
            {
                case JackState.Walk:
                    WalkAround();
                    break;
                case JackState.Notice:
                    Notice();
                    break;
                case JackState.Dash:
                    Dash(); 
                    break;
                case JackState.JumpAttack:
                    JumpAttack();
                    break;
                case JackState.Attack:
                    Attack();
                    break;
                default:
                    break;
            }
        }

        void DefineMapTable()
        {
            // The grid covers whole 64-pixel cells only; e.g. a 1000×640 map gives 10 rows by 15
            // columns.
            MapTable = new bool[(int)MapLoader.MapSize.Y / 64, (int)MapLoader.MapSize.X / 64];
            RouteTable = new int[(int)MapLoader.MapSize.Y / 64, (int)MapLoader.MapSize.X / 64];
            for (int i = 0; i < MapTable.GetLength(0); i++)
            {
                for (int j = 0; j < MapTable.GetLength(1); j++)
                {
                    MapTable[i, j] = false;
                    RouteTable[i, j] = -1;
                }
            }

            foreach (Plate p in TokenManager.PlateList)
            {
                // A coordinate on a cell boundary falls into the next cell, so the end cell on the
                // side the plate points toward is pulled back by one below.
                int si = (int)p.Start.Y / 64, sj = (int)p.Start.X / 64,
                    ei = (int)p.End.Y / 64, ej = (int)p.End.X / 64;

                // 45-degree plates mark one cell per row along the diagonal; e.g. Start (0,0) End
                // (128,128) gives ei = ej = 2, pulled back to 1, marking (0,0) and (1,1).
                if (Math.Abs(p.Vec.X) == Math.Abs(p.Vec.Y))
                {
                    if (p.Vec.Y > 0) ei--;
                    if (p.Vec.Y < 0) si--;
                    if (p.Vec.X > 0) ej--;
                    if (p.Vec.X < 0) sj--;

                    for(int k = 0; k < Math.Abs(ei - si) + 1; ++k)
                    {
                        int i = (ei > si) ? si + k : si - k;
                        int j = (ej > sj) ? sj + k : sj - k;
                        MapTable[i, j] = true;
                    }
                }
                else if(p.Vec.X * p.Vec.Y == 0)
                {
                    // Axis-aligned plates mark a straight run of cells. A vertical plate with
                    // positive Vec.Y is moved one column left and a horizontal one with negative
                    // Vec.X one row up, so direction picks the side of the line that is marked;
                    // e.g. Start (0,128) End (128,128) marks row 2, columns 0 and 1.
                    if (p.Vec.Y > 0) ei--;
                    if (p.Vec.Y < 0) si--;
                    if (p.Vec.X > 0) ej--;
                    if (p.Vec.X < 0) sj--;

                    if (p.Vec.X == 0 && p.Vec.Y > 0) { sj--; ej--; }
                    if (p.Vec.Y == 0 && p.Vec.X < 0) { si--; ei--; }

                    for (int k = 0; k < Math.Max(Math.Abs(ei - si), Math.Abs(ej - sj)) + 1; ++k)
                    {
                        int i = (ei > si) ? si + k : si - k;
                        int j = (ej > sj) ? sj + k : sj - k;
                        i = (ei == si) ? ei : i;
                        j = (ej == sj) ? ej : j;
                        MapTable[i, j] = true;
                    }
                }
                else
                {
                    // Other slopes are marked two columns per row; e.g. Start (0,0) End (256,128)
                    // becomes ei 1, ej 3 and marks (0,0), (0,1), (1,2), (1,3).
                    if (p.Vec.Y > 0) ei--;
                    if (p.Vec.Y < 0) si--;
                    if (p.Vec.X > 0) ej--;
                    if (p.Vec.X < 0) sj--;

                    for (int k = 0; k < Math.Abs(ei - si) + 1; ++k)
                    {
                        int i = (ei > si) ? si + k : si - k;
                        int j = (ej > sj) ? sj + k * 2 : sj - k * 2;
                        MapTable[i, j] = true;
                        j += (ej > sj) ? 1 : -1;
                        MapTable[i, j] = true;
                    }
                }
            }
        }

        void DetectRoute()
        {
            for (int i = 0; i < RouteTable.GetLength(0); i++)
            {
                for (int j = 0; j < RouteTable.GetLength(1); j++)
                {
                    RouteTable[i, j] = -1;
                }
            }
            OpenList.Clear();
            CloseList.Clear();
            LastNode = null;

            // Start cell from Pos; a position outside the grid reports no route.
            int starti = (int)(Pos.Y / 64);
            int startj = (int)(Pos.X / 64);
            if (starti < 0 || starti >= RouteTable.GetLength(0) || startj < 0 || startj >= RouteTable.GetLength(1))
            {
                RouteLength = -1;
                return;
            }
            // The start node has F = H, so its G is 0.
            OpenList.AddLast(new DetectNode(starti, startj, null, CalcHStar(starti, startj)));

            DetectNode last = null, end = null; int count = 0;
            while (OpenList.Count != 0)
            {
                // After 101 iterations the search gives up; clearing OpenList makes it report no
                // route.
                if(count++ > 100)
                {
                    OpenList.Clear(); break;
                }
                last = MinimumFstarNode(OpenList);
                // The goal is the player's cell (H = 0), so RouteLength is then that node's G
                // alone.
                if (CalcHStar(last.Suf_i, last.Suf_j) == 0)
                {
                    LastNode = last;
                    RouteLength = last.FStar;
                    break;
                }
                OpenList.Remove(last);
                CloseList.AddLast(last);

                // All eight neighbours: the row below, the same row, then the row above.
                OperateOnNeighborNode(last.Suf_i + 1, last.Suf_j, last, OpenList, CloseList);
                OperateOnNeighborNode(last.Suf_i + 1, last.Suf_j - 1, last, OpenList, CloseList);
                OperateOnNeighborNode(last.Suf_i + 1, last.Suf_j + 1, last, OpenList, CloseList);
                OperateOnNeighborNode(last.Suf_i, last.Suf_j - 1, last, OpenList, CloseList);
                OperateOnNeighborNode(last.Suf_i, last.Suf_j + 1, last, OpenList, CloseList);
                OperateOnNeighborNode(last.Suf_i - 1, last.Suf_j, last, OpenList, CloseList);
                OperateOnNeighborNode(last.Suf_i - 1, last.Suf_j - 1, last, OpenList, CloseList);
                OperateOnNeighborNode(last.Suf_i - 1, last.Suf_j + 1, last, OpenList, CloseList);
            }

            // Only an empty OpenList means failure; a successful search breaks with it non-empty.
            if (OpenList.Count == 0)
            {
                RouteLength = -1;
                return;
            }

            // Walks parents from the goal, numbering 0 at the goal up to the start.
            count = 0;
            end = last;
            while (end != null)
            {
                RouteTable[end.Suf_i, end.Suf_j] = count++;
                end = end.Parent;
            }
        }

        void OperateOnNeighborNode(int i, int j, DetectNode parent, System.Collections.Generic.LinkedList<DetectNode> open, System.Collections.Generic.LinkedList<DetectNode> close)
        {
            if (i < 0 || j < 0 || i >= MapTable.GetLength(0) || j >= MapTable.GetLength(1))
            {
                return;
            }
            // Blocked cells are skipped except the player's own, so a player standing in a marked
            // cell is still reachable.
            if (MapTable[i, j] && CalcHStar(i, j) != 0)
            {
                return;
            }
            // A diagonal step is refused only when both cells it cuts past are blocked.
            if (Math.Abs(parent.Suf_i - i) + Math.Abs(parent.Suf_j - j) == 2 && MapTable[i, parent.Suf_j] && MapTable[parent.Suf_i, j])
            {
                return;
            }
            float g;
            if (Math.Abs(parent.Suf_i - i) + Math.Abs(parent.Suf_j - j) == 2)
            {
                // g is the new F: parent G + step cost + H; e.g. parent G 2, a diagonal step and H
                // 3 give 6.4.
                g = parent.GStar + CalcHStar(i, j) + 1.4f;
            }
            else
            {
                g = parent.GStar + CalcHStar(i, j) + 1.0f;
            }

            // A known cell is updated only when the new F is lower, which for the same cell means
            // a lower G; an improved closed node is moved back to the open list.
            foreach (DetectNode n in open)
            {
                if (n.Suf_i == i && n.Suf_j == j)
                {
                    if (g < n.FStar)
                    {
                        n.FStar = g;
                        n.Parent = parent;
                    }
                    return;
                }
            }
            foreach (DetectNode n in close)
            {
                if (n.Suf_i == i && n.Suf_j == j)
                {
                    if (g < n.FStar)
                    {
                        n.FStar = g; n.Parent = parent;
                        open.AddLast(n); close.Remove(n);
                    }
                    return;
                }
            }
            open.AddLast(new DetectNode(i, j, parent, g));
        }

        static DetectNode MinimumFstarNode(System.Collections.Generic.LinkedList<DetectNode> list)
        {
            DetectNode min = null;
            // Linear scan where ties keep the earliest node; an empty list gives null.
            foreach(DetectNode n in list)
            {
                if(min == null || n.FStar < min.FStar)
                {
                    min = n;
                }
            }
            return min;
        }

        public static int CalcHStar(int i, int j)
        {
            // Manhattan distance in cells to the player's current cell; e.g. a player at (200,
            // 300) is in cell (4, 3), so node (2, 1) gives 2 + 2 = 4.
            int dist_j = (int)(TokenManager.Player.Pos.X / 64);
            int dist_i = (int)(TokenManager.Player.Pos.Y / 64);
            return Math.Abs(dist_j - j) + Math.Abs(dist_i - i);
        }

        void WalkAround()
        {
            // Turns when more than half JACK_WALK_RANGE past DefaultPos in the direction it faces.
            if ((this.Pos - this.DefaultPos).X > Constants.ConstDict["JACK_WALK_RANGE"] / 2 && IsFacingRight ||
                (this.Pos - this.DefaultPos).X < - Constants.ConstDict["JACK_WALK_RANGE"] / 2 && !IsFacingRight)
            {
                this.Turn(!IsFacingRight);
            }
            int sign = this.IsFacingRight ? 1 : -1;
            // relV is set only while standing on something (Follow).
            if (Follow != null)
            {
                this.relV = sign * Constants.ConstDict["JACK_WALK_SPEED"];
            }
            DetectRoute();
            // Notices when a route exists (0 in the player's own cell) that is shorter than the
            // notice range. RouteLength is in cells, so it is multiplied by 64.
            if (RouteLength >= 0 && RouteLength * 64 < Constants.ConstDict["JACK_NOTICE_RANGE"])
            {
                State = JackState.Notice;
                SetAnime("NOTICE", 1);
                // Clearing Follow and setting V.Y -5.5 makes a small upward hop on noticing.
                Follow = null;
                V = new Vector2(0, -5.5f);
            }
            Timer++;
        }
        void Notice()
        {
            // Waits for the one-shot NOTICE animation to end.
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                State = JackState.Dash;
                SetAnime("DASH", -1);
            }
        }
        void Dash()
        {
            DetectRoute();
            // Losing the route sends Jack back to patrolling.
            if (RouteLength < 0)
            {
                State = JackState.Walk;
                return;
            }

            // The jump attack is re-armed once the path is longer than JACK_JUMP_RESET pixels.
            if (RouteLength * 64 > Constants.ConstDict["JACK_JUMP_RESET"])
            {
                JumpAttackFlag = true;
            }

            // Walks back from the goal to the node whose parent is the start, so forward is the
            // first step and prev the start cell. A path of the start cell alone has no step and
            // steers nothing.
            DetectNode forward = LastNode;
            if (forward == null)
            {
                return;
            }
            while (forward.Parent != null && forward.Parent.Parent != null)
            {
                forward = forward.Parent;
            }

            DetectNode prev = forward.Parent;
            if (prev == null)
            {
                return;
            }

            // On the ground, a first step straight up (row decreases, same column) is a jump with
            // V.Y -12. Any other step sets the facing from its column change, unchanged for a step
            // straight down, and dashes.
            if (this.Follow != null)
            {
                if (forward.Suf_i - prev.Suf_i < 0 && forward.Suf_j == prev.Suf_j)
                {
                    Follow = null;
                    V = new Vector2(0, -12);
                    SoundManager.PlaySE("enemy_jack_jump");
                }
                else
                {
                    if (forward.Suf_j - prev.Suf_j > 0)
                    {
                        Turn(true);
                    }
                    else if (forward.Suf_j - prev.Suf_j < 0)
                    {
                        Turn(false);
                    }
                    int sign = IsFacingRight ? 1 : -1;
                    relV = sign * Constants.ConstDict["JACK_DASH_SPEED"];
                }
            }
            else
            {
                // In the air JACK_AIR_SPEED is added to V on every frame whose first step changes
                // column, so the push accumulates.
                if (forward.Suf_j - prev.Suf_j > 0)
                {
                    Turn(true);
                }
                else if (forward.Suf_j - prev.Suf_j < 0)
                {
                    Turn(false);
                }
                int sign = IsFacingRight ? 1 : -1;
                if (forward.Suf_j != prev.Suf_j)
                {
                    V += new Vector2(sign * Constants.ConstDict["JACK_AIR_SPEED"], 0);
                }
            }

            if (JumpAttackFlag)
            {
                if (Follow != null)
                {
                    // Both the straight-line distance and the path must be short; e.g.
                    // JACK_JUMP_RANGE 200 needs under 200 pixels apart and a path under 300 pixels
                    // (4.6875 cells).
                    if((TokenManager.Player.Pos - Pos).Length() < Constants.ConstDict["JACK_JUMP_RANGE"] && RouteLength * 64 < Constants.ConstDict["JACK_JUMP_RANGE"] * 1.5f)
                    {
                        State = JackState.JumpAttack;
                        SetAnime("JUMPATTACK", 1);
                        SoundManager.PlaySE("enemy_jack_attack");
                        JumpAttackFlag = false;
                        Follow = null;
                        int sign = IsFacingRight ? 1 : -1;
                        V = new Vector2(sign * Constants.ConstDict["JACK_JUMP_X"], Constants.ConstDict["JACK_JUMP_Y"]);
                    }
                }
            }
            else if (Follow != null)
            {
                // Reached only while the jump attack is spent; the path must be under 2.5 times
                // JACK_ATTACK_RANGE.
                if ((TokenManager.Player.Pos - Pos).Length() < Constants.ConstDict["JACK_ATTACK_RANGE"] && RouteLength * 64 < Constants.ConstDict["JACK_ATTACK_RANGE"] * 2.5f)
                {
                    State = JackState.Attack;
                    SetAnime("ATTACK", 1);
                    SoundManager.PlaySE("enemy_jack_attack");
                }
            }

            Timer++;
        }
        void JumpAttack()
        {
            // Returns to Dash only after landing and once JUMPATTACK has ended.
            if(Follow != null && CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                State = JackState.Dash;
                SetAnime("DASH", -1);
            }
        }
        void Attack()
        {
            int sign = IsFacingRight ? 1 : -1;

            // Slides forward at JACK_ATTACK_SPEED while grounded until the ATTACK animation ends.
            if (Follow != null)
            {
                relV = sign * Constants.ConstDict["JACK_ATTACK_SPEED"];
            }
            if(CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                State = JackState.Dash;
                SetAnime("DASH", -1);
            }
        }     
        public override void Die()
        {
            base.Die();
            SoundManager.PlaySE("enemy_jack_cry");
        }
    }

    /// <summary>
    /// A* search node at grid cell [Suf_i, Suf_j] (row, column); only F is stored, and G and H are
    /// derived on demand from the player's current cell through CalcHStar.
    /// </summary>
    class DetectNode
    {
        /// <summary>
        /// Previous node on the path, null for the start node.
        /// </summary>
        public DetectNode Parent;
        public float FStar;
        public int Suf_i, Suf_j;

        public DetectNode() { }
        public DetectNode(int i, int j, DetectNode parent, float fstar)
        {
            Suf_i = i;
            Suf_j = j;
            Parent = parent;
            FStar = fstar;
        }

        public float GStar { get { return FStar - Jack.CalcHStar(Suf_i, Suf_j); } }
        public int HStar { get { return Jack.CalcHStar(Suf_i, Suf_j); } }
    }
}
