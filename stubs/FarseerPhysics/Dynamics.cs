// Stand-in for Farseer Physics (not served on NuGet): a small working 2D physics replacement written for Mean Machines; only the members the game calls.
// This file: settings, bodies, fixtures, contacts and the world that steps them (sequential impulses, split-impulse penetration
// recovery, swept motion for fast bodies). Units are metres, seconds, radians; y grows downwards like the screen.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;

namespace FarseerPhysics
{
    public static class Settings
    {
        /// <summary>Accepted and ignored (there is no profiling here).</summary>
        public static bool EnableDiagnostics;
    }
}

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Only static and dynamic bodies exist in this stub; Farseer also has a kinematic body type.
    /// </summary>
    public enum BodyType { Static, Dynamic }

    [Flags]
    public enum Category
    {
        None = 0, All = int.MaxValue,
        /// <summary>
        /// This stub names categories only up to Cat11, while Farseer defines Cat1 through Cat31.
        /// </summary>
        Cat1 = 1, Cat2 = 2, Cat3 = 4, Cat4 = 8, Cat5 = 16, Cat6 = 32, Cat7 = 64, Cat8 = 128, Cat9 = 256, Cat10 = 512, Cat11 = 1024,
    }

    /// <summary>Raised once when a contact begins; fixtureA belongs to the body raising it. Returning false cancels the contact's response while it lasts.</summary>
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    /// <summary>A shape attached to a body. Collision filtering, sensor and restitution settings live on the body.</summary>
    public class Fixture
    {
        private static int nextId;
        internal readonly int Id = ++nextId;
        internal readonly Shape Shape;
        internal Vector2[] WV, WN;     // world vertices and normals (polygons)
        internal Vector2 WC;           // world centre (circles)
        internal Vector2 Min, Max;     // world bounding box

        internal Fixture(Body body, Shape shape)
        {
            Body = body;
            Shape = shape;
            if (shape is PolygonShape p) { WV = new Vector2[p.V.Length]; WN = new Vector2[p.V.Length]; }
        }

        public Body Body { get; private set; }

        internal void UpdateGeometry()
        {
            Vector2 o = Body.origin;
            float c = (float)Math.Cos(Body.angle), s = (float)Math.Sin(Body.angle);
            if (Shape is PolygonShape p)
            {
                Min = new Vector2(float.MaxValue);
                Max = new Vector2(float.MinValue);
                for (int i = 0; i < p.V.Length; i++)
                {
                    Vector2 v = p.V[i], n = p.N[i];
                    WV[i] = new Vector2(o.X + c * v.X - s * v.Y, o.Y + s * v.X + c * v.Y);
                    WN[i] = new Vector2(c * n.X - s * n.Y, s * n.X + c * n.Y);
                    Min = Vector2.Min(Min, WV[i]);
                    Max = Vector2.Max(Max, WV[i]);
                }
            }
            else
            {
                float r = ((CircleShape)Shape).Radius;
                WC = o;
                Min = o - new Vector2(r);
                Max = o + new Vector2(r);
            }
        }
    }

    public class Body : IDisposable
    {
        private static int nextId;
        internal readonly int Id = ++nextId;
        internal World world;
        internal readonly List<Fixture> fixtures = new List<Fixture>();
        internal Vector2 origin, center, localCenter, v, force, pv, prevCenter;
        internal float angle, w, torque, pw, prevAngle;
        internal float mass, invMass, inertia, invI;
        internal bool disposed;
        private BodyType type = BodyType.Static;
        private bool fixedRotation, enabled = true;

        internal Body(World world, Vector2 position)
        {
            this.world = world;
            origin = center = position;
            Awake = true;
            SleepingAllowed = true;
            CollisionCategories = Category.Cat1;
            CollidesWith = Category.All;
            world.bodies.Add(this);
        }

        internal bool Active { get { return enabled && !disposed; } }
        internal bool IsDynamic { get { return type == BodyType.Dynamic; } }
        /// <summary>
        /// In this stub friction is fixed at 0.3 for every body and cannot be set, unlike Farseer,
        /// where each fixture has its own settable Friction. Contact.Prepare combines two values as
        /// the square root of their product, so every pair ends up with 0.3.
        /// </summary>
        internal float Friction { get { return 0.3f; } }

        public Vector2 Position
        {
            get { return origin; }
            set { origin = value; center = origin + Geometry.Rotate(angle, localCenter); }
        }

        public float Rotation
        {
            get { return angle; }
            set { angle = value; center = origin + Geometry.Rotate(angle, localCenter); }
        }

        public BodyType BodyType
        {
            get { return type; }
            set
            {
                if (type == value) return;
                type = value;
                if (type == BodyType.Static) { v = Vector2.Zero; w = 0; }
                ResetMass();
            }
        }

        public Vector2 LinearVelocity { get { return v; } set { if (IsDynamic) v = value; } }
        public float AngularVelocity { get { return w; } set { if (IsDynamic && !fixedRotation) w = value; } }

        /// <summary>Computed from the fixtures (density times area) whenever a fixture is added or the type changes; may be overridden.</summary>
        public float Mass
        {
            get { return mass; }
            set
            {
                if (!IsDynamic) return;
                mass = value > 0 ? value : 1f;
                invMass = 1f / mass;
            }
        }

        /// <summary>Rotational inertia about the centre of mass.</summary>
        public float Inertia
        {
            get { return inertia; }
            set
            {
                if (!IsDynamic || value <= 0) return;
                inertia = value;
                invI = fixedRotation ? 0 : 1f / value;
            }
        }

        public object UserData { get; set; }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public bool IgnoreGravity { get; set; }
        public Category CollisionCategories { get; set; }
        public Category CollidesWith { get; set; }
        public bool IsSensor { get; set; }
        public bool IsBullet { get; set; }
        public float Restitution { get; set; }
        public float LinearDamping { get; set; }
        public float AngularDamping { get; set; }
        /// <summary>
        /// Both flags are stored and never read. World.Step in this stub moves every active dynamic
        /// body on every step, whereas Farseer lets resting bodies fall asleep and does not
        /// simulate a body whose Awake is false.
        /// </summary>
        public bool SleepingAllowed { get; set; }
        public bool Awake { get; set; }

        public bool FixedRotation
        {
            get { return fixedRotation; }
            set
            {
                fixedRotation = value;
                if (value) w = 0;
                invI = value || inertia <= 0 || !IsDynamic ? 0 : 1f / inertia;
            }
        }

        public event OnCollisionEventHandler OnCollision;

        public Fixture CreateFixture(Shape shape)
        {
            var f = new Fixture(this, shape);
            fixtures.Add(f);
            ResetMass();
            f.UpdateGeometry();
            return f;
        }

        public void ApplyLinearImpulse(Vector2 impulse)
        {
            if (IsDynamic) v += invMass * impulse;
        }

        public void ApplyLinearImpulse(Vector2 impulse, Vector2 point)
        {
            if (!IsDynamic) return;
            v += invMass * impulse;
            w += invI * Geometry.Cross(point - center, impulse);
        }

        public void ApplyForce(Vector2 force)
        {
            if (IsDynamic) this.force += force;
        }

        public void ApplyTorque(float torque)
        {
            if (IsDynamic) this.torque += torque;
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            world.RemoveBody(this);
        }

        internal Vector2 GetWorldPoint(Vector2 local) { return origin + Geometry.Rotate(angle, local); }
        internal Vector2 GetLocalPoint(Vector2 worldPoint) { return Geometry.Rotate(-angle, worldPoint - origin); }

        internal void SyncOrigin()
        {
            origin = center - Geometry.Rotate(angle, localCenter);
        }

        internal void UpdateGeometry()
        {
            foreach (Fixture f in fixtures) f.UpdateGeometry();
        }

        /// <summary>Smallest inner radius of the fixtures: moving further than this in a step needs a sweep.</summary>
        internal float SweepRadius
        {
            get
            {
                float r = float.MaxValue;
                foreach (Fixture f in fixtures) r = Math.Min(r, f.Shape.InnerRadius);
                return Math.Max(r, 0.01f);
            }
        }

        private void ResetMass()
        {
            float m = 0, area = 0, i = 0;
            Vector2 lc = Vector2.Zero, lcArea = Vector2.Zero;
            foreach (Fixture f in fixtures)
            {
                float fm = f.Shape.Density * f.Shape.Area;
                m += fm;
                lc += fm * f.Shape.Centroid;
                area += f.Shape.Area;
                lcArea += f.Shape.Area * f.Shape.Centroid;
                i += f.Shape.Density * f.Shape.UnitInertia;
            }
            localCenter = m > 0 ? lc / m : area > 0 ? lcArea / area : Vector2.Zero;
            center = origin + Geometry.Rotate(angle, localCenter);
            if (!IsDynamic)
            {
                mass = invMass = inertia = invI = 0;
                return;
            }
            mass = m > 0 ? m : 1f;
            invMass = 1f / mass;
            inertia = i - m * localCenter.LengthSquared();
            if (inertia <= 0) inertia = mass * 0.01f;
            invI = fixedRotation ? 0 : 1f / inertia;
        }

        internal bool RaiseOnCollision(Fixture own, Fixture other, Contact contact)
        {
            OnCollisionEventHandler handlers = OnCollision;
            if (handlers == null) return true;
            bool result = true;
            foreach (OnCollisionEventHandler h in handlers.GetInvocationList())
                result &= h(own, other, contact);
            return result;
        }
    }

    public class World
    {
        /// <summary>
        /// These counts are fixed constants in this stub, while Farseer reads its iteration counts
        /// from its Settings class.
        /// </summary>
        private const int VelocityIterations = 10, PositionIterations = 6;
        private readonly Vector2 gravity;
        internal readonly List<Body> bodies = new List<Body>();
        internal readonly List<Joint> joints = new List<Joint>();
        private readonly Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
        private int stamp;

        public World(Vector2 gravity)
        {
            this.gravity = gravity;
        }

        public void RemoveJoint(Joint joint)
        {
            if (joint.world != this) return;
            joints.Remove(joint);
            joint.world = null;
        }

        internal void AddJoint(Joint joint)
        {
            joint.world = this;
            joints.Add(joint);
        }

        internal void RemoveBody(Body body)
        {
            bodies.Remove(body);
            foreach (Joint j in joints.ToArray())
                if (j.A == body || j.B == body) RemoveJoint(j);
        }

        private static long PairKey(int a, int b) { return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a; }

        // Bodies joined by a joint in the world (enabled or not) with CollideConnected false do not collide.
        private HashSet<long> NonCollidingJointPairs()
        {
            var set = new HashSet<long>();
            foreach (Joint j in joints)
                if (!j.CollideConnected) set.Add(PairKey(j.A.Id, j.B.Id));
            return set;
        }

        internal static bool FilterPasses(Body a, Body b)
        {
            return a != b && a.Active && b.Active && (a.IsDynamic || b.IsDynamic)
                && (a.CollisionCategories & b.CollidesWith) != 0 && (b.CollisionCategories & a.CollidesWith) != 0;
        }

        private static bool Overlap(Fixture a, Fixture b)
        {
            return a.Min.X <= b.Max.X && b.Min.X <= a.Max.X && a.Min.Y <= b.Max.Y && b.Min.Y <= a.Max.Y;
        }

        public void Step(float dt)
        {
            if (!(dt > 0) || float.IsInfinity(dt)) return;
            stamp++;

            // 1. Find touching fixture pairs; remember which are new.
            var all = new List<Fixture>();
            foreach (Body b in bodies.ToArray())
            {
                if (!b.Active) continue;
                b.UpdateGeometry();
                all.AddRange(b.fixtures);
            }
            all.Sort((a, b) => a.Min.X.CompareTo(b.Min.X));
            HashSet<long> jointPairs = NonCollidingJointPairs();
            var begun = new List<Contact>();
            for (int i = 0; i < all.Count; i++)
            {
                Fixture fa = all[i];
                for (int j = i + 1; j < all.Count && all[j].Min.X <= fa.Max.X + Narrowphase.Skin; j++)
                {
                    Fixture fb = all[j];
                    if (fa.Min.Y > fb.Max.Y + Narrowphase.Skin || fb.Min.Y > fa.Max.Y + Narrowphase.Skin) continue;
                    if (!FilterPasses(fa.Body, fb.Body) || jointPairs.Contains(PairKey(fa.Body.Id, fb.Body.Id))) continue;
                    Fixture a = fa.Id < fb.Id ? fa : fb, b = fa.Id < fb.Id ? fb : fa;
                    if (!Narrowphase.Collide(a, b, out Manifold m)) continue;
                    long key = PairKey(a.Id, b.Id);
                    if (!contacts.TryGetValue(key, out Contact c))
                    {
                        c = new Contact(a, b);
                        contacts[key] = c;
                        begun.Add(c);
                    }
                    c.Update(ref m, stamp);
                }
            }
            var stale = new List<long>();
            foreach (KeyValuePair<long, Contact> kv in contacts)
                if (kv.Value.Stamp != stamp) stale.Add(kv.Key);
            foreach (long key in stale) contacts.Remove(key);

            // 2. Tell both bodies about new contacts. Handlers may dispose, disable or create bodies and joints.
            foreach (Contact c in begun)
            {
                Body a = c.FixtureA.Body, b = c.FixtureB.Body;
                bool keep = true;
                if (a.Active) keep &= a.RaiseOnCollision(c.FixtureA, c.FixtureB, c);
                if (b.Active) keep &= b.RaiseOnCollision(c.FixtureB, c.FixtureA, c);
                if (!keep) c.Enabled = false;
            }

            // 3. Velocities: gravity, forces, damping.
            Body[] snapshot = bodies.ToArray();
            var dynamic = new List<Body>();
            foreach (Body b in snapshot)
            {
                if (b.Active && b.IsDynamic)
                {
                    dynamic.Add(b);
                    if (!b.IgnoreGravity) b.v += dt * gravity;
                    b.v += dt * b.invMass * b.force;
                    b.w += dt * b.invI * b.torque;
                    b.v *= 1f / (1f + dt * Math.Max(b.LinearDamping, 0));
                    b.w *= 1f / (1f + dt * Math.Max(b.AngularDamping, 0));
                    if (b.FixedRotation) b.w = 0;
                    b.pv = Vector2.Zero;
                    b.pw = 0;
                }
                b.force = Vector2.Zero;
                b.torque = 0;
            }

            // 4. Solve contacts and joints.
            jointPairs = NonCollidingJointPairs();
            var solving = new List<Contact>();
            foreach (Contact c in contacts.Values)
            {
                Body a = c.FixtureA.Body, b = c.FixtureB.Body;
                if (c.Enabled && !a.IsSensor && !b.IsSensor && FilterPasses(a, b) && !jointPairs.Contains(PairKey(a.Id, b.Id)))
                {
                    c.Prepare(dt);
                    solving.Add(c);
                }
            }
            foreach (Contact c in solving) c.WarmStart();
            var activeJoints = new List<Joint>();
            foreach (Joint j in joints.ToArray())
            {
                if (!j.Acting) { j.ResetImpulses(); continue; }
                j.Prepare(dt);
                activeJoints.Add(j);
            }
            for (int it = 0; it < VelocityIterations; it++)
            {
                foreach (Joint j in activeJoints) j.SolveVelocity();
                foreach (Contact c in solving) c.SolveVelocity();
            }

            // 5. Move; fast bodies sweep their path so they cannot tunnel.
            var fast = new List<Body>();
            foreach (Body b in dynamic)
            {
                b.prevCenter = b.center;
                b.prevAngle = b.angle;
                Vector2 move = (b.v + b.pv) * dt;
                if (move.Length() > b.SweepRadius && b.fixtures.Count > 0) fast.Add(b);
                else
                {
                    b.center += move;
                    b.angle += (b.w + b.pw) * dt;
                    b.SyncOrigin();
                }
            }
            foreach (Body b in fast) Sweep(b, dt, jointPairs);

            // 6. Pull joints back together.
            for (int it = 0; it < PositionIterations; it++)
                foreach (Joint j in activeJoints) j.SolvePosition();
            foreach (Body b in dynamic) b.SyncOrigin();
        }

        private void Sweep(Body body, float dt, HashSet<long> jointPairs)
        {
            Vector2 move = (body.v + body.pv) * dt;
            float turn = (body.w + body.pw) * dt;
            Vector2 sweepMin = new Vector2(float.MaxValue), sweepMax = new Vector2(float.MinValue);
            body.UpdateGeometry();
            foreach (Fixture f in body.fixtures)
            {
                sweepMin = Vector2.Min(sweepMin, Vector2.Min(f.Min, f.Min + move));
                sweepMax = Vector2.Max(sweepMax, Vector2.Max(f.Max, f.Max + move));
            }
            float reach = 0;
            foreach (Fixture f in body.fixtures)
                reach = Math.Max(reach, Math.Max((f.Max - body.center).Length(), (f.Min - body.center).Length()));
            sweepMin -= new Vector2(reach * Math.Abs(turn) + Narrowphase.Skin);
            sweepMax += new Vector2(reach * Math.Abs(turn) + Narrowphase.Skin);

            // Obstacles: static bodies for everyone, every body for bullets; not ones already touched or cancelled.
            var targets = new List<Fixture>();
            foreach (Body other in bodies)
            {
                if (other == body || !(other.BodyType == BodyType.Static || body.IsBullet)) continue;
                if (body.IsSensor || other.IsSensor || !FilterPasses(body, other) || jointPairs.Contains(PairKey(body.Id, other.Id))) continue;
                other.UpdateGeometry();
                foreach (Fixture tf in other.fixtures)
                {
                    if (tf.Min.X > sweepMax.X || tf.Max.X < sweepMin.X || tf.Min.Y > sweepMax.Y || tf.Max.Y < sweepMin.Y) continue;
                    bool skip = false;
                    foreach (Fixture bf in body.fixtures)
                    {
                        if (contacts.TryGetValue(PairKey(bf.Id, tf.Id), out Contact c) && !c.Enabled) skip = true;
                        else if (Overlap(bf, tf) && Narrowphase.Collide(bf, tf, out Manifold _)) skip = true;
                    }
                    if (!skip) targets.Add(tf);
                }
            }

            int steps = Math.Min((int)Math.Ceiling(move.Length() / body.SweepRadius), 200);
            float lo = 0, hi = 1;
            bool hit = false;
            for (int k = 1; k <= steps && !hit; k++)
            {
                float t = (float)k / steps;
                if (Touches(body, move, turn, t, targets)) { hi = t; hit = true; }
                else lo = t;
            }
            if (hit)
            {
                for (int k = 0; k < 12; k++)
                {
                    float mid = (lo + hi) * 0.5f;
                    if (Touches(body, move, turn, mid, targets)) hi = mid; else lo = mid;
                }
            }
            Place(body, move, turn, hit ? hi : 1f);
        }

        private static void Place(Body body, Vector2 move, float turn, float t)
        {
            body.center = body.prevCenter + move * t;
            body.angle = body.prevAngle + turn * t;
            body.SyncOrigin();
            body.UpdateGeometry();
        }

        private static bool Touches(Body body, Vector2 move, float turn, float t, List<Fixture> targets)
        {
            Place(body, move, turn, t);
            foreach (Fixture bf in body.fixtures)
                foreach (Fixture tf in targets)
                    if (Overlap(bf, tf) && Narrowphase.Collide(bf, tf, out Manifold _)) return true;
            return false;
        }
    }
}

