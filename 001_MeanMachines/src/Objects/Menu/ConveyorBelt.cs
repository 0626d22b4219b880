/*
 * Moves a menu tile one unit per update along its fixed −0.25 radian angle unless the menu scene
 * has stopped production. Once the tile passes x = 500, it is sent 800 units back the opposite
 * way, so belt tiles loop.
 */
using System;
using TALBETRA;
using Microsoft.Xna.Framework;
using MeanMachines.Scenes;

namespace MeanMachines.Objects.Menu
{
    public class ConveyorBelt : MenuTile
    {
        public ConveyorBelt(MenuBody body, Vector2 position) : base(body, position)
        {
            Sprite = SpriteLibrary.Get("Menu/ConveyorBelt");
            Angle = -0.25f;
            DepthValue = 100;
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (!((MenuScene)Scene).IsProductionStop)
            {
                Position = HelpFunctions.GetPosition(Position, Angle, 1f);
            }

            if (Position.X > 500)
            {
                Position = HelpFunctions.GetPosition(Position, Angle - (float)Math.PI, 800f);
            }
            base.Update(gameTime);
        }
    }
}
