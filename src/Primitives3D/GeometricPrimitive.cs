using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SunburnJitter.Primitives3D
{
    /// <summary>
    /// The base of the drawable primitives: subclasses add vertices and indices, then call
    /// InitializePrimitive. Each Draw draws the primitive once for every queued world matrix.
    /// </summary>
    public abstract class GeometricPrimitive
    {
        List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();
        List<ushort> indices = new List<ushort>();
        List<Matrix> worldMatrices = new List<Matrix>();

        VertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;

        /// <summary>
        /// The number of vertices added so far, which is the index the next vertex gets.
        /// </summary>
        protected int CurrentVertex
        {
            get { return vertices.Count; }
        }

        protected void AddVertex(Vector3 position, Vector3 normal)
        {
            vertices.Add(new VertexPositionNormalTexture(position, normal, Vector2.Zero));
        }

        /// <summary>
        /// Indices are 16 bit.
        /// </summary>
        protected void AddIndex(int index)
        {
            indices.Add((ushort)index);
        }

        /// <summary>
        /// Builds the vertex and index buffers from what was added.
        /// </summary>
        protected void InitializePrimitive(GraphicsDevice graphicsDevice)
        {
            vertexBuffer = new VertexBuffer(graphicsDevice, VertexPositionNormalTexture.VertexDeclaration, vertices.Count, BufferUsage.None);
            vertexBuffer.SetData(vertices.ToArray());

            indexBuffer = new IndexBuffer(graphicsDevice, IndexElementSize.SixteenBits, indices.Count, BufferUsage.None);
            indexBuffer.SetData(indices.ToArray());
        }

        /// <summary>
        /// Releases the vertex and index buffers.
        /// </summary>
        public void Dispose()
        {
            vertexBuffer.Dispose();
            indexBuffer.Dispose();
        }

        /// <summary>
        /// Queues one drawing of the primitive with this world matrix.
        /// </summary>
        public void AddWorldMatrix(Matrix world)
        {
            worldMatrices.Add(world);
        }

        /// <summary>
        /// Draws the primitive once for each queued world matrix, then empties the queue.
        /// </summary>
        public void Draw(BasicEffect effect)
        {
            GraphicsDevice graphicsDevice = effect.GraphicsDevice;
            graphicsDevice.SetVertexBuffer(vertexBuffer);
            graphicsDevice.Indices = indexBuffer;

            foreach (Matrix world in worldMatrices)
            {
                effect.World = world;
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, indices.Count / 3);
                }
            }

            worldMatrices.Clear();
        }
    }
}