namespace FarseerPhysics.Dynamics.Contacts
{
    /// <summary>A touching pair of fixtures, kept while they touch.</summary>
    public class Contact
    {
        private const float MatchDistance = 0.05f, Slop = 0.005f, Baumgarte = 0.3f, MaxCorrection = 0.2f, BounceThreshold = 0.5f;
        internal readonly Fixture FixtureA, FixtureB;
        internal bool Enabled = true;
        internal int Stamp;
        private Manifold m;
        private readonly Point[] points = new Point[2];
        private float friction, restitution;

        private struct Point
        {
            public Vector2 Local;                   // position in body A coordinates, to match points between steps
            public float Normal, Tangent, Pseudo;   // accumulated impulses
            public Vector2 RA, RB;
            public float NormalMass, TangentMass, Bounce, Bias;
        }

        internal Contact(Fixture a, Fixture b)
        {
            FixtureA = a;
            FixtureB = b;
        }

        // Carries accumulated impulses over to the new points nearest to last step's (in body A coordinates).
        internal void Update(ref Manifold manifold, int stamp)
        {
            Stamp = stamp;
            Body a = FixtureA.Body;
            var fresh = new Point[2];
            for (int i = 0; i < manifold.Count; i++)
            {
                fresh[i].Local = a.GetLocalPoint(i == 0 ? manifold.P0 : manifold.P1);
                float best = MatchDistance * MatchDistance;
                for (int k = 0; k < m.Count; k++)
                {
                    float d = Vector2.DistanceSquared(points[k].Local, fresh[i].Local);
                    if (d < best && Vector2.Dot(manifold.Normal, m.Normal) > 0.9f)
                    {
                        best = d;
                        fresh[i].Normal = points[k].Normal;
                        fresh[i].Tangent = points[k].Tangent;
                    }
                }
            }
            m = manifold;
            points[0] = fresh[0];
            points[1] = fresh[1];
        }

