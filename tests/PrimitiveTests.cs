/*
 * Draws through JitterCollisionManager and the Primitives3D shapes into a 64×64 target and judges
 * the result by the centre pixel. One theory covers debug drawing, blend-state restoration and,
 * through reflection on private fields, disposal of GPU resources by Unload. Another lights each
 * primitive from the camera to catch wrong winding or normals, and a last fact checks the
 * cylinder's segment limit.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Jitter.LinearMath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SunburnJitter.Primitives3D;
using SynapseGaming.LightingSystem.Core;
using Xunit;

namespace SunburnJitter.Tests
{
    public class PrimitiveTests
    {
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        [InlineData(false, false)]
        public void DebugDrawShowsTaggedBodiesTranslucentAndRestoresBlending(bool debugDraw, bool debugDrawAll)
        {
            var scene = new SceneInterface(Graphics.Manager);
            // The three cases are a tagged body only, DebugDrawAll only, and neither; the first
            // two expect the cylinder drawn, the last a black centre.
            var manager = new JitterCollisionManager(scene) { DebugDrawAll = debugDrawAll };
            scene.AddManager(manager);
            Graphics.Entity(Matrix.Identity).Components.Add(new CylinderRigidBodyComponent(1, 1) { DebugDraw = debugDraw });
            // Setting a known state object first lets Assert.Same detect whether Draw left a
            // different blend state on the device.
            BlendState before = BlendState.Opaque;
            Graphics.Device.BlendState = before;

            Color centre = Graphics.RenderCentre(() => manager.Draw(Graphics.View, Graphics.Projection));

            Assert.Same(before, Graphics.Device.BlendState);
            if (debugDraw || debugDrawAll)
            {
                // Equal channels between 80 and 190 mean a grey: the drawn colour blended partly
                // over the black clear rather than a full-bright opaque fill.
                Assert.InRange(centre.R, 80, 190);
                Assert.Equal(centre.R, centre.G);
                Assert.Equal(centre.R, centre.B);
            }
            else
                Assert.Equal(Color.Black, centre);

            manager.Unload();
            Assert.True(Field<BasicEffect>(typeof(JitterCollisionManager), manager, "effect").IsDisposed);
            foreach (GeometricPrimitive primitive in Field<GeometricPrimitive[]>(typeof(JitterCollisionManager), manager, "primitives"))
            {
                Assert.True(Field<VertexBuffer>(typeof(GeometricPrimitive), primitive, "vertexBuffer").IsDisposed);
                Assert.True(Field<IndexBuffer>(typeof(GeometricPrimitive), primitive, "indexBuffer").IsDisposed);
            }
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a misspelt field surfaces here as a
        /// NullReferenceException from GetValue.
        /// </summary>
        static T Field<T>(Type declaringType, object owner, string name)
        {
            return (T)declaringType.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Lit from the camera, a face turned to it is bright (the cone less so, as its apex normal points up); a wrong winding culls that face and
        /// shows a black back face or nothing.
        /// </summary>
        [Theory]
        [InlineData("box")]
        [InlineData("sphere")]
        [InlineData("capsule")]
        [InlineData("cylinder")]
        [InlineData("cone")]
        [InlineData("hull")]
        [InlineData("terrain")]
        public void PrimitivesFaceOutwardWithTheirNormals(string name)
        {
            GraphicsDevice device = Graphics.Device;
            var corners = new List<JVector>();
            // Bits 0, 1 and 2 of i give x, y and z, so the eight points are the corners of the
            // unit cube; i = 6 gives (0, 1, 1).
            for (int i = 0; i < 8; i++)
                corners.Add(new JVector(i & 1, (i >> 1) & 1, (i >> 2) & 1));
            Matrix world = Matrix.Identity;
            GeometricPrimitive primitive;
            switch (name)
            {
                case "box": primitive = new BoxPrimitive(device); break;
                case "sphere": primitive = new SpherePrimitive(device); break;
                case "capsule": primitive = new CapsulePrimitive(device); break;
                case "cylinder": primitive = new CylinderPrimitive(device); break;
                case "cone": primitive = new ConePrimitive(device); break;
                case "hull":
                    primitive = new ConvexHullPrimitive(device, corners);
                    // Moves the cube's centre from (0.5, 0.5, 0.5) to the origin, straight in
                    // front of the camera at z = 5.
                    world = Matrix.CreateTranslation(-0.5f, -0.5f, -0.5f);
                    break;
                default:
                    // Flat ground turned to face the camera, its middle at the origin.
                    primitive = new TerrainPrimitive(device, (x, z) => 0);
                    // The quarter turn about X maps a ground point (x, 0, z) to (x, -z, 0), and
                    // the translation then puts it at (x - 50, 50 - z, 0), so (50, 0, 50) lands on
                    // the origin and the up normal points towards +z, at the camera.
                    world = Matrix.CreateRotationX(MathHelper.PiOver2) * Matrix.CreateTranslation(-50, 50, 0);
                    break;
            }
            var effect = new BasicEffect(device) { View = Graphics.View, Projection = Graphics.Projection, LightingEnabled = true };
            effect.AmbientLightColor = Vector3.Zero;
            // Light travels along (0, 0, -1), away from the camera, so only faces whose normals
            // point towards +z are lit; ambient and specular are zero, so any brightness comes
            // from diffuse alone.
            effect.DirectionalLight0.Direction = Vector3.Forward;
            effect.DirectionalLight0.DiffuseColor = Vector3.One;
            effect.DirectionalLight0.SpecularColor = Vector3.Zero;
            effect.DirectionalLight0.Enabled = true;
            primitive.AddWorldMatrix(world);

            Color centre = Graphics.RenderCentre(() => primitive.Draw(effect));

            Assert.True(centre.R > 150, name + " shows " + centre);
        }

        [Fact]
        public void CylinderNeedsThreeSegments()
        {
            // The fourth argument, 2, is one segment short of the three the constructor requires.
            Assert.Throws<ArgumentOutOfRangeException>(() => new CylinderPrimitive(Graphics.Device, 1, 1, 2));
        }
    }
}
