/*
 * Controls a ghost that cannot lose life. It patrols around its start point until the player
 * enters its sensor range, and from then on always chases the player. Each hit makes it play a
 * disappear animation, teleport to a random point in front of the player and reappear. During this
 * cycle its contact damage is off. A countdown plays a cry sound on a fixed period.
 */
using Microsoft.Xna.Framework;

using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    // ゴーストを表すクラス
    class Ghost : Enemy
    {
        /// <summary>
        /// Post-increment compares the old value, so starting at 119 the first cry plays on the
        /// second update. After that it repeats every 121 frames, and Attacked sets the counter to
        /// 1.
        /// </summary>
        private int Timer = 119; // 鳴き声までのカウント
        
        /// <summary>
        /// True from a hit until the disappear animation ends and the ghost has teleported.
        /// </summary>
        private bool mDisappearFlag;//消えているか否かを記録するフラグ
        /// <summary>
        /// Once set it is never cleared, so the ghost keeps chasing even after the player leaves
        /// sensor range.
        /// </summary>
        private bool mTracingFlag;//プレイヤーを追跡するフラグ
        private Vector2 mDefaultPos;//初期位置

        // コンストラクタ
        public Ghost(float x, float y, bool right)
        {
            // 初期化
            Pos = new Vector2(x, y);
            Turn(right);
            Size = new Vector2(88, 72);
            // Attacked refills life to this value on every hit, so damage never builds up.
            MaxLife = 60000;
            CurrentLife = MaxLife;
            TouchDamage = (int)Constants.ConstDict["GHOST_TOUCH_DAMAGE"];
            Texture = ImgManager.Texture[ImgName.enemy_ghost];
            AnimeCont = AnimeLibrary.ContainerList["enemy_ghost"];
            SetAnime("STAY", -1);
            Depth = 0.25f;
            IsSolid = false;
            mDefaultPos = Pos;
        }

        // 更新処理
        public override void Rootine()
        {
            // アクターの更新処理
            base.Rootine();

            if (StunTime > 0) return;

            // For example, Timer 119 compares false and becomes 120; on the next frame 120
            // compares true, the cry plays and Timer is set to 0.
            if (Timer++ == 120)
            {
                // 呪いの鳴き声を鳴らす
                SoundManager.PlaySE("enemy_ghost_cry");

                Timer=0;
            }

            //ゴーストの挙動

            if (!mTracingFlag && CheckPlayerSensor())//プレイヤーのサーチにプレイヤーが引っかかっている
                mTracingFlag = true;

            // Three exclusive cases. While vanished, it waits for DISAPPEAR to end, then teleports
            // and starts APPEAR. Otherwise, a finished one-shot animation (APPEAR) switches to
            // looping STAY and restores contact damage. Otherwise, while looping (LoopNum -1), it
            // moves.
            if (mDisappearFlag)//消えている場合
            {
                //出現処理

                if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
                {

                    //位置替え
                    Pos = CalcAppearPos();

                    SetAnime("APPEAR", 1);
                    // 出現する音を出す
                    SoundManager.PlaySE("enem_ghost_appear");

                    mDisappearFlag = false;
                }
            }
            else if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                //アニメーション待機状態へ移行
                SetAnime("STAY", -1);

                TouchDamage = (int)Constants.ConstDict["GHOST_TOUCH_DAMAGE"];//出現後にタッチダメージを与えられるようにした。
            }
            else if (LoopNum == -1)//登場しているとき、移動処理
            {
                //移動処理
                if (mTracingFlag)//プレイヤーを追跡
                {
                    //プレイヤー追跡
                    {
                        // Recomputed each frame, so the ghost heads straight at the player's
                        // current position at constant GHOST_SPEED.
                        Vector2 Dir = TokenManager.Player.Pos - Pos;
                        Dir.Normalize();

                        V = Dir * Constants.ConstDict["GHOST_SPEED"];
                    }
                }
                else
                {
                    //ある位置から動かない
                    if ((Pos - mDefaultPos).X > Constants.ConstDict["GHOST_STAY_RANGE"] / 2 ||
                        (Pos - mDefaultPos).X < -Constants.ConstDict["GHOST_STAY_RANGE"] / 2)
                        Turn(!IsFacingRight);

                    // The patrol reverses when the ghost gets more than half of GHOST_STAY_RANGE
                    // away from its start in X. For example, a range of 200 bounces it between
                    // -100 and +100 px.
                    int dir = IsFacingRight ? 1 : -1;
                    V = new Vector2(dir * Constants.ConstDict["GHOST_STAY_SPEED"] ,0);
                }

            }

            // 移動方向に合わせて向きを切り替える
            if (!IsFacingRight && V.X > 0)
            {
                // Facing follows the horizontal velocity; a V.X of 0 keeps the current facing.
                Turn(true);
            }
            else if (IsFacingRight && V.X < 0)
            {
                Turn(false);
            }
        }

        // turnの上書き
        public override void Turn(bool right)
        {
            // 親クラスの処理
            base.Turn(right);

            if (right)
                TexturePos = new Vector2(-154, -229);
            else
                TexturePos = new Vector2(-146, -229);
        }

        //攻撃された際の処理
        public override void Attacked(int damage)
        {
            base.Attacked(damage);

            // Setting this and starting DISAPPEAR puts the update into its vanished branch on the
            // next frame.
            mDisappearFlag = true;

            //ダメージは受けない
            CurrentLife = MaxLife;

            SetAnime("DISAPPEAR", 1);
            TouchDamage = 0;//消えている間は接触ダメージを与えない
            //下に加速し続けない
            V = new Vector2(0, 0);

            // Restarts the cry countdown so it does not fire right after a hit.
            Timer = 1;

        }

        /// <summary>
        /// プレイヤーがサーチ範囲内にいるか
        /// </summary>
        /// <returns></returns>
        private bool CheckPlayerSensor()
        {
            //プレイヤーがサーチ内に居たらtrue
            if ((TokenManager.Player.Pos - Pos).Length() < Constants.ConstDict["GHOST_SENSOR"])//ゴーストからプレイヤーまでの長さを算出
                return true;
            else
                return false;
        }

        /// <summary>
        /// Picks a random angle in a GHOST_THETA-wide fan centred on the player's facing direction
        /// and returns the point GHOST_LENGTH away from the player at that angle. A new Random is
        /// created on every call.
        /// </summary>
        private Vector2 CalcAppearPos()
        {
            //プレイヤーの正面にテレポートする

            //無作為に角度を算出し、その方向へのベクトルを主人公位置に足す

            System.Random rnd = new System.Random();

            int theta=0;
            // With GHOST_THETA 60: theta is 0..59, which becomes 150..209 when the player faces
            // left (a point to the left) and -30..29 when facing right (a point to the right).
            theta = rnd.Next((int)Constants.ConstDict["GHOST_THETA"]);

            if (!TokenManager.Player.IsFacingRight)
                theta += 180 - (int)Constants.ConstDict["GHOST_THETA"] / 2;
            else
                theta -= (int)Constants.ConstDict["GHOST_THETA"] / 2;

            //角度取得
            Vector2 dir = new Vector2((float)System.Math.Cos(2 * System.Math.PI * theta / 360), (float)System.Math.Sin(2 * System.Math.PI * theta / 360));

            // For example, with GHOST_LENGTH 200 and theta 0, the ghost reappears 200 px directly
            // to the right of the player.
            dir *= Constants.ConstDict["GHOST_LENGTH"];

            return TokenManager.Player.Pos + dir;
        }
    }
}
