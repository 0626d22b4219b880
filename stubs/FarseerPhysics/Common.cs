// Stand-in for Farseer Physics (not served on NuGet): a small working 2D physics replacement written for Mean Machines; only the members the game calls.
// This file: vertex lists and polygon tools (rectangles, outlines traced from texture alpha, simplification, convex partition).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;

namespace FarseerPhysics.Common
{
    public class Vertices : List<Vector2>
    {
        public Vertices() { }
        public Vertices(int capacity) : base(capacity) { }
        public Vertices(IEnumerable<Vector2> points) : base(points) { }

        public void Translate(Vector2 offset)
        {
            for (int i = 0; i < Count; i++) this[i] += offset;
        }

        /// <summary>Scales each vertex component-wise.</summary>
        public void Scale(ref Vector2 scale)
        {
            for (int i = 0; i < Count; i++) this[i] *= scale;
        }
    }

    public static class PolygonTools
    {
        /// <summary>Rectangle of half extents hx, hy, rotated by angle and centred on center; positive signed area.</summary>
        public static Vertices CreateRectangle(float hx, float hy, Vector2 center, float angle)
        {
            var result = new Vertices(4);
            foreach (Vector2 corner in new[] { new Vector2(-hx, -hy), new Vector2(hx, -hy), new Vector2(hx, hy), new Vector2(-hx, hy) })
                result.Add(center + Geometry.Rotate(angle, corner));
            return result;
        }

        /// <summary>
        /// Outline (in pixel coordinates, corners on pixel edges) of the largest opaque region of texture data
        /// (alpha, the top byte of each packed value, above zero). Holes are not traced; holeDetection is ignored.
        /// </summary>
        public static Vertices CreatePolygon(uint[] data, int width, bool holeDetection)
        {
            int height = width > 0 ? data.Length / width : 0;
            Func<int, int, bool> solid = (x, y) => x >= 0 && y >= 0 && x < width && y < height && (data[x + y * width] >> 24) > 0;
            var traced = new bool[width * Math.Max(height, 1)];
            Vertices best = new Vertices();
            float bestArea = 0;
            // Directions: right, down, left, up (y grows downwards). The region is kept on the right-hand side.
            int[] dx = { 1, 0, -1, 0 }, dy = { 0, 1, 0, -1 };
            for (int sy = 0; sy < height; sy++)
                for (int sx = 0; sx < width; sx++)
                {
                    if (!solid(sx, sy) || solid(sx, sy - 1) || traced[sx + sy * width]) continue;
                    var outline = new Vertices();
                    int x = sx, y = sy, dir = 0, guard = 4 * (width + 1) * (height + 1) + 8;
                    do
                    {
                        if (dir == 0) traced[x + y * width] = true;
                        x += dx[dir];
                        y += dy[dir];
                        // Pixels ahead-left and ahead-right of the corner (x, y) for the current direction.
                        bool aheadRight, aheadLeft;
                        switch (dir)
                        {
                            case 0: aheadLeft = solid(x, y - 1); aheadRight = solid(x, y); break;
                            case 1: aheadLeft = solid(x, y); aheadRight = solid(x - 1, y); break;
                            case 2: aheadLeft = solid(x - 1, y); aheadRight = solid(x - 1, y - 1); break;
                            default: aheadLeft = solid(x - 1, y - 1); aheadRight = solid(x, y - 1); break;
                        }
                        int next = !aheadRight ? (dir + 1) % 4 : !aheadLeft ? dir : (dir + 3) % 4;
                        if (next != dir) outline.Add(new Vector2(x, y));
                        dir = next;
                    } while ((x != sx || y != sy || dir != 0) && --guard > 0);
                    float area = Geometry.SignedArea(outline);
                    if (area > bestArea) { bestArea = area; best = outline; }
                }
            return best;
        }
    }
}

namespace FarseerPhysics.Common.PolygonManipulation
{
    public static class SimplifyTools
    {
        /// <summary>Drops each vertex closer than distance to the last kept one (keeps at least a triangle).</summary>
        public static Vertices ReduceByDistance(Vertices vertices, float distance)
        {
            if (vertices.Count < 4) return new Vertices(vertices);
            float d2 = distance * distance;
            var result = new Vertices();
            foreach (Vector2 p in vertices)
                if (result.Count == 0 || Vector2.DistanceSquared(p, result[result.Count - 1]) >= d2) result.Add(p);
            while (result.Count > 3 && Vector2.DistanceSquared(result[result.Count - 1], result[0]) < d2) result.RemoveAt(result.Count - 1);
            return result.Count >= 3 ? result : new Vertices(vertices);
        }
    }
}

