// Stand-in for Farseer Physics (not served on NuGet): a small working 2D physics replacement written for Mean Machines; only the members the game calls.
// This file: weld and revolute joints (velocity impulses with warm starting, then direct position correction).
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Dynamics.Joints
{
    public abstract class Joint
    {
        internal World world;
        internal readonly Body A, B;
        internal readonly Vector2 LocalA, LocalB;     // anchors relative to each body origin
        internal readonly float ReferenceAngle;
        private Vector2 pointImpulse, ra, rb;

        internal Joint(Body a, Body b, Vector2 worldAnchor)
        {
            A = a;
            B = b;
            LocalA = a.GetLocalPoint(worldAnchor);
            LocalB = b.GetLocalPoint(worldAnchor);
            ReferenceAngle = b.angle - a.angle;
            Enabled = true;
        }

        public bool Enabled { get; set; }
        public bool CollideConnected { get; set; }

        internal bool Acting
        {
            get { return Enabled && world != null && A.Active && B.Active && (A.IsDynamic || B.IsDynamic); }
        }

        internal virtual void ResetImpulses() { pointImpulse = Vector2.Zero; }

        internal virtual void Prepare(float dt)
        {
            ra = Geometry.Rotate(A.angle, LocalA - A.localCenter);
            rb = Geometry.Rotate(B.angle, LocalB - B.localCenter);
            ApplyPoint(pointImpulse, ra, rb);
        }

        internal virtual void SolveVelocity()
        {
            Vector2 cdot = B.v + Geometry.Cross(B.w, rb) - A.v - Geometry.Cross(A.w, ra);
            Vector2 impulse = -SolvePointMass(ra, rb, cdot);
            pointImpulse += impulse;
            ApplyPoint(impulse, ra, rb);
        }

        internal virtual void SolvePosition()
        {
            Vector2 pa = Geometry.Rotate(A.angle, LocalA - A.localCenter);
            Vector2 pb = Geometry.Rotate(B.angle, LocalB - B.localCenter);
            Vector2 error = B.center + pb - A.center - pa;
            Vector2 impulse = -SolvePointMass(pa, pb, error);
            A.center -= A.invMass * impulse;
            A.angle -= A.invI * Geometry.Cross(pa, impulse);
            B.center += B.invMass * impulse;
            B.angle += B.invI * Geometry.Cross(pb, impulse);
        }

        // Solves K x = rhs for the 2x2 point-constraint mass matrix.
        private Vector2 SolvePointMass(Vector2 pa, Vector2 pb, Vector2 rhs)
        {
            float mA = A.invMass, mB = B.invMass, iA = A.invI, iB = B.invI;
            float k11 = mA + mB + iA * pa.Y * pa.Y + iB * pb.Y * pb.Y;
            float k12 = -iA * pa.X * pa.Y - iB * pb.X * pb.Y;
            float k22 = mA + mB + iA * pa.X * pa.X + iB * pb.X * pb.X;
            float det = k11 * k22 - k12 * k12;
            if (Math.Abs(det) < 1e-12f) return Vector2.Zero;
            det = 1f / det;
            return new Vector2(det * (k22 * rhs.X - k12 * rhs.Y), det * (k11 * rhs.Y - k12 * rhs.X));
        }

        private void ApplyPoint(Vector2 impulse, Vector2 pa, Vector2 pb)
        {
            A.v -= A.invMass * impulse;
            A.w -= A.invI * Geometry.Cross(pa, impulse);
            B.v += B.invMass * impulse;
            B.w += B.invI * Geometry.Cross(pb, impulse);
        }

        /// <summary>Applies an angular impulse (B gets +, A gets -); returns false when neither body can turn.</summary>
        internal bool TurnImpulse(float impulse, bool position)
        {
            if (A.invI + B.invI <= 0) return false;
            if (position) { A.angle -= A.invI * impulse; B.angle += B.invI * impulse; }
            else { A.w -= A.invI * impulse; B.w += B.invI * impulse; }
            return true;
        }

        internal float AngularMass { get { float k = A.invI + B.invI; return k > 0 ? 1f / k : 0; } }
        internal float RelativeAngle { get { return B.angle - A.angle - ReferenceAngle; } }
    }

    /// <summary>Keeps two bodies at their relative position and angle (point and angle solved together).</summary>
    public class WeldJoint : Joint
    {
        private Vector3 impulse;

        internal WeldJoint(Body a, Body b, Vector2 worldAnchor) : base(a, b, worldAnchor) { }

        internal override void ResetImpulses() { impulse = Vector3.Zero; }

        internal override void Prepare(float dt)
        {
            Anchors(out Vector2 ra, out Vector2 rb);
            Apply(impulse, ra, rb, false);
        }

        internal override void SolveVelocity()
        {
            Anchors(out Vector2 ra, out Vector2 rb);
            Vector2 cdot = B.v + Geometry.Cross(B.w, rb) - A.v - Geometry.Cross(A.w, ra);
            Vector3 step = -Solve(ra, rb, new Vector3(cdot, B.w - A.w));
            impulse += step;
            Apply(step, ra, rb, false);
        }

        internal override void SolvePosition()
        {
            Anchors(out Vector2 ra, out Vector2 rb);
            Vector2 error = B.center + rb - A.center - ra;
            Apply(-Solve(ra, rb, new Vector3(error, RelativeAngle)), ra, rb, true);
        }

        private void Anchors(out Vector2 ra, out Vector2 rb)
        {
            ra = Geometry.Rotate(A.angle, LocalA - A.localCenter);
            rb = Geometry.Rotate(B.angle, LocalB - B.localCenter);
        }

        // Solves K x = rhs for the 3x3 mass matrix of (point x, point y, angle).
        private Vector3 Solve(Vector2 ra, Vector2 rb, Vector3 rhs)
        {
            float mA = A.invMass, mB = B.invMass, iA = A.invI, iB = B.invI;
            float k11 = mA + mB + iA * ra.Y * ra.Y + iB * rb.Y * rb.Y, k12 = -iA * ra.X * ra.Y - iB * rb.X * rb.Y, k13 = -iA * ra.Y - iB * rb.Y;
            float k22 = mA + mB + iA * ra.X * ra.X + iB * rb.X * rb.X, k23 = iA * ra.X + iB * rb.X, k33 = iA + iB;
            if (k33 <= 0)
            {
                float d2 = k11 * k22 - k12 * k12;
                if (Math.Abs(d2) < 1e-12f) return Vector3.Zero;
                return new Vector3((k22 * rhs.X - k12 * rhs.Y) / d2, (k11 * rhs.Y - k12 * rhs.X) / d2, 0);
            }
            float c11 = k22 * k33 - k23 * k23, c12 = k13 * k23 - k12 * k33, c13 = k12 * k23 - k13 * k22;
            float det = k11 * c11 + k12 * c12 + k13 * c13;
            if (Math.Abs(det) < 1e-12f) return Vector3.Zero;
            float c22 = k11 * k33 - k13 * k13, c23 = k12 * k13 - k11 * k23, c33 = k11 * k22 - k12 * k12;
            return new Vector3(c11 * rhs.X + c12 * rhs.Y + c13 * rhs.Z, c12 * rhs.X + c22 * rhs.Y + c23 * rhs.Z, c13 * rhs.X + c23 * rhs.Y + c33 * rhs.Z) / det;
        }

        private void Apply(Vector3 p, Vector2 ra, Vector2 rb, bool position)
        {
            Vector2 lin = new Vector2(p.X, p.Y);
            float turnA = A.invI * (Geometry.Cross(ra, lin) + p.Z), turnB = B.invI * (Geometry.Cross(rb, lin) + p.Z);
            if (position)
            {
                A.center -= A.invMass * lin; A.angle -= turnA;
                B.center += B.invMass * lin; B.angle += turnB;
            }
            else
            {
                A.v -= A.invMass * lin; A.w -= turnA;
                B.v += B.invMass * lin; B.w += turnB;
            }
        }
    }

    /// <summary>Keeps an anchor point shared; optional angle limits and motor (relative angle of B to A).</summary>
    public class RevoluteJoint : Joint
    {
        /// <summary>
        /// The motor torque is fixed at 50 here, so the motor impulse per step is capped at 50
        /// times dt (about 0.83 at dt = 1/60); Farseer's RevoluteJoint instead has a settable
        /// MaxMotorTorque property.
        /// </summary>
        private const float MaxMotorTorque = 50f;
        private float motorImpulse, limitImpulse, maxMotorImpulse;
        private int limitState; // 0 free, 1 at lower, 2 at upper, 3 locked

        internal RevoluteJoint(Body a, Body b, Vector2 worldAnchor) : base(a, b, worldAnchor) { }

        public bool LimitEnabled { get; set; }
        public float LowerLimit { get; set; }
        public float UpperLimit { get; set; }
        public bool MotorEnabled { get; set; }
        public float MotorSpeed { get; set; }

        internal override void ResetImpulses() { base.ResetImpulses(); motorImpulse = limitImpulse = 0; }

        internal override void Prepare(float dt)
        {
            maxMotorImpulse = MaxMotorTorque * dt;
            if (!MotorEnabled) motorImpulse = 0;
            int state = 0;
            if (LimitEnabled)
            {
                float angle = RelativeAngle;
                if (Math.Abs(UpperLimit - LowerLimit) < 0.004f) state = 3;
                else if (angle <= LowerLimit) state = 1;
                else if (angle >= UpperLimit) state = 2;
            }
            if (state != limitState || state == 0) limitImpulse = 0;
            limitState = state;
            TurnImpulse(motorImpulse + limitImpulse, false);
            base.Prepare(dt);
        }

        internal override void SolveVelocity()
        {
            if (MotorEnabled && limitState != 3)
            {
                float old = motorImpulse;
                motorImpulse = MathHelper.Clamp(old - AngularMass * (B.w - A.w - MotorSpeed), -maxMotorImpulse, maxMotorImpulse);
                TurnImpulse(motorImpulse - old, false);
            }
            if (limitState != 0)
            {
                float old = limitImpulse;
                float acc = old - AngularMass * (B.w - A.w);
                if (limitState == 1) acc = Math.Max(acc, 0);
                else if (limitState == 2) acc = Math.Min(acc, 0);
                limitImpulse = acc;
                TurnImpulse(acc - old, false);
            }
            base.SolveVelocity();
        }

        internal override void SolvePosition()
        {
            if (LimitEnabled)
            {
                float angle = RelativeAngle, error = 0;
                if (angle < LowerLimit) error = angle - LowerLimit;
                else if (angle > UpperLimit) error = angle - UpperLimit;
                if (error != 0) TurnImpulse(-AngularMass * error, true);
            }
            base.SolvePosition();
        }
    }
}
