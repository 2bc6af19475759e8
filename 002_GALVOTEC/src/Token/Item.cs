/*
 * Defines pickups that the player collects in two steps: Get marks the pickup as taken, and
 * RunEffect applies its result, plays a sound and removes it through Die. Key, MaxUp and Parts
 * only rename or skip their ID and queue an EventManager event in Get, and they leave the result
 * to RunEffect. Heal and BreakableBlock call RunEffect straight from Get. Collected pickups record
 * progress in Flags.FlagDict, which MapControler reads to draw keys and body parts. BreakableBlock
 * has no gravity or solidity of its own; it registers four collision plates and kills them when
 * broken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    //トークンマネージャで一枚の板から生成
    //インスタンスはトークンリストから入手
    class Item : Obstacle
    {
        /// <summary>
        /// Depth 0.65 is the default layer for every pickup here; BreakableBlock overrides it with
        /// 0.3.
        /// </summary>
        public Item()
        {
            this.Depth = 0.65f;
        }

        //ここでやるのはゲッターのみ
        //死んでる部分の判定　こっから先の処理は落ちてから行う
        //アイテムがだんだん増えたらなんかライン切れるかもしれないからメソッド化
        public virtual void Get()
        {
            
        }

        /// <summary>
        /// Base hook for the pickup's result; each override here calls it last, after Die.
        /// </summary>
        public virtual void RunEffect()
        {
            
        }
    }

    //カギ描画用と実行用　分ける
    class Key : Item
    {
        /// <summary>
        /// The id doubles as the flag name in FlagDict, and its prefix also picks the idle
        /// animation.
        /// </summary>
        public Key(float x, float y, string id)
        {
            this.Pos = new Vector2(x, y);
            this.Size = new Vector2(32, 48);
            this.Texture = ImgManager.Texture[ImgName.item_key];
            this.TexturePos = new Vector2(-30, -54);
            this.ID = id;
            this.IsUnderGravity = true;
            this.IsSolid = true;
            this.AnimeCont = AnimeLibrary.ContainerList["item_key"];
            // An id starting with KEYB plays STAY_B; an id with none of the four prefixes gets no
            // animation set here.
            if (id.StartsWith("KEYA")) { this.SetAnime("STAY_A", -1); }
            else if (id.StartsWith("KEYB")) { this.SetAnime("STAY_B", -1); }
            else if (id.StartsWith("KEYC")) { this.SetAnime("STAY_C", -1); }
            else if (id.StartsWith("KEYD")) { this.SetAnime("STAY_D", -1); }
        }
        /// <summary>
        /// Turns gravity off so the key stays where it is, and sets its flag true only if that ID
        /// was already present in FlagDict. It then overwrites ID with TAKENITEM, so the flag is
        /// what keeps the record. MapControler counts these true KEYA to KEYD flags to draw the key
        /// rows.
        /// </summary>
        public override void Get()
        {
            this.IsUnderGravity = false;
            if (Flags.FlagDict.ContainsKey(ID)) { Flags.FlagDict[ID] = true; }
            ID = "TAKENITEM";
            //イベント呼ぶ　アイテムとかこれで一元化するんやで
            EventManager.InputQueue("MAXUP");
            base.Get();
        }
        /// <summary>
        /// A key grants nothing beyond the sound and its removal; its lasting result is the flag
        /// set in Get.
        /// </summary>
        public override void RunEffect()
        {
            SoundManager.PlaySE("item_heal");
            this.Die();
            base.RunEffect();
        }
    }

    //あきらかにカギなくてもスルーできるので　通常アイテム
    class MaxUp : Item
    {
        public MaxUp(float x, float y, string id)
        {
            this.Pos = new Vector2(x, y);
            this.Size = new Vector2(32, 96);
            this.Texture = ImgManager.Texture[ImgName.maxup];
            this.TexturePos = new Vector2(-32, -128);
            this.ID = id;
            this.IsUnderGravity = true;
            this.IsSolid = true;
        }
        /// <summary>
        /// Same pickup sequence as Key.Get: gravity off, the flag set if it was preloaded, ID
        /// renamed, and the MAXUP event queued.
        /// </summary>
        public override void Get()
        {
            this.IsUnderGravity = false;
            if (Flags.FlagDict.ContainsKey(ID)) { Flags.FlagDict[ID] = true; }
            ID = "TAKENITEM";
            //イベント呼ぶ　アイテムとかこれで一元化するんやで
            EventManager.InputQueue("MAXUP");
            base.Get();
        }
        public override void RunEffect()
        {
            // Raises the player's maximum life by the MAXUP constant, cast to int.
            TokenManager.Player.MaxLifeUp((int)Constants.ConstDict["MAXUP"]);
            SoundManager.PlaySE("item_heal");
            this.Die();
            base.RunEffect();
        }
    }

    class Parts : Item
    {
        /// <summary>
        /// Part number from 1 to 7; it selects both the texture here and the flag that RunEffect
        /// sets.
        /// </summary>
        int Num;
        public Parts(float x, float y, int num)
        {
            this.Pos = new Vector2(x, y);
            this.Size = new Vector2(36, 78);
            this.Num = num;
            this.TexturePos = new Vector2(-32, -128);
            // A value outside 1 to 7 matches no case, so this constructor assigns no texture.
            switch (Num)
            {
                case 1:
                    this.Texture = ImgManager.Texture[ImgName.rightfoot];
                    break;
                case 2:
                    this.Texture = ImgManager.Texture[ImgName.leftfoot];
                    break;
                case 3:
                    this.Texture = ImgManager.Texture[ImgName.item_lefthand];
                    break;
                case 4:
                    this.Texture = ImgManager.Texture[ImgName.item_body];
                    break;
                case 5:
                    this.Texture = ImgManager.Texture[ImgName.item_water];
                    break;
                case 6:
                    this.Texture = ImgManager.Texture[ImgName.item_rocket];
                    break;
                case 7:
                    this.Texture = ImgManager.Texture[ImgName.item_head];
                    // The head image uses its own origin offset instead of the shared (-32,-128).
                    this.TexturePos = new Vector2(-37, -106);
                    break;
            }
            
            this.IsUnderGravity = true;
            this.IsSolid = true;
        }
        /// <summary>
        /// Unlike Key and MaxUp, this touches no ID flag; the part's flag comes from Num in
        /// RunEffect, and the event queued is PARTS.
        /// </summary>
        public override void Get()
        {
            this.IsUnderGravity = false;
            ID = "TAKENITEM";
            EventManager.InputQueue("PARTS");
            base.Get();
        }
        public override void RunEffect()
        {
            // Each Num sets one fixed part flag. MapControler.Draw reads RIGHTFOOT, LEFTFOOT,
            // LEFTHAND, BODY, ROCKETPUNCH and DIVERSUITS to show the collected parts.
            switch (Num)
            {
                case 1:
                    Flags.FlagDict["RIGHTFOOT"] = true;
                    break;
                case 2:
                    Flags.FlagDict["LEFTFOOT"] = true;
                    break;
                case 3:
                    Flags.FlagDict["LEFTHAND"] = true;
                    break;
                case 4:
                    Flags.FlagDict["BODY"] = true;
                    break;
                case 5:
                    Flags.FlagDict["DIVERSUITS"] = true;
                    break;
                case 6:
                    Flags.FlagDict["ROCKETPUNCH"] = true;
                    break;
                case 7:
                    Flags.FlagDict["HEAD"] = true;
                    // The head case also queues the internal GetHead event and loads the ending
                    // resources, before the shared steps below.
                    TokenManager.Player.SetState(PlayerState.All);
                    //頭だけ見た目が変わるから
                    EventManager.InputInternalQueue("GetHead");
                    ImgManager.LoadEndingResources();
                    break;
            }
            // Every part, an out-of-range Num included, raises max life and sets the player state
            // to All.
            TokenManager.Player.MaxLifeUp((int)Constants.ConstDict["MAXUP"]);
            TokenManager.Player.SetState(PlayerState.All);
            this.Die();
            base.RunEffect();
        }
    }

    class Heal : Item
    {
        public Heal(float x, float y, string id)
        {
            this.Pos = new Vector2(x, y);
            this.Size = new Vector2(32, 40);
            this.Texture = ImgManager.Texture[ImgName.heal];
            this.TexturePos = new Vector2(-16, -45);
            this.ID = id;
            this.IsUnderGravity = true;
            this.IsSolid = true;
        }

        /// <summary>
        /// Heal applies its result at once inside Get, with no queued event. It then sets its flag
        /// if one was preloaded, and it leaves ID unchanged.
        /// </summary>
        public override void Get()
        {
            this.IsUnderGravity = false;
            this.RunEffect();
            if (Flags.FlagDict.ContainsKey(ID)) { Flags.FlagDict[ID] = true; }
            base.Get();
        }

        public override void RunEffect()
        {
            // Heals a percentage of max life. With MaxLife 150 and HEAL_RATIO 30, the amount is
            // 150*30/100 = 45 points, cast to int.
            TokenManager.Player.Heal((int)(TokenManager.Player.MaxLife * Constants.ConstDict["HEAL_RATIO"] / 100.0f));
            SoundManager.PlaySE("item_heal");
            this.Die();
            base.RunEffect();
        }
    }
    //地球くんが片手でつかむやつ　作りがマジでキモイ　一行目がベスト
    class BreakableBlock : Item
    {
        /// <summary>
        /// Head of the chain of four collision plates built in the constructor; RunEffect reaches
        /// the other three through Next.
        /// </summary>
        Plate FirstPlate;
        /// <summary>
        /// Top-left of this block's tile inside the mapchip texture, used by Draw.
        /// </summary>
        Vector2 PosInTexture { get; set; }
        public BreakableBlock(float x, float y, string no)
        {
            this.Pos = new Vector2(x, y);
            this.Size = new Vector2(64, 64);
            this.TexturePos = new Vector2(-32, -64);
            this.IsUnderGravity = false;
            this.IsSolid = false;
            this.Depth = 0.3f;
            // The two characters of no are read in swapped order: the second gives X and the first
            // gives Y, each through MapChip.CharToPos. A no shorter than two characters makes
            // Substring throw.
            this.PosInTexture = new Vector2(MapChip.CharToPos(Convert.ToChar(no.Substring(1, 1))), MapChip.CharToPos(Convert.ToChar(no.Substring(0, 1))));
            // Pos is the bottom centre. The five plots trace the 64x64 square bottom-left,
            // top-left, top-right, bottom-right and back to bottom-left, which closes the outline.
            // The block collides through these plates while IsSolid stays false.
            LinkedList<Plot> plots = new LinkedList<Plot>();
            plots.AddLast(new Plot(new Vector2(x - this.Size.X / 2.0f, y), false));
            plots.AddLast(new Plot(new Vector2(x - this.Size.X / 2.0f, y - this.Size.Y), false));
            plots.AddLast(new Plot(new Vector2(x + this.Size.X / 2.0f, y - this.Size.Y), false));
            plots.AddLast(new Plot(new Vector2(x + this.Size.X / 2.0f, y), false));
            plots.AddLast(new Plot(new Vector2(x - this.Size.X / 2.0f, y), false));
            this.FirstPlate = TokenManager.GeneratePlates(plots);
        }


        /// <summary>
        /// Breaks only while the player is tackling; at any other time the call does nothing.
        /// </summary>
        public override void Get()
        {
            //突進してるときだけだい
            if (TokenManager.Player.IsTackling)
            {
                this.RunEffect();
                base.Get();

                //コンボ処理　ぐばあ　よく分かんねぇから休み取る
                foreach (Item item in TokenManager.ItemList)
                {
                    // Chains the break to any live BreakableBlock in the same column whose Y is
                    // smaller by more than 0 and at most 64, which is the block directly above in
                    // y-down screen space. That block's Get runs the same check, so a whole stack
                    // breaks in one tackle.
                    if (item is BreakableBlock
                        && this.Pos.X == item.Pos.X
                        && (this.Pos - item.Pos).Y <= 64
                        && (this.Pos - item.Pos).Y > 0
                        && item.IsDead == false)
                    {
                        item.Get();
                    }
                }
            }
        }
        public override void RunEffect()
        {
            //それっぽいやつ禁止ｗｗｗｗ
            FirstPlate.Die();
            FirstPlate.Next.Die(); FirstPlate.Next.Next.Die(); FirstPlate.Next.Next.Next.Die();
            FirstPlate = null;
            SoundManager.PlaySE("effect_bb");
            // Spawns the hole effect particle at an offset of (-110,-142) from the block's anchor.
            TokenManager.ParticleList.AddLast(new Particle(Pos.X - 110, Pos.Y - 142, 0, 0, 0.2f,
                ImgName.effect_hole, "BB", "effect_change", "CHANGE", 1, false));
            this.Die();
            base.RunEffect();
        }

        /// <summary>
        /// Draws one SPRITE_SIZE square from the shared mapchip texture at PosInTexture, not from a
        /// texture of its own.
        /// </summary>
        public override void Draw(SpriteBatch in_batch)
        {
            Vector2 drawbase = TokenManager.Camera.Drawbase;
            // Absolute tokens ignore the camera and draw in screen coordinates.
            if (Absolute) { drawbase = new Vector2(0, 0); }
            float rad = (float)(this.Angle / 180.0 * Math.PI);

            Color color = Color.White;
            if (HasFadeOrder)
            {
                // Alpha follows the fade progress. At frame 15 of 30, fading in gives 255*15/30 =
                // 127.5, which the byte cast makes 127; fading out gives 255-127.5, also 127.
                color.A = IsFadeIn ? (byte)(255.0f * FadePassedFrame / FadeWaitFrame) : (byte)(255.0f - 255.0f * FadePassedFrame / FadeWaitFrame);
            }

            // The origin is -TexturePos, which is (32,64) from the tile's top-left, and it is
            // placed at Pos.
            in_batch.Draw(ImgManager.Texture[ImgName.mapchip],
                this.Pos - drawbase,
                new Rectangle((int)PosInTexture.X, (int)PosInTexture.Y,
                (int)Constants.ConstDict["SPRITE_SIZE"], (int)Constants.ConstDict["SPRITE_SIZE"]),
                color,
                rad,
                -this.TexturePos,
                1.0f,
                SpriteEffects.None,
                Depth);
        }
    }
}
