/*
 * Moves a lava sprite up or down each frame and pulses its brightness, carrying an attached bottom
 * overlay that copies the same tint. With more than one player, or in battle mode, it eases toward
 * a point 150 pixels above the view's bottom edge. Otherwise it rises at a speed that keeps
 * growing. Once it climbs high in the view while no Core entity exists, it asks the Battle scene
 * to sink the level.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using TALBETRA;

using MeanMachines.Scenes;
using MeanMachines.Objects.Player;

namespace MeanMachines.Objects.Environment
{
    public class Lava : SpriteObject<Inputs>
    {
        public SpriteObject<Inputs> Overlay { get; private set; }

        /// <summary>
        /// The overlay is placed at this height when the lava is built, 120 pixels below the lava's
        /// own position.
        /// </summary>
        public float GroundHeight { get { return Position.Y + 120; } }
        private float raiseSpeed;

        int pulse;

        public Lava(Battle scene, Vector2 position)
            : base(scene, position)
        {
            raiseSpeed = Balance.LAVA_SPEED_START;

            Sprite = SpriteLibrary.Get("Environment/Lava");
            DepthValue = 500;

            Overlay = new SpriteObject<Inputs>(Scene, new Vector2(Position.X, GroundHeight));
            Overlay.Sprite = SpriteLibrary.Get("Environment/LavaBottom");
            // The overlay's depth value is the negative of the lava's 500, so the two draw on
            // separate layers.
            Overlay.DepthValue = -500;
            Attach(Overlay);
        }

        /// <summary>
        /// Starts at 0 and trails raiseSpeed by at most 0.005 per frame, so the climb ramps up
        /// instead of jumping to full speed.
        /// </summary>
        float currentRaiseSpeed;

        public override void UpdateEnd(GameTime gameTime)
        {
            if (((GameEngine)Engine).PlayersCount > 1 || ((GameEngine)Engine).Settings.GameType == GameTypes.Battle) {
                // A lerp factor of 0.05 closes 5% of the remaining gap each frame: a 200-pixel gap
                // becomes 190, then 180.5.
                Position = Vector2.Lerp(Position, new Vector2(Position.X, Scene.View.Area.Bottom - 150), 0.05f);
            }
            else {
                // Rising means a smaller Y, and Math.Max stops the lava at Y = 700.
                Position = new Vector2(Position.X, Math.Max(700, Position.Y - currentRaiseSpeed));
                raiseSpeed += Balance.LAVA_SPEED_INCREASE;
                currentRaiseSpeed = HelpFunctions.MoveTowards(currentRaiseSpeed, raiseSpeed, 0.005f);

                if (Position.Y < Scene.View.Area.Top + 700 && Scene.GetEntities<MeanMachines.Objects.Player.Core>().Count == 0) {
                    (Scene as Battle).SinkLevel(raiseSpeed, false);
                }
            }

            pulse++;
            // Brightness swings between 0.7 and 1.0, with one full cycle every 50π (about 157)
            // frames.
            float brightness = 0.85f + (float)Math.Sin(pulse / 25f) * 0.15f;
            Blending = new Color(brightness, brightness, brightness);
            Overlay.Blending = Blending;

            base.UpdateEnd(gameTime);
        }
    }
}
