/*
 * Places a static, unowned environment part with four health and hangs a turret gun on it through
 * a revolute joint, 52 units to the right. Whenever the base's angle changes, the joint limits are
 * recomputed, so the gun can swing about a half turn centred on the base's facing.
 */
using System;
using TALBETRA;
using MeanMachines.Objects.Player;
using MeanMachines.Scenes;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;

namespace MeanMachines.Objects.Environment
{
    public class TurretBase : HealthPart
    {
        private TurretGun turret;

        public TurretBase(Battle scene, Vector2 position) : base(scene, position, OwnerIndex.None)
        {
            DepthValue = Battle.Lava.Overlay.DepthValue + 25;

            Health = 4;

            Sprite = SpriteLibrary.Get("Environment/Turret" + 4);

            Body.CollisionCategories = GetCollisionCategory(OwnerIndex.None);
            Body.CollidesWith = Category.All;
            Body.BodyType = FarseerPhysics.Dynamics.BodyType.Static;

            turret = new TurretGun(Battle, Position + new Vector2(52, 0));
            turret.DepthValue = DepthValue - 1;
            turret.AttachBodyRevolute(this);

            ReAimTurret();

            CollideOnThrashed = false;
        }

        protected override void OnAngleChanged()
        {
            ReAimTurret();
            base.OnAngleChanged();
        }

        private void ReAimTurret()
        {
            // Limits only make sense on an existing joint, so nothing is set until the gun exists
            // and is jointed.
            if (turret != null && turret.IsJointed)
            {
                // The range is Angle ± (π/2 + 0.1). At angle 0 this lets the gun turn from about
                // −1.67 to 1.67 radians.
                turret.LowerLimit = Angle - (float)(Math.PI / 2) - 0.1f;
                turret.UpperLimit = Angle + (float)(Math.PI / 2) + 0.1f;
            }
        }


    }
}
