/*
 * Shows a loading screen that cycles through joke status messages until audio and sprites have
 * finished loading, then either prompts once for a save device or starts the game. Update advances
 * a frame counter and the message index and checks the load state; Draw renders centred text only
 * until the save-device prompt has been issued.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TALBETRA;

namespace MeanMachines.Scenes
{
    public class Loader : Scene<Inputs>
    {
        SpriteFont font;
        /// <summary>
        /// Counts Update calls; every 40th call advances loadPointer to the next message.
        /// </summary>
        int time;

        int loadPointer;
        /// <summary>
        /// Set when the save-device prompt is issued, so the prompt happens only once and Draw
        /// stops showing the loading text from then on.
        /// </summary>
        bool askedForDevice;
        float scale;

        string[] loadPossibilities = new string[]{ "Sound", "Graphics", "Puns", "Some other stuff", "Awesome physics","Poorly optimized code","Converting 3D models to 2D sprites",
        "Cheese cakes","Converting 2D sprites to 1D objects","Levels","Deleting 1D objects","Executing 'Hello World'","Hello world!","Threading stuff",
        "General code","Officer exceptions","Seldestruction kits","Highscores","ASCII art \";..;\"","Deoptimizing polygons","Frameification of the rate","Robots","Awkward silence",
        "Error, starting over :P"};

        public Loader(Engine<Inputs> engine, int width, int height) : base(engine, width, height)
        {
            font = engine.Content.Load<SpriteFont>("Fonts/Loader");
            scale = 0.85f;
        }

        public override void Update(GameTime gameTime)
        {
            time++;

            // With 24 messages, time 40 moves the index from 0 to 1, and after 960 calls it wraps
            // back to 0.
            if (time % 40 == 0)
                loadPointer = (loadPointer + 1) % loadPossibilities.Length;

            if (Engine.AudioPlayer.IsFinishedLoading && SpriteLibrary.IsFinishedLoading)
            {
                if (Engine.IsUsingSaving)
                {
                    if (!askedForDevice)
                    {
                        Engine.SaveDevice.PromptForDevice();
                        askedForDevice = true;
                    }
                }
                else
                {
                    Engine.StartGame();
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!askedForDevice)
            {
                SpriteBatch.Begin();
                // Origin at half the measured size centres each string; the heading sits 40 * 0.85
                // = 34 pixels above the screen centre.
                SpriteBatch.DrawString(font, "Loading:", View.CenterLocation - new Vector2(0, 40) * scale, Color.White, 0, font.MeasureString("Loading:") / 2, scale, SpriteEffects.None, 0);
                SpriteBatch.DrawString(font, loadPossibilities[loadPointer], View.CenterLocation, Color.White, 0, font.MeasureString(loadPossibilities[loadPointer]) / 2, scale, SpriteEffects.None, 0);
                SpriteBatch.End();
            }
            base.Draw(gameTime);
        }
    }
}
