/*
 * Shows the end-of-match scoreboard. It picks a sprite set and scoring type from the game mode,
 * then builds one ScoreboardPart per connected player side by side. The board fades in while the
 * music fades out. Parts count their rows in step: once every part finishes the current row, a
 * 60-tick timer calls IncreaseCountIndex. That call awards achievements on rows 8 to 10, sets
 * ranks at row 11 and later adds a press-start tile. Players can skip a row or the whole count,
 * and the game returns to the menu once every part reports ready.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using TALBETRA;

namespace MeanMachines.Objects
{
    public class Scoreboard : Tile<Inputs>
    {
        /// <summary>
        /// Counts the players plus one column for the board's own left-hand sprite. The parts array
        /// holds only the players.
        /// </summary>
        int partsNumber;
        ScoreboardPart[] parts;
        public ScoreboardPart[] Parts { get { return parts; } private set { parts = value; } }

        public GameEngine GameEngine { get; private set; }

        Tile<Inputs> pressStart;
        float pressStartGotoScale = 1;

        public Scoreboard(Scene<Inputs> scene)
            : base(scene, Vector2.Zero)
        {
            GameEngine = (GameEngine)Engine;

            // If none of the branches below matches, path stays empty and the scoring type stays
            // Singleplayer.
            string path = "";
            ScoringTypes scoringType = ScoringTypes.Singleplayer;
            if (GameEngine.IsSingleplayer) {
                path = "Interface/ScoreboardSingleplayer";
                scoringType = ScoringTypes.Singleplayer;
            }
            else if (GameEngine.Settings.GameType == GameTypes.Race) {
                if (GameEngine.Settings.EndCondition == EndConditions.Time) {
                    path = "Interface/ScoreboardRace";
                    scoringType = ScoringTypes.Race;
                }
                else {
                    path = "Interface/ScoreboardRaceStock";
                    scoringType = ScoringTypes.RaceWithStock;
                }
            }
            else if (GameEngine.Settings.GameType == GameTypes.Battle) {
                path = "Interface/ScoreboardBattle";
                scoringType = ScoringTypes.Battle;
            }

            Sprite = SpriteLibrary.Get(path + "0");
            InterfaceItem = true;
            
            partsNumber = GameEngine.PlayersCount + 1;
            // Centers the 192-pixel columns around x = 600, less 25, and centers the sprite in a
            // 550-pixel band starting at y = 120. For example, two players give partsNumber 3 and
            // X = 600 - 288 - 25 = 287.
            Position = new Vector2(600 - 192 * partsNumber / 2 - 15 - 10, 120 + (550 - Sprite.GetBoundingBox(0).Height) / 2);
            parts = new ScoreboardPart[partsNumber - 1];
            int t = 0;
            // Scans all four pad indexes and packs connected players into consecutive slots t.
            // Part t sits in column t + 1, right of the board's own column.
            for (int i = 0; i < 4; i++) {
                if (GameEngine.PlayerIsConnected((PlayerIndex)i)) {
                    // Each part's sprite is the mode path followed by that player's robot index.
                    parts[t] = new ScoreboardPart(Scene, Position + new Vector2((t + 1) * 192, 0), (PlayerIndex)i, scoringType, path + (int)GameEngine.GetPlayer((PlayerIndex)i).RobotIndex);
                    parts[t].DepthValue = DepthValue - 2;
                    
                    // NASTY HACK!
                    switch (scoringType) {
                        case ScoringTypes.Singleplayer:
                            parts[t].FirstSingleplayerOffset = -70;      // 2 entries
                            parts[t].SecondSingleplayerAndBattleOffset = -225;
                            break;
                        case ScoringTypes.Battle:
                            parts[t].SecondSingleplayerAndBattleOffset = -70;  // 1 entry
                            break;
                        case ScoringTypes.RaceWithStock:
                            parts[t].SecondSingleplayerAndBattleOffset = -25;  // 1 entry
                            break;
                        case ScoringTypes.Race:
                            break;
                    }

                    Attach(parts[t]);
                    t++;
                }
            }

            // Input is ignored until Alpha reaches 1, so the board must finish fading in before
            // skips work.
            Alpha = 0;
            FadeTo(1, 0.75f / Engine.FrameRate);

            nextCountTimer = new Timer(this);
            // Each alarm moves every part to its next row. IncreaseCountIndex stops the timer
            // again, so it can be restarted for the following row.
            nextCountTimer.Alarm += s => IncreaseCountIndex();

            AudioPlayer.FadeOutMusic(Engine.FrameRate);
        }

        int soundDelay;

        public override void Update(GameTime gameTime)
        {
            if (Alpha >= 1) {
                for (int i = 0; i < 4; i++) {
                    if (Input.Get(Inputs.FinishCountScoreRow, InputState.Pressed, (PlayerIndex)i)) {
                        // parts[0] stands for all parts because every CountIndex is raised
                        // together. Up to row 11, a press finishes the current row at once and
                        // advances. After that, it only pulses the press-start tile, if one
                        // exists.
                        if (parts[0].CountIndex <= 11) {
                            foreach (ScoreboardPart part in parts) {
                                while (!part.IsFinishedCounting) {
                                    part.Count();
                                }
                            }

                            IncreaseCountIndex();
                        }
                        else if (pressStart != null) {
                            pressStartGotoScale = 1.25f;
                        }
                    }
                    // Finishing everything repeats finish-and-advance until the index passes 11.
                    // That passes through the achievement and ranking steps, then consumes the
                    // Ready input for this press.
                    if (Input.Get(Inputs.FinishCountAll, InputState.Pressed, (PlayerIndex)i) && parts[0].CountIndex < 11) {
                        while (parts[0].CountIndex <= 11) {
                            foreach (ScoreboardPart part in parts) {
                                while (!part.IsFinishedCounting) {
                                    part.Count();
                                }
                            }

                            IncreaseCountIndex();
                        }
                        Input.Consume(Inputs.Ready);
                    }
                }
            }

            bool areReady = true;
            foreach (ScoreboardPart part in parts) {
                areReady &= part.IsFinishedCounting;
            }
            if (areReady) {
                // The timer starts only if it is idle, so each finished row waits 60 ticks once
                // before advancing.
                if (!nextCountTimer.IsRunning) {
                    nextCountTimer.Start(60);
                }
            }
            else {
                soundDelay++;
                // While any part is still counting, a tick sound plays every fifth update, but
                // only on rows below 11.
                if (parts[0].CountIndex < 11 && soundDelay % 5 == 0) {
                    AudioPlayer.PlaySound("StatsIncrease");
                }
            }

            areReady = true;
            foreach (ScoreboardPart part in parts) {
                areReady &= part.IsReady;
            }
            if (areReady) {
                // Leaves for the menu only once every part is ready.
                GameEngine.GotoMenu();
            }

            if (pressStart != null) {
                // A pulse grows the tile by 0.05 per frame up to 1.25, then resets the target and
                // shrinks it by 0.025 per frame back to 1. Growing takes 5 frames and shrinking
                // takes 10.
                if (pressStart.Scale.X < pressStartGotoScale && pressStartGotoScale != 1) {
                    pressStart.Scale = new Vector2(pressStart.Scale.X + 0.05f);
                    if (pressStart.Scale.X >= pressStartGotoScale) {
                        pressStartGotoScale = 1;
                    }
                }
                else if (pressStart.Scale.X > 1) {
                    pressStart.Scale = new Vector2(Math.Max(1, pressStart.Scale.X - 0.025f));
                }
            }

            base.Update(gameTime);
        }

        public enum ScoringTypes
        {
            Singleplayer, Battle, Race, RaceWithStock
        }

        Timer nextCountTimer;

        /// <summary>
        /// On rows 8, 9 and 10 it compares accuracy, items collected and damage dealt across parts.
        /// An outright positive maximum earns its owner an achievement, and a shared maximum earns
        /// nothing. Row 11 sets the ranks. Every call then moves all parts on by one row and stops
        /// the row timer.
        /// </summary>
        void IncreaseCountIndex()
        {
            // Starting at -1 lets a first value of 0 still replace the maximum.
            int maxValue = -1;

            bool isTie = false;
            // A higher value clears an earlier tie. Accuracies 50, 50, 70 end with a maximum of 70
            // and no tie. Accuracies 70, 70 end in a tie.
            foreach (ScoreboardPart part in parts) {
                if (part.CountIndex == 8) {
                    if (part.Accuracy == maxValue) {
                        isTie = true;
                    }
                    else if (part.Accuracy > maxValue) {
                        maxValue = part.Accuracy;
                        isTie = false;
                    }
                }
                else if (part.CountIndex == 9) {

                    if (part.ItemsCollected == maxValue) {
                        isTie = true;
                    }
                    else if (part.ItemsCollected > maxValue) {
                        maxValue = part.ItemsCollected;
                        isTie = false;
                    }
                }
                else if (part.CountIndex == 10) {
                    if (part.DamageDealt == maxValue) {
                        isTie = true;
                    }
                    else if (part.DamageDealt > maxValue) {
                        maxValue = part.DamageDealt;
                        isTie = false;
                    }
                }
            }

            if (!isTie) {
                foreach (ScoreboardPart part in parts) {
                    if (maxValue > 0) {
                        if (part.CountIndex == 8 && part.Accuracy == maxValue) {
                            part.GiveAchievement(0);
                            // The break hands the achievement to the first matching part only.
                            break;
                        }
                        else if (part.CountIndex == 9 && part.ItemsCollected == maxValue) {
                            part.GiveAchievement(1);
                            break;
                        }
                        else if (part.CountIndex == 10 && part.DamageDealt == maxValue) {
                            part.GiveAchievement(2);
                            break;
                        }
                    }
                }
            }

            if (parts[0].CountIndex == 11) {
                if (GameEngine.IsSingleplayer) {
                    // The single player's distance is converted to meters and offered as a
                    // highscore with the score. The rank that comes back is shown on the part.
                    int rank = GameEngine.OfferHighscore(new HighscoreEntry(
                        GameEngine.GetPlayer(parts[0].Index).Name,
                        (Scene as MeanMachines.Scenes.Battle).GetPlayerInformation(parts[0].Index).TravelDistance / Balance.PIXELS_PER_METER,
                        (Scene as MeanMachines.Scenes.Battle).GetPlayerInformation(parts[0].Index).Score));
                    parts[0].Rank = rank;

                    AudioPlayer.PlaySound("Rank");
                }
                else {
                    var orderedParts = from part in parts
                                       orderby part.Score descending
                                       select part;
                    // Ranks are positions 0, 1, 2 in descending score order. OrderBy is stable, so
                    // equal scores keep their array order.
                    for (int i = 0; i < orderedParts.Count(); i++) {
                        orderedParts.ElementAt(i).Rank = i;
                    }

                    AudioPlayer.PlaySound("Rank");
                }

                // 100 ticks after ranking, the press-start tile appears at offset (125, 75), and a
                // start press then pulses it.
                Timer timer = new Timer(this);
                timer.Alarm += s => {
                    pressStart = new Tile<Inputs>(Scene, Position + new Vector2(125, 75));
                    pressStart.Sprite = SpriteLibrary.Get("Interface/PressStart");
                    pressStart.InterfaceItem = true;
                    pressStart.DepthValue = DepthValue - 4;
                    Attach(pressStart);

                    AudioPlayer.PlaySound("PressStart");
                };
                timer.Start(100);
            }

            // Every part advances together, which keeps parts[0] valid as the shared row index.
            foreach (ScoreboardPart part in parts) {
                part.CountIndex++;
            }

            nextCountTimer.Stop();
        }

        public override void Draw(GameTime gameTime)
        {
            // Darkens a 1500 by 800 area behind the board. Its opacity follows the fade up to 0.5.
            SpriteBatch.DrawRectangleFilled(
                new Rectangle(-150, 0, 1500, 800),
                new Color(0, 0, 0, 0.5f * Alpha),
                Depth + 0.0000001f);

            base.Draw(gameTime);

            // Frame 2 is drawn right after the last player column, at 192 × partsNumber, to close
            // off the row.
            SpriteBatch.Draw(
                Sprite.Texture,
                Position + new Vector2(192 * partsNumber, 0),
                Sprite.GetSourceRectangle(2),
                Blending,
                DrawAngle,
                Sprite.GetOrigin(SpriteEffect),
                Scale,
                SpriteEffect,
                Depth);
        }
    }
}
