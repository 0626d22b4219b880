/*
 * Scores players as they reach the goal and hands each one to the battle scene's Ascend. A count
 * of finishers, kept across updates, sets each player's reward and finish position.
 */
using Microsoft.Xna.Framework;
using Talbetra;
using TALBETRA;

namespace MeanMachines.Objects.Environment
{
    public class Goal : SpriteObject<Inputs>
    {
        private int playersFinished;

        public Goal(Scenes.Battle scene, Vector2 position)
            : base(scene, position)
        {
            Sprite = SpriteLibrary.Get("Environment/Goal");
        }

        public override void Update(GameTime gameTime)
        {
            foreach (Player.Core player in Scene.GetEntities<Player.Core>())
            {
                // A player counts once its top edge passes the goal's bottom edge, and ascended
                // players are skipped. The score index is 4 minus the player count plus the
                // earlier finishers: with two players, the first finisher reads GOAL_SCORE_GAIN[2]
                // and gets position 0, and the second reads [3] and gets 1.
                if (player.BoundingBox.Top < BoundingBox.Bottom && !player.IsAscended)
                {
                    // Scoring
                    ((Scenes.Battle)Scene).GetPlayerInformation(player.PlayerIndex).Score +=
                        Balance.GOAL_SCORE_GAIN[4 - ((GameEngine)Engine).PlayersCount + playersFinished];
                    ((Scenes.Battle)Scene).GetPlayerInformation(player.PlayerIndex).FinishPosition = (FinishPositions)playersFinished;

                    ((Scenes.Battle)Scene).Ascend(player);
                    playersFinished++;
                }
            }

            base.Update(gameTime);
        }
    }
}
