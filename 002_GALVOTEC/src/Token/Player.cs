using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GALVOTEC.Token
{
    class Player : Actor
    {
        public PlayerState State { get; private set; }
        public bool IsAttacking { get; private set; }
        public LinkedList<Enemy> AttackEnemyList = new LinkedList<Enemy>();
        public bool IsTackling { get; private set; }
        public bool IsWaitingForReturnOfRocketPunch { get; private set; }
        public bool IsCharging { get; private set; }
        public bool IsChargeCompleted { get; private set; }
        public Player(float x, float y) { }
        public void SetState(PlayerState state) { }
        public void ReturnOfRocketPunch() { }
        public void CreateChargeEffect() { }
        public void CheckPlateExist() { }
        public void ReleaseGrab() { }
        public void PrepareFall() { }
        public void FallHole() { }
        public void PrepareFloorChange() { }
        public void SetPosByEventScript(float x, float y) { }
        public void JumpByEvent() { }
        public void JumpByEvent(Vector2 v) { }
        public void Revive() { }
    }
}
