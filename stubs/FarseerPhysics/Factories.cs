// Stand-in for Farseer Physics (not served on NuGet): a small working 2D physics replacement written for Mean Machines; only the members the game calls.
// This file: factories that create bodies, fixtures and joints in a world.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        /// <summary>A static body without fixtures at position (metres).</summary>
        public static Body CreateBody(World world, Vector2 position)
        {
            return new Body(world, position);
        }

        /// <summary>A static body with one polygon fixture per convex part (parts in body coordinates).</summary>
        public static Body CreateCompoundPolygon(World world, List<Vertices> list, float density, Vector2 position)
        {
            Body body = new Body(world, position);
            foreach (Vertices part in list) body.CreateFixture(new PolygonShape(part, density));
            return body;
        }
    }

    public static class FixtureFactory
    {
        /// <summary>A circle centred on the body origin.</summary>
        public static Fixture AttachCircle(float radius, float density, Body body)
        {
            return body.CreateFixture(new CircleShape(radius, density));
        }
    }

    public static class JointFactory
    {
        /// <summary>Welds bodyB to bodyA at a world anchor.</summary>
        public static WeldJoint CreateWeldJoint(World world, Body bodyA, Body bodyB, Vector2 worldAnchor)
        {
            var joint = new WeldJoint(bodyA, bodyB, worldAnchor);
            world.AddJoint(joint);
            return joint;
        }

        /// <summary>Pins bodyB to bodyA at an anchor given in bodyB's coordinates.</summary>
        public static RevoluteJoint CreateRevoluteJoint(World world, Body bodyA, Body bodyB, Vector2 anchorB)
        {
            var joint = new RevoluteJoint(bodyA, bodyB, bodyB.GetWorldPoint(anchorB));
            world.AddJoint(joint);
            return joint;
        }
    }
}
