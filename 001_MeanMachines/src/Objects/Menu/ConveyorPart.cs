using MeanMachines.Scenes;
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects.Menu {
    /// <summary>
    /// Small Part on Menu Production Conveyor
    /// </summary>
    public class ConveyorPart : MenuTile {

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="body">MenuBody to where this PlayerPart is attached</param>
        /// <param name="position">Position in game</param>
        public ConveyorPart(MenuBody body, Vector2 position)
            : base(body, position) {
            Angle = -0.25f;

            DepthValue = 90;

            // Repeated names weight the random pick: Body 3 in 12, Plates 5 in 12, the rest 1 in
            // 12.
            string[] parts = {
                "Head",
                "Body",
                "Body",
                "Body",
                "Eye",
                "Plates", "Plates", "Plates", "Plates", "Plates",
                "Thruster",
                "Weapon"
            };


            Sprite = SpriteLibrary.Get("Player/" + parts[Engine.Random.Next(parts.Length)] + "4");
            FrameIndex = Engine.Random.Next(Sprite.Frames);

            // This moves the position to 2 * Position - Center. For example, position (100,100)
            // with centre (110,105) becomes (90,95).
            Position = Position + new Vector2(Position.X - BoundingBox.Center.X,
                Position.Y - BoundingBox.Center.Y);
        }

        /// <summary>
        /// updates the position of controlled part
        /// </summary>
        /// <param name="gameTime">GameTime</param>
        public override void Update(GameTime gameTime) {
            // The part moves one unit per update along the fixed angle, only while production
            // runs.
            if (!((MenuScene)Scene).IsProductionStop)
                Position = HelpFunctions.GetPosition(Position, Angle, 1f);

            // Removal past X 500 happens even while production is stopped.
            if (Position.X > 500)
                Destroy();
            
            base.Update(gameTime);
        }
    }
}
