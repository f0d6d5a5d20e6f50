/*
 * Runs the Jitter physics world for a SunBurn scene and draws debug shapes for its rigid bodies.
 * The constructor stores itself in a static instance, builds a sweep-and-prune world and sets
 * defaults. Initialize must then create the shared debug primitives before Draw or Unload run.
 * Each Update advances the world by a clamped time step. Draw turns every selected body, including
 * each part of a compound body, into a scaled world matrix queued on one of five unit primitives,
 * then draws them all with alpha blending. SubmitStatic and the triangle-mesh component turn scene
 * entities into static triangle-mesh bodies through the static instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Rendering;
using SunburnJitter.Primitives3D;
using Jitter;
using Jitter.Dynamics;
using Jitter.Collision.Shapes;
using Jitter.LinearMath;
using Jitter.Collision;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SunburnJitter
{
    /// <summary>
    /// Manages a Jitter physics simulation.
    /// </summary>
    public class JitterCollisionManager : IUpdatableManager
    {
        /// <summary>
        /// Set by the constructor, so the most recently constructed manager is the one that
        /// TriangleMeshRigidBodyComponent reaches when it builds its mesh shape.
        /// </summary>
        internal static JitterCollisionManager Instance;
      
        /// <summary>
        /// The values 0 to 4 index the primitives array, which is why that array has exactly five
        /// slots.
        /// </summary>
        private enum Primitives {box, sphere, cylinder, cone, capsule};
      
        /// <summary>
        /// One shared primitive per shape kind, filled in Initialize; each frame's debug bodies are
        /// queued onto these as world matrices, not given their own meshes.
        /// </summary>
        GeometricPrimitive[] primitives = new GeometricPrimitive[5];
        BasicEffect effect;
        /// <summary>
        /// Straight alpha blending (source alpha over inverse source alpha), so
        /// DebugDrawTransparancy shows the scene through the debug shapes.
        /// </summary>
        private BlendState blendState = new BlendState()
        {
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.InverseSourceAlpha,
            ColorSourceBlend = Blend.SourceAlpha,
            ColorDestinationBlend = Blend.InverseSourceAlpha
        };
        /// <summary>
        /// Gets the Jitter World instance.
        /// </summary>
        public World World { get; private set; }

        /// <summary>
        /// Gets and sets the gravity of this physics simulation.
        /// </summary>
        public Vector3 Gravity {
            // Nothing is stored here; every read and write converts to and from the World's Jitter
            // vector, so the World must already exist.
            get { return World.Gravity.ToVector3(); }
            set { World.Gravity = value.ToJVector(); }
        }

        /// <summary>
        /// Gets and sets whether or not the simulation should use multiple threads.
        /// </summary>
        public bool IsMultithreaded { get; set; }

        /// <summary>
        /// Gets and sets whether or not this world is debug drawn.
        /// This is useful for testing, but can ruin performance and appearance.
        /// </summary>
        public bool DebugDrawAll { get; set; }

        /// <summary>
        /// Gets and sets the transparancy of debug drawn rigid bodies.
        /// </summary>
        public float DebugDrawTransparancy { get; set; }

        /// <summary>
        /// Gets the current SunBurn SceneInterface instance.
        /// </summary>
        internal SceneInterface SceneInterface { get; private set; }

        /// <summary>
        /// Constructs the instance with the specified SunBurn SceneInterface.
        /// </summary>
        public JitterCollisionManager(SceneInterface sceneInterface)
        {
            // Set first, so components created later in this scene can reach this manager.
            JitterCollisionManager.Instance = this;

            this.SceneInterface = sceneInterface;
            // The sweep-and-prune world must exist before the Gravity assignment below, because
            // that setter writes straight into World.
            this.World = new World(new CollisionSystemSAP());
            this.ManagerProcessOrder = 10;
            this.IsMultithreaded = true;

            // Standard Earth gravity along negative Y, in units per second squared.
            this.Gravity = new Vector3(0.0f, -9.81f, 0.0f);
            this.DebugDrawTransparancy = 0.7f;
        }

        /// <summary>
        /// Initializes the Jitter Physics manager.
        /// Automatically invoked.
        /// </summary>
        public void Initialize()
        {
            // Every shape kind uses the primitive's default constructor, so each is a unit mesh
            // that AddShapeToDrawList later scales to the body's real size.
            primitives[(int)Primitives.box] = new BoxPrimitive(this.SceneInterface.GraphicsDeviceManager.GraphicsDevice);
            primitives[(int)Primitives.capsule] = new CapsulePrimitive(this.SceneInterface.GraphicsDeviceManager.GraphicsDevice);
            primitives[(int)Primitives.cone] = new ConePrimitive(this.SceneInterface.GraphicsDeviceManager.GraphicsDevice);
            primitives[(int)Primitives.cylinder] = new CylinderPrimitive(this.SceneInterface.GraphicsDeviceManager.GraphicsDevice);
            primitives[(int)Primitives.sphere] = new SpherePrimitive(this.SceneInterface.GraphicsDeviceManager.GraphicsDevice);

            effect = new BasicEffect(this.SceneInterface.GraphicsDeviceManager.GraphicsDevice);
        }

        /// <summary>
        /// A temporary hack to get around the missing SubmitStatic method in 
        /// the SunBurn KernelServices interface.
        /// </summary>
        public void SubmitStatic(SynapseGaming.LightingSystem.Rendering.IScene scene)
        {
            // Adds one TriangleMeshRigidBodyComponent to every entity of every group; the mesh
            // itself is built only when that component's OnInitialize runs.
            foreach (var group in scene.EntityGroups)
            {
                foreach (var entity in group.Entities)
                {
                    entity.Components.Add(new TriangleMeshRigidBodyComponent());
                }
            }
        }
        /// <summary>
        /// Marks the entity as static with a triangle-accurate hull, then copies its world
        /// collision mesh into a Jitter octree. Only the translation part of the entity's world
        /// matrix is taken off each vertex, so the mesh is placed relative to the body position.
        /// Rotation and scale are left in the vertices. Any entity that is not a SceneObject
        /// throws.
        /// </summary>
        internal Shape ConstructTriangleMesh(ISceneEntity entity)
        {
            entity.HullType = SynapseGaming.LightingSystem.Rendering.HullType.TriangleAccurate;
            entity.ObjectType = SynapseGaming.LightingSystem.Core.ObjectType.Static;

            Vector3 pos = GetPos(entity);

            List<Vector3> vertices;
            List<JOctree.TriangleVertexIndices> indices;
            List<JVector> jitVertices;

            if (entity is SceneObject)
            {
                (entity as SceneObject).CollisionType = SynapseGaming.LightingSystem.Collision.CollisionType.Hardware;

                vertices = new List<Vector3>();
                indices = new List<JOctree.TriangleVertexIndices>();
                jitVertices = new List<JVector>();

                var mesh = (entity as SceneObject).WorldCollisionMesh;

                // Takes the index buffer three at a time, one triangle per step, so an index count
                // that is not a multiple of three would read past the end.
                for (int i = 0; i < mesh.Indices.Length; i += 3)
                {
                    indices.Add(new JOctree.TriangleVertexIndices(mesh.Indices[i], mesh.Indices[i + 1], mesh.Indices[i + 2]));
                }

                foreach (var vert in mesh.Vertices)
                {
                    // Transforming by the identity matrix leaves the offset vertex unchanged; only
                    // the subtraction of pos has an effect.
                    jitVertices.Add((Vector3.Transform((vert - pos), Matrix.Identity)).ToJVector());
                }

                return new TriangleMeshShape(new JOctree(jitVertices, indices));
            }
            else
            {
                throw new Exception("Failed to construct triangle mesh, entity is not a scene object!");
            }
        }

        /// <summary>
        /// Applies a SunBurn lighting system preferences object to the Jitter system.
        /// Not implemented.
        /// Automatically invoked.
        /// </summary>
        public void ApplyPreferences(ILightingSystemPreferences preferences)
        {

        }

        /// <summary>
        /// Empties the Jitter world; the debug primitives and effect are kept.
        /// </summary>
        public void Clear()
        {
            World.Clear();
        }
        /// <summary>
        /// Unloads the primitives and effect made in Initialize.
        /// </summary>
        public void Unload()
        {
            // Assumes Initialize has run, since any slot that was never filled would be null here.
            foreach (GeometricPrimitive geomPrim in primitives)
            {
                geomPrim.Dispose();
            }
            effect.Dispose();
        }

        /// <summary>
        /// Updates the Jitter physics simulation.
        /// Automatically invoked.
        /// </summary>
        public void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Caps the step at 0.01 s. At 30 frames per second the elapsed 0.033 s becomes 0.01 s,
            // so the simulation then runs slower than real time.
            dt = Math.Min(0.01f, dt); // Get around the breaking at low frame rates bug

            // IsMultithreaded defaults to true in the constructor.
            World.Step(dt, IsMultithreaded);
        }
        /// <summary>
        /// Draws a debug representation of all rigid bodies in the simulation.
        /// Automatically invoked.
        /// </summary>
        public void Draw(Matrix view, Matrix proj) 
        {         
            // Bodies whose Tag is not a RigidBodyComponent are never drawn. Others are drawn when
            // their own DebugDraw flag or DebugDrawAll is set.
            foreach (RigidBody body in World.RigidBodies)
            {
                if (body.Tag is RigidBodyComponent == false)
                    continue;

                if ((body.Tag as RigidBodyComponent).DebugDraw || DebugDrawAll)
                    AddBodyToDrawList(body);
            }

            effect.View = view;
            effect.Projection = proj;
            effect.DiffuseColor = Color.LightGray.ToVector3();
            effect.Alpha = DebugDrawTransparancy;

            // The device's blend state is saved and restored afterwards, so later rendering does
            // not inherit the debug blending.
            BlendState originalBlend = this.SceneInterface.GraphicsDeviceManager.GraphicsDevice.BlendState;
            this.SceneInterface.GraphicsDeviceManager.GraphicsDevice.BlendState = this.blendState;
          
            // Each primitive is drawn once with all world matrices queued for it this frame.
            foreach (GeometricPrimitive geomPrim in primitives)
            {
                geomPrim.Draw(effect);
            }

            this.SceneInterface.GraphicsDeviceManager.GraphicsDevice.BlendState = originalBlend;

           
        }
        /// <summary>
        /// Picks the unit primitive for the shape and a scale that stretches it to the shape's
        /// size. The matrices combine in XNA row-vector order: scale, then orientation, then
        /// translation. Shape types with no matching case, such as triangle meshes, add nothing and
        /// return early.
        /// </summary>
        private void AddShapeToDrawList(Shape shape, JMatrix ori, JVector pos)
        {
            GeometricPrimitive primitive = null;
            Matrix scaleMatrix = Matrix.Identity;
            if (shape is BoxShape)
            {
                primitive = primitives[(int)Primitives.box];
                scaleMatrix = Matrix.CreateScale((shape as BoxShape).Size.ToVector3());
            }
            else if (shape is SphereShape)
            {
                primitive = primitives[(int)Primitives.sphere];
                scaleMatrix = Matrix.CreateScale((shape as SphereShape).Radius);
            }
            else if (shape is CylinderShape)
            {
                primitive = primitives[(int)Primitives.cylinder];
                CylinderShape cylinder = shape as CylinderShape;
                // Radius scales X and Z and height scales Y, matching the unit cylinder's radius 1
                // and height 1. A radius 0.5, height 2 body gives scale (0.5, 2, 0.5).
                scaleMatrix = Matrix.CreateScale(cylinder.Radius, cylinder.Height, cylinder.Radius);
            }
            else if (shape is CapsuleShape)
            {
                primitive = primitives[(int)Primitives.capsule];
                CapsuleShape capsule = shape as CapsuleShape;
                // The radius is doubled for X and Z while the length scales Y unchanged.
                scaleMatrix = Matrix.CreateScale(capsule.Radius * 2, capsule.Length, capsule.Radius * 2);
            }
            else if (shape is ConeShape)
            {
                ConeShape cone = shape as ConeShape;
                scaleMatrix = Matrix.CreateScale(cone.Radius, cone.Height, cone.Radius);
                primitive = primitives[(int)Primitives.cone];
            }

            if (primitive == null)
                return;

            primitive.AddWorldMatrix(scaleMatrix * ori.ToXNAMatrix() * Matrix.CreateTranslation(pos.ToVector3()));
        }

        /// <summary>
        /// A compound body is split into its parts. Each part's local position is rotated by the
        /// body orientation and then offset by the body position. Its orientation is the part
        /// orientation multiplied by the body orientation. Any other body is queued directly with
        /// its own orientation and position.
        /// </summary>
        private void AddBodyToDrawList(RigidBody rb) 
        {
            if (rb.Shape is CompoundShape) {
                CompoundShape compound = (rb.Shape as CompoundShape);

                JMatrix bodyOri = rb.Orientation;
                JVector bodyPos = rb.Position;

                foreach (CompoundShape.TransformedShape shape in compound.Shapes) 
                {
                    JVector pos = shape.Position;
                    JMatrix ori = shape.Orientation;

                    JVector.Transform(ref pos, ref bodyOri, out pos);
                    JVector.Add(ref pos, ref bodyPos, out pos);

                    JMatrix.Multiply(ref ori, ref bodyOri, out ori);

                    AddShapeToDrawList(shape.Shape, ori, pos);
                }
            } else {
                AddShapeToDrawList(rb.Shape, rb.Orientation, rb.Position);
            }
        }

        /// <summary>
        /// Gets the scale of the specified ISceneEntity.
        /// For internal use.
        /// </summary>
        private Vector3 GetScale(ISceneEntity entity)
        {
            Vector3 scale;
            Quaternion orientation;
            Vector3 pos;

            // Each of these helpers decomposes the full world matrix and keeps only one of the
            // three outputs.
            entity.World.Decompose(out scale, out orientation, out pos);

            return scale;
        }

        /// <summary>
        /// Gets the local position of the specified ISceneEntity.
        /// For internal use.
        /// </summary>
        private Vector3 GetPos(ISceneEntity entity)
        {
            Vector3 scale;
            Quaternion orientation;
            Vector3 pos;

            entity.World.Decompose(out scale, out orientation, out pos);

            return pos;
        }

        /// <summary>
        /// Gets the orientation of the specified ISceneEntity.
        /// For internal use.
        /// </summary>
        private Quaternion GetOrientation(ISceneEntity entity)
        {
            Vector3 scale;
            Quaternion orientation;
            Vector3 pos;

            entity.World.Decompose(out scale, out orientation, out pos);

            return orientation;
        }

        #region IUpdatableManager Member

        private int managerProcessOrder;
        /// <summary>
        /// The constructor sets this to 10.
        /// </summary>
        public int ManagerProcessOrder
        {
            get
            {
                return managerProcessOrder;
            }
            set
            {
                managerProcessOrder = value;
            }
        }

        #endregion

        #region IManager Member


        /// <summary>
        /// Always reports this concrete class as the manager type.
        /// </summary>
        public Type ManagerType
        {
            get
            {
                return typeof(JitterCollisionManager);
            }
        }
        #endregion
    }

    /// <summary>
    /// A static body whose shape is the parent entity's collision mesh, built through the manager's
    /// static instance. That manager must therefore exist before this component initializes.
    /// </summary>
    public class TriangleMeshRigidBodyComponent : RigidBodyComponent
    {
        public TriangleMeshRigidBodyComponent() {}
        public override void OnInitialize()
        {
            RigidBody = new RigidBody(JitterCollisionManager.Instance.ConstructTriangleMesh(ParentObject));
            // Static, so the world never moves it.
            RigidBody.IsStatic = true;

            base.OnInitialize();

            // Only the position is applied after base initialization. The orientation is not,
            // unlike the cylinder component.
            RigidBody.Position = startPosition.ToJVector();
        }

        /// <summary>
        /// There are no fields of its own, so serialization passes straight to the base class.
        /// </summary>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
        public override void SetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.SetObjectData(info, context);
        }
    }
}
