using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SynapseGaming.LightingSystem.Collision;
using SynapseGaming.LightingSystem.Rendering;
using Xunit;

// The tests share one GraphicsDevice, whose GL context belongs to the thread that made it: they
// run one at a time and synchronously.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SunburnJitter.Tests
{
    public static class Graphics
    {
        public static readonly Game Game = new Game();
        public static readonly GraphicsDeviceManager Manager = CreateManager();
        public static GraphicsDevice Device { get { return Manager.GraphicsDevice; } }

        public static readonly Matrix View = Matrix.CreateLookAt(new Vector3(0, 0, 5), Vector3.Zero, Vector3.Up);
        public static readonly Matrix Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 0.1f, 100);

        static GraphicsDeviceManager CreateManager()
        {
            var manager = new GraphicsDeviceManager(Game);
            ((IGraphicsDeviceManager)manager).CreateDevice();
            return manager;
        }

        /// <summary>
        /// Runs draw into a render target cleared to black and returns the pixel at its centre.
        /// </summary>
        public static Color RenderCentre(Action draw)
        {
            using (var target = new RenderTarget2D(Device, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                Device.SetRenderTarget(target);
                Device.Clear(Color.Black);
                draw();
                Device.SetRenderTarget(null);
                var pixels = new Color[64 * 64];
                target.GetData(pixels);
                return pixels[32 * 64 + 32];
            }
        }

        /// <summary>
        /// A scene object with a one-triangle collision mesh.
        /// </summary>
        public static SceneObject Entity(Matrix world)
        {
            var mesh = new CollisionMesh { Vertices = new[] { Vector3.Zero, Vector3.UnitX, Vector3.UnitZ }, Indices = new[] { 0, 1, 2 } };
            return new SceneObject(mesh) { World = world };
        }
    }
}
