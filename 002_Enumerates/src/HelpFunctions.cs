/*
 * Math and text helpers whose only shared state is the one Random that Shuffle draws on. Angle,
 * SpeedVector and GetPosition share the downward y convention, so an angle from Angle fed back to
 * SpeedVector points from the first point towards the second. The MoveTowards overloads are the
 * stepping core: PointVariableTowardsVariable, Lerp and MorphTo are built on them, and
 * PointAngleTowardsAngle steps the same way on the circle, taking the shorter way round.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TALBETRA
{
    /// <summary>
    /// Helpers for angles, movement, colours and text. Angles count counter-clockwise with y growing downwards:
    /// the direction of angle a is (cos a, -sin a).
    /// </summary>
    public static class HelpFunctions
    {
        static Random random = new Random();

        public static Vector2 ToVector2(Point point)
        {
            return new Vector2(point.X, point.Y);
        }
        public static float Angle(this Vector2 from, Vector2 to)
        {
            // Y is subtracted the other way round from X to undo the downward y axis: from (0,0)
            // to (0,-10), a point above, gives Atan2(10, 0) = pi/2.
            return (float)Math.Atan2(from.Y - to.Y, to.X - from.X);
        }
        public static Vector2 SpeedVector(float speed, float angle)
        {
            return new Vector2((float)Math.Cos(angle), -(float)Math.Sin(angle)) * speed;
        }
        public static Vector2 GetPosition(Vector2 origin, float angle, float distance)
        {
            return origin + SpeedVector(distance, angle);
        }
        public static float ToZeroToTwoPiFormat(float angle)
        {
            // C#'s % keeps the dividend's sign, so -pi/2 stays -pi/2 here and the next line lifts
            // it to 3pi/2.
            angle %= MathHelper.TwoPi;
            return angle < 0 ? angle + MathHelper.TwoPi : angle;
        }
        public static bool AngleInInterval(float angle, float lower, float upper)
        {
            // Measures how far angle lies counter-clockwise from lower, so intervals past zero
            // work: lower 3pi/2, upper 5pi/2, angle pi/4 gives 3pi/2 + 3pi/4 = 9pi/4 <= 5pi/2,
            // true. An upper below lower never matches.
            return lower + ToZeroToTwoPiFormat(angle - lower) <= upper;
        }
        public static float PointAngleTowardsAngle(float angle, float target, float step)
        {
            // Folding into -pi..pi picks the shorter turn: from 0.1 to 6.2 the difference 6.1
            // becomes about -0.18, so the angle steps down.
            float difference = ToZeroToTwoPiFormat(target - angle);
            if (difference > MathHelper.Pi)
                difference -= MathHelper.TwoPi;
            // Snapping within one step stops oscillation; the returned angle is not wrapped into
            // 0..2pi.
            if (Math.Abs(difference) <= step)
                return target;
            return angle + Math.Sign(difference) * step;
        }
        public static float PointVariableTowardsVariable(float variable, float target, float step)
        {
            return MoveTowards(variable, target, step);
        }
        public static float MoveTowards(this float value, float target, float step)
        {
            // A step that would pass target lands exactly on it, so repeated calls settle instead
            // of overshooting.
            if (Math.Abs(target - value) <= step)
                return target;
            return value + Math.Sign(target - value) * step;
        }
        public static Vector2 MoveTowards(Vector2 position, Vector2 target, float step)
        {
            float distance = Vector2.Distance(position, target);
            // Returning early also avoids dividing by a zero distance when position equals target
            // and step is not negative.
            if (distance <= step)
                return target;
            return position + (target - position) / distance * step;
        }
        public static Vector2 Lerp(Vector2 from, Vector2 to, float percent, float minStep)
        {
            // Moves a share of the remaining distance, but at least minStep, so it still arrives:
            // 100 away with percent 0.1 and minStep 2 moves 10; 5 away moves 2.
            return MoveTowards(from, to, Math.Max(Vector2.Distance(from, to) * percent, minStep));
        }
        public static Rectangle MorphTo(Rectangle from, Rectangle to, int step)
        {
            // Each edge moves independently by up to step pixels, so size and position change
            // together.
            int left = (int)MoveTowards(from.Left, to.Left, step);
            int top = (int)MoveTowards(from.Top, to.Top, step);
            int right = (int)MoveTowards(from.Right, to.Right, step);
            int bottom = (int)MoveTowards(from.Bottom, to.Bottom, step);
            return new Rectangle(left, top, right - left, bottom - top);
        }
        public static Color ChangeAlpha(this Color color, float alpha)
        {
            // The colour is rebuilt fully opaque before scaling, so its own alpha is dropped;
            // multiplying all four channels fades it for premultiplied blending.
            return new Color(color.R, color.G, color.B) * alpha;
        }
        public static void Shuffle<T>(IList<T> list)
        {
            // Fisher-Yates: each position from the end swaps with a random one at or before it;
            // lists of 0 or 1 items stay unchanged.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
        public static Rectangle CalculateBoundingRectangle(Rectangle rectangle, Matrix transform)
        {
            Vector2[] corners = new Vector2[] {
                new Vector2(rectangle.Left, rectangle.Top), new Vector2(rectangle.Right, rectangle.Top),
                new Vector2(rectangle.Left, rectangle.Bottom), new Vector2(rectangle.Right, rectangle.Bottom) };
            // Corners are transformed in place; the box around all four covers any rotation or
            // scale, and its edges are truncated to int.
            Vector2.Transform(corners, ref transform, corners);
            Vector2 min = corners[0], max = corners[0];
            foreach (Vector2 corner in corners)
            {
                min = Vector2.Min(min, corner);
                max = Vector2.Max(max, corner);
            }
            return new Rectangle((int)min.X, (int)min.Y, (int)(max.X - min.X), (int)(max.Y - min.Y));
        }
        public static string AddLineBreaks(string text, SpriteFont font, int width, float scale)
        {
            List<string> lines = new List<string>();
            foreach (string paragraph in text.Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    // A line breaks only when it already holds text, so a word wider than width
                    // stands alone on its line rather than being split.
                    if (line.Length > 0 && font.MeasureString(line + " " + word).X * scale > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                        line = line.Length > 0 ? line + " " + word : word;
                }
                // Closing each paragraph here keeps explicit newlines, and an empty paragraph
                // becomes an empty line.
                lines.Add(line);
            }
            return string.Join(Environment.NewLine, lines);
        }
    }
}
