/*
 * Checks that a JitterCollisionManager added to a scene advances its physics world when the scene
 * updates, and that Clear removes every body from that world.
 */
using Jitter.Collision.Shapes;
using Jitter.Dynamics;
using Microsoft.Xna.Framework;
using SynapseGaming.LightingSystem.Core;
using Xunit;

namespace SunburnJitter.Tests
{
    public class ManagerTests
    {
        [Fact]
        public void UpdateStepsTheWorldAtMostTenMillisecondsAndClearEmptiesIt()
        {
            var scene = new SceneInterface(Graphics.Manager);
            var manager = new JitterCollisionManager(scene);
            scene.AddManager(manager);
            var body = new RigidBody(new SphereShape(1));
            manager.World.AddBody(body);

            scene.Update(new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(1.0 / 30)));

            // A 1/30 s frame should advance one 0.01 s step: velocity becomes -9.81 × 0.01 =
            // -0.0981, and position moves by that new velocity times 0.01, giving -0.000981.
            Assert.Equal(-9.81f * 0.01f, body.LinearVelocity.Y, 5);
            Assert.Equal(-9.81f * 0.01f * 0.01f, body.Position.Y, 6);
            manager.Clear();
            Assert.Empty(manager.World.RigidBodies);
        }
    }
}
