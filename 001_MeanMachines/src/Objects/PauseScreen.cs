/*
 * Draws the pause overlay: a translucent white wash, a headline, a controls picture, and hints on
 * unpausing and leaving. It starts hidden as an interface item. Each draw checks which joined
 * players have a disconnected gamepad and lists them by name in red in place of the unpause hint.
 */
using Microsoft.Xna.Framework;
using TALBETRA;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace MeanMachines.Objects
{
    public class PauseScreen : Tile<Inputs>
    {

        /// <summary>
        /// The game engine that is used.
        /// </summary>
        private GameEngine gameEngine;

        /// <summary>
        /// The font used to display the pause message.
        /// </summary>
        private SpriteFont pauseFont;

        /// <summary>
        /// The font used to display info.
        /// </summary>
        private SpriteFont infoFont;

        /// <summary>
        /// The game engine that is used.
        /// </summary>
        public GameEngine GameEngine
        {
            get { return gameEngine; }
            private set { gameEngine = value; }
        }
        
        public PauseScreen(Scene<Inputs> scene) : base(scene, Vector2.Zero)
        {
            GameEngine = (GameEngine)Engine;
            Sprite = SpriteLibrary.Get("Controls");
            Scale = new Vector2(0.85f);
            pauseFont = Game.Content.Load<SpriteFont>("Fonts/Pause");
            infoFont = Game.Content.Load<SpriteFont>("Fonts/PauseInfo");
            // Centres the scaled sprite horizontally on x = 600.
            Position = new Vector2(600 - Sprite.FrameWidth * Scale.X / 2, 225);
            DepthValue = -950;
            Visible = false;
            InterfaceItem = true;
        }

        public override void Draw(GameTime gameTime)
        {
            // The wash sits a tiny depth step away from the text, so the two never share a layer
            // value. It reaches well past both sides of the area centred on 600.
            SpriteBatch.DrawRectangleFilled(new Rectangle(-150, 0, 1500, 800), new Color(1f, 1f, 1f, 0.75f), Depth + 0.000001f);
            string str = "Game paused";
            // A BackValue of 5 or less is shown as a countdown. For example, 3 gives "Leaving
            // battle... 3...".
            if (GameEngine.BackValue <= 5)
            {
                str = "Leaving battle... " + GameEngine.BackValue + "...";
            }
            SpriteBatch.DrawString(pauseFont, str, new Vector2(600 - pauseFont.MeasureString(str).X / 2,45), new Color(0,0,0,Alpha),Angle,Vector2.Zero,1f,SpriteEffect,Depth);
            List<string> displayNotConnected = new List<string>();
            for (int i = 0; i < 4; i++)
            {
                PlayerIndex p = (PlayerIndex)i;
                // Only players the engine counts as joined are checked, so an empty slot with no
                // pad never blocks unpausing.
                if (GameEngine.PlayerIsConnected(p))
                {
                    if (!GamePad.GetState(p).IsConnected)
                    {
                        displayNotConnected.Add(GameEngine.GetPlayer(p).Name);
                    }
                }
            }
            Color col = Color.Black;
            if (displayNotConnected.Count == 0)
            {
                str = "Press START to unpause";
            }
            else
            {
                str = "Can't start until ";
                // Names are joined with commas and a final "and". For A, B and C: index 0 adds "A,
                // ", index 1 adds "B" with no comma since 1 is not below 1, and index 2 adds " and
                // C", giving "A, B and C". Two names give "A and B", and a single name gets
                // neither separator.
                for (int i = 0; i < displayNotConnected.Count; i++)
                {
                    if(i == displayNotConnected.Count - 1 && displayNotConnected.Count > 1)
                    {
                        str += " and ";
                    }
                    str += displayNotConnected[i];
                    if(i < displayNotConnected.Count - 2)
                    {
                        str += ", ";
                    }
                }
                str += " has connected the controller";
                col = Color.Red;
            }

            // Each text colour takes the tile's Alpha so the text fades along with it.
            SpriteBatch.DrawString(infoFont, str, new Vector2(600 - infoFont.MeasureString(str).X / 2, 160), col.ChangeAlpha(Alpha), Angle, Vector2.Zero, 1f, SpriteEffect, Depth);
            str = "Hold BACK to go back to main menu";
            SpriteBatch.DrawString(infoFont, str, new Vector2(600 - infoFont.MeasureString(str).X / 2, 180), new Color(0, 0, 0, Alpha), Angle, Vector2.Zero, 1f, SpriteEffect, Depth);
            base.Draw(gameTime);
        }
    }
}
