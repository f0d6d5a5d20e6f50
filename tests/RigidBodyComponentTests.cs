/*
 * xUnit builds a new instance for each test, so every test gets its own scene and
 * JitterCollisionManager from the constructor. The tests cover where a cylinder body starts and
 * how its entity follows it, a round trip of component values through SerializationInfo, and
 * SubmitStatic turning a scene object's collision mesh into a static triangle-mesh body while
 * rejecting other entity types.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Jitter.Collision.Shapes;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Collision;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using Xunit;

namespace SunburnJitter.Tests
{
    public class RigidBodyComponentTests
    {
        readonly SceneInterface scene = new SceneInterface(Graphics.Manager);
        readonly JitterCollisionManager manager;

        public RigidBodyComponentTests()
        {
            manager = new JitterCollisionManager(scene);
            scene.AddManager(manager);
        }

        /// <summary>
        /// Each frame reports 0.01 s elapsed, the step length the manager test expects for a single
        /// physics step.
        /// </summary>
        static GameTime Frame()
        {
            return new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(0.01));
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, expected + " != " + actual);
        }

        [Fact]
        public void CylinderBodyStartsAtTheTurnedOffsetAndTheEntityFollowsIt()
        {
            // The order is scale 2, then a quarter turn about Y, then the translation; the
            // expected body position below is the translation plus the turned offset with no
            // doubling, so the scale does not reach the offset.
            Matrix world = Matrix.CreateScale(2) * Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateTranslation(10, 5, 0);
            SceneObject entity = Graphics.Entity(world);
            // Height 3, radius 0.5, local offset (1, 0, 0), and a local orientation of (0.3, 0.2,
            // 0.1), which the expected matrix below reads as pitch 0.3, yaw 0.2 and roll 0.1.
            var component = new CylinderRigidBodyComponent(3, 0.5f, new Vector3(1, 0, 0), new Vector3(0.3f, 0.2f, 0.1f));
            entity.Components.Add(component);
            scene.ObjectManager.Submit(entity);

            var body = manager.World.RigidBodies.Single();
            Assert.Same(component, body.Tag);
            var shape = Assert.IsType<CylinderShape>(body.Shape);
            Assert.Equal(3, shape.Height);
            Assert.Equal(0.5f, shape.Radius);
            // A quarter turn about Y takes the offset (1, 0, 0) to (0, 0, -1).
            AssertNear(new Vector3(10, 5, -1), body.Position.ToVector3());
            // The local rotation applies first, then the entity's.
            Matrix orientation = Matrix.CreateFromYawPitchRoll(0.2f, 0.3f, 0.1f) * Matrix.CreateRotationY(MathHelper.PiOver2);
            for (int i = 0; i < 16; i++)
                Assert.Equal(orientation[i], body.Orientation.ToXNAMatrix()[i], 4);

            // With no gravity the body should not move in one frame, so the entity's world matrix,
            // scale included, should come back unchanged.
            manager.Gravity = Vector3.Zero;
            scene.Update(Frame());
            for (int i = 0; i < 16; i++)
                Assert.Equal(world[i], entity.World[i], 4);

            manager.Gravity = new Vector3(0, -9.81f, 0);
            Vector3 before = body.Position.ToVector3();
            scene.Update(Frame());
            // With gravity on, the entity's translation should shift by exactly the body's
            // movement over the frame, which keeps the starting offset between them.
            AssertNear(world.Translation + body.Position.ToVector3() - before, entity.World.Translation);

            // Changing Height on the live component should update the body's existing
            // CylinderShape.
            component.Height = 4;
            Assert.Equal(4, ((CylinderShape)body.Shape).Height);
        }

        [Fact]
        public void ObjectDataRestoresCylinderAndBaseValues()
        {
            var saved = new CylinderRigidBodyComponent(3, 0.5f, new Vector3(1, 2, 3), new Vector3(0.1f, 0.2f, 0.3f)) { DebugDraw = true };
            var info = new SerializationInfo(typeof(CylinderRigidBodyComponent), new FormatterConverter());
            saved.GetObjectData(info, new StreamingContext());

            // Constructed with different values (1, 1), so each assertion shows the data came from
            // info and not from the constructor.
            var restored = new CylinderRigidBodyComponent(1, 1);
            restored.SetObjectData(info, new StreamingContext());
            Graphics.Entity(Matrix.Identity).Components.Add(restored);

            Assert.Equal(3, restored.Height);
            Assert.Equal(0.5f, restored.Radius);
            Assert.Equal(new Vector3(1, 2, 3), restored.LocalPosition);
            Assert.Equal(new Vector3(0.1f, 0.2f, 0.3f), restored.LocalOrientation);
            Assert.True(restored.DebugDraw);
        }

        [Fact]
        public void SubmitStaticBuildsAStaticTriangleMeshAtTheEntity()
        {
            SceneObject entity = Graphics.Entity(Matrix.CreateTranslation(4, -2, 1));
            var group = new EntityGroup();
            group.Entities.Add(entity);
            var staticScene = new Scene();
            staticScene.EntityGroups.Add(group);

            manager.SubmitStatic(staticScene);

            var body = manager.World.RigidBodies.Single();
            Assert.True(body.IsStatic);
            // The body sits at the entity's translation, while the octree below keeps the mesh
            // vertices untransformed.
            AssertNear(new Vector3(4, -2, 1), body.Position.ToVector3());
            var octree = Assert.IsType<TriangleMeshShape>(body.Shape).Octree;
            Assert.Equal(new[] { Vector3.Zero, Vector3.UnitX, Vector3.UnitZ }, octree.Positions.Select(v => v.ToVector3()));
            // SubmitStatic is also expected to mark the entity as triangle-accurate, static and
            // hardware-collided.
            Assert.Equal(HullType.TriangleAccurate, entity.HullType);
            Assert.Equal(ObjectType.Static, entity.ObjectType);
            Assert.Equal(CollisionType.Hardware, entity.CollisionType);

            scene.Update(Frame());
            // A static body must leave the entity where it is, so after an update its world matrix
            // is still the plain translation.
            Assert.Equal(Matrix.CreateTranslation(4, -2, 1), entity.World);

            group.Entities[0] = new NotASceneObject();
            // Assert.Throws needs exactly System.Exception here, not a derived type.
            Exception error = Assert.Throws<Exception>(() => manager.SubmitStatic(staticScene));
            Assert.Contains("not a scene object", error.Message);
        }

        class NotASceneObject : ISceneEntity
        {
            public Matrix World { get; set; }
            public HullType HullType { get; set; }
            public ObjectType ObjectType { get; set; }
            public ComponentCollection Components { get; private set; }

            public NotASceneObject() { Components = new ComponentCollection(this); }
        }
    }
}
