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

    /// <summary>Keeps two bodies at their relative position and angle.</summary>
    public class WeldJoint : Joint
    {
        private float angularImpulse;

        internal WeldJoint(Body a, Body b, Vector2 worldAnchor) : base(a, b, worldAnchor) { }

        internal override void ResetImpulses() { base.ResetImpulses(); angularImpulse = 0; }

        internal override void Prepare(float dt)
        {
            TurnImpulse(angularImpulse, false);
            base.Prepare(dt);
        }

        internal override void SolveVelocity()
        {
            float impulse = -AngularMass * (B.w - A.w);
            angularImpulse += impulse;
            TurnImpulse(impulse, false);
            base.SolveVelocity();
        }

        internal override void SolvePosition()
        {
            TurnImpulse(-AngularMass * RelativeAngle, true);
            base.SolvePosition();
        }
    }

    /// <summary>Keeps an anchor point shared; optional angle limits and motor (relative angle of B to A).</summary>
    public class RevoluteJoint : Joint
    {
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
