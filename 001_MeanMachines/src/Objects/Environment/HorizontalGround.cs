/*
 * Picks a frame of the ground sprite for every horizontal ground piece in the scene, based on
 * whether each side is bordered by an arena wall or by another solid. The scan runs once on
 * construction and again whenever a piece moves. It redoes every piece, not just the one that
 * moved, because a move also changes which edges its neighbours see as covered.
 */
using Microsoft.Xna.Framework;
using TALBETRA;

namespace MeanMachines.Objects.Environment
{
    public class HorizontalGround : Solid
    {
        public HorizontalGround(Scenes.Battle scene, Vector2 position)
            : base(scene, position)
        {
            Sprite = SpriteLibrary.Get("Environment/Ground");
            UpdateAllGround();
        }

        protected override void OnPositionChanged()
        {
            // The scan reads Battle's wall coordinates, so position changes made while Battle is
            // still null skip it. The constructor's own call covers the initial placement.
            if (Battle != null)
            {
                UpdateAllGround();
            }
            base.OnPositionChanged();
        }

        private void UpdateAllGround()
        {
            foreach (HorizontalGround groundPart in Scene.GetEntities<HorizontalGround>())
            {
                // A side counts as covered when the piece reaches or passes that arena wall, or
                // when a same-sized rectangle shifted one full width that way overlaps any Solid.
                // For example, a 32-wide piece at X=64 probes X=32..64 for its left side.
                bool leftCovered = groundPart.BoundingBox.Left <= Battle.LeftWallX ||
                    Scene.CollisionRectangle(new Rectangle(groundPart.BoundingBox.X - groundPart.BoundingBox.Width,
                        groundPart.BoundingBox.Y, groundPart.BoundingBox.Width, groundPart.BoundingBox.Height),
                        typeof(Solid)) != null;

                bool rightCovered = groundPart.BoundingBox.Right >= Battle.RightWallX ||
                    Scene.CollisionRectangle(new Rectangle(groundPart.BoundingBox.X + groundPart.BoundingBox.Width,
                        groundPart.BoundingBox.Y, groundPart.BoundingBox.Width, groundPart.BoundingBox.Height),
                        typeof(Solid)) != null;

                // The frame shows how the piece joins its neighbours: 0 when both sides are
                // covered (a middle piece), 1 when only the right is covered, 2 when only the left
                // is covered, and 3 when the piece stands alone.
                if (leftCovered && rightCovered)
                {
                    groundPart.FrameIndex = 0;
                }
                else if (rightCovered)
                {
                    groundPart.FrameIndex = 1;
                }
                else if (leftCovered)
                {
                    groundPart.FrameIndex = 2;
                }
                else
                {
                    groundPart.FrameIndex = 3;
                }
            }
        }
    }
}
