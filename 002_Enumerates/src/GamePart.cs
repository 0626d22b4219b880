using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;
namespace TALBETRA
{
    /// <summary>
    /// Shares the engine's services and owns a timer list; timers tick once per Update, only while
    /// Enabled.
    /// </summary>
    public class GamePart<Inputs> : DrawableGameComponent, ITimerUpdater
    {
        SpriteBatchExtended spriteBatch;
        public SpriteBatchExtended SpriteBatch
        {
            get { return spriteBatch; }
            private set { spriteBatch = value; }
        }
        SpriteLibrary spriteLibrary;
        public SpriteLibrary SpriteLibrary
        {
            get { return spriteLibrary; }
            private set { spriteLibrary = value; }
        }
        Engine<Inputs> gameEngine;
        public Engine<Inputs> Engine
        {
            get { return gameEngine; }
            private set { gameEngine = value; }

        }
        AudioPlayer<Inputs> audioPlayer;
        public AudioPlayer<Inputs> AudioPlayer
        {
            get { return audioPlayer; }
            private set { audioPlayer = value; }
        }
        InputHandler<Inputs> input;
        public InputHandler<Inputs> Input
        {
            get { return input; }
            private set { input = value; }
        }
        List<Timer> timers = new List<Timer>();
        public GamePart(Engine<Inputs> engine)
            : base(engine)
        {
            this.Engine = engine;
            // Services are looked up once here, so they must be registered on the engine before
            // any part is built; a missing one leaves the property null.
            SpriteBatch = (SpriteBatchExtended)Engine.Services.GetService(typeof(SpriteBatchExtended));
            SpriteLibrary = (SpriteLibrary)Engine.Services.GetService(typeof(SpriteLibrary));
            AudioPlayer = (AudioPlayer<Inputs>)Engine.Services.GetService(typeof(AudioPlayer<Inputs>));
            Input = Engine.Input;
        }

        #region Timers
        /// <summary>
        /// Duplicates are allowed: a timer added twice ticks twice, and Remove drops only one copy.
        /// </summary>
        public void Add(Timer timer)
        {
            timers.Add(timer);
        }
        public void Remove(Timer timer)
        {
            timers.Remove(timer);
        }
        public void ClearTimers()
        {
            timers.Clear();
        }
        public void ClearTimers(int timerIndex)
        {
            // Iterates over a snapshot copy, because removing from the list while enumerating it
            // directly would throw.
            foreach (Timer t in timers.ToArray())
            {
                if (t.Index == timerIndex)
                {
                    timers.Remove(t);
                }
            }
        }
        #endregion
        public override void Update(GameTime gameTime)
        {
            if (Enabled)
            {
                //Update timers
                for (int i = 0; i < timers.Count; i++)
                {
                    // Count is re-read each pass, so a timer added during a Tick is also ticked
                    // this frame.
                    timers[i].Tick();
                }
                //--
            }
            base.Update(gameTime);
        }
    }

}
