/*
 * Base class for all enemies, adding contact damage, defeatability, wall pass-through, tackle
 * resistance and resurrection flags to Actor. Its Rootine runs Actor's update and then calls Die
 * whenever CurrentLife is exactly 0. For that reason, subclasses that play a death sequence refill
 * CurrentLife in their Die override. ResurrectionDie and Resurrection form a pair: the first
 * disables the enemy and hands it to a Resurrection particle, and the second restores it.
 */
using Microsoft.Xna.Framework;

using GALVOTEC.Resource;

namespace GALVOTEC.Token
{
    // 敵を表すクラス
    class Enemy : Actor
    {
        // 倒せるパフォーマンスになるまで無敵か否かのフラグ
        private bool mIsDefeatable;
        /// <summary>
        /// Set to true by the constructor. Subclasses switch it off during phases where they must
        /// not be beaten.
        /// </summary>
        public bool IsDefeatable
        {
            get { return mIsDefeatable; }
            protected set { mIsDefeatable = value; }
        }

        // 接触ダメージ
        private int mTouchDamage;
        public int TouchDamage
        {
            get { return mTouchDamage; }
            protected set { mTouchDamage = value; }
        }

        // スルーフラグ
        private bool mThroughWall;
        public bool ThroughWall
        {
            get { return mThroughWall; }
            protected set { mThroughWall = value; }
        }

        // 体当たりにより攻撃されたか否か
        private bool mTackleResist = true;
        /// <summary>
        /// Defaults to true through the field initializer; enemies such as the cage and the
        /// squirrel set it to false.
        /// </summary>
        public bool TackleResist
        {
            get { return mTackleResist; }
            protected set { mTackleResist = value;}
        }

        //復活中のパーティクル
        Particle ResurrectionParticle;

        /// <summary>
        /// 復活が可能なキャラかのフラグ
        /// </summary>
        private bool mIsResurrectionable;

        public bool IsResurrectionable
        {
            get { return mIsResurrectionable; }
            protected set { mIsResurrectionable = value; }
        }

        // コンストラクタ
        public Enemy()
        {
            // 初期化
            V = new Vector2(0, 0);
            // Enemies start defeatable and stopped by walls; subclasses override these in their
            // own constructors.
            IsDefeatable = true;
            ThroughWall = false;
        }

        // 更新処理
        public override void Rootine()
        {
            // 親クラスの処理を行う
            base.Rootine();

            // HPが0で死ぬ
            if (CurrentLife == 0) Die();
        }

        // ガイコツが骨を飛ばす
        protected void RunBoneEffect()
        {
            // 効果音を鳴らす
            SoundManager.PlaySE("effect_skeleton_die");

            // パーティクルを放出する
            TokenManager.ParticleList.AddLast(new Particle(Pos.X, (int)(Pos.Y - Size.Y * 0.7),
                                             2, -6, 5, 25, 25, 0.29f, ImgName.effect_bone, "",
                                             "effect_bone", "PATTERN1", 1, true));
            // All three bones start at the same point, 0.7·Size.Y above Pos; only the numeric
            // arguments after the position and the pattern name differ.
            TokenManager.ParticleList.AddLast(new Particle(Pos.X, (int)(Pos.Y - Size.Y * 0.7),
                                             -2, -7, -5, 25, 25, 0.29f, ImgName.effect_bone, "",
                                             "effect_bone", "PATTERN2", 1, true));
            TokenManager.ParticleList.AddLast(new Particle(Pos.X, (int)(Pos.Y - Size.Y * 0.7),
                                             -3, -5, -5, 25, 25, 0.29f, ImgName.effect_bone, "",
                                             "effect_bone", "PATTERN3", 1, true));
        }

        /// <summary>
        /// Undoes ResurrectionDie: it drops the particle reference, restarts the looping STAY
        /// animation, allows defeat again and resumes Rootine processing.
        /// </summary>
        public virtual void Resurrection()
        {
            ResurrectionParticle=null;
            SetAnime("STAY", -1);//出現アニメの再生
            IsDefeatable = true;//倒せるようにする
            SkipRootine = false;//死んでる間の処理をスキップするのをやめる
            SoundManager.PlaySE("effect_skeleton_die");
        }

        /// <summary>
        /// 復活中の共通処理
        /// </summary>
        protected void ResurrectionDie()
        {
            // 速度を0にする
            V = new Vector2(0, 0);

            // 生存フラグをオンにする
            IsDead = false;

            // ライフをMaxにする
            CurrentLife = MaxLife;

            // 接触ダメージ判定を無効にする
            TouchDamage = 0;

            // Together with TouchDamage 0 and IsDefeatable false below, this leaves the enemy
            // harmless and unbeatable until Resurrection is called.
            Texture = null;

            IsDefeatable = false;

            //復活処理
            ResurrectionParticle = new Resurrection(Pos.X,Pos.Y,IsFacingRight,this);
            // The particle is given this enemy along with its position and facing, and is added to
            // the shared particle list.
            TokenManager.ParticleList.AddLast(ResurrectionParticle);//敵の復活
            //当たり判定などをスルー
            SkipRootine = true;
            // 効果音を鳴らす
            SoundManager.PlaySE("effect_skeleton_die");
        }
    }
}
