/*
 * Base for static level geometry: each body it gets is made static and gravity-free and put in the
 * SOLIDS collision category, drawn at depth 300.
 */
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Talbetra;

namespace MeanMachines.Objects.Environment
{
    public abstract class Solid : MeanObject
    {
        public Solid(Scenes.Battle scene, Vector2 position)
            : base(scene, position)
        {
            DepthValue = 300;
        }

        protected override void OnNewBody()
        {
            base.OnNewBody();

            Body.IgnoreGravity = true;
            Body.BodyType = BodyType.Static;
            Body.CollisionCategories = SOLIDS;
        }
    }
}
