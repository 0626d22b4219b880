using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Talbetra;
using TALBETRA;

namespace MeanMachines.Objects {
    /// <summary>
    /// An explosion which damages and pushes away nearby objects.
    /// </summary>
    public class Explosion : SpriteObject<Inputs> {
        private OwnerIndex index;
        /// <summary>
        /// The index of the Player who caused the explosion.
        /// </summary>
        public OwnerIndex Index {
            get { return index; }
            private set { index = value; }
        }
        private float size;
        /// <summary>
        /// The size of the explosion.
        /// </summary>
        public float Size {
            get {
                return size;
            }
            private set {
                size = value;
                Scale = Vector2.One * Size;
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="battle">The scene where the explosion is located in.</param>
        /// <param name="position">The position of the explosion.</param>
        /// <param name="creator">The index of the Player, who caused the explosion</param>
        /// <param name="size">The size of the explosion</param>
        public Explosion(Scene<Inputs> battle, Vector2 position, OwnerIndex creator, float size)
            : base(battle, position) {
            Sprite = SpriteLibrary.Get("Bullets/Explosion");

            // This scales with frame rate so the animation keeps the same length in time: 0.5
            // frames per update at 60 fps, 1 at 30 fps.
            FrameSpeed = 0.5f / Engine.FrameRate * 60;

            Index = creator;
            Size = size;

            DepthValue = -495;

            // Cores are left out here and damaged in a second pass, after all other parts.
            DamageThose(Scene.GetEntities<HealthPart>().Where(x => !(x is Player.Core)).ToArray());
            DamageThose(Scene.GetEntities<MeanMachines.Objects.Player.Core>().ToArray());


            foreach (PhysicObject<Inputs> po in Scene.GetEntities<PhysicObject<Inputs>>()) {
                if (po.AffectedByForces) {
                    // Force falls by a factor of 4 per radius, where the radius is half the frame
                    // width times the scale. At the centre it is 100 * scale, and at one radius 25
                    // * scale.
                    float force = (float)Math.Pow(0.25, Vector2.Distance(BoundingBox.Center.ToVector2(), po.BoundingBox.Center.ToVector2()) /
                        (Sprite.FrameWidth / 2f * Scale.X)) * 100 * Scale.X;

                    // Impulses of 0.1 or less are skipped.
                    if (force > 0.1f)
                        po.Body.ApplyLinearImpulse(
                            HelpFunctions.SpeedVector(force, BoundingBox.Center.ToVector2().Angle(po.BoundingBox.Center.ToVector2())).ToSimUnits(),
                            Position.ToSimUnits());
                }
            }
        }

        private void DamageThose(GameObject<Inputs>[] parts) {
            for (int i = 0; i < parts.Length; i++) {
                // The cast throws if an element is not a HealthPart.
                HealthPart healthPart = (HealthPart)parts[i];

                // Damage is 4.5 - 0.4 * sqrt(distance), times the scale. At scale 1 and distance
                // 25 that gives 2.5, and at distance 100 it gives 0.5.
                float damage = (4.5f - 0.4f * (float)Math.Pow(Vector2.Distance(BoundingBox.Center.ToVector2(), healthPart.BoundingBox.Center.ToVector2()), 0.5)) * Scale.X;

                // Hits weaker than 0.5 are ignored. At scale 1 that is anything beyond distance
                // 100.
                if (damage < 0.5f)
                    continue;

                float dealt = healthPart.Damage(damage, Index);

                // Only damage actually dealt is credited, and only to a real player, never to
                // OwnerIndex.None.
                if (dealt > 0 && Index != OwnerIndex.None)
                    ((MeanMachines.Scenes.Battle)Scene).GetPlayerInformation(Index.ToPlayerIndex()).DamageDealt[(int)healthPart.Index] += dealt;
            }
        }

        /// <summary>
        /// Updater
        /// </summary>
        /// <param name="gameTime">The GameTime when this update is called.</param>
        public override void Update(GameTime gameTime) {
            // The object is destroyed once the last frame is reached, but base.Update still runs
            // this update.
            if (FrameIndex >= Sprite.Frames - 1)
                Destroy();

            base.Update(gameTime);
        }
    }
}
