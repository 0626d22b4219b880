/*
 * Runs a four-player game on top of Engine<Inputs>. It maps gamepad buttons to the game's actions
 * and keeps one slot per PlayerIndex, filled from a name-keyed registry of profiles, with robot
 * choices kept apart between connected slots. It also maintains a descending 99-place highscore
 * table, switches scenes, and handles pause, including holding Back to leave a battle. It persists
 * profiles, highscores and audio volumes through the save device. LoadContent must run first: it
 * shows the Loader scene, maps inputs and registers every sprite before StartLoadingContent begins
 * the actual loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TALBETRA;
using MeanMachines.Scenes;

namespace MeanMachines
{
	/// <summary>
	/// Inputs is the action enum that Input.Map and Input.Get work with throughout this class.
	/// </summary>
	public class GameEngine : Engine<Inputs>
	{
		#region Constant values
		
		/// <summary>
		/// Every save file below lives in this one container; SaveAction and LoadAction must use
		/// the same container and file names to find each other's data.
		/// </summary>
		private const string SAVE_CONTAINER_NAME = "IWEI";
		private const string SAVE_PLAYERS_NAME = "players.save";
		private const string SAVE_HIGHSCORES_NAME = "highscores.save";
		private const string SAVE_AUDIO_NAME = "audio.save";
		/// <summary>
		/// Sets the length of the highscore array, and OfferHighscore also returns it to mean "not
		/// placed".
		/// </summary>
		public const int HIGHSCORE_POSITIONS = 99;
		/// <summary>
		/// Used by GotoBattle for timed races: with TimeOrStock 3 the course is 15000 * 3 + 3000 =
		/// 48000.
		/// </summary>
		public const int LEVEL_DISTANCE_PER_MINUTE = 15000;
		/// <summary>
		/// Used by GotoBattle for races with any end condition other than Time: with TimeOrStock 2
		/// the course is 10000 * 2 + 3000 = 23000.
		/// </summary>
		public const int LEVEL_DISTANCE_PER_STOCK = 10000;
		
		#endregion
		
		/// <summary>
		/// Created on the first GotoMenu call and reused afterwards, so the menu scene keeps its
		/// state between visits.
		/// </summary>
		private MenuScene menu;
		/// <summary>
		/// One slot per PlayerIndex, where null means that pad is disconnected; connected slots
		/// hold the same instances stored in allPlayers.
		/// </summary>
		private GamerInformation[] players = new GamerInformation[4];
		/// <summary>
		/// Kept sorted by descending Score by OfferHighscore; LoadAction replaces the whole array.
		/// </summary>
		private HighscoreEntry[] highscores = new HighscoreEntry[HIGHSCORE_POSITIONS];
		
		public Settings Settings = new Settings();
		/// <summary>
		/// Countdown for holding Back while paused: Update subtracts 0.05 per update while Back is
		/// held, and Update and OnPauseChanged reset it to 6.5. From 6.5 the truncated BackValue
		/// first reaches 0 after about 111 held updates.
		/// </summary>
		private float backValue = 5;
		
		/// <summary>
		/// Several actions share one button (Start drives Connect, Disconnect, Advance, Pause,
		/// Unpause, Ready and FinishCountAll), so which one fires depends on which action the
		/// current scene asks Input for. An action mapped to several buttons responds to any of
		/// them.
		/// </summary>
		private void SetInput()
		{
			Input.Map(Inputs.Connect, GamePadInputs.Start);
			
			Input.Map(Inputs.Disconnect, GamePadInputs.Start);
			Input.Map(Inputs.Disconnect, GamePadInputs.Back);
			
			Input.Map(Inputs.MenuLeft, GamePadInputs.TriggerLeft);
			Input.Map(Inputs.MenuLeft, GamePadInputs.BumperLeft);
			Input.Map(Inputs.MenuLeft, GamePadInputs.ThumbstickLeftLeft);
			Input.Map(Inputs.MenuLeft, GamePadInputs.Left);
			
			Input.Map(Inputs.MenuRight, GamePadInputs.TriggerRight);
			Input.Map(Inputs.MenuRight, GamePadInputs.BumperRight);
			Input.Map(Inputs.MenuRight, GamePadInputs.ThumbstickLeftRight);
			Input.Map(Inputs.MenuRight, GamePadInputs.Right);
			
			Input.Map(Inputs.MenuUp, GamePadInputs.ThumbstickLeftUp);
			Input.Map(Inputs.MenuUp, GamePadInputs.Up);
			
			Input.Map(Inputs.MenuDown, GamePadInputs.ThumbstickLeftDown);
			Input.Map(Inputs.MenuDown, GamePadInputs.Down);
			
			Input.Map(Inputs.MenuClick, GamePadInputs.A);
			// Advance accepts Start, A or B, so any of these moves a screen on.
			Input.Map(Inputs.Advance, GamePadInputs.Start);
			Input.Map(Inputs.Advance, GamePadInputs.A);
			Input.Map(Inputs.Advance, GamePadInputs.B);
			Input.Map(Inputs.Back, GamePadInputs.Back);
			
			Input.Map(Inputs.Pause, GamePadInputs.Start);
			Input.Map(Inputs.Pause, GamePadInputs.Back);
			Input.Map(Inputs.Unpause, GamePadInputs.Start);
			
			Input.Map(Inputs.Left, GamePadInputs.ThumbstickLeftLeft);
			Input.Map(Inputs.Right, GamePadInputs.ThumbstickLeftRight);
			Input.Map(Inputs.Thrust, GamePadInputs.ThumbstickLeftUp);
			Input.Map(Inputs.FirePrimary, GamePadInputs.TriggerRight);
			Input.Map(Inputs.FireSecondary, GamePadInputs.TriggerLeft);
			Input.Map(Inputs.PreviousSecondary, GamePadInputs.BumperLeft);
			Input.Map(Inputs.NextSecondary, GamePadInputs.BumperRight);
			
			// Eject shares A and both triggers with MenuClick and the fire actions; scenes tell
			// them apart by which action they query.
			Input.Map(Inputs.Eject, GamePadInputs.A);
			Input.Map(Inputs.Eject, GamePadInputs.TriggerLeft);
			Input.Map(Inputs.Eject, GamePadInputs.TriggerRight);
			
			Input.Map(Inputs.SelfDestruct, GamePadInputs.B);
			Input.Map(Inputs.ToggleAutofire, GamePadInputs.X);
			Input.Map(Inputs.NextRobot, GamePadInputs.Y);
			
			Input.Map(Inputs.Ready, GamePadInputs.Start);
			
			Input.Map(Inputs.FinishCountScoreRow, GamePadInputs.A);
			Input.Map(Inputs.FinishCountScoreRow, GamePadInputs.B);
			Input.Map(Inputs.FinishCountScoreRow, GamePadInputs.X);
			Input.Map(Inputs.FinishCountScoreRow, GamePadInputs.Y);
			Input.Map(Inputs.FinishCountAll, GamePadInputs.Start);
		}
		
		/// <summary>
		/// Returns null for a disconnected slot; NextRobot calls this and reads RobotIndex, so it
		/// needs the slot to be connected.
		/// </summary>
		public GamerInformation GetPlayer(PlayerIndex index)
		{
			return players[(int)index];
		}
		
		/// <summary>
		/// Holds every profile created through GetPlayer(string) or read by LoadAction, connected
		/// or not; SaveAction writes all of these.
		/// </summary>
		private Dictionary<string, GamerInformation> allPlayers = new Dictionary<string, GamerInformation>();
		/// <summary>
		/// Get-or-create by name: the same name always returns the same instance, so a profile
		/// keeps its data when a pad reconnects under the same name.
		/// </summary>
		public GamerInformation GetPlayer(string name)
		{
			if (allPlayers.ContainsKey(name))
				return allPlayers[name];
			
			GamerInformation player = new GamerInformation();
			player.Name = name;
			allPlayers.Add(player.Name, player);
			return player;
		}
		
		/// <summary>
		/// Steps RobotIndex through 0..3, wrapping, and skips robots held by other connected slots.
		/// Example: start 1, with robot 2 taken, tries 2, then takes 3 and plays "Threat3". If the
		/// other three robots are all taken, the loop wraps back to the start value and nothing
		/// changes.
		/// </summary>
		public void NextRobot(PlayerIndex index)
		{
			int start = (int)GetPlayer(index).RobotIndex;
			int newRobot = (start + 1) % 4;
			
			// The x != GetPlayer(index) test keeps the player's own slot from counting as a
			// conflict.
			while (start != newRobot && players.Any(x => x != null && (int)x.RobotIndex == newRobot && x != GetPlayer(index)))
				newRobot = (newRobot + 1) % 4;

			GetPlayer(index).RobotIndex = (Robots)newRobot;

			// The sound plays only when the robot actually changed.
			if (newRobot != start)
				AudioPlayer.PlaySound("Threat" + newRobot);
		}
		
		/// <summary>
		/// Counts the non-null slots, from 0 to 4.
		/// </summary>
		public int PlayersCount
		{
			get
			{
				return players.Count(x => x != null);
			}
		}
		
		/// <summary>
		/// Names profiles by their 1-based pad number, so PlayerIndex.One becomes "Player 1". Going
		/// through GetPlayer(string) reuses an existing profile of that name.
		/// </summary>
		public void ConnectPlayer(PlayerIndex index)
		{
			SetPlayer(index, GetPlayer("Player " + (((int)index)+1)));
		}
		
		public void DisconnectPlayer(PlayerIndex index)
		{
			SetPlayer(index, null);
		}
		
		/// <summary>
		/// Passing null disconnects the slot and skips robot checks. Otherwise, each pass that
		/// finds another slot holding the same robot assigns robot i, and the next pass checks
		/// again. Example: the new player and another slot both hold robot 0. Pass 0 sets 0, still
		/// a conflict. Pass 1 sets 1. Pass 2 finds robot 1 free and stops. With robots 0, 1 and 2
		/// held elsewhere, the loop ends on robot 3.
		/// </summary>
		public void SetPlayer(PlayerIndex index, GamerInformation player)
		{
			players[(int)index] = player;
			if (player != null)
			{
				for (int i = 0; i < 4; ++i)
				{
					if (players.Any(x => x != null && x.RobotIndex == player.RobotIndex && x != player))
						player.RobotIndex = (Robots)i;
					else
						break;
				}
			}
		}
		
		public bool PlayerIsConnected(PlayerIndex index)
		{
			return players[(int)index] != null;
		}
		
		/// <summary>
		/// Finds the first position whose score is strictly lower than the entry's, so a tie ranks
		/// below the existing equal score, and a score of 0 never beats the "Empty" rows. Later
		/// entries shift down one place and the last one drops off. Example: against 508, 310, 250,
		/// a score of 300 lands at position 2. The method returns the 0-based position, or
		/// HIGHSCORE_POSITIONS when the score is not placed. It expects every one of the
		/// HIGHSCORE_POSITIONS slots to hold an entry.
		/// </summary>
		public int OfferHighscore(HighscoreEntry entry)
		{
			int index = -1;
			
			for (int i = 0; i < HIGHSCORE_POSITIONS; ++i)
			{
				if (entry.Score > highscores[i].Score)
				{
					index = i;
					break;
				}
			}
			
			// Move all the rest of the positions down
			if (index != -1)
			{
				// Walks from the bottom upwards so each entry is copied before its own slot is
				// overwritten.
				for (int i = HIGHSCORE_POSITIONS - 1; i > index; --i)
					highscores[i] = highscores[i-1];

				highscores[index] = entry;
				return index;
			}
			
			return HIGHSCORE_POSITIONS;
		}
		
		/// <summary>
		/// Takes a 0-based position; only the array's own bounds check applies.
		/// </summary>
		public HighscoreEntry GetHighscore(int position)
		{
			return highscores[position];
		}
		
		/// <summary>
		/// True only for one connected player in a Race; GotoBattle uses it to pick the fixed
		/// single-player course.
		/// </summary>
		public bool IsSingleplayer
		{
			get
			{
				return PlayersCount == 1 && Settings.GameType == GameTypes.Race;
			}
		}
		
		/// <summary>
		/// The cast truncates toward zero, so this reads 0 once backValue falls below 1.
		/// </summary>
		public int BackValue
		{
			get
			{
				return (int)backValue;
			}
		}
		
		/// <summary>
		/// Seeds the first ten positions with named entries in descending order and fills the rest
		/// with "Empty" zero rows, so every slot is non-null before OfferHighscore compares scores.
		/// </summary>
		public GameEngine()
			: base (true)
		{
			highscores[0] = new HighscoreEntry("FallenMaster", 508, 2428);
			highscores[1] = new HighscoreEntry("Master", 310, 1500);
			highscores[2] = new HighscoreEntry("Hardcore", 250, 1200);
			highscores[3] = new HighscoreEntry("Very hard", 190, 900);
			highscores[4] = new HighscoreEntry("Hard", 125, 600);
			highscores[5] = new HighscoreEntry("Mediocre", 60, 300);
			highscores[6] = new HighscoreEntry("Easy", 40, 180);
			highscores[7] = new HighscoreEntry("Very easy", 25, 120);
			highscores[8] = new HighscoreEntry("Super easy", 10, 60);
			highscores[9] = new HighscoreEntry("Yo momma", 0, 0);
			
			for (int i = 10; i < HIGHSCORE_POSITIONS; ++i)
				highscores[i] = new HighscoreEntry("Empty", 0, 0);
		}
		
		/// <summary>
		/// Order matters: the Loader scene is set and input and sprites are registered before
		/// StartLoadingContent begins loading.
		/// </summary>
		protected override void LoadContent()
		{
			base.LoadContent();
			
			CurrentScene = new Loader(this, 500, 500);
			SetInput();
			LoadSprites();
			
			StartLoadingContent();
		}
		
		/// <summary>
		/// Pause handling runs before base.Update, so scenes see this update's pause state.
		/// </summary>
		protected override void Update(GameTime gameTime)
		{
			if (Paused)
			{
				// Any of the four pads pressing Unpause resumes the game; the loop stops at the
				// first pad found.
				for (int i = 0; i < 4; ++i)
				{
					if (Input.Get(Inputs.Unpause, InputState.Pressed, (PlayerIndex)i, true))
					{
						Paused = false;
						AudioPlayer.PlaySound("Unpause");
						break;
					}
				}
			}
			
			// Checked again so that an unpause in this same update skips the hold-to-quit logic.
			if (Paused)
			{
				bool press = false;
				for (int i = 0; i < 4; ++i)
				{
					PlayerIndex player = (PlayerIndex)i;
					if (Input.Get(Inputs.Back, InputState.Down, player))
						press = true;
					
					// Rumble is cleared on all four pads on every paused update, so vibration
					// cannot continue through a pause.
					GamePad.SetVibration(player, 0.0f, 0.0f);
				}
				
				// Holding Back on any one pad drains the counter; when no pad holds it, the
				// counter refills to 6.5, so the hold must be unbroken.
				if (press)
					backValue -= 0.05f;
				else
					backValue = 6.5f;
			}
			
			// Leaving through this counter works only from the Battle scene; other scenes just
			// stay paused.
			if (Paused && CurrentScene is Battle && BackValue == 0)
			{
				GotoMenu();
				Paused = false;
			}
			
			base.Update(gameTime);
		}
		
		/// <summary>
		/// The VDScene is set before base.StartGame runs.
		/// </summary>
		public override void StartGame()
		{
			GotoVDScene();
			base.StartGame();
		}
		
		public void GotoVDScene()
		{
			CurrentScene = new VDScene(this);
		}
		
		public void GotoIntro()
		{
			CurrentScene = new Intro(this);
		}
		
		/// <summary>
		/// Reuses the cached menu instead of building a new one.
		/// </summary>
		public void GotoMenu()
		{
			if (menu == null)
				menu = new MenuScene(this,1200,800);
			CurrentScene = menu;
		}
		
		/// <summary>
		/// A single-player race uses a fixed course. A multiplayer race scales its length by end
		/// condition: Time with TimeOrStock 2 gives 15000 * 2 + 3000 = 33000. Battle uses its own
		/// fixed arguments, and any other GameType leaves the current scene unchanged.
		/// </summary>
		public void GotoBattle()
		{
			switch (Settings.GameType)
			{
				case GameTypes.Race:
					if (IsSingleplayer)
						CurrentScene = new Battle(this, 1600, 100000, 1354);
					else
						CurrentScene = new Battle(this, 1600, (Settings.EndCondition == EndConditions.Time ? LEVEL_DISTANCE_PER_MINUTE : LEVEL_DISTANCE_PER_STOCK) * Settings.TimeOrStock + 3000);
					break;
				case GameTypes.Battle:
					CurrentScene = new Battle(this, 1600, 847);
					break;
			}
		}
		
		/// <summary>
		/// Writes three separate files. Profiles are XML from allPlayers, including disconnected
		/// ones. Highscores are XML of the whole array. Audio is two raw values, sound volume then
		/// music volume. The XmlSerializer writes straight to the stream, and disposing the
		/// BinaryWriter also closes the stream. The base save runs last.
		/// </summary>
		protected override void SaveAction(SharedSaveDevice saveDevice)
		{
			saveDevice.Save(SAVE_CONTAINER_NAME, SAVE_PLAYERS_NAME, stream => {
					using (var writer = new BinaryWriter (stream)) {
						var serializer = new XmlSerializer (typeof (GamerInformation[]));
						var list = allPlayers.Values.ToArray ();
						serializer.Serialize (stream, list);
					}
				});

			saveDevice.Save(SAVE_CONTAINER_NAME, SAVE_HIGHSCORES_NAME, stream => {
					using (var writer = new BinaryWriter (stream)) {
						var serializer = new XmlSerializer (typeof (HighscoreEntry[]));
						serializer.Serialize (stream, highscores);
					}
				});

			saveDevice.Save(SAVE_CONTAINER_NAME, SAVE_AUDIO_NAME, stream => {
					using (var writer = new BinaryWriter (stream)) {
						// The write order, sound then music, must match the read order in
						// LoadAction.
						writer.Write (AudioPlayer.SoundVolumeSetting);
						writer.Write (AudioPlayer.MusicVolumeSetting);
					}
				});

			base.SaveAction (saveDevice);
		}
		
		/// <summary>
		/// Each file is optional; a missing file leaves the current defaults in place. Each part
		/// reads the format its SaveAction counterpart writes.
		/// </summary>
		protected override void LoadAction(SharedSaveDevice saveDevice)
		{
			if (saveDevice.FileExists(SAVE_CONTAINER_NAME, SAVE_PLAYERS_NAME))
				saveDevice.Load (SAVE_CONTAINER_NAME, SAVE_PLAYERS_NAME, stream => {
						using (var reader = new BinaryReader (stream)) {
							var serializer = new XmlSerializer (typeof (GamerInformation[]));
							var list = (GamerInformation[])serializer.Deserialize (stream);
							// Names must be unique, because Dictionary.Add throws on a key that is
							// already present, including one created earlier through GetPlayer.
							foreach (var player in list)
								allPlayers.Add (player.Name, player);
						}
					});

			if (saveDevice.FileExists(SAVE_CONTAINER_NAME, SAVE_HIGHSCORES_NAME))
				saveDevice.Load (SAVE_CONTAINER_NAME, SAVE_HIGHSCORES_NAME, stream => {
						using (var reader = new BinaryReader (stream)) {
							var serializer = new XmlSerializer (typeof (HighscoreEntry[]));
							// Replaces the seeded table outright; OfferHighscore then relies on
							// this array having HIGHSCORE_POSITIONS entries.
							highscores = (HighscoreEntry[])serializer.Deserialize (stream);
						}
					});

			if (saveDevice.FileExists(SAVE_CONTAINER_NAME, SAVE_AUDIO_NAME))
				saveDevice.Load (SAVE_CONTAINER_NAME, SAVE_AUDIO_NAME, stream => {
						using (var reader = new BinaryReader (stream)) {
							// Read with ReadSingle in the same order SaveAction wrote them.
							AudioPlayer.SoundVolumeSetting = reader.ReadSingle ();
							AudioPlayer.MusicVolumeSetting = reader.ReadSingle ();
						}
					});

			base.LoadAction (saveDevice);
		}

		/// <summary>
		/// Resets the hold-Back counter on every pause change, so each pause starts with the full
		/// hold time.
		/// </summary>
		protected override void OnPauseChanged ()
		{
			backValue = 6.5f;
			
			base.OnPauseChanged ();
		}
		/// <summary>
		/// Entries 0 to 3 match the PlayerIndex values that GetColor indexes with; the fifth,
		/// white, is reachable only through GetColors.
		/// </summary>
		private static Color[] colors = new Color[] { new Color(1f, 0f, 0f), new Color(0f, 1f, 0f), new Color(0f, 0.6f, 1f), Color.Yellow, Color.White };
		/// <summary>
		/// Darker counterparts of colors, in the same order.
		/// </summary>
		private static Color[] drawColors = new Color[] { new Color(0.47f, 0f, 0f), new Color(0.1f, 0.48f, 0.19f), new Color(0f, 0f, 1f), new Color(0.67f, 0.63f, 0f), new Color(0.39f, 0.39f, 0.39f) };
		
		public static Color GetColor(PlayerIndex index)
		{
			return colors[(int)index];
		}
		
		/// <summary>
		/// Returns the shared static array itself, so changing an element changes the colour for
		/// every caller and every later sprite load.
		/// </summary>
		public static Color[] GetColors()
		{
			return colors;
		}
		
		public static Color[] GetDrawColors()
		{
			return drawColors;
		}
		
		/// <summary>
		/// Registers sprites by content path with origin, frame-strip and colour settings;
		/// LoadContent calls this before StartLoadingContent. Sprites given GetColors() receive all
		/// five colours.
		/// </summary>
		private void LoadSprites()
		{
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Logo", OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/MainButtons", StripColumns = 2, StripRows = 4, OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/MapButtons", StripColumns = 2, StripRows = 4, OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/MapTypeButtons", StripColumns = 2, StripRows = 4, OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/TimeStockButtons", StripColumns = 2, StripRows = 2, OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/ItemRateButtons", StripColumns = 2, StripRows = 4, OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/FuelLevelButtons", StripColumns = 2, StripRows = 3, OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/OnOffButtons", StripColumns = 2, StripRows = 2, OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/ButtonFrame", StripRows = 2, OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/ButtonFrameSmall", StripRows = 2, OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/SliderArea", OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/SliderArrow", OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/AutofireBox", StripRows = 2 });
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
					{
						SpritePath = "Menu/Closer", OriginModifications = new OriginModification[] { new OriginModification(170, Change.X), new OriginModification(170, Change.Y) }
					});
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/RobotArm", OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
					{
						SpritePath = "Menu/RobotHand", StripRows = 1, OriginModifications = new OriginModification[] { new OriginModification(10, Change.X), new OriginModification(20, Change.Y) }
					});
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
					{
						SpritePath = "Menu/ProductionTexts", StripColumns = 3
					});
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/Gear", OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle });
			// Receives all five colours from GetColors(), the same set as the player sprites.
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/ChangeRobotBox", Colors = GetColors(), StripColumns = 2 });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Menu/ChangeAutoFireBox", StripColumns = 2 });
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
					{
						SpritePath = "Interface/HUD", StripColumns = 3, OriginModifications = new OriginModification[] { new OriginModification(10, Change.X), new OriginModification(10, Change.Y) },
						Colors = GetColors()
					});
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
					{
						SpritePath = "Interface/HUDNoEnergy", OriginModifications = new OriginModification[] { new OriginModification(10, Change.X), new OriginModification(10, Change.Y) },
						Colors = GetColors()
					});
			
			SpriteLibrary.LoadSprite(
					new SpriteLoadingInformation { SpritePath = "Interface/Cog", OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle, Colors = GetColors() });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Interface/HudItems", StripColumns = 5, Colors = GetColors() });
			SpriteLibrary.LoadSprite
			(
				new SpriteLoadingInformation
					{ SpritePath = "Interface/Stock", StripColumns = 2, Colors = GetColors(), OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle }
			);
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Interface/ScoreboardRace", StripColumns = 3, Colors = GetColors() });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Interface/ScoreboardRaceStock", StripColumns = 3, Colors = GetColors() });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Interface/ScoreboardBattle", StripColumns = 3, Colors = GetColors() });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Interface/ScoreboardSingleplayer", StripColumns = 3, Colors = GetColors() });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
					{
						SpritePath = "Interface/PressStart", OriginModifications = new OriginModification[] { new OriginModification(125, Change.X), new OriginModification(75, Change.Y) }
					});
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Interface/ScoreGuy", StripColumns = 2, Colors = GetColors() });
			
			// Uses its own three-colour list instead of the player colours.
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
					{ SpritePath = "Interface/Achievement", Colors = new Color[] { new Color(255, 255, 128), new Color(128, 255, 255), new Color(255, 128, 128) } });
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Interface/Ranks", StripColumns = 6 });
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Interface/GoalPointerSmall", OriginStartX = OriginStarts.Middle });
			
			// Rocket, Eye, Body, Plates, Weapon, MissileLauncher, BulletLarge, Missile and Ground
			// use the positional overload, so their arguments must stay in that overload's
			// parameter order.
			SpriteLibrary.LoadSprite(
				"Player/Rocket",
				default(OriginStarts), default(OriginStarts), new OriginModification[]
				{
					new OriginModification(75, Change.X),
					new OriginModification(175, Change.Y)
				}, 2, 1, Sprite.MINIMAL_BOUNDING_BOX,
				true,
				GetColors());
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Player/Head", OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.End, ComplicatedShape = true, Colors = GetColors() });
			
			SpriteLibrary.LoadSprite(
				"Player/Eye",
				default(OriginStarts), default(OriginStarts), new OriginModification[]
				{
					new OriginModification(8, Change.X),
					new OriginModification(13, Change.Y)
				}, 1, 1, Sprite.MINIMAL_BOUNDING_BOX, false, GetColors());
			
			SpriteLibrary.LoadSprite(
				"Player/Body",
				default(OriginStarts), default(OriginStarts), new OriginModification[]
				{
					new OriginModification(31, Change.X),
					new OriginModification(57, Change.Y)
				}, 3, 1, Sprite.MINIMAL_BOUNDING_BOX, false, GetColors());
			
			SpriteLibrary.LoadSprite(
				"Player/Plates",
				default(OriginStarts), default(OriginStarts), new OriginModification[]
				{
					new OriginModification(31, Change.X),
					new OriginModification(57, Change.Y)
				}, 5, 1, Sprite.MINIMAL_BOUNDING_BOX,
				false, GetColors());
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
				{
					SpritePath = "Player/Armor", OriginModifications = new OriginModification[] { new OriginModification(50, Change.X), new OriginModification(47, Change.Y) },
					Colors = GetColors()
				});
			
			SpriteLibrary.LoadSprite(
				"Player/Weapon",
  				default(OriginStarts), default(OriginStarts), new OriginModification[] 
				{
					new OriginModification(14, Change.X), 
					new OriginModification(36, Change.Y)
				}, 1, 1, Sprite.MINIMAL_BOUNDING_BOX, false, GetColors());
			SpriteLibrary.LoadSprite("Player/MissileLauncher",
  				default(OriginStarts), default(OriginStarts),
				new OriginModification[] 
				{
					new OriginModification(14, Change.X), 
					new OriginModification(36, Change.Y)
				}, 1, 1, Sprite.MINIMAL_BOUNDING_BOX, false, GetColors());
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
				{
					SpritePath = "Player/MineLayer", OriginModifications = new OriginModification[] { new OriginModification(14, Change.X), new OriginModification(36, Change.Y) },
					Colors = GetColors()
				});
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Player/ChargeGlow", OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle, StripColumns = 2, Colors = GetColors() });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Player/Core", OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.End });

			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
				{
					SpritePath = "Player/Glow", OriginModifications = new OriginModification[] { new OriginModification(50, Change.X), new OriginModification(75, Change.Y) },
					Colors = GetColors()
				});
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Player/Thruster", OriginStartX = OriginStarts.Middle, ComplicatedShape = true, Colors = GetColors() });
			// Uses the short positional overload with no origin modifications.
			SpriteLibrary.LoadSprite("Player/ThrusterFlame", OriginStarts.Middle, OriginStarts.Middle, null, 6);
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Player/Shield", OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle, ComplicatedShape = true, Colors = GetColors() });
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
				{
					SpritePath = "Player/HitArea", 
					OriginStartX = OriginStarts.Middle, 
					OriginModifications = new OriginModification[] { new OriginModification(90, Change.Y) },
					ComplicatedShape = true
				});
			
			// Two sprites share the name Shadow, one under Player and one at the top level, and
			// are registered separately by path.
			SpriteLibrary.LoadSprite("Player/Shadow", OriginStarts.Middle);
			SpriteLibrary.LoadSprite("Shadow", OriginStarts.Middle);
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
				{
					SpritePath = "Player/FuelMeter", StripColumns = 3,
					OriginModifications = new OriginModification[] {new OriginModification(31, Change.X), new OriginModification(57, Change.Y)}
				});
			
			SpriteLibrary.LoadSprite(
				"Bullets/BulletLarge",
				default(OriginStarts), default(OriginStarts), new OriginModification[]
			    {
					new OriginModification(15, Change.X),
					new OriginModification(25, Change.Y)
				}, 1, 1, Sprite.MINIMAL_BOUNDING_BOX, false, GetColors());
			SpriteLibrary.LoadSprite(
				"Bullets/Missile",
				default(OriginStarts), default(OriginStarts), new OriginModification[]
			    {
					new OriginModification(5, Change.Y)
				}, 1, 1, Sprite.MINIMAL_BOUNDING_BOX, false, GetColors());			
			SpriteLibrary.LoadSprite("Bullets/Explosion", OriginStarts.Middle, OriginStarts.Middle, null, 23);
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Bullets/Mine", OriginStartX = OriginStarts.Middle, OriginStartY = OriginStarts.Middle, Colors = GetColors() });
			
			// Only an X offset is given here, so the Y origin is left to the defaults.
			SpriteLibrary.LoadSprite(
				"Environment/Ground",
				default(OriginStarts), default(OriginStarts), new OriginModification[]
			    {
					new OriginModification(25, Change.X),
				},
				1, 4);
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
				{
					SpritePath = "Environment/VerticalGround",
					OriginStartX = OriginStarts.Middle,
					OriginModifications = new OriginModification[] { new OriginModification(200, Change.Y) }
				});
			
			// Lava and LavaBottom set their origins explicitly to Start on both axes.
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Environment/Lava", OriginStartX = OriginStarts.Start, OriginStartY = OriginStarts.Start });
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation { SpritePath = "Environment/LavaBottom", OriginStartX = OriginStarts.Start, OriginStartY = OriginStarts.Start });
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
				{
					SpritePath = "Environment/Turret",
				 	OriginStartX = OriginStarts.Middle,
					OriginStartY = OriginStarts.Middle, 
					OriginModifications = new OriginModification[] { new OriginModification(-10, Change.X) },
					Colors = GetColors(),
					ComplicatedShape = true
				});
			
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
				{
					SpritePath = "Environment/MineSpitter",
				 	OriginStartX = OriginStarts.Middle,
					OriginStartY = OriginStarts.Middle, 
					OriginModifications = new OriginModification[] { new OriginModification(-10, Change.X) },
					Colors = GetColors(),
					ComplicatedShape = true
				});
			
			// PowerUps
			
			SpriteLibrary.LoadSprite("PowerUps/MissileAmmo", OriginStarts.Middle);
			SpriteLibrary.LoadSprite("PowerUps/Armor", OriginStarts.Middle);
			SpriteLibrary.LoadSprite("PowerUps/FuelCell", OriginStarts.Middle);
			SpriteLibrary.LoadSprite("PowerUps/MineAmmo", OriginStarts.Middle);
			
			// Sheep and SheepDead share the origin offsets 36 and 26, so both draw from the same
			// anchor point.
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
				{
					SpritePath = "PowerUps/Sheep",
					OriginModifications = new OriginModification[] { new OriginModification(36, Change.X), new OriginModification(26, Change.Y) }
				});
			SpriteLibrary.LoadSprite(new SpriteLoadingInformation
				{
					SpritePath = "PowerUps/SheepDead",
					OriginModifications = new OriginModification[] { new OriginModification(36, Change.X), new OriginModification(26, Change.Y) },
					StripColumns = 5
				});
		}
	}
}
