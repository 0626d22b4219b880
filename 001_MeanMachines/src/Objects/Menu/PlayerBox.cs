/*
 * Draws a menu box for one player slot, showing the player's name with two side boards. Every
 * Update looks up the GamerInformation for Owner. When a player has joined, it shows their name,
 * auto-fire state and robot sprite, and plays an open sound on the change from retracted to
 * extended. It then moves the side boards toward extended or retracted positions. With no player,
 * it shows a join prompt, and only boxes not at unit scale retract.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TALBETRA;

namespace MeanMachines.Objects.Menu
{
    public class PlayerBox : Tile<Inputs>
    {
        /// <summary>
        /// Passed to HelpFunctions.Lerp for every board move in Update.
        /// </summary>
        private const float BOARD_PERCENT_MOVEMENT = 0.045f;
        private const float BOARD_MINIMUM_MOVEMENT = 1f;

        private GameEngine gameEngine;
        public GameEngine GameEngine
        {
            get { return gameEngine; }
            private set { gameEngine = value; }
        }

        PlayerIndex owner;
        public PlayerIndex Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        private TextArea<Inputs> text;
        private Tile<Inputs> leftBoard;
        private Tile<Inputs> leftBoardOption;
        private Tile<Inputs> rightBoard;

        public PlayerBox(Scene<Inputs> scene, Vector2 position, PlayerIndex owner, Sizes size)
            : base(scene, position)
        {
            // Starting extended means a player already present on the first Update plays no open
            // sound.
            extend = true;
            GameEngine = (GameEngine)Engine;
            Owner = owner;

            Sprite = SpriteLibrary.Get("Menu/PlayerBox");

            text = new TextArea<Inputs>(Scene, Position + new Vector2(25, 20));
            text.Size = new Vector2(575, 70);
            text.VerticalAlignment = VerticalAlignments.Middle;
            text.HorizontalAlignment = HorizontalAlignments.Middle;
            text.Font = "PlayerBox";
            // The text and the three boards are given depths relative to the box so they layer in
            // a fixed order.
            text.DepthValue = DepthValue - 2;
            text.OverflowAction = OverflowActions.Clip;
            text.Blending = new Color(13, 48, 16);
            Attach(text);

            leftBoard = new Tile<Inputs>(Scene, Position);
            leftBoard.Sprite = SpriteLibrary.Get("Menu/ChangeRobotBox0");
            leftBoard.FrameIndex = 1;
            leftBoard.DepthValue = DepthValue + 2;
            Attach(leftBoard);

            leftBoardOption = new Tile<Inputs>(Scene, leftBoard.Position);
            leftBoardOption.Sprite = SpriteLibrary.Get("Menu/ChangeRobotBox0");
            leftBoardOption.DepthValue = DepthValue + 1;
            Attach(leftBoardOption);

            rightBoard = new Tile<Inputs>(Scene, Position);
            rightBoard.Sprite = SpriteLibrary.Get("Menu/ChangeAutoFireBox");
            rightBoard.FrameIndex = 1;
            // Shifts the right board so its right edge lines up with the box's right edge.
            rightBoard.Position += new Vector2(Sprite.FrameWidth - rightBoard.Sprite.FrameWidth, 0);
            rightBoard.DepthValue = DepthValue + 1;
            Attach(rightBoard);

            if (size == Sizes.Small)
            {
                Scale *= 0.5f;
                text.Font = "PlayerBoxSmall";
            }
        }

        bool extend;
        public override void Update(GameTime gameTime)
        {
            GamerInformation player = GameEngine.GetPlayer(Owner);

            if (player != null)
            {
                text.Text = player.Name;

                // Frame 0 shows auto-fire on. The robot board's sprite name ends with the player's
                // RobotIndex number.
                rightBoard.FrameIndex = player.AutoFire ? 0 : 1;
                leftBoard.Sprite = SpriteLibrary.Get("Menu/ChangeRobotBox" + (int)player.RobotIndex);

                // extend is false only after an empty slot retracted, so the sound plays once per
                // join.
                if (!extend)
                {
                    AudioPlayer.PlaySound("PlayerBoxOpen");
                    extend = true;
                }
            }
            else
            {
                text.Text = "START to join";

                // Full-size boxes stay extended even with no player, so only scaled boxes retract.
                if (Scale != Vector2.One)
                    extend = false;
            }

            // An invisible small box retracts. Each board moves from its current position toward a
            // target every Update.
            if (extend && (Visible || Scale == Vector2.One))
            {
                leftBoard.Position = HelpFunctions.Lerp(leftBoard.Position, new Vector2(Position.X - 150 * Scale.X, Position.Y), BOARD_PERCENT_MOVEMENT, BOARD_MINIMUM_MOVEMENT);
                rightBoard.Position = HelpFunctions.Lerp(rightBoard.Position, new Vector2(BoundingBox.Right, Position.Y), BOARD_PERCENT_MOVEMENT, BOARD_MINIMUM_MOVEMENT);

                // With four players, a small box keeps leftBoardOption tucked at the box position
                // while leftBoard slides out 150 × Scale.X to the left.
                if (GameEngine.PlayersCount == 4 && Scale != Vector2.One)
                    leftBoardOption.Position = HelpFunctions.Lerp(leftBoardOption.Position, Position, BOARD_PERCENT_MOVEMENT, BOARD_MINIMUM_MOVEMENT);
                else
                    leftBoardOption.Position = HelpFunctions.Lerp(leftBoardOption.Position, new Vector2(Position.X - 150 * Scale.X, Position.Y), BOARD_PERCENT_MOVEMENT, BOARD_MINIMUM_MOVEMENT);
            }
            else
            {
                leftBoard.Position = HelpFunctions.Lerp(leftBoard.Position, Position, BOARD_PERCENT_MOVEMENT, BOARD_MINIMUM_MOVEMENT);
                // When retracted, the right board's target lies 150 × Scale.X inside the box's
                // right edge, and both left boards go back to Position.
                rightBoard.Position = HelpFunctions.Lerp(rightBoard.Position, new Vector2(BoundingBox.Right - 150 * Scale.X, Position.Y), BOARD_PERCENT_MOVEMENT, BOARD_MINIMUM_MOVEMENT);
                leftBoardOption.Position = HelpFunctions.Lerp(leftBoardOption.Position, Position, BOARD_PERCENT_MOVEMENT, BOARD_MINIMUM_MOVEMENT);
            }

            base.Update(gameTime);
        }

        public enum Sizes
        {
            Small,
            Big
        }
    }
}
