// Does the engine's part: makes the scene, loads the physics manager into it, submits entities
// and calls it every frame. Run it with `xvfb-run -a dotnet run --project example`.
using System;
using System.Collections.Generic;
using System.Linq;
using Jitter.LinearMath;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SunburnJitter.Primitives3D;
using SynapseGaming.LightingSystem.Collision;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;

namespace SunburnJitter.Example
{
    public class ExampleGame : Game
    {
        readonly GraphicsDeviceManager graphics;
        readonly List<SceneObject> cylinders = new List<SceneObject>();
        readonly Matrix view = Matrix.CreateLookAt(new Vector3(0, 5, 15), new Vector3(0, 1, 0), Vector3.Up);
        Matrix projection;
        SceneInterface scene;
        JitterCollisionManager physics;
        TerrainPrimitive terrain;
        ConvexHullPrimitive hull;
        BasicEffect effect;
        int lastPrinted = -1;

        public ExampleGame()
        {
            graphics = new GraphicsDeviceManager(this);
        }

        protected override void Initialize()
        {
            scene = new SceneInterface(graphics);
            // The manager has to exist before the rigid-body components are added below, because
            // RigidBodyComponent.OnInitialize adds its body to
            // JitterCollisionManager.Instance.World. DebugDrawAll draws every body, not only those
            // with DebugDraw set.
            physics = new JitterCollisionManager(scene) { DebugDrawAll = true };
            scene.AddManager(physics);

            // The ground becomes a static triangle-mesh body.
            var quad = new CollisionMesh
            {
                Vertices = new[] { new Vector3(-5, 0, -5), new Vector3(5, 0, -5), new Vector3(5, 0, 5), new Vector3(-5, 0, 5) },
                Indices = new[] { 0, 1, 2, 0, 2, 3 }
            };
            // SubmitStatic takes a whole Scene, so the 10 by 10 quad at height 0 (triangles 0-1-2
            // and 0-2-3) is wrapped in an entity, a group and a scene.
            var group = new EntityGroup();
            group.Entities.Add(new SceneObject(quad));
            var level = new Scene();
            level.EntityGroups.Add(group);
            physics.SubmitStatic(level);

            for (int i = 0; i < 3; i++)
            {
                // World is set before the component is added because
                // RigidBodyComponent.OnInitialize reads it for the body's start position: i = 0,
                // 1, 2 gives (-3, 3, 0), (0, 5, 0) and (3, 7, 0).
                var entity = new SceneObject(quad) { World = Matrix.CreateTranslation(i * 3 - 3, 3 + i * 2, 0) };
                entity.Components.Add(i == 1
                    ? new CylinderRigidBodyComponent(1.5f, 0.5f, new Vector3(0, 0, 1), new Vector3(0, 0, MathHelper.PiOver4))
                    : new CylinderRigidBodyComponent(1.5f, 0.5f));
                scene.ObjectManager.Submit(entity);
                cylinders.Add(entity);
            }

            // Height is 2 sin(0.2x) cos(0.2z), so it stays within -2..2.
            terrain = new TerrainPrimitive(GraphicsDevice, (x, z) => (float)(Math.Sin(x * 0.2) * Math.Cos(z * 0.2)) * 2);
            var points = new List<JVector> { new JVector(0, 2, 0) };
            // Six points on the unit circle at 0..5 radians, so not evenly spaced, alternating
            // height 0 and 0.5: i = 1 gives about (0.54, 0.5, 0.84).
            for (int i = 0; i < 6; i++)
                points.Add(new JVector((float)Math.Cos(i), i % 2 * 0.5f, (float)Math.Sin(i)));
            hull = new ConvexHullPrimitive(GraphicsDevice, points);
            effect = new BasicEffect(GraphicsDevice);
            effect.EnableDefaultLighting();
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, GraphicsDevice.Viewport.AspectRatio, 0.1f, 200);

            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            scene.Update(gameTime);

            // Truncates to whole seconds, so 2.7 s gives 2. A line is printed only when this
            // changes, and a second skipped between two frames is never printed.
            int second = (int)gameTime.TotalGameTime.TotalSeconds;
            if (second != lastPrinted)
            {
                lastPrinted = second;
                Console.WriteLine(second + "s: " + string.Join("  ", cylinders.Select(c => c.World.Translation.ToString())));
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);

            effect.View = view;
            effect.Projection = projection;
            // World matrices are queued again each frame because GeometricPrimitive.Draw empties
            // the queue after drawing. The scale comes first, so the terrain shrinks to a fifth
            // and is then moved by (-10, -1, -10).
            terrain.AddWorldMatrix(Matrix.CreateScale(0.2f) * Matrix.CreateTranslation(-10, -1, -10));
            terrain.Draw(effect);
            hull.AddWorldMatrix(Matrix.CreateTranslation(5, 0, -2));
            hull.Draw(effect);

            physics.Draw(view, projection);
            base.Draw(gameTime);
        }

        public static void Main()
        {
            using (var game = new ExampleGame())
                game.Run();
        }
    }
}
