/*
 * Moves the camera, whose Pos is the view centre clamped to keep the view within the map. It
 * either follows the player each frame or travels at a fixed speed toward a target set by an
 * event. SetTargetPos switches to travel. Once the target is within one step, Rootine snaps to it,
 * returns to following and signals the waiting event queue through EventManager.GoSign. Lock and
 * Unlock pause and resume following only, and ResetEventOrder drops any pending target and queue.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GALVOTEC.Token
{
    /// <summary>
    /// カメラクラスです。
    /// </summary>
    class Camera : Token
    {
        /// <summary>
        /// カメラをプレイヤに常に追従する/しないのフラグです。
        /// </summary>
        private bool LockFlag;

        /// <summary>
        /// When true, Rootine follows the player; SetTargetPos clears it and arriving at the target
        /// sets it again.
        /// </summary>
        private bool TracePlayerMode;

        /// <summary>
        /// 今イベント動作の最中かを示します。
        /// </summary>
        private EventQueue Queue;

        /// <summary>
        /// イベントの時、向かうべき座標です。
        /// </summary>
        private Vector2 TargetPos;

        /// <summary>
        /// イベントの時、移動するスピードです。
        /// </summary>
        private float Speed;

        /// <summary>
        /// 中心位置修正前のカメラの位置を表します。
        /// </summary>
        public Vector2 Drawbase
        {
            get
            {
                // This is the corner of the view with the smallest X and Y: Pos minus half the
                // screen size.
                return Pos - new Vector2(Constants.ConstDict["SCREEN_WIDTH"] / 2,
                                         Constants.ConstDict["SCREEN_HEIGHT"] / 2);
            }
        }
        
        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public Camera()
        {
            LockFlag = false;
            TracePlayerMode = true;
            Queue = null;
            // The start position goes through the clamping setter, so MapLoader.MapSize and
            // ConstDict must already be usable when a Camera is built.
            Pos = new Vector2(Constants.ConstDict["SCREEN_WIDTH"] / 2,
                             Constants.ConstDict["SCREEN_HEIGHT"] / 2);
        }

        /// <summary>
        /// 位置を変更します。
        /// MapLoader.MapSizeが存在する場合、マップ外には移動しない様にする事が出来ます。
        /// </summary>
        public override Vector2 Pos
        {
            protected set
            {
                Vector2 newpos = value;

                // On each axis, a map no larger than the screen is centred. Otherwise the centre
                // is kept at least half a screen from each map edge. For example, with screen
                // width 640 and map width 2000, X is held between 320 and 1680.
                if (MapLoader.MapSize.X <= Constants.ConstDict["SCREEN_WIDTH"])
                {
                    newpos.X = MapLoader.MapSize.X / 2;
                }
                else if (value.X > MapLoader.MapSize.X - Constants.ConstDict["SCREEN_WIDTH"] / 2)
                {
                    newpos.X = MapLoader.MapSize.X - Constants.ConstDict["SCREEN_WIDTH"] / 2;
                }
                else if (value.X < Constants.ConstDict["SCREEN_WIDTH"] / 2)
                {
                    newpos.X = Constants.ConstDict["SCREEN_WIDTH"] / 2;
                }

                if (MapLoader.MapSize.Y <= Constants.ConstDict["SCREEN_HEIGHT"])
                {
                    newpos.Y = MapLoader.MapSize.Y / 2;
                }
                else if (value.Y > MapLoader.MapSize.Y - Constants.ConstDict["SCREEN_HEIGHT"] / 2)
                {
                    newpos.Y = MapLoader.MapSize.Y - Constants.ConstDict["SCREEN_HEIGHT"] / 2;
                }
                else if (value.Y < Constants.ConstDict["SCREEN_HEIGHT"] / 2)
                {
                    newpos.Y = Constants.ConstDict["SCREEN_HEIGHT"] / 2;
                }

                base.Pos = newpos;
            }
        }

        /// <summary>
        /// trace時、非traceモード時それぞれのルーチンを行います。
        /// traceモード時、プレイヤと重なるルーチンです。
        /// 非traceモード時、指定した位置に移動します。
        /// しかし、フレームレートに応じて振動もしくは移動する座標が切り替わる為、
        /// 切り替わった時に小さな振動が発生する可能性があります。
        /// </summary>
        public override void Rootine()
        {
            if (TracePlayerMode)
            {
                if (LockFlag)
                {
                    return;
                }

                if (TokenManager.Player != null)
                {
                    // The player's coordinates are truncated to integers, and the view centre is
                    // offset by minus a quarter screen height in Y.
                    Pos = new Vector2((int)TokenManager.Player.Pos.X,
                                      (int)TokenManager.Player.Pos.Y - Constants.ConstDict["SCREEN_HEIGHT"] / 4);
                }
                else
                {
                    Pos = new Vector2(Constants.ConstDict["SCREEN_WIDTH"] / 2,
                                      Constants.ConstDict["SCREEN_HEIGHT"] / 2);
                }

                return;
            }

            // A remaining distance below Speed snaps to TargetPos. Because TargetPos was clamped
            // like Pos, this point is always one the camera can reach.
            if ((Pos - TargetPos).Length() < Speed)
            {
                Pos = TargetPos;

                Speed = 0;

                TracePlayerMode = true;

                if (Queue != null)
                {
                    // The queue is cleared right after GoSign, so each target signals its event
                    // only once.
                    EventManager.GoSign(Queue.ID);

                    Queue = null;
                }
                return;
            }

            Vector2 vel = TargetPos - Pos;
            // Each frame moves Speed units straight toward the target, through the clamping
            // setter. For example, 50 units at speed 12 takes four steps to 2 units away, then
            // snaps on the fifth frame.
            vel.Normalize();

            Pos += vel * Speed;
        }

        /// <summary>
        /// プレイヤに重なる動作を非アクティブ化します。
        /// </summary>
        public void Lock()
        {
            LockFlag = true;
        }

        /// <summary>
        /// プレイヤに重なる動作をアクティブ化します。
        /// </summary>
        public void Unlock()
        {
            LockFlag = false;
        }

        /// <summary>
        /// 指定した位置に指定したスピードで移動する様に設定します。
        /// また、プレイヤに重ねる動作を停止します。
        /// </summary>
        /// <param name="queue">イベントの優先度＆実行中/終了を参照するキュー</param>
        /// <param name="target">指定位置座標</param>
        /// <param name="speed">スピード</param>
        public void SetTargetPos(EventQueue queue, Vector2 target, float speed)
        {
            // The queue may be null, in which case arriving at the target signals no event.
            Queue = queue;
            // The target goes through the same clamp as Pos, so a target beyond a map edge is
            // reached where the camera stops.
            Vector2 current = Pos;
            Pos = target;
            TargetPos = Pos;
            Pos = current;
            Speed = speed;
            TracePlayerMode = false;
        }

        /// <summary>
        /// カメラを初期状態に戻します。
        /// </summary>
        public void ResetEventOrder()
        {
            Unlock();
            Queue = null;
            // TargetPos is set to the current position and Speed to 0, so a stale target is not
            // resumed, and following takes over on the next Rootine.
            TargetPos = Pos;
            Speed = 0;
            TracePlayerMode = true;
        }
    }
}
