/*
 * Shows one player's results panel on a score screen and animates each statistic counting up to
 * the final values it reads from the Battle scene's PlayerInformation. A controller outside this
 * class steps CountIndex through the categories and waits for IsFinishedCounting before moving on.
 * Update calls Count on a timer, and Count writes each category's points into one shared scores
 * array, whose sum is the shown total and the Score property. Draw reveals a row only once
 * CountIndex has moved past it, and pushes lower rows down by the three offset properties set from
 * outside. Pressing Ready starts a rising robot figure that makes IsReady true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TALBETRA;
using EasyStorage;
using MeanMachines.Scenes;

namespace MeanMachines.Objects
{
    public class ScoreboardPart : Tile<Inputs>
    {

        #region Constants

        /// <summary>
        /// Number of frames between Count calls. With the cooldown logic in Update, Count runs once
        /// every 5 frames.
        /// </summary>
        public const int COUNT_DELAY = 5;

        #endregion

        #region Fields

        // graphics

        private SpriteFont sum, partSum, total, achievement, rankFont;
        /// <summary>
        /// Icons for the three achievements, loaded as Interface/Achievement0 to Achievement2 and
        /// indexed like ACHIEVEMENTS_NAME and achievementAwarded.
        /// </summary>
        private Sprite[] achievements;
        /// <summary>
        /// Green is used for point gains and red for the death loss and for a negative total.
        /// </summary>
        private readonly Color POSITIVE, NEGATIVE;

        // scores

        private int[] partsWrecked;
        /// <summary>
        /// One displayed counter per player slot (0 to 3), filled toward info.Kills; partsWrecked
        /// above works the same way but has five slots.
        /// </summary>
        private int[] kills;
        /// <summary>
        /// Points per category: 0 hits, 1 parts, 2 kills, 3 travel, 4 finish position, 5 combined
        /// death loss (negative), 6 to 8 achievement bonuses. Draw reads these slots directly.
        /// </summary>
        private int[] scores;
        private int hits, travelDistance, destroyed, selfdestructs, scorched;
        private int accuracy, itemsCollected;
        private int damageDealt;
        /// <summary>
        /// Which category Count is animating. It starts at -1, so Count falls into its default case
        /// and does nothing until a caller sets it.
        /// </summary>
        private int countIndex;
        /// <summary>
        /// Set false by every CountIndex assignment and set true by Count when the current category
        /// reaches its target.
        /// </summary>
        private bool isFinishedCounting;
        /// <summary>
        /// Set by GiveAchievement; Draw shows only the awarded entries.
        /// </summary>
        private bool[] achievementAwarded;
        private readonly string[] ACHIEVEMENTS_NAME;
        /// <summary>
        /// A negative value hides the rank badge in Draw.
        /// </summary>
        private int rank;
        /// <summary>
        /// The source of all target values; fetched once in the constructor.
        /// </summary>
        private PlayerInformation info;
        private PlayerIndex index;

        // ready

        private Tile<Inputs> scoreGuy;
        /// <summary>
        /// Rank badge sheet. Frames 0 to 3 are the top four ranks, frame 4 is a generic high-score
        /// badge, and frame 5 is shown for any other rank.
        /// </summary>
        private Sprite ranks;
        private Scoreboard.ScoringTypes scoringType;
        /// <summary>
        /// Ready animation progress from 0 to 1; it stays 0 until the player presses Ready.
        /// </summary>
        private float readyValue;

        // counting

        private int countCooldown;
        /// <summary>
        /// Extra vertical shift added to the kill totals and to every row below them; the second
        /// offset property shifts rows from the finish position down, and the third shifts rows
        /// from the death counts down.
        /// </summary>
        private float firstSingleplayerOffset;
        private float raceWithStockOffset;
        private float secondSingleplayerAndBattleOffset;

        #endregion

        #region Properties

        public int Accuracy
        {
            get { return accuracy; }
            private set { accuracy = value; }
        }

        public int ItemsCollected
        {
            get { return itemsCollected; }
            private set { itemsCollected = value; }
        }

        public int DamageDealt
        {
            get { return damageDealt; }
            private set { damageDealt = value; }
        }

        /// <summary>
        /// True from the first frame after Ready is pressed, before the rising animation has
        /// finished.
        /// </summary>
        public bool IsReady
        {
            get { return readyValue > 0; }
        }

        /// <summary>
        /// Includes the negative death slot and any achievement bonuses.
        /// </summary>
        public int Score
        {
            get { return scores.Sum(); }
        }

        public PlayerIndex Index
        {
            get { return index; }
            private set { index = value; }
        }

        public Scoreboard.ScoringTypes ScoringType
        {
            get { return scoringType; }
            private set { scoringType = value; }
        }

        public float FirstSingleplayerOffset
        {
            get { return firstSingleplayerOffset; }
            set { firstSingleplayerOffset = value; }
        }

        public float RaceWithStockOffset
        {
            get { return raceWithStockOffset; }
            set { raceWithStockOffset = value; }
        }

        public float SecondSingleplayerAndBattleOffset
        {
            get { return secondSingleplayerAndBattleOffset; }
            set { secondSingleplayerAndBattleOffset = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The scene must be a Battle, because the constructor casts it to read the player's
        /// information; index selects both the player's name and robot color and the statistics.
        /// </summary>
        public ScoreboardPart(Scene<Inputs> scene, Vector2 position, PlayerIndex index, Scoreboard.ScoringTypes scoringType, string spritePath)
            : base(scene, position)
        {
            achievements = new Sprite[3];
            POSITIVE = new Color(0, 165, 80);
            NEGATIVE = new Color(240, 30, 35);
            partsWrecked = new int[5];
            kills = new int[4];
            scores = new int[9];
            // Uses the property setters so that Count stays idle until a caller assigns
            // CountIndex.
            countIndex = -1;
            IsFinishedCounting = true;
            achievementAwarded = new bool[3];
            ACHIEVEMENTS_NAME = new string[] { "Sniper", "Hoarder", "Rambo" };
            Rank = -1;

            Sprite = SpriteLibrary.Get(spritePath);
            ScoringType = scoringType;
            this.index = index;
            for (int i = 0; i < 3; i++) achievements[i] = SpriteLibrary.Get("Interface/Achievement" + i);
            ranks = SpriteLibrary.Get("Interface/Ranks");

            FrameIndex = 1;
            sum = Game.Content.Load<SpriteFont>("Fonts/ScoreboardSum");
            partSum = Game.Content.Load<SpriteFont>("Fonts/ScoreboardPartSum");
            total = Game.Content.Load<SpriteFont>("Fonts/ScoreboardTotal");
            achievement = Game.Content.Load<SpriteFont>("Fonts/ScoreboardAchievement");
            rankFont = Game.Content.Load<SpriteFont>("Fonts/ScoreboardRank");

            InterfaceItem = true;

            // The player's name sits 10 px inside the panel edges, scaled down when it overflows,
            // and is tinted with that player's robot draw color.
            TextArea<Inputs> area = new TextArea<Inputs>(Scene, Position);
            area.Area = new Rectangle((int)Position.X + 10, (int)Position.Y + 27, Sprite.FrameWidth - 20, 46);
            area.Font = "ScoreboardName";
            area.Text = (Engine as GameEngine).GetPlayer(index).Name;
            area.Blending = GameEngine.GetDrawColors()[(int)(Engine as GameEngine).GetPlayer(index).RobotIndex];
            // Sets a depth one lower than the panel's own.
            area.DepthValue = DepthValue - 1;
            area.HorizontalAlignment = HorizontalAlignments.Middle;
            area.VerticalAlignment = VerticalAlignments.Top;
            area.OverflowAction = OverflowActions.Scale;
            Attach(area);

            // Every later Count and Draw reads this object, so the numbers shown are whatever it
            // holds when the counting runs.
            info = (Scene as Battle).GetPlayerInformation(index);

            // Robot figure placed 15 px right of the panel and kept hidden until the Ready
            // animation starts; it is drawn one depth unit above the panel.
            scoreGuy = new Tile<Inputs>(Scene, Position + new Vector2(15, 0));
            scoreGuy.Sprite = SpriteLibrary.Get("Interface/ScoreGuy" + (int)(Engine as GameEngine).GetPlayer(index).RobotIndex);
            scoreGuy.InterfaceItem = true;
            scoreGuy.Visible = false;
            scoreGuy.DepthValue = DepthValue + 1;
            Attach(scoreGuy);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Advances counting on a fixed cadence, then runs the Ready animation.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // countCooldown starts at 0, so the first frame counts at once; it is then set to 5
            // and decremented in the same frame, so Count next runs 5 frames later.
            if (countCooldown == 0)
            {
                Count();
                countCooldown = COUNT_DELAY;
            }
            countCooldown--;
            // Ready is accepted only once the panel is fully faded in and only once; this first
            // step moves readyValue off 0, which makes IsReady true.
            if (readyValue == 0 && Alpha >= 1 && Input.Get(Inputs.Ready, InputState.Pressed, index))
            {
                readyValue += 0.05f;
            }
            // The frame that accepts Ready also enters this block, so readyValue goes from 0 to
            // 0.1 on that frame. It then climbs by 0.05 per frame, for about 20 frames in all.
            if (readyValue > 0 && readyValue < 1)
            {
                readyValue += 0.05f;
                // The figure rises up to 100 px above its start position as readyValue approaches
                // 1, then switches to frame 1 at the top.
                scoreGuy.Position = scoreGuy.StartPosition - new Vector2(0, readyValue * 100);
                scoreGuy.Visible = true;
                if (readyValue >= 1)
                {
                    scoreGuy.FrameIndex = 1;
                }
            }
            base.Update(gameTime);
        }

        #region Counting

        /// <summary>
        /// Setting this starts a new category. Categories that do not apply to the scoring type are
        /// skipped by remapping the assigned value.
        /// </summary>
        public int CountIndex
        {
            get { return countIndex; }
            set
            {
                // RaceWithStock has no finish-position row, so 4 jumps to the death counts at 5.
                if (ScoringType == Scoreboard.ScoringTypes.RaceWithStock && value == 4)
                {
                    countIndex = 5;
                }
                else if (ScoringType == Scoreboard.ScoringTypes.Battle && value == 3)
                {
                    countIndex = 5;
                }
                else if (ScoringType == Scoreboard.ScoringTypes.Singleplayer && value == 2)
                {
                    countIndex = 3;
                }
                else if (ScoringType == Scoreboard.ScoringTypes.Singleplayer && value == 4)
                {
                    countIndex = 11;
                }
                else
                {
                    countIndex = value;
                }
                // Any assignment, even of the same value, restarts the finished flag, so the
                // caller must wait for Count to set it again.
                IsFinishedCounting = false;
            }
        }  

        public bool IsFinishedCounting
        {
            get { return isFinishedCounting; }
            private set { isFinishedCounting = value; }
        }

        /// <summary>
        /// One animation tick for the current category. Each counter moves part of the way toward
        /// its target, and the category's score slot is recomputed from the new counter.
        /// </summary>
        public void Count()
        {
            switch (CountIndex)
            {
                // Example: 40 hits, counter 0. Steps add max(1, 15% of the remaining gap), so 0 →
                // 6 → 11 (5.1 truncated to 5) → … ending in steps of 1. The counter never
                // overshoots, because the step is at most the gap.
                case 0:
                    if (hits < info.ProjectilesHit)
                    {
                        hits += Math.Max(1, (int)((info.ProjectilesHit - hits) * 0.15f));
                        scores[0] = hits * Balance.BULLET_HIT_SCORE_GAIN;
                    }
                    else IsFinishedCounting = true;
                    return;
                case 1:
                    // Only the first slot still below its target advances on each tick (break), so
                    // the per-player parts fill one slot after another instead of all together.
                    if (partsWrecked.Sum() < info.PartsWrecked.Sum())
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            if (partsWrecked[i] < info.PartsWrecked[i])
                            {
                                partsWrecked[i] += Math.Max(1, (int)((info.PartsWrecked[i] - partsWrecked[i]) * 0.15f));
                                break;
                            }
                        }
                        scores[1] = partsWrecked.Sum() * Balance.REMOVE_PART_SCORE_GAIN;
                    }
                    else IsFinishedCounting = true; return;
                case 2:
                    if (kills.Sum() < info.Kills.Sum())
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            if (kills[i] < info.Kills[i])
                            {
                                kills[i] += Math.Max(1, (int)((info.Kills[i] - kills[i]) * 0.15f));
                                break;
                            }
                        }
                        scores[2] = kills.Sum() * Balance.KILL_CORE_SCORE_GAIN;
                    }
                    else IsFinishedCounting = true; return;
                // Travel distance counts in steps of at least 80 units and at most 10% of the gap.
                // Math.Min clamps the last step onto the exact target; for example, 1000 goes 100,
                // 190, 271, … then steps of 80 once the gap is under 800.
                case 3:
                    if (travelDistance < info.TravelDistance)
                    {
                        travelDistance = Math.Min(info.TravelDistance, travelDistance + Math.Max(80, (int)((info.TravelDistance - travelDistance) * 0.1f)));
                        scores[3] = travelDistance / Balance.ASCENDING_LENGTH_FOR_SCORE_GAIN;
                    }
                    else IsFinishedCounting = true;
                    return;
                // The finish-position bonus is a table lookup done in a single tick, so this
                // category ends at once.
                case 4:
                    scores[4] = Balance.GOAL_SCORE_GAIN[(int)info.FinishPosition];
                    IsFinishedCounting = true;
                    return;
                // Slot 5 holds the combined death loss; cases 6 and 7 recompute it from all three
                // counters, so it grows as each counter is revealed.
                case 5:
                    if (destroyed < info.Destroyed)
                    {
                        destroyed += Math.Max(1, (int)((info.Destroyed - destroyed) * 0.15f));
                        scores[5] = -destroyed * Balance.DEATH_SCORE_LOSS;
                    }
                    else IsFinishedCounting = true;
                    return; 
                case 6:
                    if (selfdestructs < info.Selfdestructs)
                    {
                        if (selfdestructs < info.Selfdestructs)
                        {
                            selfdestructs += Math.Max(1, (int)((info.Selfdestructs - selfdestructs) * 0.15f));
                        }
                        scores[5] = -(destroyed + selfdestructs) * Balance.DEATH_SCORE_LOSS;
                    }
                    else IsFinishedCounting = true;
                    return;
                case 7:
                    if (scorched < info.Scorched)
                    {
                        if (scorched < info.Scorched)
                        {
                            scorched += Math.Max(1, (int)((info.Scorched - scorched) * 0.15f));
                        }
                        scores[5] = -(destroyed + selfdestructs + scorched) * Balance.DEATH_SCORE_LOSS;
                    }
                    else IsFinishedCounting = true;
                    return;
                // Accuracy, items and damage only animate their displayed counters and add nothing
                // to scores. Accuracy compares against the info fraction times 100, rounded to a
                // whole percent.
                case 8:
                    if (accuracy < Math.Round(info.Accuracy * 100))
                    {
                        if (accuracy < Math.Round(info.Accuracy * 100))
                        {
                            accuracy += Math.Max(1, (int)((Math.Round(info.Accuracy * 100) - accuracy) * 0.15f));
                        }
                    }
                    else IsFinishedCounting = true;
                    return;
                case 9:
                    if (itemsCollected < info.ItemsCollected)
                    {
                        if (itemsCollected < info.ItemsCollected)
                        {
                            itemsCollected += Math.Max(1, (int)((info.ItemsCollected - itemsCollected) * 0.15f));
                        }
                    }
                    else IsFinishedCounting = true;
                    return;
                case 10:
                    if (damageDealt < info.DamageDealtTotal)
                    {
                        if (damageDealt < info.DamageDealtTotal)
                        {
                            damageDealt += Math.Max(1, (int)((info.DamageDealtTotal - damageDealt) * 0.15f));
                        }
                    }
                    else IsFinishedCounting = true;
                    break;
                // Also reached for CountIndex -1 and 11, so any unused index simply reports
                // finished.
                default:
                    IsFinishedCounting = true;
                    break;
            }
        }

        #endregion

        #region Competition

        public int Rank
        {
            get { return rank; }
            set { rank = value; }
        }

        #endregion

        #region Achievements

        /// <summary>
        /// Marks achievement 0, 1 or 2 and sets its bonus in scores slot 6, 7 or 8. Calling it
        /// again replaces the bonus rather than adding to it.
        /// </summary>
        public void GiveAchievement(int index)
        {
            achievementAwarded[index] = true;
            // The bonus scales with the match setting TimeOrStock divided by 5; for example,
            // TimeOrStock 10 gives a factor of 2, so Sniper is worth 400.
            float timeOrStock = (Engine as GameEngine).Settings.TimeOrStock /
                ((Engine as GameEngine).Settings.EndCondition == EndConditions.Stock ? 5f : 5f);
            switch (index)
            {
                case 0:
                    scores[6] = (int)(200f * timeOrStock);
                    break;
                case 1:
                    scores[7] = (int)(100f * timeOrStock);
                    break;
                case 2:
                    scores[8] = (int)(300f * timeOrStock);
                    break;
                default:
                    throw new InvalidOperationException("Non-existing achievement index.");
            }
            AudioPlayer.PlaySound("Achievement");
        }

        #endregion

        #region Draw

        /// <summary>
        /// Rows appear cumulatively: each block's CountIndex test keeps a category hidden until
        /// counting has reached it, and the scoring-type tests drop rows that do not apply.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // Column x=68 holds the raw count and x=153 its points. Depth is lowered slightly so
            // the text draws over the panel sprite; the hit row and the total also follow the
            // panel's Alpha.
            SpriteBatch.DrawText(sum, Position + new Vector2(68, 122), hits.ToString(), HorizontalAlignments.Middle, VerticalAlignments.Middle, HelpFunctions.ChangeAlpha(Color.Black, Alpha), Depth - 1e-7f);
            SpriteBatch.DrawText(sum, Position + new Vector2(153, 122), ToScore(scores[0]), HorizontalAlignments.Middle, VerticalAlignments.Middle, HelpFunctions.ChangeAlpha(POSITIVE, Alpha), Depth - 1e-7f);

            // One list is reused for both the parts row and the kills row, and cleared before each
            // is built.
            List<TALBETRA.Tuple<string, Color>> tupleContent = new List<TALBETRA.Tuple<string, Color>>();
            if (CountIndex > 0)
            {
                tupleContent.Clear();
                // Builds a string like "2/3/1" from the nonzero slots. Slots 0 to 3 are colored by
                // that player's robot color and slot 4 by draw color 4.
                for (int i = 0; i < 5; ++i)
                {
                    if (partsWrecked[i] > 0)
                    {
                        Color color;
                        if (i < 4)
                        {
                            color = GameEngine.GetDrawColors()[(int)(Engine as GameEngine).GetPlayer((PlayerIndex)i).RobotIndex];
                        }
                        else
                        {
                            color = GameEngine.GetDrawColors()[i];
                        }

                        tupleContent.Add(new TALBETRA.Tuple<string, Color>(partsWrecked[i].ToString(), color));
                        tupleContent.Add(new TALBETRA.Tuple<string, Color>("/", Color.Black));
                    }
                }
                // Pieces come in value-and-slash pairs, so a nonempty list drops its trailing
                // slash, and an empty list shows "-".
                if (tupleContent.Count > 1)
                    tupleContent.RemoveAt(tupleContent.Count - 1);
                else if (tupleContent.Count == 0)
                    tupleContent.Add(new TALBETRA.Tuple<string, Color>("-", Color.Black));
                DrawMultiColorString(tupleContent.ToArray(), Position + new Vector2(68, 144));
                SpriteBatch.DrawText(sum, Position + new Vector2(68, 166), partsWrecked.Sum().ToString(), HorizontalAlignments.Middle, VerticalAlignments.Middle, Color.Black, Depth - 1e-7f);
                SpriteBatch.DrawText(sum, Position + new Vector2(153, 166), ToScore(scores[1]), HorizontalAlignments.Middle, VerticalAlignments.Middle, POSITIVE, Depth - 1e-7f);
            }
            // Kills are hidden in Singleplayer, and the CountIndex setter also skips that category
            // there.
            if (CountIndex > 1 && ScoringType != Scoreboard.ScoringTypes.Singleplayer)
            {
                tupleContent.Clear();
                for (int i = 0; i < 4; ++i)
                {
                    if (kills[i] > 0)
                    {
                        Color color;
                        if (i < 4)
                        {
                            color = GameEngine.GetDrawColors()[(int)(Engine as GameEngine).GetPlayer((PlayerIndex)i).RobotIndex];
                        }
                        else
                        {
                            color = GameEngine.GetDrawColors()[i];
                        }


                        tupleContent.Add(new TALBETRA.Tuple<string, Color>(kills[i].ToString(), color));
                        tupleContent.Add(new TALBETRA.Tuple<string, Color>("/", Color.Black));
                    }
                }
                if (tupleContent.Count > 1)
                    tupleContent.RemoveAt(tupleContent.Count - 1);
                else if (tupleContent.Count == 0)
                    tupleContent.Add(new TALBETRA.Tuple<string, Color>("-", Color.Black));
                DrawMultiColorString(tupleContent.ToArray(), Position + new Vector2(68, 212));
                SpriteBatch.DrawText(sum, Position + new Vector2(68, 236 + FirstSingleplayerOffset), kills.Sum().ToString(), HorizontalAlignments.Middle, VerticalAlignments.Middle, Color.Black, Depth - 1e-7f);
                SpriteBatch.DrawText(sum, Position + new Vector2(153, 236 + FirstSingleplayerOffset), ToScore(scores[2]), HorizontalAlignments.Middle, VerticalAlignments.Middle, POSITIVE, Depth - 1e-7f);
            }
            if (ScoringType != Scoreboard.ScoringTypes.Battle)
            {
                if (CountIndex > 2)
                {
                    // Distance is shown in whole meters, through integer division by
                    // PIXELS_PER_METER.
                    SpriteBatch.DrawText(sum, Position + new Vector2(68, 281 + FirstSingleplayerOffset), (travelDistance / Balance.PIXELS_PER_METER).ToString() + " m", HorizontalAlignments.Middle, VerticalAlignments.Middle, Color.Black, Depth - 1e-7f);
                    SpriteBatch.DrawText(sum, Position + new Vector2(153, 281 + FirstSingleplayerOffset), ToScore(scores[3]), HorizontalAlignments.Middle, VerticalAlignments.Middle, POSITIVE, Depth - 1e-7f);
                }
                // Only plain Race shows the finish position; RaceWithStock never reaches this
                // category.
                if (CountIndex > 3 && ScoringType == Scoreboard.ScoringTypes.Race)
                {
                    SpriteBatch.DrawText(sum, Position + new Vector2(68, 303 + FirstSingleplayerOffset + RaceWithStockOffset), info.FinishPosition.ToString(), HorizontalAlignments.Middle, VerticalAlignments.Middle, Color.Black, Depth - 1e-7f);
                    SpriteBatch.DrawText(sum, Position + new Vector2(153, 303 + FirstSingleplayerOffset + RaceWithStockOffset), ToScore(scores[4]), HorizontalAlignments.Middle, VerticalAlignments.Middle, POSITIVE, Depth - 1e-7f);
                }
            }
            // Everything from the death counts to the achievements is skipped in Singleplayer,
            // whose counting stops after travel.
            if (ScoringType != Scoreboard.ScoringTypes.Singleplayer)
            {
                if (CountIndex > 4)
                {
                    // The three gray sub-counts (destroyed, self-destructs, scorched) appear one
                    // by one; the summed row below appears as soon as the first one starts.
                    SpriteBatch.DrawText(partSum, Position + new Vector2(68, 350 + FirstSingleplayerOffset + RaceWithStockOffset + SecondSingleplayerAndBattleOffset), destroyed.ToString(), HorizontalAlignments.Middle, VerticalAlignments.Middle, Color.Gray, Depth - 1e-7f);
                }
                if (CountIndex > 5)
                {
                    SpriteBatch.DrawText(partSum, Position + new Vector2(68, 372 + FirstSingleplayerOffset + RaceWithStockOffset + SecondSingleplayerAndBattleOffset), selfdestructs.ToString(), HorizontalAlignments.Middle, VerticalAlignments.Middle, Color.Gray, Depth - 1e-7f);
                }
                if (CountIndex > 6)
                {
                    SpriteBatch.DrawText(partSum, Position + new Vector2(68, 394 + FirstSingleplayerOffset + RaceWithStockOffset + SecondSingleplayerAndBattleOffset), scorched.ToString(), HorizontalAlignments.Middle, VerticalAlignments.Middle, Color.Gray, Depth - 1e-7f);
                }
                if (CountIndex > 4)
                {
                    SpriteBatch.DrawText(sum, Position + new Vector2(68, 417 + FirstSingleplayerOffset + RaceWithStockOffset + SecondSingleplayerAndBattleOffset), (destroyed + selfdestructs + scorched).ToString(), HorizontalAlignments.Middle, VerticalAlignments.Middle, Color.Black, Depth - 1e-7f);
                    SpriteBatch.DrawText(sum, Position + new Vector2(153, 417 + FirstSingleplayerOffset + RaceWithStockOffset + SecondSingleplayerAndBattleOffset), ToScore(scores[5]), HorizontalAlignments.Middle, VerticalAlignments.Middle, NEGATIVE, Depth - 1e-7f);
                }
                if (CountIndex > 7)
                {
                    SpriteBatch.DrawText(sum, Position + new Vector2(48, 464 + FirstSingleplayerOffset + RaceWithStockOffset + SecondSingleplayerAndBattleOffset), accuracy.ToString() + " %", HorizontalAlignments.Middle, VerticalAlignments.Middle, Color.Black, Depth - 1e-7f);
                }
                if (CountIndex > 8)
                {
                    SpriteBatch.DrawText(sum, Position + new Vector2(48, 485 + FirstSingleplayerOffset + RaceWithStockOffset + SecondSingleplayerAndBattleOffset), itemsCollected.ToString(), HorizontalAlignments.Middle, VerticalAlignments.Middle, Color.Black, Depth - 1e-7f);
                }
                if (CountIndex > 9)
                {
                    // The damage counter is shown multiplied by 10.
                    SpriteBatch.DrawText(sum, Position + new Vector2(48, 508 + FirstSingleplayerOffset + RaceWithStockOffset + SecondSingleplayerAndBattleOffset), (damageDealt * 10).ToString(), HorizontalAlignments.Middle, VerticalAlignments.Middle, Color.Black, Depth - 1e-7f);
                }
                // Awarded achievements stack 22 px apart, with the icon at x=83 and the name plus
                // bonus at x=132, drawn one depth step further forward.
                for (int i = 0; i < 3; ++i)
                {
                    if (achievementAwarded[i])
                    {
                        SpriteBatch.Draw(achievements[i].Texture, Position + new Vector2(83, 448 + 22 * i + FirstSingleplayerOffset + RaceWithStockOffset + SecondSingleplayerAndBattleOffset), achievements[i].GetSourceRectangle(0), Blending, DrawAngle, achievements[i].GetOrigin(SpriteEffect), Scale, SpriteEffect, Depth - 1e-7f);
                        SpriteBatch.DrawText(achievement, Position + new Vector2(132, 465 + 22 * i + FirstSingleplayerOffset + RaceWithStockOffset + SecondSingleplayerAndBattleOffset), ACHIEVEMENTS_NAME[i] + " +" + scores[6 + i].ToString(), HorizontalAlignments.Middle, VerticalAlignments.Middle, Color.Black, Depth - 2e-7f);
                    }
                }
            }

            // The grand total includes every slot, whether or not its row is visible yet. It turns
            // red when negative.
            SpriteBatch.DrawText(total, Position + new Vector2(96, 577 + FirstSingleplayerOffset + RaceWithStockOffset + SecondSingleplayerAndBattleOffset), scores.Sum().ToString(), HorizontalAlignments.Middle, VerticalAlignments.Middle, HelpFunctions.ChangeAlpha(scores.Sum() < 0 ? NEGATIVE : Color.Black, Alpha), Depth - 1e-7f);

            if (Rank >= 0)
            {
                // Example: Rank 6 with HIGHSCORE_POSITIONS above 6 gives frame 4 and the text
                // "#7"; ranks 0 to 3 use their own frames, and any rank beyond the high-score list
                // gets frame 5.
                int frame = 5;
                if (Rank < 4)
                    frame = Rank;
                else if (Rank < GameEngine.HIGHSCORE_POSITIONS)
                    frame = 4;
                SpriteBatch.Draw(ranks.Texture, Position + new Vector2(135, 570 + FirstSingleplayerOffset + RaceWithStockOffset + SecondSingleplayerAndBattleOffset), ranks.GetSourceRectangle(frame), Blending, DrawAngle, ranks.GetOrigin(SpriteEffect), Scale, SpriteEffect, Depth - 3e-7f);
                if (frame == 4)
                    SpriteBatch.DrawText(rankFont, Position + new Vector2(160, 605 + FirstSingleplayerOffset + RaceWithStockOffset + SecondSingleplayerAndBattleOffset), "#" + (Rank + 1), HorizontalAlignments.Middle, VerticalAlignments.Middle, Color.Black, Depth - 4e-7f);
            }
        }

        /// <summary>
        /// Adds a plus sign to positive values only, truncating to an integer: 250 gives "+250",
        /// -40 gives "-40", and 0 gives "0".
        /// </summary>
        private string ToScore(float value)
        {
            if (value > 0)
            {
                return "+" + (int)value;
            }
            return ((int)value).ToString();
        }

        /// <summary>
        /// Draws differently colored pieces as one line centered on position. It measures the
        /// joined text once to find the left edge, then draws each piece left-aligned and advances
        /// by that piece's measured width; for example, a total width of 60 starts at x-30.
        /// </summary>
        private void DrawMultiColorString(TALBETRA.Tuple<string, Color>[] elements, Vector2 position)
        {
            if (elements.Length > 0)
            {
                float sizeX = 0;
                string completeString = "";
                foreach (TALBETRA.Tuple<string, Color> e in elements) completeString += e.Item1;
                foreach (TALBETRA.Tuple<string, Color> e in elements)
                {
                    SpriteBatch.DrawText(sum, position + new Vector2(sizeX - sum.MeasureString(completeString).X / 2, 0), e.Item1, HorizontalAlignments.Left, VerticalAlignments.Middle, e.Item2, Depth - 1e-7f);
                    sizeX += sum.MeasureString(e.Item1).X;
                }
            }
        }

        #endregion

        #endregion
    }
}
