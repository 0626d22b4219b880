/*
 * A static, destructible environment part that fires mines in bursts. One timer drives the cycle
 * and restarts itself from inside its own alarm. Each alarm raises sleepCounter: the first six
 * alarms each launch a mine 35 ticks apart, and the seventh resets the counter and waits 90 ticks
 * before the next burst. Each mine gets its own fuse timer. Reaching zero health stops the spawn
 * timer.
 */
using MeanMachines.Objects.Player;
using MeanMachines.Scenes;
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects.Environment
{
    public class MineSpitter : HealthPart
    {
        Timer spawnTimer;
        int sleepCounter;

        public MineSpitter(Battle scene, Vector2 position)
            : base(scene, position, OwnerIndex.None)
        {
            DepthValue = Battle.Lava.Overlay.DepthValue + 25;
            Health = 7;
            Sprite = SpriteLibrary.Get("Environment/MineSpitter" + 4);
            Body.CollisionCategories = GetCollisionCategory(OwnerIndex.None);
            Body.CollidesWith = FarseerPhysics.Dynamics.Category.All;
            Body.BodyType = FarseerPhysics.Dynamics.BodyType.Static;
            CollideOnThrashed = false;
            spawnTimer = new Timer(this);
            spawnTimer.Alarm += s =>
            {
                // The counter reaches 1 through 6 on spawning alarms, so each burst holds six
                // mines.
                sleepCounter++;
                if (sleepCounter < 7)
                {
                    var mine = new Mine(Battle, HelpFunctions.GetPosition(Position, Angle, 60), OwnerIndex.None);
                    // With no damping, the single impulse along the spitter's angle is not slowed
                    // over time, and the mine also ignores outside forces.
                    mine.Body.LinearDamping = 0;
                    mine.Body.ApplyLinearImpulse(HelpFunctions.SpeedVector(1, Angle));
                    mine.AffectedByForces = false;
                    var timer = new Timer(mine);
                    timer.Alarm += t =>
                        {
                            mine.Explode();
                        };
                    // The fuse is 6.5 seconds worth of frames at the engine frame rate, so a mine
                    // that hits nothing still explodes.
                    timer.Start((int)(Engine.FrameRate * 6.5f));
                    spawnTimer.Start(35);
                }
                else
                {
                    sleepCounter = 0;
                    spawnTimer.Start(90);
                }
            };
            // A one-tick delay starts the first burst almost at once.
            spawnTimer.Start(1);
        }

        protected override void OnZeroHealth()
        {
            // Stopping the timer here keeps a destroyed spitter from spawning more mines.
            spawnTimer.Stop();
            base.OnZeroHealth();
        }
    }
}
