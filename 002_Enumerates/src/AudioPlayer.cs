using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Threading;

namespace TALBETRA
{
    /// <summary>
    ///<para><br>The AudioPlayer class abstracts away all the audio management so you can get right down to coding.</br></para>
    /// <para><br>You can find all of the content loading in the LoadContent() Method.</br></para>
    /// </summary>
    public class AudioPlayer<Inputs> : AudioEngine
    {
        Dictionary<string, Song> songs;
        SoundBank sounds;
        WaveBank waves;
        AudioListener audioListener;

        private const float SOUND_VOLUME_START = 0.3f;

        //Holds most recently set volumes
        private float soundVolumeSetting = SOUND_VOLUME_START;

        /// <summary>
        /// Sets the volume for sound effects when it is next changed.
        /// </summary>
        public float SoundVolumeSetting
        {
            get { return soundVolumeSetting; }
            set
            {
                // The new setting is only pushed to the live volume when the live volume still
                // matches the old setting. Otherwise it is stored and applied later.
                if (SoundVolume == SoundVolumeSetting) SoundVolume = value;
                soundVolumeSetting = value;
            }
        }

        private const float MUSIC_VOLUME_START = 0.3f;

        //Holds most recently set volumes
        private float musicVolumeSetting = MUSIC_VOLUME_START;

        /// <summary>
        /// Sets the volume for music when it is next changed.
        /// </summary>
        public float MusicVolumeSetting
        {
            get { return musicVolumeSetting; }
            set
            {
                // During a fade MediaPlayer.Volume differs from the setting, so a new setting is
                // not applied mid-fade. Update restores it once the fade has stopped.
                if (MusicVolume == MusicVolumeSetting) MusicVolume = value;
                musicVolumeSetting = value;
            }
        }

        private List<Effect> playingEffects;
        private Dictionary<string, Cue> lastCues = new Dictionary<string, Cue>();
        private bool soundEnabled;

        /// <summary>
        /// Are sounds enabled?
        /// </summary>
        public bool SoundEnabled
        {
            get { return soundEnabled; }
            set { soundEnabled = value; }
        }

        private float soundVolume = SOUND_VOLUME_START;

        /// <summary>
        /// Described what volume sound effects start at.
        /// </summary>
        public float SoundVolume
        {
            get { return soundVolume; }
            set
            {
                // Values are clamped to 0..1 before they reach the category.
                value = Math.Max(0, value);
                value = Math.Min(1, value);
                // Gets the guarranteed default category and sets the volume to the desired value
                GetCategory("Default").SetVolume(value);
                this.soundVolume = value;
            }
        }

        /// <summary>
        /// Is the MediaPlayer muted and unable to play songs?
        /// </summary>
        public bool MusicEnabled
        {
            get { return MediaPlayer.IsMuted; }
            set { MediaPlayer.IsMuted = value; }
        }

        /// <summary>
        /// What volume does the MediaPlayer start at? ie 50% Volume = 0.5
        /// </summary>
        public float MusicVolume
        {
            get { return MediaPlayer.Volume; }
            set
            {
                value = MathHelper.Clamp(value, 0.0f, 1.0f);
                MediaPlayer.Volume = value;
            }
        }

        private View<Inputs> view;

        public View<Inputs> View
        {
            get { return view; }
            set { view = value; }
        }

        private Engine<Inputs> engine;

        private bool isFinishedLoading = false;

        private Timer fadeTimer;
        private string nextMusic;
        private string currentMusic;
        private float fadeFactor;

        private Rectangle fullSound;

        /// <summary>
        ///<para><br>The AudioPlayer class abstracts away all the audio management so you can get right down to coding.</br></para>
        /// <para><br>You can find all of the content loading in the LoadContent() Method.</br></para>
        /// </summary>
        public AudioPlayer(Engine<Inputs> game, string settings)
            : base(settings)
        {
            engine = game;

            // Start dictioanary for holding songs
            songs = new Dictionary<string, Song>();

            // Create the audio listener.
            audioListener = new AudioListener();
            audioListener.Position = Vector3.Zero;

            // Create a list to keep track of sounds that have to be updated every frame
            playingEffects = new List<Effect>();

            // Set the sound and music initial volume
            SoundVolumeSetting = SOUND_VOLUME_START;
            MusicVolumeSetting = MUSIC_VOLUME_START;

            // Create fade timer
            fadeTimer = new Timer(game);
            fadeTimer.Alarm += delegate(Timer s)
                                   {
                                       // Each alarm removes 10 / overSteps of the volume setting,
                                       // because fadeFactor already holds FrameRate / overSteps *
                                       // 10 and FrameRate cancels out. With the default 60 steps
                                       // and a setting of 0.3, the volume drops 0.05 per alarm and
                                       // reaches zero after about six alarms.
                                       this.MusicVolume -= this.fadeFactor*1f/engine.FrameRate*MusicVolumeSetting;
                                       if (this.MusicVolume <= 0)
                                       {
                                           fadeTimer.Stop();
                                           // currentMusic is cleared so that Update does not
                                           // restore the volume for the faded song. The next song
                                           // loops, and its volume is set after it starts.
                                           currentMusic = null;
                                           if (nextMusic != null)
                                           {
                                               PlayMusic(nextMusic, true);
                                               MusicVolume = MusicVolumeSetting;
                                           }
                                       }
                                   };
        }

