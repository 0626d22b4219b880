/*
 * Runs a fixed-step XNA game built from scenes. The constructor sets a 1280x720 back buffer at 60
 * frames per second, and Initialize can wire in an EasyStorage save device. LoadContent scans
 * assemblies by reflection to build the collision and entity-type tables, then creates the audio
 * player, input handler and sprite batch and registers them as game services. Each Update reads
 * input and advances audio, and while unpaused it ticks the registered timers and counts the
 * frame; pausing disables the current scene and saves. Loading happens once per run, triggered by
 * the save device, and ends by calling the overridable StartGame; saving does nothing until that
 * load has started.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using EasyStorage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
namespace TALBETRA
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Engine<Inputs> : Microsoft.Xna.Framework.Game, ITimerUpdater
    {
        GraphicsDeviceManager graphics;
        SpriteLibrary spriteLibrary;
        SpriteBatchExtended spriteBatch;
        InputHandler<Inputs> input;
        AudioPlayer<Inputs> audioPlayer;
        #region properties
        public SpriteLibrary SpriteLibrary
        {
            get { return spriteLibrary; }
            private set { spriteLibrary = value; }
        }
        public SpriteBatchExtended SpriteBatch
        {
            get { return spriteBatch; }
            private set { spriteBatch = value; }
        }
        public InputHandler<Inputs> Input
        {
            get { return input; }
            private set { input = value; }
        }
        public AudioPlayer<Inputs> AudioPlayer
        {
            get { return audioPlayer; }
            private set { audioPlayer = value; }
        }

        public Random Random { get { return random; } protected set { random = value; } }
        #region FrameRate
        int frameRate;
        public int FrameRate
        {
            get { return frameRate; }
            set
            {
                // Values below 1 are raised to 1, which also keeps the division below from
                // dividing by zero; at 60 the target step is 10,000,000 / 60 = 166,666 ticks.
                frameRate = (int)MathHelper.Max(1, value);
                TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / FrameRate);
            }
        }
        #endregion
        #region FrameNumber
        long frameNumber;
        public long FrameNumber
        {
            get { return frameNumber; }
            private set { frameNumber = value; }
        }
        #endregion
        #region SaveDevice
        SharedSaveDevice saveDevice;
        public SharedSaveDevice SaveDevice
        {
            get { return saveDevice; }
            private set { saveDevice = value; }
        }
        #endregion
        #region UsingSaving
        bool isUsingSaving;
        public bool IsUsingSaving
        {
            get { return isUsingSaving; }
            private set { isUsingSaving = value; }
        }
        #endregion
        #region Pause
        bool paused;
        public bool Paused
        {
            get { return paused; }
            set
            {
                paused = value;
                OnPauseChanged();
                // The scene is only touched when one is set. Whichever way the flag changes, the
                // scene's Enabled follows it, and with saving on Save runs, which does nothing
                // until data has been loaded.
                if (CurrentScene != null)
                {
                    CurrentScene.Enabled = !Paused;
                    if (IsUsingSaving)
                        Save();
                }
            }
        }
        /// <summary>
        /// Overridable hook, called after the flag changes but before the scene is enabled or
        /// disabled and before saving.
        /// </summary>
        protected virtual void OnPauseChanged()
        {
        }
        #endregion
        #endregion

        Random random = new Random();

        /// <summary>
        /// Maps each game-object type to the argument types of its Collide methods; LoadContent
        /// fills it.
        /// </summary>
        Dictionary<Type, List<Type>> collisionPairs = new Dictionary<Type, List<Type>>();
        List<System.Type> entityTypes;
        /// <summary>
        /// Maps a type's short Name to the names of that type and its ancestors below
        /// DrawableGameComponent, so it is keyed by name, not by Type.
        /// </summary>
        Dictionary<string, List<string>> objectTypesSubTypes;
        /// <summary>
        /// Timers ticked in list order on each unpaused Update.
        /// </summary>
        List<Timer> timers = new List<Timer>();

        /// <summary>
        /// Saving has to be chosen here because Initialize reads IsUsingSaving to decide whether to
        /// create the save device, and Save and Load throw when it is off.
        /// </summary>
        public Engine(bool useSaving)
        {
            IsUsingSaving = useSaving;
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.ApplyChanges();
            // The FrameRate setter turns 60 into TargetElapsedTime, which paces updates because
            // fixed time step is on.
            IsFixedTimeStep = true;
            FrameRate = 60;
        }

        /// <summary>
        /// Allows the game to perform any initialization.
        /// </summary>
        protected override void Initialize()
        {
            if (IsUsingSaving)
            {
                // First, we prep an instance of SharedSaveDevice to store game data.
                EasyStorageSettings.SetSupportedLanguages(Language.English);

                saveDevice = new SharedSaveDevice();

                // Make sure to add this GameComponent!
                // See http://msdn.microsoft.com/en-us/library/bb158788.aspx to learn about game components.
                // If you are unfamiliar with them, all you really need to know is that they are a very useful
                // way to organize game logic that is executed every update cycle.
                saveDevice.DeviceSelected += (s, e) =>
                {
                    // Choosing a device triggers the one-time load; Load ignores repeat calls once
                    // DataLoaded is set.
                    Load();
                };
                saveDevice.DeviceReselectPromptClosed += (object s, SaveDevicePromptEventArgs e) =>
                {
                    // When the reselect prompt closes without reopening the device selector,
                    // loading goes ahead anyway. Load then skips LoadAction unless the device
                    // reports ready, and still calls StartGame.
                    if (!e.ShowDeviceSelector)
                        Load();
                };
                // Added before base.Initialize so the framework initializes it along with the
                // other components.
                Components.Add(saveDevice);


            }

            Components.Add(new GamerServicesComponent(this));
            // Created here, but only registered as a service in LoadContent and filled in
            // StartLoadingContent.
            SpriteLibrary = new SpriteLibrary(this);

            base.Initialize();
        }

        /// <summary>
        /// Returns the Collide argument types recorded for this exact type, or null when none were
        /// found; it only has data after LoadContent has run.
        /// </summary>
        public List<Type> GetCollisionTypes(Type type)
        {
            if (collisionPairs.ContainsKey(type))
                return collisionPairs[type];
            return null;
        }
        /// <summary>
        /// The keys are the game-object types that have at least one public Collide method.
        /// </summary>
        public Dictionary<Type, List<Type>>.KeyCollection GetCollisionTypes()
        {
            return collisionPairs.Keys;
        }

        /// <summary>
        /// Looks the component up by its short type name and throws KeyNotFoundException for a name
        /// that LoadContent did not record.
        /// </summary>
        public List<string> GetTypes(DrawableGameComponent co)
        {
            return objectTypesSubTypes[co.GetType().Name];
        }
        /// <summary>
        /// Returns the list itself, so callers share it with the engine.
        /// </summary>
        public List<System.Type> GetAllEntityTypes()
        {
            return entityTypes;
        }

        #region View
        /// <summary>
        /// Captured in LoadContent as the device viewport at startup.
        /// </summary>
        Viewport defaultView;
        public Viewport DefaultView
        {
            get { return defaultView; }
            private set { defaultView = value; }
        }
        #endregion

        #region Scene things
        Scene<Inputs> currentScene;
        protected Scene<Inputs> CurrentScene
        {
            get { return currentScene; }
            set
            {
                // The outgoing scene is hidden, disabled and notified before the new one is shown,
                // so this setter never leaves both scenes visible.
                if (CurrentScene != null)
                {
                    CurrentScene.Visible = false;
                    CurrentScene.Enabled = false;
                    CurrentScene.OnHideScene();
                }
                currentScene = value;
                // The new value must not be null. OnShowScene runs before the scene becomes
                // visible and enabled.
                CurrentScene.OnShowScene();
                CurrentScene.Visible = true;
                CurrentScene.Enabled = true;
            }
        }
        #endregion

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Collision pairs come only from the assembly that called this method, not from the
            // engine's own assembly.
            Assembly assembly = Assembly.GetCallingAssembly();

            #region Collision and Entities
            foreach (Type type in assembly.GetTypes())
            {
                // Only classes deriving from GameObject<Inputs>, with this engine's Inputs
                // argument, are scanned for collisions.
                if (type.IsSubclassOf(typeof(GameObject<Inputs>)))
                { //Bara Gameobject
                    // GetMethods returns public methods, inherited ones included, so a subclass
                    // also gets its base class's Collide targets.
                    foreach (MethodInfo method in type.GetMethods().Where(v => v.Name.Equals("Collide")))
                    { //för varje metod som heter Collide
                        if (!collisionPairs.ContainsKey(type))
                            collisionPairs.Add(type, new List<Type>());
                        Type collidesWith =  method.GetParameters()[0].ParameterType; //Typen av argumentet
                        //Kolla så att man inte redan collidear med nn av subtypesen och ta isåfall bort den
                        foreach (Type t in collisionPairs[type].ToArray())
                        {
                            // The list is walked through a copy so entries can be removed during
                            // the loop. Listed types that derive from the new argument type are
                            // dropped: for Collide(Boss) then Collide(Enemy), with Boss deriving
                            // from Enemy, the list ends as [Enemy], while in the reverse order
                            // both stay.
                            if (t.IsSubclassOf(collidesWith)) collisionPairs[type].Remove(t);
                        }
                        collisionPairs[type].Add(collidesWith);
                    }
                }
            }

            // Entity types are gathered from both the calling assembly and the engine's own
            // assembly.
            entityTypes = new List<Type>();
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(DrawableGameComponent)))
                {
                    entityTypes.Add(type);
                }
            }
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                if (type.IsSubclassOf(typeof(DrawableGameComponent)))
                {
                    entityTypes.Add(type);
                }
            }


            objectTypesSubTypes = new Dictionary<string, List<string>>();
            foreach (Type t in entityTypes)
            {
                List<string> types = new List<string>();
                // Walks up the base types, stopping before DrawableGameComponent. A class Player
                // deriving from Actor, which derives from DrawableGameComponent, yields ["Player",
                // "Actor"]; generic ancestors appear under reflection names such as GameObject`1.
                for (Type actualType = t; actualType != typeof(DrawableGameComponent); actualType = actualType.BaseType)
                {
                    types.Add(actualType.Name);
                }
                // Keys are short names, and Dictionary.Add throws if a name is added twice.
                objectTypesSubTypes.Add(t.Name, types);
            }
            #endregion
            #region Audioplayer
            // The audio player gets the path of the sound-effects file; its content is loaded
            // later, by StartLoadingContent.
            AudioPlayer = new AudioPlayer<Inputs>(this, "Content/Audio/SoundEffects.xgs");
            Services.AddService(typeof(AudioPlayer<Inputs>), AudioPlayer);
            Input = new InputHandler<Inputs>(this);
            // Registers the library created in Initialize, so this relies on Initialize having run
            // first.
            Services.AddService(typeof(SpriteLibrary), spriteLibrary);
            #endregion
            #region drawing
            // Created here because the graphics device exists by the time LoadContent runs; View
            // instances fetch it from Services.
            SpriteBatch = new SpriteBatchExtended(GraphicsDevice);
            Services.AddService(typeof(SpriteBatchExtended), SpriteBatch);
            DefaultView = GraphicsDevice.Viewport;
            #endregion
        }
        /// <summary>
        /// Must run after LoadContent, which creates the audio player; nothing in this class calls
        /// it, so a subclass has to.
        /// </summary>
        protected void StartLoadingContent()
        {
            AudioPlayer.LoadContent();
            SpriteLibrary.LoadContent();
        }
        #region Timers
        /// <summary>
        /// Timers added here are ticked once per unpaused Update.
        /// </summary>
        public void Add(Timer timer)
        {
            timers.Add(timer);
        }
        public void Remove(Timer timer)
        {
            timers.Remove(timer);
        }
        #endregion
        /// <summary>
        /// Called at the end of Load, after LoadAction has run or been skipped.
        /// </summary>
        public virtual void StartGame()
        {

        }
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Input is read first so the components updated in base.Update see this frame's state.
            input.UpdateState();
            AudioPlayer.Update(gameTime);
            
            //update timers
            if (!Paused)
            {
                // The count is re-read on every pass, so a timer added during a Tick is ticked in
                // the same frame.
                for (int i = 0; i < timers.Count; i++)
                {
                    timers[i].Tick();
                }
            }
            //---
            base.Update(gameTime);
            // Only unpaused frames are counted. Components still get base.Update while paused; the
            // scene is held still through its Enabled flag instead.
            if (!Paused)
                FrameNumber++;
        }

        // Savegame Methods
        public void Save()
        {
            // Throws when saving is off. Before the first Load it returns without writing, so
            // nothing is saved before stored data has been read.
            if (!IsUsingSaving)
                throw new InvalidOperationException("Can't save if not using saving");
            if (!DataLoaded)
                return;
            try
            {
                // Writes only when the device reports ready; any exception from SaveAction is
                // caught and dropped, so the game keeps running.
                if (saveDevice.IsReady)
                {
                    SaveAction(saveDevice);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Overridden to write game data; it is only called once the device reports ready.
        /// </summary>
        protected virtual void SaveAction(SharedSaveDevice saveDevice)
        {
        }
        protected virtual void LoadAction(SharedSaveDevice saveDevice)
        {
        }
        bool dataLoaded;
        public bool DataLoaded
        {
            get { return dataLoaded; }
            private set { dataLoaded = value; }
        }
        public void Load()
        {
            if(!IsUsingSaving)
                throw new InvalidOperationException("Can't load if not using saving");
 
            if(DataLoaded)
                return;

            // DataLoaded is set before the read is attempted, so the load and the following
            // StartGame happen once per run, even if LoadAction throws or the device is not ready.
            DataLoaded = true;

            try
            {
                if (saveDevice.IsReady)
                {
                    LoadAction(saveDevice);
                }
            }
            catch (Exception)
            {
            }
            

            //Load game
            StartGame();
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Clears to black, then base.Draw draws the visible drawable components.
            GraphicsDevice.Clear(Color.Black);
            base.Draw(gameTime);
        }
    }
}