        internal void Prepare(float dt)
        {
            Body a = FixtureA.Body, b = FixtureB.Body;
            friction = (float)Math.Sqrt(a.Friction * b.Friction);
            restitution = Math.Max(a.Restitution, b.Restitution);
            Vector2 n = m.Normal, t = new Vector2(n.Y, -n.X);
            for (int i = 0; i < m.Count; i++)
            {
                ref Point p = ref points[i];
                Vector2 at = i == 0 ? m.P0 : m.P1;
                float pen = i == 0 ? m.Pen0 : m.Pen1;
                p.RA = at - a.center;
                p.RB = at - b.center;
                float rnA = Geometry.Cross(p.RA, n), rnB = Geometry.Cross(p.RB, n);
                float k = a.invMass + b.invMass + a.invI * rnA * rnA + b.invI * rnB * rnB;
                p.NormalMass = k > 0 ? 1f / k : 0;
                float rtA = Geometry.Cross(p.RA, t), rtB = Geometry.Cross(p.RB, t);
                k = a.invMass + b.invMass + a.invI * rtA * rtA + b.invI * rtB * rtB;
                p.TangentMass = k > 0 ? 1f / k : 0;
                float vn = Vector2.Dot(RelativeVelocity(a, b, p.RA, p.RB), n);
                p.Bounce = vn < -BounceThreshold ? -restitution * vn : 0;
                p.Bias = Baumgarte / dt * MathHelper.Clamp(pen - Slop, 0, MaxCorrection);
                p.Pseudo = 0;
            }
        }