        /// <summary>
        /// Is the AudioPlayer loaded and ready to play sounds?
        /// </summary>
        public bool IsFinishedLoading
        {
            get { return isFinishedLoading; }
            private set { isFinishedLoading = value; }
        }

        /// <summary>
        /// Starts loading the sounds.
        /// </summary>
        public void LoadContent()
        {
            // Loading runs on a separate thread, and sounds and songs are only ready once
            // IsFinishedLoading is true.
            new System.Threading.Thread(Load).Start();
        }

        /// <summary>
        /// Loads the sounds.
        /// </summary>
        private void Load()
        {
            // Load sounds
            sounds = new SoundBank(this, "Content/Audio/Sounds.xsb");
            waves = new WaveBank(this, "Content/Audio/Sounds.xwb");

            // Load Music
            DirectoryInfo musicDirectory = new DirectoryInfo(engine.Content.RootDirectory + "/Audio/Music");
            if (!musicDirectory.Exists)
            {
                // This throws on the loading thread before IsFinishedLoading is set, so it stays
                // false.
                throw new DirectoryNotFoundException();
            }
            foreach (FileInfo file in musicDirectory.GetFiles("*.xnb"))
            {
                // The song key is the file name without .xnb, which is the name PlayMusic expects.
                string fileName = file.Name.Replace(".xnb", "");
                // Loading here happens off the calling thread, so each load takes the lock on
                // engine.Content.
                lock (engine.Content)
                    songs[fileName] = engine.Content.Load<Song>("Audio/Music/" + fileName);
            }
            IsFinishedLoading = true;
        }

        /// <summary>
        /// Plays a sound with default settings.
        ///<para><br>Plays the sound on a cue without an emitter.</br></para>
        /// </summary>
        /// <param name="name">The string name of the sound. Find name in the XACT filebank.</param>
        public void PlaySound(String name)
        {
            PlaySound(name, 1.0f);
        }

        /// <summary>
        /// Plays a sound with given settings.
        ///<para><br>Plays the sound on a cue without an emitter.</br></para>
        /// </summary>
        /// <param name="name">The string name of the sound. Find name in the XACT filebank.</param>
        /// <param name="volume">The volume of the sound ie 0.25 is 25%.</param>
        /// <returns></returns>
        public Cue PlaySound(String name, float volume)
        {
            // Gets the guarranteed default category and sets the volume to the desired value, adjusting for overall setting volume
            GetCategory("Default").SetVolume(volume * SoundVolumeSetting);

            // Plays the cue
            Cue sound = sounds.GetCue(name);
            // Only the latest cue per name is kept, so IsPlaying reports on that one alone.
            lastCues[name] = sound;
            sound.Play();
            return sound;
        }

        /// <summary>
        /// Returns is the sound is still playing.
        /// </summary>
        /// <param name="name">The string name of the sound. Find name in the XACT filebank.</param>
        /// <returns></returns>
        public bool IsPlaying(String name)
        {
            Cue cue;
            return lastCues.TryGetValue(name, out cue) && cue.IsPlaying;
        }

        /// <summary>
        /// Plays a sound with default settings with a positon based on the entity.
        /// </summary>
        /// <param name="name">The string name of the sound. Find name in the XACT filebank.</param>
        /// <param name="entity">The entity that acts as the source of the sound.</param>
        /// <returns></returns>
        public Cue PlaySound(String name, GameObject<Inputs> entity)
        {
            return PlaySound(name, entity, 1.0f);
        }

        /// <summary>
        /// Plays a sound with given settings with a positon based on the entity.
        /// </summary>
        /// <param name="name">The string name of the sound. Find name in the XACT filebank.</param>
        /// <param name="entity">The entity that acts as the source of the sound.</param>
        /// <param name="volume">The volume of the sound ie 0.25 is 25%.</param>
        /// <returns></returns>
        public Cue PlaySound(String name, GameObject<Inputs> entity, float volume)
        {
            return PlaySound(name, entity, volume, "", -1);
        }

