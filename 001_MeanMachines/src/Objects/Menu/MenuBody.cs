/*
 * Builds and runs the main menu screen: a body sprite with five stacked boards (game, robot,
 * audio, highscore and cover), a grid of buttons and sliders whose hover and value handlers write
 * straight into the engine's Settings, player preview boxes, and four black bars that close in
 * when a match starts. The constructor creates every object, attaches the controls to their boards
 * and applies default settings by firing the handlers once. Each Update reads menu input from all
 * four players, moves one shared pointer through the grid, restyles the pointed row and glides the
 * boards toward targets that depend on the selected row and on the play mode held in coverOffset.
 * Start sets CloseValue from -1 to 0, after which Update grows it to 1, fades in the get-ready
 * image and calls GotoBattle. OnSceneShow resets CloseValue to -1 and fills the highscore text,
 * and Draw outlines the selected control with a pulsing rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TALBETRA;
using Microsoft.Xna.Framework.GamerServices;
using MeanMachines.Scenes;
namespace MeanMachines.Objects.Menu
{
    /// <summary>
    /// Denna klass används för att skapa "manusen" i menyn.
    /// </summary>
    public class MenuBody : Tile<Inputs>
    {
        /// <summary>
        /// Which board section the pointer is in; Update compares the old and new value each frame
        /// and plays the "MenuOpen" sound when it changes.
        /// </summary>
        private enum CoverStates { Menu, Game, Robot, Audio }
        /// <summary>
        /// These two values are passed as the third and fourth arguments of every
        /// HelpFunctions.Lerp call that moves a board.
        /// </summary>
        private const float COVER_PERCENT_MOVEMENT = 0.045f;
        private const float COVER_MINIMUM_MOVEMENT = 5f;
        /// <summary>
        /// Layout of the board controls relative to their board: column c of a row sits at
        /// BUTTON_START_X + 165 * c, and row k on a board at BUTTON_START_Y + 47 * k; for example,
        /// column 2 of the first game-board row is at gameBoard.Position + (710, 90).
        /// </summary>
        private const int BUTTON_HORIZONTAL_DISTANCE = 165;
        private const int BUTTON_VERTICAL_DISTANCE = 47;
        private const int BUTTON_START_X = 380;
        private const int BUTTON_START_Y = 90;
        /// <summary>
        /// Sliders sit in column 0, but are drawn 70 px to the right of the first button column, at
        /// x = 450 on their board.
        /// </summary>
        private const int SLIDER_HORIZONTAL_DISTANCE = 70;
        /// <summary>
        /// markerVariation moves 0.125 per Update and turns round at 0 and 2, so one sweep takes 16
        /// updates and a full pulse takes 32.
        /// </summary>
        private const float MARKER_CHANGE_SPEED = 0.125f;
        private const float MARKER_CHANGE_AMOUNT = 2f;
        /// <summary>
        /// coverOffset holds one of these three vectors and doubles as the mode flag: zero for race
        /// or battle, 50 px up for practice and 100 px up for single player. Navigation, the start
        /// check and board placement all compare against these exact constants.
        /// </summary>
        private static readonly Vector2 COVER_OFFSET_RACE_OR_BATTLE = new Vector2(0f, 0f);
        private static readonly Vector2 COVER_OFFSET_PRACTICE = new Vector2(0f, -50f);
        private static readonly Vector2 COVER_OFFSET_SINGLEPLAYER = new Vector2(0f, -100f);
        private Tile<Inputs> gameBoard;
        private Tile<Inputs> robotBoard;
        private Tile<Inputs> audioBoard;
        private Tile<Inputs> highscoreBoard;
        private Tile<Inputs> coverBoard;
        private CoverStates coverState; // Det som visas nu.
        private Vector2 coverOffset; // När man väljer Singleplayer så förskjuts tavlorna detta värde.
        private Settings settingsBeforePractice; // Sparar inställningar innför att man börjar träningsläge.
        private Settings settingsBeforeSingleplayer; // Ungefär samma sak som settingsBeforePractice.
        /// <summary>
        /// Grid indexed [column, row]. Row 0 holds the mode buttons, 1 how-to-play, 2 start, 3 map
        /// type or map, 4 time/stock, 5 its slider, 6 item rate, 7 respawn slider, 8 shield, 9
        /// charge, 10 fuel, 11 sound volume and 12 music volume. Unused cells stay null, and moving
        /// right and restyling a row both stop at the first null cell.
        /// </summary>
        private Tile<Inputs>[,] buttons = new Tile<Inputs>[5, 13]; // Alla knappar i menyn. Och sliders.
        /// <summary>
        /// Row 3 is shared by two sets of four buttons; the Race and Battle handlers swap which set
        /// sits in the grid and which one is visible.
        /// </summary>
        private Button[] mapTypeButtons = new Button[4]; // Vissa knappar kan ändra status ifall man väljer ta battle/race.
        private Button[] mapButtons = new Button[4];
        /// <summary>
        /// X is the column and Y is the row into buttons. All four players move this same pointer.
        /// </summary>
        private Point buttonPointer; // Vilken knapp som man har valt.
        /// <summary>
        /// Indexed [entry, field] for ten entries; OnSceneShow fills field 0 with the name, 1 with
        /// the travel distance and 2 with the score.
        /// </summary>
        private TextArea<Inputs>[,] highscoreEntries = new TextArea<Inputs>[10, 3]; // Highscore-bren.
        private PlayerBox[] playerBoxes = new PlayerBox[4]; // Förhandsvisar kanerna spelarna.
        private PlayerBox playerBox; // Ägaren av denna box ändras beroende på vad som väljs.
        private PlayerIndex currentPlayerIndex; // Ägaren av playerBox.
        private Tile<Inputs> getReady;
        /// <summary>
        /// Order matters for the rotations set in the constructor: 0 is left, 1 right, 2 top and 3
        /// bottom, matching the positions computed in CloseValue.
        /// </summary>
        private Tile<Inputs>[] closers = new Tile<Inputs>[4]; // De svarta balkarna i men menyn som stänger in menyn.
        /// <summary>
        /// -1 means the menu is open and the bars are hidden; values from 0 to 1 measure how far
        /// the bars have closed.
        /// </summary>
        private float closeValue; // Hur långt in balkarna skall är.
        /// <summary>
        /// The setter also places the bars. The left bar runs from x = -115 at 0 to Scene.Width/2
        /// at 1, and the right bar mirrors it; the top and bottom bars move from the screen edges
        /// to the centre line. With Width 1280 and a value of 0.5, the left bar is at -115 + 0.5 *
        /// 755 = 262.5. Any negative value hides all four bars.
        /// </summary>
        public float CloseValue { get { return closeValue; } private set { closeValue = value; closers[0].Position = new Vector2(-5 * 23f + CloseValue * (Scene.Width / 2 + 5 * 23), Scene.Height / 2); closers[1].Position = new Vector2(Scene.Width + 5 * 23 - CloseValue * (Scene.Width / 2 + 5 * 23), Scene.Height / 2); closers[2].Position = new Vector2(Scene.Width / 2, CloseValue * Scene.Height / 2f); closers[3].Position = new Vector2(Scene.Width / 2, Scene.Height - CloseValue * Scene.Height / 2f); if (CloseValue < 0f) foreach (Tile<Inputs> b in closers) b.Visible = false; } }
        private Instructions instructions; // När man är i menyn visas instruktionslådan.
        private GameEngine gameEngine; // Kommunicerar med spelmotorn.
        public GameEngine GameEngine { get { return gameEngine; } set { gameEngine = value; } }
        private MenuScene menuScene; // Denna scen
        /// <summary>
        /// Auto-repeat for held left or right on a slider. Each held update adds sliderSpeed to
        /// sliderBuffer and then raises the speed by 0.0025, and each time the buffer passes 1 the
        /// value moves by one. Starting from 0.075, the buffer first reaches 1.065 on the twelfth
        /// held update.
        /// </summary>
        private float sliderSpeed; // Sätts högre och högre så länge man håller nere vänster eller höger.
        private float sliderBuffer; // Behövs för att sliders skall åka mjukt.
        private float markerVariation; // Markören i menyn svävar runt medan man är i menyn.
        private int markerDirection = 1;
        /// <summary>
        /// Ten pixels above the bottom of the cover board. Text areas low on the screen and the
        /// selection marker are only shown when they end above this line, so nothing shows under
        /// the cover.
        /// </summary>
        public int MaxDrawY { get { return coverBoard.BoundingBox.Bottom - 10; } }

        /// <summary>
        /// Builds the whole menu in a fixed order. Controls whose handlers refer to other controls,
        /// such as the time/stock buttons that change slider 5, only get their initial Hover after
        /// those controls exist. The default-setting block near the end then fires each handler
        /// once to seed engine.Settings.
        /// </summary>
        public MenuBody(MenuScene scene)
            : base(scene, Vector2.Zero) // Detta och nästa koden är svår att läsa, det mesta handlar om själva menyn, inställningarna och sånt.
        {
            menuScene = scene;
            // The tiled background is 250 px wider than the scene and starts 115 px to the left,
            // the same offset the closing bars use off screen.
            new Background<Inputs>(Scene, "Menu/Background", Background<Inputs>.BackgroundOptions.Tile) { Area = new Rectangle(0, 0, Scene.Width + 250, Scene.Height), Position = new Vector2(-5 * 23f, 0f) };
            instructions = new Instructions(Scene);
            for (int i = 0; i < 4; i++)
            {
                // The bars are scaled ten times and stay hidden until Start makes them visible.
                closers[i] = new Tile<Inputs>(Scene, Vector2.Zero) { Sprite = SpriteLibrary.Get("Menu/Closer"), Scale = new Vector2(10f), DepthValue = -800, Visible = false, InterfaceItem = true, };
            }
            // Each bar is rotated to face the centre from its own side: left, right, top and
            // bottom, in the order CloseValue positions them.
            closers[0].Angle = MathHelper.PiOver2;
            closers[1].Angle = -MathHelper.PiOver2;
            closers[2].Angle = 0;
            closers[3].Angle = MathHelper.Pi;
            getReady = new Tile<Inputs>(Scene, new Vector2(Scene.Width / 2, Scene.Height / 2)) { Sprite = SpriteLibrary.Get("Menu/GetReady"), InterfaceItem = true };
            // Centres the image on the screen by moving it back by half its scaled frame size.
            getReady.Position -= new Vector2(getReady.Sprite.FrameWidth / 2, getReady.Sprite.FrameHeight / 2) * getReady.Scale;
            getReady.DepthValue = -900;
            DepthValue = -550;
            // The cast engine is captured by every handler below, so Settings changes go to this
            // engine instance.
            GameEngine engine = (GameEngine)Engine;
            GameEngine = engine;
            // Nedan görs tavlorna osv.
            Sprite = SpriteLibrary.Get("Menu/Body");
            // The boards start stacked 50 px apart, from 370 to 520 below the body. The cover
            // board starts at the same spot as the highscore board.
            Position = new Vector2(120f, 55f);
            // Board depths step down by 3 from the game board to the cover board, and each control
            // gets its board's depth minus 1, so every board and its controls keep their own
            // layer.
            gameBoard = new MenuTile(this, Position + new Vector2(0f, 370f)) { Sprite = SpriteLibrary.Get("Menu/GameBoard"), DepthValue = DepthValue + 15 };
            robotBoard = new MenuTile(this, Position + new Vector2(0f, 420f)) { Sprite = SpriteLibrary.Get("Menu/RobotBoard"), DepthValue = DepthValue + 12 };
            audioBoard = new MenuTile(this, Position + new Vector2(0f, 470f)) { Sprite = SpriteLibrary.Get("Menu/AudioBoard"), DepthValue = DepthValue + 9 };
            highscoreBoard = new MenuTile(this, Position + new Vector2(0f, 520f)) { Sprite = SpriteLibrary.Get("Menu/HighscoreBoard"), DepthValue = DepthValue + 6 };
            coverBoard = new Tile<Inputs>(Scene, Position + new Vector2(0f, 520f)) { Sprite = SpriteLibrary.Get("Menu/CoverBoard"), DepthValue = DepthValue + 3 };
            for (int i = 0; i < 4; i++)
            {
                // Four mode buttons 225 px apart. Each uses two frames of one sheet, active at i*2
                // and inactive at i*2+1, so button 2 shows frame 4 when selected and frame 5
                // otherwise.
                buttons[i, 0] = new Button(this, Position + new Vector2(142f + 225 * i, 55f)) { Sprite = SpriteLibrary.Get("Menu/MainButtons"), DepthValue = DepthValue - 1, Index = i, ActiveImage = i * 2, InactiveImage = 1 + i * 2, };
                ((Button)buttons[i, 0]).Hovered += delegate(GameObject<Inputs> s)
                {
                    // The handler only acts when the button is not already on its active frame.
                    // Update calls Hover before it sets the frames, so this check sees the
                    // previous frame and the mode logic runs once, when the mode changes.
                    if (((Button)s).FrameIndex != ((Button)s).ActiveImage)
                        switch (((Button)s).Index)
                        {
                            // Race puts the map-type set into row 3 and hides the set that was
                            // there. It leaves coverOffset unchanged.
                            case 0: // Race
                                engine.Settings.GameType = GameTypes.Race;
                                for (int j = 0; j < 4; j++)
                                {
                                    buttons[j, 3].Visible = false;
                                    buttons[j, 3] = mapTypeButtons[j];
                                    buttons[j, 3].Visible = true;
                                }
                                break;
                            // Battle puts the map set into row 3.
                            case 1: // Battle
                                engine.Settings.GameType = GameTypes.Battle;
                                for (int j = 0; j < 4; j++)
                                {
                                    buttons[j, 3].Visible = false;
                                    buttons[j, 3] = mapButtons[j];
                                    buttons[j, 3].Visible = true;
                                }
                                // When coming from practice or single player, Battle plays the
                                // open sound and copies five fields back from the snapshot taken
                                // when practice began.
                                if (coverOffset != COVER_OFFSET_RACE_OR_BATTLE)
                                {
                                    AudioPlayer.PlaySound("MenuOpen");
                                    engine.Settings.GameType = settingsBeforePractice.GameType;
                                    engine.Settings.EndCondition = settingsBeforePractice.EndCondition;
                                    engine.Settings.TimeOrStock = settingsBeforePractice.TimeOrStock;
                                    engine.Settings.Map = settingsBeforePractice.Map;
                                    engine.Settings.ItemRate = settingsBeforePractice.ItemRate;
                                }
                                coverOffset = COVER_OFFSET_RACE_OR_BATTLE;
                                break;
                            // Practice from race or battle snapshots the current settings, then
                            // forces an endless timed battle: TimeOrStock = int.MaxValue, Floor
                            // map and high item rate.
                            case 2: // PRACTICE
                                if (coverOffset == COVER_OFFSET_RACE_OR_BATTLE)
                                {
                                    settingsBeforePractice = engine.Settings; // Sparar inställningar innför man startar träningsspel, för att se vad som var inställt från början.
                                    engine.Settings.GameType = GameTypes.Battle; // Vad man än har i inställningarna så ändrar den här.
                                    engine.Settings.EndCondition = EndConditions.Time;
                                    engine.Settings.TimeOrStock = int.MaxValue;
                                    engine.Settings.Map = Maps.Floor;
                                    engine.Settings.ItemRate = ItemRates.High;
                                }
                                else
                                {
                                    // Coming from single player, practice restores that mode's
                                    // snapshot instead. It then disconnects all four players,
                                    // because single player had connected exactly one.
                                    engine.Settings = settingsBeforeSingleplayer;
                                    for (int j = 0; j < 4; j++)
                                        GameEngine.DisconnectPlayer((PlayerIndex)j);
                                }
                                AudioPlayer.PlaySound("MenuOpen");
                                coverOffset = COVER_OFFSET_PRACTICE;
                                break;
                            case 3: // SINGLEPLAYER
                                // Runs each time the single-player button becomes active. It
                                // snapshots the settings, then forces a one-stock hazardous race
                                // with no items, a 3-second respawn, and shield and charge on.
                                settingsBeforeSingleplayer = engine.Settings; // Sparar inställningar innför man startar singleplayer
                                engine.Settings.GameType = GameTypes.Race; // Vad man än har i inställningarna så ändrar den här.
                                engine.Settings.EndCondition = EndConditions.Stock;
                                engine.Settings.TimeOrStock = 1;
                                engine.Settings.FuelLevel = FuelLevels.Normal;
                                engine.Settings.MapType = MapTypes.Hazardous;
                                engine.Settings.ItemRate = ItemRates.None;
                                engine.Settings.RespawnTime = 3;
                                engine.Settings.ShieldOn = true;
                                engine.Settings.ChargeOn = true;
                                AudioPlayer.PlaySound("MenuOpen");
                                coverOffset = COVER_OFFSET_SINGLEPLAYER;
                                break;
                        }
                };
            }
            // Row 1 has only this one cell. Clicking it sets the instructions box to stage 0.
            buttons[0, 1] = new Button(this, Position + new Vector2(330f, 105f)) { Sprite = SpriteLibrary.Get("Menu/HowToPlayButton"), DepthValue = DepthValue - 1 };
            ((Button)buttons[0, 1]).Clicked += delegate(GameObject<Inputs> s) { instructions.Stage = 0; }; // Visar instruktionslådan
            for (int i = 0; i < 2; i++) // Skapar förhandsvisningarna av spelarna.
                for (int j = 0; j < 2; j++)
                {
                    // index = j + 2i lays the four small boxes out in two rows: 0 and 1 on top, 2
                    // and 3 below. The right column is 472 px across and the second row is 61 px
                    // down.
                    int index = j + (i * 2);
                    playerBoxes[index] = new PlayerBox(Scene, Position + new Vector2(86f + j * 472, 163f + i * 61), (PlayerIndex)index, PlayerBox.Sizes.Small);
                    playerBoxes[index].DepthValue = DepthValue - 3;
                }
            // The large box is only shown in single player, where Update sets its owner to the one
            // connected player.
            playerBox = new PlayerBox(Scene, Position + new Vector2(163f, 165f), PlayerIndex.One, PlayerBox.Sizes.Big) { DepthValue = DepthValue - 3, Visible = false };
            buttons[0, 2] = new Button(this, Position + new Vector2(230f, 290f)) { Sprite = SpriteLibrary.Get("Menu/StartButton"), DepthValue = DepthValue - 1 };
            ((Button)buttons[0, 2]).Clicked += delegate(GameObject<Inputs> s)
            {
                // Race and battle need at least two connected players, while practice and single
                // player need one. Otherwise the Fail sound plays and nothing starts.
                if ((coverOffset == COVER_OFFSET_RACE_OR_BATTLE && engine.PlayersCount >= 2) || (coverOffset != COVER_OFFSET_RACE_OR_BATTLE && engine.PlayersCount >= 1))
                    Start();
                else
                    this.AudioPlayer.PlaySound("Fail");
            };
            // First fills row 3 with the map-type buttons and keeps them in mapTypeButtons. The
            // next loop overwrites the grid cells with the map buttons.
            for (int i = 0; i < 4; i++) // Här görs den första listan med knappar.
            {
                buttons[i, 3] = new Button(this, gameBoard.Position + new Vector2(BUTTON_START_X + BUTTON_HORIZONTAL_DISTANCE * i, BUTTON_START_Y)) { Sprite = SpriteLibrary.Get("Menu/MapTypeButtons"), ActiveImage = i * 2, InactiveImage = 1 + i * 2, DepthValue = gameBoard.DepthValue - 1, Index = i };
                ((Button)buttons[i, 3]).Hovered += delegate(GameObject<Inputs> s)
                {
                    if (((Button)s).Index == 0)
                        engine.Settings.MapType = MapTypes.Empty;
                    else if (((Button)s).Index == 1)
                        engine.Settings.MapType = MapTypes.Simple;
                    else if (((Button)s).Index == 2)
                        engine.Settings.MapType = MapTypes.Standard;
                    else if (((Button)s).Index == 3)
                        engine.Settings.MapType = MapTypes.Hazardous;
                };
                // This reference keeps the map-type buttons reachable after the grid cells are
                // overwritten, so the Race handler can swap them back in.
                mapTypeButtons[i] = (Button)buttons[i, 3];
                gameBoard.Attach(buttons[i, 3]);
            }
            (buttons[2, 3]).FrameIndex = 4;
            ((Button)buttons[2, 3]).Hover();
            // After this loop, row 3 of the grid holds the map buttons. The Hover on the Race
            // button near the end of the constructor runs the Race case whenever that button is
            // not yet on its active frame, which swaps the map-type set back in.
            for (int i = 0; i < 4; i++)
            {
                buttons[i, 3] = new Button(this, gameBoard.Position + new Vector2(BUTTON_START_X + BUTTON_HORIZONTAL_DISTANCE * i, BUTTON_START_Y)) { Sprite = SpriteLibrary.Get("Menu/MapButtons"), ActiveImage = i * 2, InactiveImage = 1 + i * 2, DepthValue = gameBoard.DepthValue - 1, Index = i };
                ((Button)buttons[i, 3]).Hovered += delegate(GameObject<Inputs> s)
                {
                    if (((Button)s).Index == 0)
                        engine.Settings.Map = Maps.Platforms;
                    else if (((Button)s).Index == 1)
                        engine.Settings.Map = Maps.Floor;
                    else if (((Button)s).Index == 2)
                        engine.Settings.Map = Maps.Bunkers;
                    else if (((Button)s).Index == 3)
                        engine.Settings.Map = Maps.Void;
                };
                mapButtons[i] = (Button)buttons[i, 3];
                gameBoard.Attach(buttons[i, 3]);
            }
            (buttons[0, 3]).FrameIndex = 0;
            ((Button)buttons[0, 3]).Hover();
            // Time/stock choice. Besides EndCondition, the handler changes the unit text of the
            // slider in row 5, which is why this row gets no Hover until that slider exists.
            for (int i = 0; i < 2; i++)
            {
                buttons[i, 4] = new Button(this, gameBoard.Position + new Vector2(BUTTON_START_X + BUTTON_HORIZONTAL_DISTANCE * i, BUTTON_START_Y + BUTTON_VERTICAL_DISTANCE)) { Sprite = SpriteLibrary.Get("Menu/TimeStockButtons"), ActiveImage = i * 2, InactiveImage = 1 + i * 2, DepthValue = gameBoard.DepthValue - 1, Index = i };
                ((Button)buttons[i, 4]).Hovered += delegate(GameObject<Inputs> s)
                {
                    if (((Button)s).Index == 0)
                    {
                        engine.Settings.EndCondition = EndConditions.Time;
                        ((Slider)buttons[0, 5]).ExtraCharacters = " minutes";
                    }
                    else if (((Button)s).Index == 1)
                    {
                        engine.Settings.EndCondition = EndConditions.Stock;
                        ((Slider)buttons[0, 5]).ExtraCharacters = " stock";
                    }
                };
                gameBoard.Attach(buttons[i, 4]);
            }
            (buttons[0, 4]).FrameIndex = 0;
            // Limit slider for the end condition, from 1 to 99. Each change writes TimeOrStock, as
            // minutes or as stock depending on row 4.
            buttons[0, 5] = new Slider(this, gameBoard.Position + new Vector2(BUTTON_START_X + SLIDER_HORIZONTAL_DISTANCE, BUTTON_START_Y + BUTTON_VERTICAL_DISTANCE * 2)) { DepthValue = gameBoard.DepthValue - 1, MinValue = 1, MaxValue = 99, ExtraCharacters = " minutes" };
            ((Slider)buttons[0, 5]).ValueChanged += delegate(GameObject<Inputs> s) { engine.Settings.TimeOrStock = ((Slider)s).Value; };
            gameBoard.Attach(buttons[0, 5]);
            // Item rate row with four options. The default frame 4 is the active frame of index 2,
            // which is Normal.
            for (int i = 0; i < 4; i++)
            {
                buttons[i, 6] = new Button(this, gameBoard.Position + new Vector2(BUTTON_START_X + BUTTON_HORIZONTAL_DISTANCE * i, BUTTON_START_Y + BUTTON_VERTICAL_DISTANCE * 3)) { Sprite = SpriteLibrary.Get("Menu/ItemRateButtons"), ActiveImage = i * 2, InactiveImage = 1 + i * 2, DepthValue = gameBoard.DepthValue - 1, Index = i };
                ((Button)buttons[i, 6]).Hovered += delegate(GameObject<Inputs> s)
                {
                    if (((Button)s).Index == 0)
                        engine.Settings.ItemRate = ItemRates.None;
                    else if (((Button)s).Index == 1)
                        engine.Settings.ItemRate = ItemRates.Low;
                    else if (((Button)s).Index == 2)
                        engine.Settings.ItemRate = ItemRates.Normal;
                    else if (((Button)s).Index == 3)
                        engine.Settings.ItemRate = ItemRates.High;
                };
                gameBoard.Attach(buttons[i, 6]);
            }
            (buttons[2, 6]).FrameIndex = 4;
            // Respawn time slider on the robot board, from 1 to 99 seconds.
            buttons[0, 7] = new Slider(this, robotBoard.Position + new Vector2(BUTTON_START_X + SLIDER_HORIZONTAL_DISTANCE, BUTTON_START_Y)) { DepthValue = robotBoard.DepthValue - 1, MinValue = 1, MaxValue = 99, ExtraCharacters = " seconds" };
            ((Slider)buttons[0, 7]).ValueChanged += delegate(GameObject<Inputs> s) { engine.Settings.RespawnTime = ((Slider)s).Value; };
            robotBoard.Attach(buttons[0, 7]);
            // Shield on/off: index 0 turns it on and index 1 turns it off. Row 9 below uses the
            // same sprite for charge.
            for (int i = 0; i < 2; i++)
            {
                buttons[i, 8] = new Button(this, robotBoard.Position + new Vector2(BUTTON_START_X + BUTTON_HORIZONTAL_DISTANCE * i, BUTTON_START_Y + BUTTON_VERTICAL_DISTANCE)) { Sprite = SpriteLibrary.Get("Menu/OnOffButtons"), ActiveImage = i * 2, InactiveImage = 1 + i * 2, DepthValue = robotBoard.DepthValue - 1, Index = i };
                ((Button)buttons[i, 8]).Hovered += delegate(GameObject<Inputs> s)
                {
                    if (((Button)s).Index == 0)
                        engine.Settings.ShieldOn = true;
                    else if (((Button)s).Index == 1)
                        engine.Settings.ShieldOn = false;
                };
                robotBoard.Attach(buttons[i, 8]);
            }
            (buttons[0, 8]).FrameIndex = 0;
            for (int i = 0; i < 2; i++)
            {
                buttons[i, 9] = new Button(this, robotBoard.Position + new Vector2(BUTTON_START_X + BUTTON_HORIZONTAL_DISTANCE * i, BUTTON_START_Y + BUTTON_VERTICAL_DISTANCE * 2)) { Sprite = SpriteLibrary.Get("Menu/OnOffButtons"), ActiveImage = i * 2, InactiveImage = 1 + i * 2, DepthValue = robotBoard.DepthValue - 1, Index = i };
                ((Button)buttons[i, 9]).Hovered += delegate(GameObject<Inputs> s)
                {
                    if (((Button)s).Index == 0)
                        engine.Settings.ChargeOn = true;
                    else if (((Button)s).Index == 1)
                        engine.Settings.ChargeOn = false;
                };
                robotBoard.Attach(buttons[i, 9]);
            }
            (buttons[0, 9]).FrameIndex = 0;
            // Fuel level row with three buttons: Normal, Double and Infinite.
            for (int i = 0; i < 3; i++)
            {
                buttons[i, 10] = new Button(this, robotBoard.Position + new Vector2(BUTTON_START_X + BUTTON_HORIZONTAL_DISTANCE * i, BUTTON_START_Y + BUTTON_VERTICAL_DISTANCE * 3)) { Sprite = SpriteLibrary.Get("Menu/FuelLevelButtons"), ActiveImage = i * 2, InactiveImage = 1 + i * 2, DepthValue = robotBoard.DepthValue - 1, Index = i };
                ((Button)buttons[i, 10]).Hovered += delegate(GameObject<Inputs> s)
                {
                    if (((Button)s).Index == 0)
                        engine.Settings.FuelLevel = FuelLevels.Normal;
                    else if (((Button)s).Index == 1)
                        engine.Settings.FuelLevel = FuelLevels.Double;
                    else if (((Button)s).Index == 2)
                        engine.Settings.FuelLevel = FuelLevels.Infinite;
                };
                robotBoard.Attach(buttons[i, 10]);
            }
            (buttons[0, 10]).FrameIndex = 0;

            // Sound volume from 0 to 100 percent. The handler maps it to 0..1, so a value of 75
            // gives 0.75.
            buttons[0, 11] = new Slider(this, audioBoard.Position + new Vector2(BUTTON_START_X + SLIDER_HORIZONTAL_DISTANCE, BUTTON_START_Y)) { DepthValue = audioBoard.DepthValue - 1, MinValue = 0, MaxValue = 100, ExtraCharacters = " %" };
            // Captured by the sound slider's handler: while it is true, setting the starting
            // volume during construction does not play the Clock sound. It is cleared once the
            // defaults are applied.
            bool firstTime = true;
            ((Slider)buttons[0, 11]).ValueChanged += delegate(GameObject<Inputs> s)
            {
                AudioPlayer.SoundVolumeSetting = ((Slider)s).Value / 100f;
                if (!firstTime)
                    AudioPlayer.PlaySound("Clock");
            };
            audioBoard.Attach(buttons[0, 11]);
            // Music volume slider, mapped to 0..1 the same way as sound.
            buttons[0, 12] = new Slider(this, audioBoard.Position + new Vector2(BUTTON_START_X + SLIDER_HORIZONTAL_DISTANCE, BUTTON_START_Y + BUTTON_VERTICAL_DISTANCE)) { DepthValue = audioBoard.DepthValue - 1, MinValue = 0, MaxValue = 100, ExtraCharacters = " %" };
            ((Slider)buttons[0, 12]).ValueChanged += delegate(GameObject<Inputs> s) { AudioPlayer.MusicVolumeSetting = ((Slider)s).Value / 100f; };
            audioBoard.Attach(buttons[0, 12]);

            ((Button)buttons[0, 0]).Hover();
            (buttons[0, 0]).FrameIndex = 0;
            ((Button)buttons[0, 4]).Hover();
            ((Slider)buttons[0, 5]).Value = 3;
            ((Button)buttons[2, 6]).Hover();
            ((Slider)buttons[0, 7]).Value = 3;
            ((Button)buttons[0, 8]).Hover();
            ((Button)buttons[0, 9]).Hover();
            ((Button)buttons[0, 10]).Hover();
            ((Slider)buttons[0, 11]).Value = (int)(AudioPlayer.SoundVolumeSetting * 100f);
            ((Slider)buttons[0, 12]).Value = (int)(AudioPlayer.MusicVolumeSetting * 100f);
            // The Hover calls and Value assignments just above run each handler once, seeding
            // engine.Settings with the defaults: 3 minutes, 3-second respawn, shield, charge and
            // normal fuel. The volume sliders read the current audio settings, and the int cast
            // truncates, so 0.755 shows as 75.
            firstTime = false;

            // Lays out ten highscore entries. i is the row (0 to 4), j is the block (left or
            // right, 470 px apart), and entry = i + 5j. Entries 0 to 4 run down the left side and
            // 5 to 9 down the right, 34 px apart from y = 90.
            for (int i = 0; i < 5; i++)
                for (int j = 0; j < 2; j++)
                    for (int z = 0; z < 3; z++)
                    {
                        // Three fields per entry: at x = 60 with width 190, x = 275 with width
                        // 103, and x = 400 with width 67. All three scale their text down when it
                        // overflows.
                        switch (z)
                        {
                            case 0:
                                highscoreEntries[i + (j * 5), z] = new TextArea<Inputs>(Scene, highscoreBoard.Position + new Vector2(60 + 470 * j, 90 + 34 * i)) { Size = new Vector2(190f, 25f), HorizontalAlignment = HorizontalAlignments.Middle, VerticalAlignment = VerticalAlignments.Middle, Font = "HighscoreEntry", DepthValue = highscoreBoard.DepthValue - 1, OverflowAction = OverflowActions.Scale };
                                break;
                            case 1:
                                highscoreEntries[i + (j * 5), z] = new TextArea<Inputs>(Scene, highscoreBoard.Position + new Vector2(275 + 470 * j, 90 + 34 * i)) { Size = new Vector2(103f, 25f), HorizontalAlignment = HorizontalAlignments.Middle, VerticalAlignment = VerticalAlignments.Middle, Font = "HighscoreEntry", DepthValue = highscoreBoard.DepthValue - 1, OverflowAction = OverflowActions.Scale };
                                break;
                            case 2:
                                highscoreEntries[i + (j * 5), z] = new TextArea<Inputs>(Scene, highscoreBoard.Position + new Vector2(400 + 470 * j, 90 + 34 * i)) { Size = new Vector2(67f, 25f), HorizontalAlignment = HorizontalAlignments.Middle, VerticalAlignment = VerticalAlignments.Middle, Font = "HighscoreEntry", DepthValue = highscoreBoard.DepthValue - 1, OverflowAction = OverflowActions.Scale };
                                break;
                        }
                        highscoreBoard.Attach(highscoreEntries[i + (j * 5), z]);
                    }

            // Löpandebandet i bakgrunden.
            for (int i = 0; i < 8; i++)
                new ConveyorBelt(this, HelpFunctions.GetPosition(new Vector2(0f, 100f), -0.25f, -400 + i * 100));
            // Repeating timer that spawns a new conveyor part at (-165, 100) on each alarm, except
            // while the scene reports a production stop.
            Timer conveyorTimer = new Timer(this) { Loop = true };
            conveyorTimer.Alarm += delegate(Timer s)
            {
                if (!menuScene.IsProductionStop)
                    new ConveyorPart(this, new Vector2(-165f, 100f));
            };
            conveyorTimer.Start(100);
        }
        /// <summary>
        /// Runs every Update and after each connect. It calls ConnectPlayer again for every
        /// connected index, then gives each signed-in gamer whose index is connected the player
        /// profile found by gamertag.
        /// </summary>
        private void UpdatePlayers()
        {
            for (int i = 0; i < 4; i++)
            {
                PlayerIndex index = (PlayerIndex)i;
                if (GameEngine.PlayerIsConnected(index))
                    GameEngine.ConnectPlayer(index);
            }
            foreach (SignedInGamer g in Gamer.SignedInGamers)
                if (GameEngine.PlayerIsConnected(g.PlayerIndex))
                    GameEngine.SetPlayer(g.PlayerIndex, GameEngine.GetPlayer(g.Gamertag));
        }
        /// <summary>
        /// One frame of the menu: the closing animation, the marker pulse, input from all four
        /// players, board movement, text visibility, then the base update.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Once Start has set CloseValue to 0, the bars close by 0.01 per update, which takes
            // about 100 updates. The get-ready image then gains 0.0075 alpha per update and
            // reaches full after about 134 more, at which point GotoBattle is called.
            if (CloseValue != -1f)
            {
                if (CloseValue < 1f)
                    CloseValue += 0.01f;
                else
                {
                    getReady.Alpha += 0.0075f;
                    if (getReady.Alpha >= 1f)
                        GameEngine.GotoBattle();
                }
            }

            // Pulse for the marker drawn by Draw; the direction flips at either end of the 0..2
            // range.
            markerVariation += MARKER_CHANGE_SPEED * markerDirection;
            if (markerVariation >= MARKER_CHANGE_AMOUNT || markerVariation <= 0f)
                markerDirection *= -1;

            // Set when any player holds left or right on a slider this update. If nobody does, the
            // repeat speed and buffer are reset after the loop.
            bool moveSlider = false;
            // Input is only read while the menu is open. For each player only the first matching
            // branch below runs per update, and all of them move the same pointer.
            if (CloseValue == -1f) // Om man är i menyn
                for (int i = 0; i < 4; i++) // För varje spelare
                {
                    bool changed = false;
                    PlayerIndex player = (PlayerIndex)i;
                    // Left on a slider lowers its value by one. On a button it moves the pointer
                    // one column left, unless it is already in column 0.
                    if (Input.Get(Inputs.MenuLeft, InputState.Pressed, player)) // Här är koden basic, och typ det mesta fungerar likadant med höger, up och down.
                    {
                        if (buttons[buttonPointer.X, buttonPointer.Y] is Slider)
                        {
                            ((Slider)buttons[buttonPointer.X, buttonPointer.Y]).Value -= 1;
                            changed = true;
                        }
                        else if (buttonPointer.X > 0)
                        {
                            buttonPointer.X--;
                            changed = true;
                        }
                    }
                    else if (Input.Get(Inputs.MenuLeft, InputState.Down, player) && buttons[buttonPointer.X, buttonPointer.Y] is Slider)
                    {
                        sliderBuffer += sliderSpeed;
                        sliderSpeed += 0.0025f;
                        if (sliderBuffer >= 1f)
                        {
                            sliderBuffer -= 1f;
                            ((Slider)buttons[buttonPointer.X, buttonPointer.Y]).Value -= 1;
                        }
                        moveSlider = true;
                        changed = true;
                    }
                    else if (Input.Get(Inputs.MenuRight, InputState.Pressed, player))
                    {
                        if (buttons[buttonPointer.X, buttonPointer.Y] is Slider)
                        {
                            ((Slider)buttons[buttonPointer.X, buttonPointer.Y]).Value += 1;
                            changed = true;
                        }
                        else if (buttons[buttonPointer.X + 1, buttonPointer.Y] != null)
                        {
                            buttonPointer.X++;
                            changed = true;
                        }
                    }
                    else if (Input.Get(Inputs.MenuRight, InputState.Down, player) && buttons[buttonPointer.X, buttonPointer.Y] is Slider)
                    {
                        sliderBuffer += sliderSpeed;
                        sliderSpeed += 0.0025f;
                        if (sliderBuffer >= 1f)
                        {
                            sliderBuffer -= 1f;
                            ((Slider)buttons[buttonPointer.X, buttonPointer.Y]).Value += 1;
                        }
                        moveSlider = true;
                        changed = true;
                    }
                    else if (Input.Get(Inputs.MenuUp, InputState.Pressed, player) && buttonPointer.Y > 0)
                    {
                        buttonPointer.Y -= 1;
                        if (coverOffset == COVER_OFFSET_PRACTICE && buttonPointer.Y >= 3 && buttonPointer.Y <= 6)
                            buttonPointer.Y = 2;
                        else if (coverOffset == COVER_OFFSET_SINGLEPLAYER && buttonPointer.Y >= 3 && buttonPointer.Y <= 10)
                            buttonPointer.Y = 2;
                        // The column is reset to 0, then walked right to the button showing its
                        // active frame, which is the row's current choice. It stops at once on a
                        // cell that is not a Button.
                        buttonPointer.X = 0;
                        while (buttons[buttonPointer.X, buttonPointer.Y] is Button && ((Button)buttons[buttonPointer.X, buttonPointer.Y]).FrameIndex != ((Button)buttons[buttonPointer.X, buttonPointer.Y]).ActiveImage)
                            buttonPointer.X++;
                        changed = true;
                    }
                    else if (Input.Get(Inputs.MenuDown, InputState.Pressed, player) && buttonPointer.Y < buttons.GetLength(1) - 1)
                    {
                        buttonPointer.Y += 1;
                        if (coverOffset == COVER_OFFSET_PRACTICE && buttonPointer.Y >= 3 && buttonPointer.Y <= 6)
                            buttonPointer.Y = 7;
                        else if (coverOffset == COVER_OFFSET_SINGLEPLAYER && buttonPointer.Y >= 3 && buttonPointer.Y <= 10)
                            buttonPointer.Y = 11;
                        buttonPointer.X = 0;
                        while (buttons[buttonPointer.X, buttonPointer.Y] is Button && ((Button)buttons[buttonPointer.X, buttonPointer.Y]).FrameIndex != ((Button)buttons[buttonPointer.X, buttonPointer.Y]).ActiveImage)
                            buttonPointer.X++;
                        changed = true;
                    }
                    else if (Input.Get(Inputs.ToggleAutofire, InputState.Pressed, player) && GameEngine.PlayerIsConnected(player))
                    {
                        GameEngine.GetPlayer(player).AutoFire = !GameEngine.GetPlayer(player).AutoFire;
                        changed = true;
                    }
                    else if (Input.Get(Inputs.NextRobot, InputState.Pressed, player) && GameEngine.PlayerIsConnected(player))
                    {
                        GameEngine.NextRobot(player);
                        changed = true;
                    }
                    else if (Input.Get(Inputs.MenuClick, InputState.Pressed, player) || (coverOffset == COVER_OFFSET_SINGLEPLAYER && Input.Get(Inputs.Connect, InputState.Pressed, player)))
                    {
                        if (buttonPointer.Y >= 1 && buttonPointer.Y <= 2)
                            ((Button)buttons[buttonPointer.X, buttonPointer.Y]).Click();
                        else
                        {
                            buttonPointer.X = 0;
                            buttonPointer.Y = 2;
                        }
                        changed = true;
                    }
                    else if (Input.Get(Inputs.Connect, InputState.Pressed, player) && !GameEngine.PlayerIsConnected(player) && coverOffset != COVER_OFFSET_SINGLEPLAYER)
                    {
                        GameEngine.ConnectPlayer(player);
                        UpdatePlayers();
                        AudioPlayer.PlaySound("Threat" + (int)GameEngine.GetPlayer(player).RobotIndex);
                        changed = true;
                    }
                    else if (Input.Get(Inputs.Disconnect, InputState.Pressed, player) && GameEngine.PlayerIsConnected(player) && coverOffset != COVER_OFFSET_SINGLEPLAYER)
                    {
                        GameEngine.DisconnectPlayer(player);
                        AudioPlayer.PlaySound("Disconnect");
                        changed = true;
                    }
                    // After any change, Hover fires the selected button's handler first, which
                    // writes the setting. The row's multi-frame cells are then set to their
                    // inactive frame, up to the first null or single-frame cell, and finally the
                    // selected cell is set to its active frame.
                    if (changed) // Ändrar utseendet av knapparna
                    {
                        if (buttons[buttonPointer.X, buttonPointer.Y] is Button)
                            ((Button)buttons[buttonPointer.X, buttonPointer.Y]).Hover();
                        for (int j = 0; buttons[j, buttonPointer.Y] != null && buttons[j, buttonPointer.Y].Sprite.Frames > 1; j++)
                            if (buttons[j, buttonPointer.Y] is Button)
                                buttons[j, buttonPointer.Y].FrameIndex = ((Button)buttons[j, buttonPointer.Y]).InactiveImage;
                        if (buttons[buttonPointer.X, buttonPointer.Y] is Button)
                            buttons[buttonPointer.X, buttonPointer.Y].FrameIndex = ((Button)buttons[buttonPointer.X, buttonPointer.Y]).ActiveImage;
                        // In single player, whichever player caused the change becomes the only
                        // connected player and owner of the large preview box; the other three are
                        // disconnected and their small boxes hidden.
                        if (coverOffset == COVER_OFFSET_SINGLEPLAYER) // Teckna player box vid singleplayer
                        {
                            for (int j = 0; j < 4; j++)
                            {
                                GameEngine.DisconnectPlayer((PlayerIndex)j);
                                playerBoxes[j].Visible = false;
                            }
                            currentPlayerIndex = (PlayerIndex)i;
                            GameEngine.ConnectPlayer(currentPlayerIndex);
                            playerBox.Visible = true;
                        }
                        else
                        {
                            for (int j = 0; j < 4; j++)
                                playerBoxes[j].Visible = true;
                            playerBox.Visible = false;
                        }
                    }
                }
            UpdatePlayers();
            if (!moveSlider)
            {
                sliderSpeed = 0.075f;
                sliderBuffer = 0f;
            }
            playerBox.Owner = currentPlayerIndex;
            // The section from before this update, compared afterwards to play the section-change
            // sound.
            CoverStates old = coverState;
            // The game board only follows the mode offset. The boards below it move according to
            // the selected row, so the section in use is revealed.
            gameBoard.Position = HelpFunctions.Lerp(gameBoard.Position, gameBoard.StartPosition + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT); // Låter tavlan sakta förflytta sig.
            // Game section, rows 3 to 6. The robot board moves to the game board's bottom edge and
            // the audio board keeps its original spacing below it. In race, battle and practice,
            // the highscore board goes 100 px below the game board and the cover follows the same
            // spacing.
            if (buttonPointer.Y >= 3 && buttonPointer.Y <= 6) // Om man har valt ungefär där tavlan för banspel är. På samma sätt för de andra tavlorna.
            {
                robotBoard.Position = HelpFunctions.Lerp(robotBoard.Position, new Vector2(robotBoard.Position.X, gameBoard.BoundingBox.Bottom) + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                audioBoard.Position = HelpFunctions.Lerp(audioBoard.Position, new Vector2(audioBoard.Position.X, gameBoard.BoundingBox.Bottom) + (audioBoard.StartPosition - robotBoard.StartPosition) + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                if (coverOffset != COVER_OFFSET_SINGLEPLAYER)
                {
                    highscoreBoard.Position = HelpFunctions.Lerp(highscoreBoard.Position, new Vector2(highscoreBoard.Position.X, gameBoard.BoundingBox.Bottom + 100) + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                    coverBoard.Position = HelpFunctions.Lerp(coverBoard.Position, new Vector2(coverBoard.Position.X, gameBoard.BoundingBox.Bottom) + (coverBoard.StartPosition - robotBoard.StartPosition) + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                }
                coverState = CoverStates.Game;
            }
            else if (buttonPointer.Y >= 7 && buttonPointer.Y <= 10)
            {
                robotBoard.Position = HelpFunctions.Lerp(robotBoard.Position, robotBoard.StartPosition + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                audioBoard.Position = HelpFunctions.Lerp(audioBoard.Position, new Vector2(audioBoard.Position.X, robotBoard.StartPosition.Y + robotBoard.BoundingBox.Height) + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                if (coverOffset != COVER_OFFSET_SINGLEPLAYER)
                {
                    highscoreBoard.Position = HelpFunctions.Lerp(highscoreBoard.Position, new Vector2(highscoreBoard.Position.X, robotBoard.BoundingBox.Bottom + 100) + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                    coverBoard.Position = HelpFunctions.Lerp(coverBoard.Position, new Vector2(coverBoard.Position.X, audioBoard.StartPosition.Y + robotBoard.BoundingBox.Height) + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                }
                coverState = CoverStates.Robot;
            }
            else if (buttonPointer.Y >= 11 && buttonPointer.Y <= 12)
            {
                robotBoard.Position = HelpFunctions.Lerp(robotBoard.Position, robotBoard.StartPosition + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                audioBoard.Position = HelpFunctions.Lerp(audioBoard.Position, audioBoard.StartPosition + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                if (coverOffset != COVER_OFFSET_SINGLEPLAYER)
                {
                    highscoreBoard.Position = HelpFunctions.Lerp(highscoreBoard.Position, new Vector2(highscoreBoard.Position.X, audioBoard.BoundingBox.Bottom + 100) + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                    coverBoard.Position = HelpFunctions.Lerp(coverBoard.Position, new Vector2(coverBoard.Position.X, audioBoard.StartPosition.Y + audioBoard.BoundingBox.Height) + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                }
                coverState = CoverStates.Audio;
            }
            else
            {
                robotBoard.Position = HelpFunctions.Lerp(robotBoard.Position, robotBoard.StartPosition + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                audioBoard.Position = HelpFunctions.Lerp(audioBoard.Position, audioBoard.StartPosition + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                if (coverOffset != COVER_OFFSET_SINGLEPLAYER)
                {
                    highscoreBoard.Position = HelpFunctions.Lerp(highscoreBoard.Position, new Vector2(highscoreBoard.Position.X, gameBoard.BoundingBox.Bottom + 100) + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                    coverBoard.Position = HelpFunctions.Lerp(coverBoard.Position, coverBoard.StartPosition + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                }
                coverState = CoverStates.Menu;
            }
            // In single player, the two lower boards follow their own targets. The highscore board
            // stays at its start with the cover just below it, unless the audio section is open,
            // in which case both move below the audio board, with the cover 50 px further down.
            if (coverOffset == COVER_OFFSET_SINGLEPLAYER)
            {
                if (coverState == CoverStates.Audio)
                {
                    highscoreBoard.Position = HelpFunctions.Lerp(highscoreBoard.Position, new Vector2(highscoreBoard.Position.X, audioBoard.StartPosition.Y + audioBoard.BoundingBox.Height) + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                    coverBoard.Position = HelpFunctions.Lerp(coverBoard.Position, new Vector2(coverBoard.Position.X, audioBoard.StartPosition.Y + audioBoard.BoundingBox.Height + 50f) + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                }
                else
                {
                    highscoreBoard.Position = HelpFunctions.Lerp(highscoreBoard.Position, highscoreBoard.StartPosition + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                    coverBoard.Position = HelpFunctions.Lerp(coverBoard.Position, new Vector2(coverBoard.Position.X, highscoreBoard.StartPosition.Y + highscoreBoard.BoundingBox.Height) + coverOffset, COVER_PERCENT_MOVEMENT, COVER_MINIMUM_MOVEMENT);
                }
            }
            if (old != coverState) // Om något byts i menyn så spelas det ljud sak.
                AudioPlayer.PlaySound("MenuOpen");
            // Only text areas whose top lies below y = 500 are affected; they show only when their
            // bottom is above MaxDrawY, so text behind the cover is hidden. Higher text keeps
            // whatever visibility it has.
            foreach (TextArea<Inputs> e in Scene.GetEntities<TextArea<Inputs>>())
            {
                if (e.Area.Top > 500) // Elementen med hög y-värdet är inte med i menyn, och sänkes istället. Därför visas de endast vid ett vist y-värde, och resten sätts osynligt.
                    e.Visible = e.Area.Bottom < MaxDrawY;
            }
            base.Update(gameTime);
        }
        /// <summary>
        /// Only acts while the menu is open (CloseValue -1), so pressing start again during the
        /// close does nothing. Setting 0 places the bars at the screen edges, and Update carries
        /// the animation on from there.
        /// </summary>
        public void Start()
        {
            if (CloseValue == -1f)
            {
                CloseValue = 0f;
                foreach (Tile<Inputs> c in closers)
                    c.Visible = true;
                AudioPlayer.FadeOutMusic(180);
                AudioPlayer.PlaySound("GetReady");
            }
        }
        /// <summary>
        /// Resets the menu each time the scene is shown: the negative CloseValue hides the bars
        /// through the setter, and the get-ready image is made transparent.
        /// </summary>
        public override void OnSceneShow()
        {
            CloseValue = -1f;
            getReady.Alpha = 0f;
            AudioPlayer.ChangeMusic("Menu");
            // Fills all ten entries from GetHighscore. For example, entry 7 comes from i = 2 and j
            // = 1, which is the third row of the right block.
            for (int i = 0; i < 5; i++)
                for (int j = 0; j < 2; j++)
                    for (int z = 0; z < 3; z++)
                        switch (z)
                        {
                            case 0:
                                highscoreEntries[i + (j * 5), z].Text = GameEngine.GetHighscore(i + (j * 5)).Name;
                                break;
                            case 1:
                                highscoreEntries[i + (j * 5), z].Text = GameEngine.GetHighscore(i + (j * 5)).TravelDistance.ToString();
                                break;
                            case 2:
                                highscoreEntries[i + (j * 5), z].Text = GameEngine.GetHighscore(i + (j * 5)).Score.ToString();
                                break;
                        }
            base.OnSceneShow();
        }
        /// <summary>
        /// Outlines the selected control. The rectangle starts at the sprite's top-left, found by
        /// subtracting its origin from its position, and is widened by h = 3 to 5 px on each side
        /// as the marker pulses. It is skipped when the control ends below MaxDrawY.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Tile<Inputs> b = buttons[buttonPointer.X, buttonPointer.Y];
            float h = markerVariation + 3;
            // The depth is a hair below the control's own depth, so the outline gets a layer next
            // to the control it surrounds.
            if (b.BoundingBox.Bottom < MaxDrawY)
                SpriteBatch.DrawRectangle(b.Position.X - b.Sprite.GetOrigin(SpriteEffects.None).X - h, b.Position.Y - b.Sprite.GetOrigin(SpriteEffects.None).Y - h, b.Sprite.FrameWidth + h * 2, b.Sprite.FrameHeight + h * 2, Color.White, 3, b.Depth - 2e-7f);
            base.Draw(gameTime);
        }
    }
}
