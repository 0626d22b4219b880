// Stand-in for Farseer Physics (not served on NuGet): a small working 2D physics replacement written for Mean Machines; only the members the game calls.
// This file: shapes (convex polygon, circle) with their mass data, and the narrow-phase collision tests between them.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Collision.Shapes
{
    /// <summary>A shape in body coordinates (metres). Immutable once built, so several fixtures may share one.</summary>
    public abstract class Shape
    {
        internal float Density;
        internal float Area;
        internal Vector2 Centroid;
        internal float UnitInertia;   // moment of inertia about the body origin for density 1
        internal float InnerRadius;   // distance from the centroid to the nearest edge
    }

    /// <summary>Convex polygon. Any point list is accepted: the convex hull is taken, wound with positive signed area.</summary>
    public class PolygonShape : Shape
    {
        internal readonly Vector2[] V;
        internal readonly Vector2[] N;

        public PolygonShape(Vertices vertices, float density)
        {
            Density = density;
            // The hull here has no vertex limit, unlike Farseer, where a polygon may hold at most
            // Settings.MaxPolygonVertices points.
            V = Geometry.ConvexHull(vertices);
            // When the hull has fewer than three points (fewer than three inputs, or all of them
            // collinear), this stub builds a 0.01 by 0.01 square around the mean input point, or
            // around the origin for an empty list; Farseer builds no such square and expects at
            // least three vertices.
            if (V.Length < 3)
            {
                Vector2 c = Vector2.Zero;
                foreach (Vector2 p in vertices) c += p;
                if (vertices.Count > 0) c /= vertices.Count;
                const float h = 0.005f;
                V = new[] { c + new Vector2(-h, -h), c + new Vector2(h, -h), c + new Vector2(h, h), c + new Vector2(-h, h) };
            }
            N = new Vector2[V.Length];
            Vector2 r0 = Vector2.Zero;
            foreach (Vector2 p in V) r0 += p;
            r0 /= V.Length;
            float area = 0, inertia = 0;
            Vector2 center = Vector2.Zero;
            for (int i = 0; i < V.Length; i++)
            {
                Vector2 a = V[i], b = V[(i + 1) % V.Length];
                Vector2 e = b - a;
                N[i] = Vector2.Normalize(new Vector2(e.Y, -e.X));
                Vector2 e1 = a - r0, e2 = b - r0;
                float d = Geometry.Cross(e1, e2);
                area += d * 0.5f;
                center += d * 0.5f * (e1 + e2) / 3f;
                inertia += d / 12f * (e1.X * e1.X + e1.X * e2.X + e2.X * e2.X + e1.Y * e1.Y + e1.Y * e2.Y + e2.Y * e2.Y);
            }
            Area = area;
            center /= area;
            Centroid = center + r0;
            UnitInertia = inertia - area * center.LengthSquared() + area * Centroid.LengthSquared();
            InnerRadius = float.MaxValue;
            for (int i = 0; i < V.Length; i++)
                InnerRadius = Math.Min(InnerRadius, Vector2.Dot(N[i], V[i] - Centroid));
        }
    }

    /// <summary>Circle centred on the body origin.</summary>
    public class CircleShape : Shape
    {
        internal readonly float Radius;

        public CircleShape(float radius, float density)
        {
            Radius = radius;
            Density = density;
            Area = MathHelper.Pi * radius * radius;
            // The circle here is always centred on the body origin, unlike Farseer's CircleShape,
            // whose Position property can offset it.
            Centroid = Vector2.Zero;
            UnitInertia = Area * radius * radius * 0.5f;
            InnerRadius = radius;
        }
    }

    internal static class Geometry
    {
        public static float Cross(Vector2 a, Vector2 b) { return a.X * b.Y - a.Y * b.X; }
        public static Vector2 Cross(float w, Vector2 r) { return new Vector2(-w * r.Y, w * r.X); }
        public static Vector2 Rotate(float angle, Vector2 v)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
        }

        public static float SignedArea(IList<Vector2> p)
        {
            float a = 0;
            for (int i = 0; i < p.Count; i++) a += Cross(p[i], p[(i + 1) % p.Count]);
            return a * 0.5f;
        }

        /// <summary>Monotone-chain convex hull, positive signed area, no collinear points.</summary>
        public static Vector2[] ConvexHull(IList<Vector2> input)
        {
            var pts = new List<Vector2>(input);
            pts.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
            if (pts.Count < 3) return pts.ToArray();
            float scale = 0;
            foreach (Vector2 p in pts) scale = Math.Max(scale, Math.Max(Math.Abs(p.X), Math.Abs(p.Y)));
            float eps = 1e-7f * Math.Max(scale * scale, 1e-6f);
            var hull = new Vector2[pts.Count * 2];
            int k = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                while (k >= 2 && Cross(hull[k - 1] - hull[k - 2], pts[i] - hull[k - 2]) <= eps) k--;
                hull[k++] = pts[i];
            }
            for (int i = pts.Count - 2, t = k + 1; i >= 0; i--)
            {
                while (k >= t && Cross(hull[k - 1] - hull[k - 2], pts[i] - hull[k - 2]) <= eps) k--;
                hull[k++] = pts[i];
            }
            var result = new Vector2[Math.Max(k - 1, 0)];
            Array.Copy(hull, result, result.Length);
            return result;
        }
    }

    /// <summary>Up to two contact points; the normal points from fixture A to fixture B.</summary>
    internal struct Manifold
    {
        public Vector2 Normal;
        public int Count;
        public Vector2 P0, P1;
        public float Pen0, Pen1;
        public int Id0, Id1;

        public void Add(Vector2 p, float pen, int id)
        {
            if (Count == 0) { P0 = p; Pen0 = pen; Id0 = id; }
            else { P1 = p; Pen1 = pen; Id1 = id; }
            Count++;
        }
    }

    internal static class Narrowphase
    {
        public const float Skin = 0.01f; // contacts are made up to this gap, so resting contacts do not flicker

        public static bool Collide(Fixture a, Fixture b, out Manifold m)
        {
            m = default;
            if (a.Shape is PolygonShape)
            {
                if (b.Shape is PolygonShape) PolygonPolygon(a, b, ref m);
                else PolygonCircle(a, b, ref m, false);
            }
            else if (b.Shape is PolygonShape) PolygonCircle(b, a, ref m, true);
            else CircleCircle(a, b, ref m);
            return m.Count > 0;
        }

        private static float MaxSeparation(Fixture a, Fixture b, out int edge)
        {
            float best = float.MinValue;
            edge = 0;
            for (int i = 0; i < a.WV.Length; i++)
            {
                float s = float.MaxValue;
                for (int j = 0; j < b.WV.Length; j++) s = Math.Min(s, Vector2.Dot(a.WN[i], b.WV[j] - a.WV[i]));
                if (s > best) { best = s; edge = i; }
            }
            return best;
        }

        private static void PolygonPolygon(Fixture a, Fixture b, ref Manifold m)
        {
            float sepA = MaxSeparation(a, b, out int edgeA);
            if (sepA > Skin) return;
            float sepB = MaxSeparation(b, a, out int edgeB);
            if (sepB > Skin) return;
            bool flip = sepB > sepA + 0.002f;
            Fixture rf = flip ? b : a, inc = flip ? a : b;
            int e = flip ? edgeB : edgeA;
            Vector2 n = rf.WN[e], v1 = rf.WV[e], v2 = rf.WV[(e + 1) % rf.WV.Length];
            int i1 = 0;
            float min = float.MaxValue;
            for (int i = 0; i < inc.WN.Length; i++)
            {
                float d = Vector2.Dot(n, inc.WN[i]);
                if (d < min) { min = d; i1 = i; }
            }
            int i2 = (i1 + 1) % inc.WV.Length;
            Vector2 p1 = inc.WV[i1], p2 = inc.WV[i2];
            Vector2 t = v2 - v1;
            if (t.LengthSquared() < 1e-12f) return;
            t.Normalize();
            if (!Clip(ref p1, ref p2, -t, -Vector2.Dot(t, v1))) return;
            if (!Clip(ref p1, ref p2, t, Vector2.Dot(t, v2))) return;
            m.Normal = flip ? -n : n;
            int baseId = (flip ? 1 : 0) | (e << 1);
            float s1 = Vector2.Dot(n, p1 - v1), s2 = Vector2.Dot(n, p2 - v1);
            if (s1 <= Skin) m.Add(p1 - n * (s1 * 0.5f), -s1, baseId | (i1 << 12));
            if (s2 <= Skin) m.Add(p2 - n * (s2 * 0.5f), -s2, baseId | (i2 << 12));
        }

        // Keeps the part of segment p1-p2 with dot(normal, p) <= offset.
        private static bool Clip(ref Vector2 p1, ref Vector2 p2, Vector2 normal, float offset)
        {
            float d1 = Vector2.Dot(normal, p1) - offset, d2 = Vector2.Dot(normal, p2) - offset;
            if (d1 > 0 && d2 > 0) return false;
            if (d1 > 0) p1 = p1 + (p2 - p1) * (d1 / (d1 - d2));
            else if (d2 > 0) p2 = p1 + (p2 - p1) * (d1 / (d1 - d2));
            return true;
        }

        private static void PolygonCircle(Fixture poly, Fixture circle, ref Manifold m, bool circleIsA)
        {
            Vector2 c = circle.WC;
            float r = ((CircleShape)circle.Shape).Radius;
            float best = float.MinValue;
            int e = 0;
            for (int i = 0; i < poly.WV.Length; i++)
            {
                float s = Vector2.Dot(poly.WN[i], c - poly.WV[i]);
                if (s > r + Skin) return;
                if (s > best) { best = s; e = i; }
            }
            Vector2 v1 = poly.WV[e], v2 = poly.WV[(e + 1) % poly.WV.Length];
            Vector2 n;
            float pen;
            if (best <= 0)
            {
                n = poly.WN[e];
                pen = r - best;
            }
            else
            {
                Vector2 d;
                if (Vector2.Dot(c - v1, v2 - v1) <= 0) d = c - v1;
                else if (Vector2.Dot(c - v2, v1 - v2) <= 0) d = c - v2;
                else d = poly.WN[e] * best;
                float dist = d.Length();
                if (dist > r + Skin || dist < 1e-9f) return;
                n = d / dist;
                pen = r - dist;
            }
            Vector2 p = c - n * (r - pen * 0.5f);
            m.Normal = circleIsA ? -n : n;
            m.Add(p, pen, 0);
        }

        private static void CircleCircle(Fixture a, Fixture b, ref Manifold m)
        {
            float ra = ((CircleShape)a.Shape).Radius, rb = ((CircleShape)b.Shape).Radius;
            Vector2 d = b.WC - a.WC;
            float dist = d.Length();
            if (dist > ra + rb + Skin) return;
            Vector2 n = dist > 1e-6f ? d / dist : new Vector2(0, 1);
            float pen = ra + rb - dist;
            m.Normal = n;
            m.Add(a.WC + n * (ra - pen * 0.5f), pen, 0);
        }
    }
}