        // Applies last step's impulses; called after every contact has measured its approach speed.
        internal void WarmStart()
        {
            Vector2 n = m.Normal, t = new Vector2(n.Y, -n.X);
            for (int i = 0; i < m.Count; i++)
                Apply(FixtureA.Body, FixtureB.Body, points[i].RA, points[i].RB, points[i].Normal * n + points[i].Tangent * t);
        }

        private static Vector2 RelativeVelocity(Body a, Body b, Vector2 ra, Vector2 rb)
        {
            return b.v + Geometry.Cross(b.w, rb) - a.v - Geometry.Cross(a.w, ra);
        }

        private static void Apply(Body a, Body b, Vector2 ra, Vector2 rb, Vector2 impulse)
        {
            a.v -= a.invMass * impulse;
            a.w -= a.invI * Geometry.Cross(ra, impulse);
            b.v += b.invMass * impulse;
            b.w += b.invI * Geometry.Cross(rb, impulse);
        }

        internal void SolveVelocity()
        {
            Body a = FixtureA.Body, b = FixtureB.Body;
            Vector2 n = m.Normal, t = new Vector2(n.Y, -n.X);
            for (int i = 0; i < m.Count; i++)
            {
                ref Point p = ref points[i];
                float vt = Vector2.Dot(RelativeVelocity(a, b, p.RA, p.RB), t);
                float max = friction * p.Normal;
                float acc = MathHelper.Clamp(p.Tangent - p.TangentMass * vt, -max, max);
                Apply(a, b, p.RA, p.RB, (acc - p.Tangent) * t);
                p.Tangent = acc;

                float vn = Vector2.Dot(RelativeVelocity(a, b, p.RA, p.RB), n);
                acc = Math.Max(p.Normal - p.NormalMass * (vn - p.Bounce), 0);
                Apply(a, b, p.RA, p.RB, (acc - p.Normal) * n);
                p.Normal = acc;

                // Penetration recovery on separate pseudo velocities, so it adds no energy.
                Vector2 pvRel = b.pv + Geometry.Cross(b.pw, p.RB) - a.pv - Geometry.Cross(a.pw, p.RA);
                acc = Math.Max(p.Pseudo - p.NormalMass * (Vector2.Dot(pvRel, n) - p.Bias), 0);
                Vector2 pi = (acc - p.Pseudo) * n;
                p.Pseudo = acc;
                a.pv -= a.invMass * pi;
                a.pw -= a.invI * Geometry.Cross(p.RA, pi);
                b.pv += b.invMass * pi;
                b.pw += b.invI * Geometry.Cross(p.RB, pi);
            }
        }
    }
}