        /// <summary>
        /// Play a sound with a emitter position based on the postion of a specified entities.
        /// </summary>
        /// <param name="name">The string name of the sound. Find name in the XACT filebank.</param>
        /// <param name="entity">The entity that acts as the source of the sound.</param>
        /// <param name="volume">The volume of the sound ie 0.25 is 25%.</param>
        /// <param name="parameterName">The name of a cue variable to set, or an empty string for none.</param>
        /// <param name="parameterValue">The value to set the variable to.</param>
        /// <returns></returns>
        public Cue PlaySound(String name, GameObject<Inputs> entity, float volume, string parameterName, float parameterValue)
        {
            // Gets the guarranteed default category and sets the volume to the desired value, adjusting for overall setting volume
            GetCategory("Default").SetVolume(volume * SoundVolumeSetting);

            // Make cue and set a parameter
            var cue = sounds.GetCue(name);
            lastCues[name] = cue;
            // An empty parameterName means no cue variable is set.
            if (parameterName != "") cue.SetVariable(parameterName, parameterValue);

            // Make the emitter to box the cue
            AudioEmitter e = new AudioEmitter();

            // Keep track of the effect
            Effect effect = new Effect(cue, entity, e);

            // Add the sound to the list of sounds that get updated every frame
            playingEffects.Add(effect);

            // Set it to the correct relative position
            UpdateEffect(effect);

            // Apply the 3D properties of the emitter
            cue.Apply3D(audioListener, e);

            // Play!
            cue.Play();
            return cue;
        }

        /// <summary>
        /// Plays a song.
        /// </summary>
        /// <param name="name">The file name of the song without its extension.</param>
        public void PlayMusic(string name)
        {
            PlayMusic(name, false);
        }

        /// <summary>
        /// Plays a song.
        /// </summary>
        /// <param name="name">The file name of the song without its extension.</param>
        /// <param name="loop">Indicates whether or not the song should loop.</param>
        public void PlayMusic(string name, bool loop)
        {
            currentMusic = name;
            MediaPlayer.Play(songs[name]);
            MediaPlayer.IsRepeating = loop;
        }

        /// <summary>
        /// Replaces the current song with new one.
        /// </summary>
        /// <param name="name">The file name of the song without its extension.</param>
        public void ChangeMusic(string name)
        {
            // With nothing playing, the song starts at once, looping and without a fade. Asking
            // for the current song again does nothing.
            if (currentMusic == null)
            {
                PlayMusic(name, true);
                return;
            }
            if (name != currentMusic)
            {
                FadeOutMusic();
                // nextMusic must be set after FadeOutMusic, because FadeOutMusic clears it. The
                // fade timer then starts this song once the volume reaches zero.
                nextMusic = name;
            }
        }

        /// <summary>
        /// Fades out the current music.
        /// </summary>
        public void FadeOutMusic()
        {
            FadeOutMusic(60);
        }

        /// <summary>
        /// Fades out the current music.
        /// </summary>
        public void FadeOutMusic(int overSteps)
        {
            nextMusic = null;
            fadeTimer.Loop = true;
            fadeTimer.Start(10);
            this.fadeFactor = (float)engine.FrameRate/(float)overSteps*10;
        }

        public void Update(GameTime gameTime)
        {
            // Only update if there is a view
            if (View != null)
            {
                // Get sound visible window (ie the entire view)
                this.fullSound = View.Area;

                // Go backwards through list to avoid index problems with removal
                for (int i = playingEffects.Count - 1; i >= 0; i--)
                {
                    Effect effect = playingEffects[i];
                    if (!effect.Cue.IsPlaying)
                    {
                        // Sound is done
                        playingEffects.RemoveAt(i);
                    }
                    else
                    {
                        UpdateEffect(effect);
                    }
                }
            }

            // After a fade ends, the volume stays low until a song is current again. PlayMusic
            // sets currentMusic, and the next Update raises the volume back to the setting.
            if (!fadeTimer.IsRunning && currentMusic != null && MusicVolume != MusicVolumeSetting)
            {
                MusicVolume = MusicVolumeSetting;
            }

            base.Update();
        }

        /// <summary>
        /// Update the 3D effects of a sound representing an entity based on the visible area.
        /// </summary>
        /// <param name="effect">The updated effect.</param>
        private void UpdateEffect(Effect effect)
        {
            float x = 0;
            // The emitter sits at the origin while the entity is inside the view, and only moves
            // by the distance past the nearest edge. With a view from 0 to 800, an entity at X 900
            // gives x = 100.
            if (effect.Entity.Position.X < fullSound.Left)
            {
                x = effect.Entity.Position.X - fullSound.Left;
            }
            else if (effect.Entity.Position.X > fullSound.Right)
            {
                x = effect.Entity.Position.X - fullSound.Right;
            }

            float y = 0;
            if (effect.Entity.Position.Y < fullSound.Top)
            {
                y = effect.Entity.Position.Y - fullSound.Top;
            }
            else if (effect.Entity.Position.Y > fullSound.Bottom)
            {
                y = effect.Entity.Position.Y - fullSound.Bottom;
            }

            effect.Emitter.Position = new Vector3(x, y, 0);
            effect.Cue.Apply3D(audioListener, effect.Emitter);
        }

        /// <summary>
        /// Effect is a struct, but Emitter is a reference, so UpdateEffect working on a copy still
        /// moves the emitter the cue uses.
        /// </summary>
        private struct Effect
        {
            public Cue Cue;
            public GameObject<Inputs> Entity;
            public AudioEmitter Emitter;

            public Effect(Cue c, GameObject<Inputs> e, AudioEmitter a)
            {
                Cue = c;
                Entity = e;
                Emitter = a;
            }
        }
    }
}
