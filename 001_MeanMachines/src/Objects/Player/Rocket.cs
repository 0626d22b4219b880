/*
 * Models a rocket as an owned, gravity-free health part that keeps thrusting along its facing and
 * turns under left-stick steering, with damping on its spin. It ends by phasing: the first call to
 * Phase spawns the player's core in a clear spot near the rocket, turns off collisions and starts
 * a fade. The fade ends in Destroy, which stops the thruster cue. Phasing is triggered by losing
 * all health, by rising near the top of the view, or by pressing Eject while clear of the view's
 * bottom edge.
 */
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using MeanMachines.Scenes;
using MeanMachines.Objects.Environment;
using Microsoft.Xna.Framework.Audio;
using TALBETRA;

namespace MeanMachines.Objects.Player
{
    public class Rocket : HealthPart
    {

        #region Fields

        private TALBETRA.SpriteObject<Inputs> thrusterFlame;

        private Cue thrusterSound;

        #endregion

        #region Constructors

        public Rocket(Battle scene, Vector2 position, OwnerIndex index) : base(scene, position,index)
        {
            // An unowned rocket uses the Blanc robot's sprite; otherwise the owner's robot chooses
            // it.
            Sprite = SpriteLibrary.Get("Player/Rocket" + (int)(Index == OwnerIndex.None ? Robots.Blanc : GameEngine.GetPlayer(Index.ToPlayerIndex()).RobotIndex));
            Body.CollisionCategories = GetCollisionCategory(Index);

            DepthValue = Battle.Lava.Overlay.DepthValue + 10;

            thrusterFlame = new SpriteObject<Inputs>(Battle, Position + new Vector2(0, 80));
            thrusterFlame.Sprite = SpriteLibrary.Get("Player/ThrusterFlame");
            thrusterFlame.FrameSpeed = (0.15f / Engine.FrameRate) * 60;
            thrusterFlame.DepthValue = DepthValue + 1;
            thrusterFlame.Scale *= 1.5f;
            Attach(this.thrusterFlame);

            // Solids, misc and unowned objects are excluded, so the rocket passes through them.
            Body.CollidesWith = Category.All & ~SOLIDS & ~MISC & ~NO_OWNER;
            Body.IgnoreGravity = true;

            // Tenfold mass and inertia make impacts, thrust and torque move it less.
            Body.Inertia *= 10f;
            Body.Mass *= 10f;

            thrusterFlame.Alpha = Alpha;

            Health = 20;

            thrusterSound = AudioPlayer.PlaySound("Thruster",this);
            thrusterSound.SetVariable("Force", 0.9f); 
        }

        #endregion

        #region Fading

        private bool fadeAway;

        public void Phase()
        {
            // The flag makes Phase run once. Later calls from zero health or UpdateEnd do nothing.
            if (!fadeAway)
            {
                fadeAway = true;
                AudioPlayer.PlaySound("RocketPhase", this);
                var coreSprite = SpriteLibrary.Get("Player/Core");
                Rectangle coreRect = new Rectangle((int)Position.X - coreSprite.FrameWidth / 2, (int)Position.Y - 45, coreSprite.FrameWidth, coreSprite.FrameHeight);
                // The core's rectangle starts centred on the rocket, 45 units above its position.
                // It is pushed right 5 units at a time until it is out of vertical ground, then up
                // 5 units at a time until no horizontal ground and no intact health part other
                // than a rocket or shield overlaps it.
                while(Battle.CollisionRectangle(coreRect,typeof(VerticalGround)) != null)
                {
                    coreRect.X += 5;
                }
                while(Battle.CollisionRectangle(coreRect, typeof(HorizontalGround)) != null || 
                    Battle.CollisionRectangle(coreRect, typeof(HealthPart), x => !((HealthPart)x).IsThrash && !(x is Rocket) && !(x is Shield)) != null)
                {
                    coreRect.Y -= 5;
                }

  
                // Adding the sprite origin turns the rectangle's top-left corner into the core's
                // position.
                var core = new Core(Battle, new Vector2(coreRect.X,coreRect.Y) + coreSprite.GetOrigin(Microsoft.Xna.Framework.Graphics.SpriteEffects.None), Index);
                AudioPlayer.PlaySound("Threat" + (int)(Index == OwnerIndex.None ? Robots.Blanc : GameEngine.GetPlayer(Index.ToPlayerIndex()).RobotIndex), core);
                Body.CollidesWith = Category.None;
                FrameIndex = 1;
            }
        }

        /// <summary>
        /// Runs on destroy.
        /// </summary>
        protected override void OnDestroyed()
        {
            // AsAuthored lets the looping cue end through its authored release instead of cutting
            // off.
            thrusterSound.Stop(AudioStopOptions.AsAuthored);
            base.OnDestroyed();
        }

        

        /// <summary>
        /// Zero health does not destroy the rocket directly; phasing does so once the fade ends.
        /// </summary>
        protected override void OnZeroHealth()
        {
            Phase();
        }

        #endregion

        #region Updating

        public override void Update(GameTime gameTime)
        {
            // Force is applied only while speed is under 20, along the facing plus π/2.
            if (Body.LinearVelocity.Length() < 20f)
            {
                Body.ApplyForce(HelpFunctions.SpeedVector(20, Angle + (float)(Math.PI / 2)));
            }

            var rot = 0f;
            if (Index != OwnerIndex.None)
            {
                rot = -Input.GetVector(VectorInputs.ThumbstickLeft, Index.ToPlayerIndex()).X;
            }

            // The facing plus π/2 is wrapped into 0..2π, π/2 is taken back off, and the stick
            // offset divided by 1.5 is subtracted. Torque is 50 times that value less half the
            // angular velocity. For example, at angle 0, at rest, with stick X = −1 (rot = 1), the
            // torque is (0 − 0.667) × 50 ≈ −33.
            var desiredAngle = (HelpFunctions.ToZeroToTwoPiFormat(Angle+(float)(Math.PI/2))-(float)(Math.PI/2)-(rot/1.5f));
            Body.ApplyTorque(((desiredAngle - (Body.AngularVelocity / 2)) * 50));
            
            base.Update(gameTime);
        }

        /// <summary>
        /// Ends updating
        /// </summary>
        /// <param name="gameTime"></param>
        public override void UpdateEnd(GameTime gameTime)
        {
            // Phase triggers when the rocket comes within 400 units of the view's top, or on Eject
            // when the rocket is owned and its bottom is more than 25 units above the view's
            // bottom.
            if (Position.Y - Battle.View.Area.Top < 400f || (Index != OwnerIndex.None && Input.Get(Inputs.Eject, InputState.Pressed, Index.ToPlayerIndex()) && BoundingBox.Bottom < Battle.View.Area.Bottom - 25))
            {
                Phase();
            }

            if (fadeAway)
            {
                // Alpha drops 0.03 per frame, so a fade from 1 lasts about 34 frames. Meanwhile
                // red and green rise from 0 as (1 − Alpha) × 2, reaching full at Alpha 0.5.
                Blending = new Color((1f-Alpha)*2f,(1f - Alpha) * 2f,0f);
                Alpha -= 0.03f;
                thrusterFlame.Alpha = Alpha;
                if (Alpha <= 0)
                {
                    Destroy();
                }
            }

            base.UpdateEnd(gameTime);
        }

        #endregion
    }
}
