/*
 * Draws an interface arrow at the battle's time display that shows how far the goal lies above the
 * current view, in metres. Each Update recomputes that gap, fades the arrow in while the goal is
 * out of sight and fades it out once the goal is reached. It then writes the distance into an
 * attached, centred text label.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TALBETRA;
using MeanMachines.Objects.Player;
using MeanMachines.Scenes;
using System.Xml.Serialization;


namespace MeanMachines.Objects
{
	public class GoalPointer : Tile<Inputs>
	{
		private TextArea<Inputs> text;
		public GoalPointer(Battle scene) : base(scene, Vector2.Zero)
		{
            InterfaceItem = true;
			Alpha = 0;
			Sprite = SpriteLibrary.Get("Interface/GoalPointerSmall");
            Position = scene.TimeLeft.Position;


            text = new TextArea<Inputs>(Scene, Position + new Vector2(-40, 42));
            text.DepthValue = DepthValue - 1;
            text.Size = new Vector2(80, 20);
            text.HorizontalAlignment = HorizontalAlignments.Middle;
            text.VerticalAlignment = VerticalAlignments.Middle;

            Attach(text);
		}

		public override void Update(GameTime gameTime)
		{
            // This is positive only when the goal's bottom edge lies above the view's top edge.
            // For example, a view top of 2000 and a goal bottom of 1500 give 500 pixels; any
            // overlap gives 0.
            int distance = Math.Max(0, Scene.View.Area.Top - (((Battle)Scene).Goal.BoundingBox.Bottom));
            if (distance > 0)
            {
                // The arrow fades in by steps of 0.01 but fades out faster, by steps of 0.025.
                Alpha = HelpFunctions.MoveTowards(Alpha, 1f, 0.01f);
            }
            else
            {
                Alpha = HelpFunctions.MoveTowards(Alpha, 0f, 0.025f);
            }
            // When the goal is reached, the label reads "0 m" while the arrow fades away.
            text.Text = (distance / Balance.PIXELS_PER_METER).ToString() + " m";
            base.Update(gameTime);

		}
	}
}
