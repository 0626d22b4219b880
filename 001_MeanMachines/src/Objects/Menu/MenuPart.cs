/*
 * Makes a physics piece in the menu that collides with nothing and has twice its default mass, so
 * it simply falls, and that removes itself once its Y position passes 900.
 */
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Talbetra;
using TALBETRA;

namespace MeanMachines.Objects.Menu
{
    public class MenuPart : PhysicObject<Inputs>
    {
        public MenuPart(PhysicScene<Inputs> scene, Vector2 position)
            : base(scene, position)
        {
        }

        protected override void OnNewBody()
        {
            Body.CollidesWith = Category.None;
            Body.Mass *= 2f;
            base.OnNewBody();
        }

        public override void Update(GameTime gameTime)
        {
            if (Position.Y > 900f)
            {
                Destroy();
            }

            base.Update(gameTime);
        }
    }
}
