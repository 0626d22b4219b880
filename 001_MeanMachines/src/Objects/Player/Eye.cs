/*
 * Makes a player's eye part with 2 health and a robot-specific sprite that collides only with
 * thrash and bullets. While it is jointed to a core that has an owner, the right thumbstick turns
 * it.
 */
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects.Player
{
    public class Eye : PlayerPart
    {
        public Eye(Scenes.Battle scene, Vector2 position, Core creator)
            : base(scene, position, creator)
        {
            Health = 2;
            Sprite = SpriteLibrary.Get("Player/Eye" + Creator.RobotIndex);
            Body.CollidesWith = THRASH | BULLETS;
        }

        public override void Update(GameTime gameTime)
        {
            if (IsJointed && Creator.Index != OwnerIndex.None)
            {
                Vector2 input = Input.GetVector(VectorInputs.ThumbstickRight, Creator.PlayerIndex);
                // Y is flipped so that pushing the stick up matches upward on screen, where Y
                // grows downward.
                input = new Vector2(input.X, -input.Y);
                // The 0.1 dead zone keeps the last aim when the stick is released instead of
                // snapping to zero.
                if (input.Length() > 0.1f)
                {
                    Body.Rotation = -HelpFunctions.Angle(Vector2.Zero, input);
                }
            }

            base.Update(gameTime);
        }
    }
}
