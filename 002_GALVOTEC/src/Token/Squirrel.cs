/*
 * Runs one squirrel that pops out of one of several holes registered through AddAppearPos. It
 * cycles Interval → Appear → Throw → PostThrow → Disappear → Interval, throwing a Nut toward the
 * player each time. It can only be damaged, and only deals contact damage, from the end of APPEAR
 * until the end of POSTTHROW. Draw renders every hole plus the squirrel at the current hole. Die
 * sets DeadFlag, which stops all further appearances while the holes keep being drawn.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    class Squirrel : Enemy
    {
        // 状態
        private enum SquirrelState
        {
            Appear, // 出現
            Throw, // 投げる
            PostThrow, // 投げた後の処理
            Disappear, // 消える
            Interval // 再出現までの間隔
        }
        // 出現位置のリスト
        List<Vector2> AppearPosList = new List<Vector2>();
        /// <summary>
        /// Index into AppearPosList of the hole the squirrel is currently at; it starts at 0.
        /// </summary>
        int CurrentSuffix;//現在出ているリスの添え字

        /// <summary>
        /// Set by Die; from then on Interval never advances and Draw leaves out the squirrel.
        /// </summary>
        bool DeadFlag;

        /// <summary>
        /// Unlike the other enemies, the state here is a plain field: changing it resets no timer,
        /// and IntervalTimer is managed by hand.
        /// </summary>
        private SquirrelState State          = SquirrelState.Interval;
        private int IntervalTimer;

        // コンストラクタ
        public Squirrel(float x, float y, string id)
        {
            // 初期化
            Pos            = new Vector2(x, y);
            Turn(true);
            ID              = id;
            Size           = new Vector2(48, 50);
            MaxLife        = (int)Constants.ConstDict["SQUIRREL_LIFE"];
            CurrentLife    = MaxLife;
            TouchDamage    = 0;
            IsDefeatable   = false;
            Texture        = ImgManager.Texture[ImgName.enemy_squirrel];
            AnimeCont      = AnimeLibrary.ContainerList["enemy_squirrel"];
            SetAnime("STAY", -1);
            // Starts at 40% of the interval in frames, so the first appearance comes sooner. For
            // example, 5000 ms at 60 FPS starts at 120 of about 300 frames, leaving roughly 180.
            IntervalTimer  = (int)(Constants.ConstDict["SQUIRREL_INTERVAL"] / 1000  * Constants.ConstDict["FPS"] * 0.4);
            TackleResist   = false;
            Depth = 0.68f;
        }

        // 更新処理
        public override void Rootine()
        {
            // アクターの更新処理
            base.Rootine();

            switch (State)
            {
            case SquirrelState.Appear:
                Appear();
                break;
            case SquirrelState.Throw:
                Throw();
                break;
            case SquirrelState.PostThrow:
                PostThrow();
                break;
            case SquirrelState.Disappear:
                Disappear();
                break;
            case SquirrelState.Interval:
                Interval();
                break;
            }
        }

        // 出現
        private void Appear()
        {
            // When APPEAR finishes the squirrel becomes dangerous and defeatable.
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                State = SquirrelState.Throw;
                SetAnime("THROW", 1);
                TouchDamage = (int)Constants.ConstDict["SQUIRREL_TOUCH_DAMAGE"];
                IsDefeatable = true;
            }
        }

        // 投げる
        private void Throw()
        {
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                State = SquirrelState.PostThrow;
                SetAnime("POSTTHROW", 1);
                int dir = IsFacingRight ? 1 : -1;
                // The nut starts at the squirrel's position, with NUT_SPEED_X signed by facing and
                // NUT_SPEED_Y unchanged.
                TokenManager.WeaponList.AddLast(new Nut(
                    Pos, new Vector2( Constants.ConstDict["NUT_SPEED_X"] * dir, Constants.ConstDict["NUT_SPEED_Y"]),
                    IsFacingRight,(int)Constants.ConstDict["NUT_POWER"]));
                SoundManager.PlaySE("enemy_squirrel_throw");
            }
        }

        // 投げた後
        private void PostThrow()
        {
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                // Once POSTTHROW ends, contact damage and defeatability are switched off again for
                // the disappear phase and the wait.
                State = SquirrelState.Disappear;
                SetAnime("DISAPPEAR", 1);
                TouchDamage = 0;
                IsDefeatable = false;
            }
        }

        // 消える
        private void Disappear()
        {
            if (CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum) == -1)
            {
                State = SquirrelState.Interval;
                SetAnime("STAY", -1);
            }
        }

        // 次回出現までの処理
        private void Interval()
        {
            // IntervalTimer/FPS·1000 converts frames to milliseconds. At least one hole must have
            // been added by then: with an empty list, Random.Next(0) returns 0 and indexing the
            // list throws.
            if (!DeadFlag)
            {
                // 次回出現までが終わった
                if ((IntervalTimer / Constants.ConstDict["FPS"] * 1000) > Constants.ConstDict["SQUIRREL_INTERVAL"])
                {
                    State = SquirrelState.Appear;
                    SetAnime("APPEAR", 1);
                    IntervalTimer  = 0;
                    // Each time the interval ends, the squirrel moves to a newly chosen hole and
                    // turns toward the player; a true facing means the player has the larger X.
                    CurrentSuffix = CalcAppearPosSuffix();
                    Pos = AppearPosList[CurrentSuffix];
                    Turn(CalcAppearDirection());
                }
                else
                {
                    IntervalTimer++;
                }
            }
        }

        // 出現する出現位置の添え字の取得
        private int CalcAppearPosSuffix()
        {
            // Shortlists holes more than 200 px from the player horizontally and lower than the
            // player (greater Y). For example, with the player at (500, 300), a hole at (800, 400)
            // qualifies but one at (600, 400) does not. If none qualify, any hole may be chosen.
            Random rng = new Random();
            // 条件に合う出現位置をリスト化
            List<int> shortlist = new List<int>();
            for (int i = 0; i < AppearPosList.Count; i++)
            {
                // プレイヤーから横に遠く、それでいて下にある
                if ((Math.Abs((AppearPosList[i] - TokenManager.Player.Pos).X) > 200) && ((AppearPosList[i] - TokenManager.Player.Pos).Y > 0))
                {
                    shortlist.Add(i);
                }
            }

            // 出現位置が無かったら全てから選ぶ
            if (shortlist.Count == 0)
            {
                return rng.Next(AppearPosList.Count);
            }
            else
            {
                return shortlist[rng.Next(shortlist.Count)];
            }
        }

        // 出現するときに何方向を向くか
        private bool CalcAppearDirection()
        {
            // 主人公が右側にいたら右を向く
            return (TokenManager.Player.Pos - Pos).X > 0;
        }

        // 描画処理
        public override void Draw(SpriteBatch in_batch)
        {
            // Reimplements drawing so one sprite sheet can draw every hole and the squirrel, using
            // shared color, rotation and source-frame rules.
            SpriteEffects effect = SpriteEffects.None;
            Vector2 drawbase = TokenManager.Camera.Drawbase;
            float rot = (float)(Angle / 180 * Math.PI);
            var color = Color.White;
            if (HasFadeOrder)
            {
                // Alpha scales with FadePassedFrame/FadeWaitFrame, rising for a fade-in and
                // falling otherwise. The invincibility alpha below overrides it.
                if (IsFadeIn) color.A = (byte)(255f * FadePassedFrame / FadeWaitFrame);   // 徐々に不透明
                else color.A = (byte)(255f - 255f * FadePassedFrame / FadeWaitFrame);       // 徐々に透明
            }
            if (InvincibleTime > 0) color.A = 150;               // 点滅

            int suffix = CurrentAnime.CalcFrameNum(ElapsedFrame, LoopNum);
            // A finished one-shot animation is drawn on its last frame instead of the -1 marker,
            // and any pending animation order is reset.
            if (suffix == -1)
            {
                if (HasAnimeOrder) ResetAnimeOrder();
                suffix = CurrentAnime.LastFrame;
            }
            // If the sheet has mirrored rows (RowNum not -1), left-facing frames sit RowNum·ColNum
            // cells later; otherwise the frame is flipped. For example, with ColNum 4 and RowNum
            // 2, frame 3 becomes 11, which is column 3 of row 2.
            if (!IsFacingRight)//左に行くとき
            {
                // 横反転
                if (AnimeCont.RowNum != -1)
                {
                    suffix += AnimeCont.RowNum * AnimeCont.ColNum;
                }
                else
                {
                    effect = SpriteEffects.FlipHorizontally;
                }
            }
            Rectangle rect = new Rectangle(suffix % AnimeCont.ColNum * AnimeCont.Width, suffix / AnimeCont.ColNum * AnimeCont.Height, AnimeCont.Width, AnimeCont.Height);

            // Frame 0 of the sheet is used as the hole image at every position.
            Rectangle beginRect = new Rectangle(0, 0, AnimeCont.Width, AnimeCont.Height);
            for (var i = 0; i < AppearPosList.Count; i++)
            {

                // カメラ分ずらして描画
                Vector2 drawpos = AppearPosList[i] - drawbase;
                // Positions are truncated to whole pixels before drawing.
                drawpos = new Vector2((int)drawpos.X, (int)drawpos.Y);
                // Holes use layer depth 0.69 while the squirrel uses its own Depth of 0.68, so the
                // two sit on different layers.
                in_batch.Draw(Texture, drawpos, beginRect, color, rot, -TexturePos, 1, effect, 0.69f);//穴位置
                if (i == CurrentSuffix&&!DeadFlag)//出ているリスの場合&&すでにHPが0にない
                    in_batch.Draw(Texture, drawpos, rect, color, rot, -TexturePos, 1, effect, Depth);//リスの出現
                    

            }
        }

        // turnの上書き
        public override void Turn(bool right)
        {
            // 親クラスの処理
            base.Turn(right);

            if (right)
                TexturePos = new Vector2(-48, -82);
            else
                TexturePos = new Vector2(-52, -82);
        }

        // 死亡処理
        public override void Die()
        {
            // 親クラスの処理
            base.Die();

            // 死んだことにならないようにする
            IsDead = false;
            // HPを復活させる(ゾンビになって復活するため)
            CurrentLife = MaxLife;

            // 接触ダメージをなくす
            TouchDamage = 0;

            // The same keep-alive pattern as the other enemies: the squirrel stays in the token
            // list with full life, no damage and no defeatability.
            IsDefeatable = false;
            V = new Vector2(0, 0);

            DeadFlag = true;

            // Forcing Interval together with DeadFlag parks the squirrel for good, because
            // Interval does nothing once the flag is set.
            State = SquirrelState.Interval;

            // 効果音を出す
            SoundManager.PlaySE("enemy_squirrel_cry");
        }


        // 出現位置の追加
        public void AddAppearPos(float x, float y)
        {
            // Holes must be registered through this method after construction; the constructor
            // adds none.
            AppearPosList.Add(new Vector2(x, y));
        }
    }
}
