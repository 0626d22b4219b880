/*
 * Keeps a sprite-based game object and a Farseer physics body in step with each other. The body is
 * built once, from the current frame's vertex outlines, the first time the sprite changes; it is
 * dynamic, ignores gravity and points back to its owner through UserData. After that, position and
 * angle writes on the object are pushed into the body. At the end of each update, a dynamic body's
 * simulated position and rotation are copied back into the object under
 * IgnoreTransformationUpdates, so the copy is not written back again. Joints, enabling and
 * disposal act on the same body.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Joints;
using TALBETRA;
namespace Talbetra {
    public class PhysicObject<Inputs> : SpriteObject<Inputs> {
        private PhysicScene<Inputs> physicScene;
        public PhysicScene<Inputs> PhysicScene { get { return physicScene; } private set { physicScene = value; } }
        private Body body;
        /// <summary>
        /// Holds only the joint made by the most recent AttachBodyWeld or AttachBodyRevolute call;
        /// a later attach replaces the reference.
        /// </summary>
        private Joint joint;
        private bool affectedByForces = true;

        public PhysicObject(PhysicScene<Inputs> scene, Vector2 position) : base (scene, position) {
            PhysicScene = scene;
        }

        public Body Body { get { return body; } private set { body = value; } }
        public Joint Joint { get { return joint; } private set { joint = value; } }
        public bool IsJointed { get { return Joint != null && Joint.Enabled; } }
        public bool AffectedByForces { get { return affectedByForces; } set { affectedByForces = value; } }

        /// <summary>
        /// A body is only created when a sprite is assigned, because its shape comes from the
        /// sprite's vertices; later sprite changes keep the existing body.
        /// </summary>
        protected override void OnSpriteChanged() {
            base.OnSpriteChanged();
            NewBody();
        }

        protected virtual Body CreateBody() {
            // More than one vertex list for the frame means a compound body with density 1. The
            // Scale adjustment below is applied only in the single-polygon branch.
            if (Sprite.GetVertices(FrameIndex).Count > 1) {
                return BodyFactory.CreateCompoundPolygon(PhysicScene.World, Sprite.GetVertices(FrameIndex), 1.0f, ConvertUnits.ToSimUnits(Position));
            }
            else {
                Vertices vertices;
                if (Scale != Vector2.One) {
                    // The frame's vertices are copied before Vertices.Scale, which scales in
                    // place, so the sprite's own outline is left unchanged.
                    Vertices oldVertices = Sprite.GetVertices(FrameIndex)[0];
                    vertices = new Vertices(oldVertices.Count);
                    for (int i = 0; i < oldVertices.Count; i++) {
                        vertices.Add(oldVertices[i]);
                    }
                    Vector2 scale = Scale;
                    vertices.Scale(ref scale);
                }
                else {
                    vertices = Sprite.GetVertices(FrameIndex)[0];
                }
                Shape shape = new PolygonShape(vertices, 1.0f);
                Body body = BodyFactory.CreateBody(PhysicScene.World, ConvertUnits.ToSimUnits(Position));
                body.CreateFixture(shape);
                return body;
            }
        }

        private void NewBody() {
            if (Body == null) {
                // The Body == null guard makes this a one-time setup even if the sprite changes
                // repeatedly.
                Body = CreateBody();
                Body.BodyType = BodyType.Dynamic;
                Body.IgnoreGravity = true;
                // UserData lets code that only holds the Body, such as collision handlers, reach
                // this object.
                Body.UserData = this;
                OnNewBody();
            }
        }

        protected virtual void OnNewBody() {
            // The body was created at Position, so this round-trips the position through
            // simulation units and refreshes the bounding box.
            SyncBodyWorldLocation();
        }

        public virtual WeldJoint AttachBodyWeld(PhysicObject<Inputs> toAttach) {
            // The weld anchor is the attached body's current world position; CollideConnected
            // false stops the two welded bodies from colliding with each other.
            WeldJoint joint = JointFactory.CreateWeldJoint(PhysicScene.World, Body, toAttach.Body, toAttach.Body.Position);
            joint.CollideConnected = false;
            Joint = joint;
            return joint;
        }

        public virtual RevoluteJoint AttachBodyRevolute(PhysicObject<Inputs> toAttach) {
            // Unlike the weld, the attached body is passed first and this body second, with a zero
            // anchor vector.
            RevoluteJoint joint = JointFactory.CreateRevoluteJoint(PhysicScene.World, toAttach.Body, Body, Vector2.Zero);
            joint.CollideConnected = false;
            Joint = joint;
            return joint;
        }

        public override void UpdateEnd(GameTime gameTime) {
            // Only dynamic bodies are moved by the simulation, so only they need their result
            // copied into Position and Angle before the base update finishes.
            if (Body.BodyType == BodyType.Dynamic) {
                SyncBodyWorldLocation();
            }
            base.UpdateEnd(gameTime);
        }

        protected override void OnPositionChanged() {
            // SyncBodyWorldLocation sets IgnoreTransformationUpdates while it writes Position, so
            // a value that came from the body is not pushed back into it.
            if (!IgnoreTransformationUpdates) {
                Body.Position = ConvertUnits.ToSimUnits(Position);
            }
            base.OnPositionChanged();
        }

        protected override void OnAngleChanged() {
            if (!IgnoreTransformationUpdates) {
                // Body rotation uses the opposite sign from Angle: an Angle of 0.5 becomes a
                // rotation of -0.5, and SyncBodyWorldLocation negates it back.
                Body.Rotation = -Angle;
            }
            base.OnAngleChanged();
        }

        protected void SyncBodyWorldLocation() {
            // The previous flag value is restored afterwards instead of being cleared, so a caller
            // that already had updates suppressed keeps that setting.
            bool ignore = IgnoreTransformationUpdates;
            IgnoreTransformationUpdates = true;
            Position = ConvertUnits.ToDisplayUnits(Body.Position);
            Angle = -Body.Rotation;
            IgnoreTransformationUpdates = ignore;
            UpdateBoundingBox();
        }

        protected override void Dispose(bool disposing) {
            Body.Dispose();
            if (Joint != null) {
                // The joint is disabled and removed from the world as well, because disposing this
                // body does not clear the joint reference held here.
                Joint.Enabled = false;
                PhysicScene.World.RemoveJoint(Joint);
            }
            base.Dispose(disposing);
        }

        public override void OnDisable() {
            // Disabling the body takes it out of the simulation while the object is disabled;
            // OnEnable below puts it back.
            Body.Enabled = false;
            base.OnDisable();
        }

        public override void OnEnable() {
            Body.Enabled = true;
            base.OnEnable();
        }
    }
}
