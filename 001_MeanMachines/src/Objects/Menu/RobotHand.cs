/*
 * Animates a menu robot hand that assembles queued cores piece by piece. Cores added with Enqueue
 * are served in order. For each part, Update spawns a part sprite beside the hand and flies the
 * hand toward the front core. It then reattaches the part to that core and sends the hand home for
 * the next part. reachedGotoPosition switches Update between the homing and the carrying phase,
 * and workPart counts the parts placed on the current core. Draw renders a bending arm of segments
 * from the start position to the hand.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using TALBETRA;

using MeanMachines.Objects.Player;
using System.Collections.Generic;

namespace MeanMachines.Objects.Menu
{
    public class RobotHand : Tile<Inputs>
    {
        /// <summary>
        /// Horizontal gap between the hand and the part it carries; PART_DISTANCE - 10, which is
        /// 20, is also how near home the hand must be before it takes the next part.
        /// </summary>
        const float PART_DISTANCE = 30;
        const int ARM_PARTS = 25;
        /// <summary>
        /// Targets this far or farther from StartPosition are not approached. In Draw, an arm of
        /// this length is drawn straight.
        /// </summary>
        const int MAX_DISTANCE = 350;

        Sprite robotArm;
        Vector2 gotoPosition;
        public Vector2 GotoPosition { get { return gotoPosition; } set { gotoPosition = value; } }

        /// <summary>
        /// Added to workPart to pick the part index, so it must keep workPartOffset + 3 within the
        /// 0 to 11 cases of the switch in Update.
        /// </summary>
        int workPartOffset;
        public int WorkPartOffset { get { return workPartOffset; } set { workPartOffset = value; } }

        int workPart;
        /// <summary>
        /// True while the hand returns home or waits for work, false while it carries a part toward
        /// a core.
        /// </summary>
        bool reachedGotoPosition;
        /// <summary>
        /// Keeps the start sound silent for the very first part taken.
        /// </summary>
        bool firstTime;

        MenuPart workingPart;
        /// <summary>
        /// Offset from the part's start position to its centred position; the target subtracts it
        /// so the part, not the hand, lands on the core.
        /// </summary>
        Vector2 workingPartOffsetted;
        Vector2 workingPartPositionOffset;
        
        Queue<MenuCore> cores;
        float goHomeSpeed;

        public RobotHand(Scene<Inputs> scene, Vector2 position)
            : base(scene, position)
        {
            reachedGotoPosition = true;
            firstTime = true;
            cores = new Queue<MenuCore>();
            goHomeSpeed = 5;

            Sprite = SpriteLibrary.Get("Menu/RobotHand");
            robotArm = SpriteLibrary.Get("Menu/RobotArm");
            DepthValue = -100;
        }

        public void Enqueue(MenuCore core)
        {
            cores.Enqueue(core);
        }

        /// <summary>
        /// Also destroys the part being carried and restarts the part count, so the next core
        /// begins with part zero.
        /// </summary>
        public void ClearWorkQueue()
        {
            cores.Clear();
            if (workingPart != null) {
                Detach(workingPart);
                workingPart.Destroy();
            }
            workPart = 0;
            reachedGotoPosition = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (reachedGotoPosition) {
                // The home target sits 10 units below StartPosition, while the check below
                // measures distance to StartPosition itself.
                Position = HelpFunctions.MoveTowards(Position, StartPosition + new Vector2(0, 10), goHomeSpeed);

                if (Vector2.Distance(Position, StartPosition) < PART_DISTANCE - 10 && cores.Count != 0) {
                    reachedGotoPosition = false;

                    Angle = 0;

                    workingPart = new MenuPart((PhysicScene<Inputs>)Scene, Position + new Vector2(PART_DISTANCE, 0));

                    string gluePart;
                    int frame = 0;
                    // With workPartOffset 0, a core receives Thruster, then Plates frames 0, 1 and
                    // 2; any sum above 11 throws.
                    switch (workPart + workPartOffset) {
                        case 0:
                            gluePart = "Thruster";
                            workingPartPositionOffset = Core.GetPartOffset(Core.CoreParts.Thruster);
                            break;
                        case 1:
                            gluePart = "Plates";
                            workingPartPositionOffset = Core.GetPartOffset(Core.CoreParts.Plates);
                            break;
                        case 2:
                            gluePart = "Plates";
                            workingPartPositionOffset = Core.GetPartOffset(Core.CoreParts.Plates);
                            frame = 1;
                            break;
                        case 3:
                            gluePart = "Plates";
                            workingPartPositionOffset = Core.GetPartOffset(Core.CoreParts.Plates);
                            frame = 2;
                            break;
                        case 4:
                            gluePart = "Plates";
                            workingPartPositionOffset = Core.GetPartOffset(Core.CoreParts.Plates);
                            frame = 3;
                            break;
                        case 5:
                            gluePart = "Plates";
                            workingPartPositionOffset = Core.GetPartOffset(Core.CoreParts.Plates);
                            frame = 4;
                            break;
                        case 6:
                            gluePart = "Body";
                            workingPartPositionOffset = Core.GetPartOffset(Core.CoreParts.Body);
                            break;
                        case 7:
                            gluePart = "Body";
                            workingPartPositionOffset = Core.GetPartOffset(Core.CoreParts.Body);
                            frame = 1;
                            break;
                        case 8:
                            gluePart = "Body";
                            workingPartPositionOffset = Core.GetPartOffset(Core.CoreParts.Body);
                            frame = 2;
                            break;
                        case 9:
                            gluePart = "Head";
                            workingPartPositionOffset = Core.GetPartOffset(Core.CoreParts.Head);
                            break;
                        case 10:
                            gluePart = "Eye";
                            workingPartPositionOffset = Core.GetPartOffset(Core.CoreParts.Eye);
                            break;
                        case 11:
                            gluePart = "Weapon";
                            workingPartPositionOffset = Core.GetPartOffset(Core.CoreParts.Weapon);
                            break;
                        default:
                            throw new InvalidOperationException("Unexisting part index.");
                    }
                    workingPart.FrameIndex = frame;
                    // The front core's Index is appended to the name, so each core gets its own
                    // sprite set.
                    workingPart.Sprite = SpriteLibrary.Get("Player/" + gluePart + cores.Peek().Index);
                    workingPart.Angle = Angle + (float)Math.PI;
                    // Moves the part by the vector from its bounding-box centre to its position.
                    workingPart.Position += new Vector2(workingPart.Position.X - workingPart.BoundingBox.Center.X, workingPart.Position.Y - workingPart.BoundingBox.Center.Y);
                    workingPartOffsetted = workingPart.StartPosition - workingPart.Position;
                    // A thruster, index 0, gets the core's depth plus 1; index 3 gets the core's
                    // depth minus 3.
                    workingPart.DepthValue = cores.Peek().DepthValue - (workPart + workPartOffset == 0 ? -1 : workPart + workPartOffset);

                    Attach(workingPart);

                    if (!firstTime) {
                        AudioPlayer.PlaySound("RobotHandStart");
                    }
                    firstTime = false;
                }
            }
            else {
                // Recomputed every frame, so the hand follows a core that moves.
                GotoPosition = cores.Peek().Position + new Vector2(PART_DISTANCE, 0) - workingPartOffsetted + workingPartPositionOffset;

                // When the target is out of range, the hand holds still until it comes closer;
                // Angle below still updates.
                if (Vector2.Distance(StartPosition, GotoPosition) < MAX_DISTANCE) {

                    Position = HelpFunctions.Lerp(Position, GotoPosition, 0.1f, 5);

                    // Exact equality, so delivery depends on Lerp landing precisely on the target.
                    if (Position == GotoPosition) {
                        Detach(workingPart);
                        workingPart.Angle = 0;
                        // Placed at the core's position plus the part offset, with the angle
                        // reset, before it becomes the core's child.
                        workingPart.Position = cores.Peek().Position + workingPartPositionOffset;

                        cores.Peek().Attach(workingPart);

                        reachedGotoPosition = true;

                        workPart++;
                        // After the first delivery, the hand returns home at 7 instead of the
                        // initial 5.
                        goHomeSpeed = 7;

                        // Four parts complete a core: the count wraps to 0 and the next queued
                        // core moves to the front.
                        if (workPart > 3) {
                            workPart = 0;
                            cores.Dequeue();
                        }

                        workingPart = null;

                        AudioPlayer.PlaySound("RobotHandFinish");
                    }
                }
            }

            float flyoverAngle = HelpFunctions.Angle(Position, GotoPosition);
            // At the target the hand points at pi. By 150 units away it points fully along
            // flyoverAngle, and MathHelper.Lerp does not clamp beyond that. While homing it uses
            // the last target.
            Angle = MathHelper.Lerp((float)Math.PI, flyoverAngle, Vector2.Distance(Position, GotoPosition) / 150);

            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            // Segment i sits i/25 of the way from StartPosition to the hand; segment 25 is omitted
            // because the hand itself is drawn by base.Draw.
            float distance = Vector2.Distance(StartPosition, Position);
            Vector2 distanceNormalized = (Position - StartPosition) / ARM_PARTS;
            for (int i = 0; i < ARM_PARTS; i++) {
                Vector2 partGotoPosition = StartPosition + i * distanceNormalized;
                float partDistance = Vector2.Distance(StartPosition, partGotoPosition);
                // Equals d(d - D), which is zero at both ends and most negative midway, giving a
                // parabolic sideways bend.
                float partDispAmount = partDistance * partDistance - distance * partDistance;
                // Example: D = 100 and d = 50 give -2500, / 100 = -25, times (1 - 350/100) = -2.5,
                // a 62.5-unit X shift; at D = 350 the factor is zero. Each segment's depth grows
                // by 1e-7 per index to fix draw order.
                SpriteBatch.Draw(
                    robotArm.Texture,
                    partGotoPosition + new Vector2(partDispAmount, 0) / 100 * (1 - MAX_DISTANCE / distance),
                    robotArm.GetSourceRectangle(0),
                    Blending,
                    0,
                    robotArm.GetOrigin(SpriteEffects.None),
                    Scale,
                    SpriteEffects.None,
                    Depth + 0.0000001f * i);
            }
            base.Draw(gameTime);
        }
    }
}