namespace FarseerPhysics.Common.Decomposition
{
    /// <summary>Convex partition by ear clipping, then merging neighbouring pieces while they stay convex.</summary>
    public static class BayazitDecomposer
    {
        public static List<Vertices> ConvexPartition(Vertices vertices)
        {
            var pts = Clean(vertices);
            if (pts.Count < 3) return new List<Vertices> { new Vertices(vertices) };
            if (Geometry.SignedArea(pts) < 0) pts.Reverse();
            var all = new List<int>();
            for (int i = 0; i < pts.Count; i++) all.Add(i);
            if (IsConvex(pts, all)) return new List<Vertices> { new Vertices(pts) };

            List<List<int>> pieces = Triangulate(pts);
            // This stub falls back to the convex hull, which covers more than the polygon;
            // Farseer's Bayazit decomposer splits at reflex vertices and has no such fallback.
            if (pieces == null) return new List<Vertices> { new Vertices(Geometry.ConvexHull(pts)) };
            // Merging puts no limit on vertex count, so a part may exceed eight vertices;
            // Farseer's decomposer splits any part above Settings.MaxPolygonVertices.
            for (bool merged = true; merged;)
            {
                merged = false;
                for (int a = 0; a < pieces.Count && !merged; a++)
                    for (int b = a + 1; b < pieces.Count && !merged; b++)
                    {
                        List<int> m = Merge(pieces[a], pieces[b]);
                        if (m != null && IsConvex(pts, m)) { pieces[a] = m; pieces.RemoveAt(b); merged = true; }
                    }
            }
            var result = new List<Vertices>();
            foreach (List<int> piece in pieces)
            {
                var v = new Vertices(piece.Count);
                foreach (int i in piece) v.Add(pts[i]);
                result.Add(v);
            }
            return result;
        }

        // Removes repeated and collinear points.
        private static List<Vector2> Clean(IList<Vector2> input)
        {
            var pts = new List<Vector2>(input);
            for (bool changed = true; changed && pts.Count >= 3;)
            {
                changed = false;
                for (int i = 0; i < pts.Count && pts.Count >= 3; i++)
                {
                    Vector2 prev = pts[(i + pts.Count - 1) % pts.Count], cur = pts[i], next = pts[(i + 1) % pts.Count];
                    float len = (cur - prev).Length() * (next - cur).Length();
                    if (len < 1e-12f || Math.Abs(Geometry.Cross(cur - prev, next - cur)) <= 1e-6f * len)
                    {
                        pts.RemoveAt(i);
                        changed = true;
                        i--;
                    }
                }
            }
            return pts;
        }

        private static bool IsConvex(List<Vector2> pts, List<int> poly)
        {
            for (int i = 0; i < poly.Count; i++)
            {
                Vector2 a = pts[poly[i]], b = pts[poly[(i + 1) % poly.Count]], c = pts[poly[(i + 2) % poly.Count]];
                if (Geometry.Cross(b - a, c - b) < -1e-6f * ((b - a).Length() * (c - b).Length())) return false;
            }
            return true;
        }

        private static List<List<int>> Triangulate(List<Vector2> pts)
        {
            var ring = new List<int>();
            for (int i = 0; i < pts.Count; i++) ring.Add(i);
            var tris = new List<List<int>>();
            while (ring.Count > 3)
            {
                int ear = -1;
                for (int i = 0; i < ring.Count && ear < 0; i++)
                {
                    int p = ring[(i + ring.Count - 1) % ring.Count], c = ring[i], n = ring[(i + 1) % ring.Count];
                    Vector2 a = pts[p], b = pts[c], d = pts[n];
                    if (Geometry.Cross(b - a, d - b) <= 0) continue;
                    bool empty = true;
                    foreach (int k in ring)
                    {
                        if (k == p || k == c || k == n || pts[k] == a || pts[k] == b || pts[k] == d) continue;
                        Vector2 q = pts[k];
                        if (Geometry.Cross(b - a, q - a) >= 0 && Geometry.Cross(d - b, q - b) >= 0 && Geometry.Cross(a - d, q - d) >= 0) { empty = false; break; }
                    }
                    if (empty) ear = i;
                }
                if (ear < 0) return null;
                tris.Add(new List<int> { ring[(ear + ring.Count - 1) % ring.Count], ring[ear], ring[(ear + 1) % ring.Count] });
                ring.RemoveAt(ear);
            }
            tris.Add(ring);
            return tris;
        }

        // Joins two index polygons (same winding) along a shared edge, or returns null.
        private static List<int> Merge(List<int> p, List<int> q)
        {
            for (int i = 0; i < p.Count; i++)
            {
                int a = p[i], b = p[(i + 1) % p.Count];
                for (int j = 0; j < q.Count; j++)
                {
                    if (q[j] != b || q[(j + 1) % q.Count] != a) continue;
                    var m = new List<int>();
                    for (int k = 1; k <= p.Count; k++) m.Add(p[(i + k) % p.Count]);
                    for (int k = 2; k < q.Count; k++) m.Add(q[(j + k) % q.Count]);
                    return m;
                }
            }
            return null;
        }
    }
}
