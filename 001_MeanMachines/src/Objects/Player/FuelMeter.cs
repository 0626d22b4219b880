/*
 * Draws one player's fuel gauge as a base frame with two cropped fill layers on top. It reads the
 * player's fuel each update while UpdateFuelLevel is on. Turning UpdateFuelLevel off freezes the
 * gauge at the last level it read. Frame 1 shows fuel from 0 up to 1, and frame 0 shows any fuel
 * above 1, spread over the next 1.5. Both layers are drawn at depths just offset from the base
 * sprite.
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

namespace MeanMachines.Objects.Player
{
    public class FuelMeter : SpriteObject<Inputs>
    {
        public PlayerInformation Info { get; private set; }
        public bool UpdateFuelLevel { get { return updateFuelLevel; } set { updateFuelLevel = value; } }

        private bool updateFuelLevel;
        private float fuelLevel;

        public FuelMeter(Battle scene, Vector2 position, PlayerInformation info)
            : base(scene, position)
        {
            updateFuelLevel = true;
            // The gauge starts full. Values above 1 light the second layer.
            fuelLevel = 1;

            Info = info;

            Sprite = SpriteLibrary.Get("Player/FuelMeter");
            // Frame 2 is the base drawn by base.Draw. The two fill layers come from frames 1 and
            // 0.
            FrameIndex = 2;
        }

        public override void Update(GameTime gameTime)
        {
            if (UpdateFuelLevel) {
                fuelLevel = Info.Fuel;
            }

            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            Rectangle source = Sprite.GetSourceRectangle(1);
            // The fill is cropped from the top: at fuel 0.5, Y = 51 - 16 = 35, and the height
            // shrinks by 35. A full tank gives Y = 18. Fuel above 1 is capped here.
            source.Y = 51 - (int)(33 * Math.Min(1, fuelLevel));
            source.Height -= source.Y;
            // The origin moves up by the same Y, so the cropped strip stays where it would sit in
            // the uncropped frame.
            SpriteBatch.Draw(
                Sprite.Texture,
                Position,
                source,
                Blending,
                DrawAngle,
                Sprite.GetOrigin(SpriteEffect) - new Vector2(0, source.Y),
                Scale,
                SpriteEffect,
                Depth - 0.0000001f);

            source = Sprite.GetSourceRectangle(0);
            // Only fuel above 1 shows on this layer. At 1.75, (0.75 / 1.5) = 0.5 gives Y = 35.
            // Fuel of 1 or less gives Y = 51, which leaves the layer empty.
            source.Y = 51 - (int)(33 * Math.Max(0, Math.Min(1, (fuelLevel - 1) / 1.5f)));
            source.Height -= source.Y;
            SpriteBatch.Draw(
                Sprite.Texture,
                Position,
                source,
                Blending,
                DrawAngle,
                Sprite.GetOrigin(SpriteEffect) - new Vector2(0, source.Y),
                Scale,
                SpriteEffect,
                Depth - 0.0000002f);

            base.Draw(gameTime);
        }
    }
}
