using System;
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects.Player
{
    public class Glow : Tile<Inputs>
    {

        /// <summary>
        /// Handles the value of the Size-property.
        /// </summary>
        private float size;

        /// <summary>
        /// Handles the value of the RotationSpeed-property.
        /// </summary>
        private float rotationSpeed;

        /// <summary>
        /// The amount of times the object has been updated.
        /// </summary>
        private int updates = 0;

        /// <summary>
        /// The amound the scale varies
        /// </summary>
        private float sizeVariation;

        /// <summary>
        /// The amount the alpha varies
        /// </summary>
        private float alphaVariation;

        /// <summary>
        /// The middle scale of the glow
        /// </summary>
        private float middleScale;

        /// <summary>
        /// The middle alpha of the glow
        /// </summary>
        private float middleAlpha;


        /// <summary>
        /// The scale of the glow.
        /// </summary>
        public float Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// How much the glow should rotate.
        /// </summary>
        public float RotationSpeed
        {
            get { return rotationSpeed; }
            set { rotationSpeed = value; }
        }

        /// <summary>
        /// The amound the scale varies
        /// </summary>
        public float SizeVariation
        {
            get { return sizeVariation; }
            set { sizeVariation = value; }
        }

        /// <summary>
        /// The amound the alpha varies.
        /// </summary>
        public float AlphaVariation
        {
            get { return alphaVariation; }
            set { alphaVariation = value; }
        }

        /// <summary>
        ///  The middle scale
        /// </summary>
        public float MiddleScale
        {
            get { return middleScale; }
            set { middleScale = value; }
        }

        /// <summary>
        /// The middle alpha
        /// </summary>
        public float MiddleAlpha
        {
            get { return middleAlpha; }
            set { middleAlpha = value; }
        }




        /// <summary>
        /// Creates a new glow
        /// </summary>
        /// <param name="scene">The scene to use.</param>
        /// <param name="position">The position of the tile.</param>
        /// <param name="creator">The core that created the glow.</param>
        public Glow(Scene<Inputs> scene, Vector2 position, Core creator) : base(scene, position)
        {
            size = 1f;
            sizeVariation = 0.25f;
            alphaVariation = 0.2f;
            middleScale = 0.5f;
            middleAlpha = 0.5f;
            // The sprite is picked by the creator's RobotIndex, so creator must not be null.
            Sprite = SpriteLibrary.Get("Player/Glow" + creator.RobotIndex);
        }


        /// <summary>
        /// Updates the glow.
        /// </summary>
        /// <param name="gameTime">The current time.</param>
        public override void Update(GameTime gameTime)
        {
            updates++;

            // Runs through one full cycle about every 63 updates (2π × 10). The updates counter
            // wraps negative after int.MaxValue updates. Cos still returns a value then.
            float glowVariation = (float)Math.Cos(updates/10f);

            // With the defaults the scale swings between 0.25 and 0.75, and is then multiplied by
            // Size.
            Scale = new Vector2(MiddleScale + glowVariation * SizeVariation) * size;
            // With the defaults alpha swings between 0.3 and 0.7. Size multiplies alpha as well as
            // scale, so a Size above 1 pushes alpha higher.
            Alpha = (MiddleAlpha + glowVariation * AlphaVariation) * size;
            // Rotation is applied per update, not per second, so its speed follows the update
            // rate.
            Angle += rotationSpeed;
            base.Update(gameTime);
        }
    }
}
