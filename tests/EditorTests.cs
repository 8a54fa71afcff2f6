/*
 * Builds editor objects in memory, writes them out with their own writers and reads them back
 * through the editor's loaders, comparing field by field and, for the static mesh, byte for byte.
 * Each test instance gets its own EngineHost and a fresh temporary folder, both torn down in
 * Dispose; the static mesh alone must be written under the engine's data folder, so that test
 * removes its package folder itself. The two gizmo tests place a camera at (0, 0, 10) looking down
 * -Z and cast rays parallel to the view, then check which axis or ring is picked and how a drag
 * moves or turns the gizmo.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tests.Support;
using VallaDor;
using VallaDor.AnimTree;
using VallaDor.Collision;
using VallaDor.Core;
using VallaDor.Gizmos;
using VallaDor.Level;
using VallaDor.Materials;
using VallaDor.Models;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using VallaDor.Sequences;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The engine in editor mode: levels, static meshes, materials and anim trees written by their
    /// writers and read back by the editor's loaders, and the move and rotate gizmos.
    /// </summary>
    [Collection("Engine")]
    public class EditorTests : IDisposable
    {
        private readonly EngineHost m_Host = new EngineHost(true);
        /// <summary>
        /// CreateTempSubdirectory makes a new, uniquely named folder under the system temp path, so
        /// test instances never share files.
        /// </summary>
        private readonly string m_Temp = Directory.CreateTempSubdirectory("vallador-editor-").FullName;

        public void Dispose()
        {
            m_Host.Dispose();
            // Recursive delete, since the tests leave level, mesh, material and tree files in it.
            Directory.Delete(m_Temp, true);
        }

        [Fact]
        public void LevelSavedToXmlLoadsBackWithActorsComponentsAndSequences()
        {
            Level level = Level.CreateEmptyLevel();
            NoteActor note = new NoteActor();
            level.AddActor(note, false);
            note.Text = "remember";
            note.Location = new Vector3(1, 2, 3);
            PointLightActor light = new PointLightActor();
            level.AddActor(light, false);
            // The index is found by type and then reused on the loaded actor, so the check depends
            // on components being read back in the same order.
            int lightIndex = light.Components.FindIndex(c => c is PointLightComponent);
            ((PointLightComponent)light.Components[lightIndex]).Radius = 77;

            LevelSequence sequence = new LevelSequence();
            level.AddSequence(sequence);
            SeqAct_Log log = new SeqAct_Log();
            log.Text = "started";
            SeqVar_Object target = new SeqVar_Object();
            // The variable refers to the note by name, not by reference, so the loaded level must
            // resolve it by that name.
            target.ObjectName = note.Name;
            sequence.AddSequenceObject(new SeqEvent_LevelStart());
            sequence.AddSequenceObject(log);
            sequence.AddSequenceObject(target);
            // Ties the start event's output 0 to the log's input 0; after loading, the event's
            // OutputLinks[0] must hold the log.
            sequence.ConnectInputOutput(log, 0, sequence.SequenceObjects[0], 0);
            sequence.ConnectVariable(log, 0, target);

            string path = Path.Combine(m_Temp, "Level.xml");
            level.SaveToFile(path);
            Level loaded = Level.CreateLevel(path);

            // Only the note and the light were added.
            Assert.Equal(2, loaded.Actors.Count);
            NoteActor loadedNote = (NoteActor)loaded.FindActor(note.Name);
            Assert.Equal("remember", loadedNote.Text);
            Assert.Equal(new Vector3(1, 2, 3), loadedNote.Location);
            ActorComponent loadedLight = loaded.FindActor(light.Name).Components[lightIndex];
            Assert.Equal(light.Components[lightIndex].Name, loadedLight.Name);
            Assert.Equal(77f, ((PointLightComponent)loadedLight).Radius);

            Assert.Single(loaded.Sequences);
            var objects = loaded.Sequences[0].SequenceObjects;
            Assert.IsType<SeqEvent_LevelStart>(objects[0]);
            Assert.Equal("started", ((SeqAct_Log)objects[1]).Text);
            Assert.Equal(note.Name, ((SeqVar_Object)objects[2]).ObjectName);
            // Assert.Same: links must point at the loaded objects themselves, not at copies or at
            // the originals.
            Assert.Same(objects[1], ((SequenceEvent)objects[0]).OutputLinks[0].Connections.Single().Object);
            Assert.Same(objects[2], ((SequenceAction)objects[1]).VariableLinks[0].VarObject);
            // The name counters go on from where the saved level left them.
            Assert.Equal(level.GenerateObjectName(typeof(NoteActor)), loaded.GenerateObjectName(typeof(NoteActor)));
        }

        [Fact]
        public void StaticMeshWrittenToTheDataFolderIsCreatedBackInEditorMode()
        {
            GraphicsDevice device = Engine.Instance.Device;
            StaticMesh mesh = new StaticMesh();
            mesh.Offset = new Vector3(0, -1, 0);
            // Private fields set by reflection; renaming m_ModelBoundingSphere or
            // m_ModelBoundingBox breaks this only when it runs, not when it compiles.
            typeof(StaticMesh).GetField("m_ModelBoundingSphere", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mesh, new BoundingSphere(new Vector3(0, 1, 0), 2));
            typeof(StaticMesh).GetField("m_ModelBoundingBox", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mesh, new BoundingBox(new Vector3(-1, 0, -1), new Vector3(1, 2, 1)));

            StaticMeshPart part = new StaticMeshPart(mesh);
            part.m_Name = "Body";
            // One triangle: 3 vertices, 1 face.
            part.m_VertexCount = 3;
            part.m_TriangleCount = 1;
            // 32 = 12 for the position Vector3 + 12 for the normal Vector3 + 8 for the UV Vector2,
            // matching the element offsets 0, 12 and 24 below.
            part.m_VertexStride = 32;
            part.m_VertexDeclaration = new VertexDeclaration(device, new VertexElement[] {
                new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
                new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0) });
            // 3 vertices × 32 bytes = 96 bytes.
            part.m_VertexBuffer = new VertexBuffer(device, 3 * 32, BufferUsage.None);
            // XNA's SetData(offsetInBytes, data, startIndex, elementCount, vertexStride): each
            // channel is written at its own offset, stepping 32 bytes per vertex, to interleave
            // the three channels.
            part.m_VertexBuffer.SetData(0, new[] { new Vector3(-1, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 2, 1) }, 0, 3, 32);
            part.m_VertexBuffer.SetData(12, new[] { Vector3.Up, Vector3.Up, new Vector3(0, 0, 1) }, 0, 3, 32);
            part.m_VertexBuffer.SetData(24, new[] { new Vector2(0, 1), new Vector2(1, 1), new Vector2(0.5f, 0) }, 0, 3, 32);
            // Three 16-bit indices.
            part.m_IndexBuffer = new IndexBuffer(device, typeof(short), 3, BufferUsage.None);
            part.m_IndexBuffer.SetData(new short[] { 0, 2, 1 });
            mesh.Parts.Add(part);
            CollisionShapeBox box = new CollisionShapeBox();
            box.ExtentForward = 3;
            box.Translation = new Vector3(0, 1, 0);
            box.RotationYaw = 30;
            mesh.CollisionShapes.Add(box);

            // The editor reads the mesh Package.Group.Name from Data/Packages/Package/Group/Name.esm.
            ResourceName name = new ResourceName("EditorTest" + Guid.NewGuid().ToString("N"), "Meshes", "Tri");
            // The Guid in "N" form is 32 hex digits without hyphens, so the package name cannot
            // clash with a real package or a folder left by an earlier run.
            string packageFolder = Path.Combine(Directories.DataDirectory, "Packages", name.Package);
            string dataPath = Path.Combine(packageFolder, "Meshes", "Tri.esm");
            // Creates Packages/<package>/Meshes before the writer needs it.
            Directory.CreateDirectory(Path.GetDirectoryName(dataPath));
            try
            {
                mesh.WriteToFile(dataPath);
                StaticMesh loaded = StaticMesh.CreateStaticMesh(name);

                Assert.True(loaded.IsValid);
                Assert.Equal("Body", Assert.Single(loaded.Parts).Name);
                Vector2[] uvs = new Vector2[3];
                // Reads only the UV channel back at offset 24 with the same stride; the third
                // vertex's UV was (0.5, 0).
                loaded.Parts[0].m_VertexBuffer.GetData(24, uvs, 0, 3, 32);
                Assert.Equal(new Vector2(0.5f, 0), uvs[2]);
                // Transform is compared rather than each box setting, so translation and yaw are
                // checked together.
                Assert.Equal(box.Transform, Assert.IsType<CollisionShapeBox>(Assert.Single(loaded.CollisionShapes)).Transform);
                // Written again, the loaded mesh gives the same file: bounds, every vertex channel,
                // the indices and the collision shapes all came back.
                string again = Path.Combine(m_Temp, "again.esm");
                loaded.WriteToFile(again);
                // Byte equality needs the writer and the loader to agree on every field, in the
                // same order.
                Assert.Equal(File.ReadAllBytes(dataPath), File.ReadAllBytes(again));
            }
            finally
            {
                // The folder is under the data directory, not m_Temp, so it is removed here even
                // when an assertion fails.
                Directory.Delete(packageFolder, true);
            }
        }

        [Fact]
        public void MaterialWrittenToFileReadsBackItsProperties()
        {
            StdMaterial material = new StdMaterial();
            // Byte channels: red 10, green 20, blue 30, alpha 40.
            material.DiffuseColor = new Color(10, 20, 30, 40);
            material.DiffuseMapName = new ResourceName("Game.Textures.Rock");
            material.BloomModifier = 0.25f;
            string path = Path.Combine(m_Temp, "Rock.mat");
            material.WriteToFile(path);

            // The loader returns a BaseMaterial; IsType checks it built a StdMaterial from the
            // file.
            StdMaterial loaded = Assert.IsType<StdMaterial>(BaseMaterial.CreateMaterialFromFile(path));

            Assert.Equal(new Color(10, 20, 30, 40), loaded.DiffuseColor);
            Assert.Equal(new ResourceName("Game.Textures.Rock"), loaded.DiffuseMapName);
            Assert.Equal(0.25f, loaded.BloomModifier);
        }

        [Fact]
        public void AnimTreeWrittenToFileReadsBackNodesRootAndChildren()
        {
            AnimTree tree = new AnimTree();
            tree.Location = new Vector2(5, 6);
            tree.PreviewAnimSets.Add(new ResourceName("Game.Anims.Robot"));
            AnimNodeBlendBySpeed blend = new AnimNodeBlendBySpeed();
            // After AddOutput the blend has the two child slots filled at 0 and 1 and counted
            // after loading.
            blend.AddOutput();
            AnimNodeSequence idle = new AnimNodeSequence();
            idle.SequenceName = "Idle";
            AnimNodeSequence run = new AnimNodeSequence();
            run.SequenceName = "Run";
            run.PlayRate = 1.5f;
            // The root is added first, so it becomes Nodes[0], with idle and run following as 1
            // and 2, which the index checks below rely on.
            tree.SetRootNode(blend);
            tree.AddNode(idle);
            tree.AddNode(run);
            blend.SetChildNode(idle, 0);
            blend.SetChildNode(run, 1);
            ((AnimNodeBlendBySpeed.AnimNodeBlendBySpeedChildData)blend.Childs[1]).Speed = 150;
            string path = Path.Combine(m_Temp, "Robot.eat");
            tree.WriteToFile(path);

            AnimTree loaded = AnimTree.CreateAnimationTreeFromFile(path);

            Assert.Equal(new Vector2(5, 6), loaded.Location);
            Assert.Equal(new ResourceName("Game.Anims.Robot"), Assert.Single(loaded.PreviewAnimSets));
            Assert.Equal(3, loaded.Nodes.Count);
            AnimNodeSequence loadedRun = Assert.IsType<AnimNodeSequence>(loaded.Nodes[2]);
            Assert.Equal("Run", loadedRun.SequenceName);
            Assert.Equal(1.5f, loadedRun.PlayRate);
            AnimNode root = Assert.IsType<AnimNodeBlendBySpeed>(loaded.RootNode);
            // Assert.Same: the root is the node object already in Nodes, not a second copy.
            Assert.Same(loaded.Nodes[0], root);
            Assert.Equal(2, root.Childs.Count);
            Assert.Same(loaded.Nodes[1], root.Childs[0].Node);
            Assert.Same(loadedRun, root.Childs[1].Node);
            Assert.Equal(150f, ((AnimNodeBlendBySpeed.AnimNodeBlendBySpeedChildData)root.Childs[1]).Speed);
        }

        [Fact]
        public void MoveGizmoPicksTheAxisUnderTheRayAndMovesAlongIt()
        {
            Camera camera = Engine.Instance.CreateCamera(Camera.EProjection.Perspective, 4f / 3f, MathHelper.PiOver2, 10, 1, 1000);
            // Ten units up +Z, so rays fired along Vector3.Forward, (0, 0, -1), travel toward the
            // origin.
            camera.Location = new Vector3(0, 0, 10);
            MoveGizmo gizmo = Engine.Instance.CreateMoveGizmo();
            gizmo.Rotation = Quaternion.Identity;

            // Looking down -Z, a ray through (1, 0, 0) crosses the arrow that runs along +X.
            Ray press = new Ray(new Vector3(1, 0, 10), Vector3.Forward);
            MoveGizmo.EAxisLoc axis;
            Assert.True(gizmo.IntersectRay(camera, ref press, out axis));
            // The arrow hit is reported as EAxisLoc.AxisY, and the drag below moves along X with
            // it.
            Assert.Equal(MoveGizmo.EAxisLoc.AxisY, axis);

            gizmo.AxisLoc = axis;
            // Press at x = 1, release at x = 3 with 0.5 of Y: the change is (2, 0.5, 0), and only
            // its 2 along the picked axis shows in the gizmo's location.
            Ray release = new Ray(new Vector3(3, 0.5f, 10), Vector3.Forward);
            Vector3 delta;
            gizmo.ComputeDeltaPos(camera, ref press, ref release, out delta);
            gizmo.MoveDeltaPos(delta);

            Assert.Equal(new Vector3(2, 0, 0), gizmo.Location);
            // Camera and gizmo belong to the engine singleton, so they are destroyed here rather
            // than left for the next test.
            Engine.Instance.DestroyGizmo(gizmo);
            Engine.Instance.DestroyCamera(camera);
        }

        [Fact]
        public void RotateGizmoLocksTheRingUnderTheRayAndTurnsBySnappedSteps()
        {
            Camera camera = Engine.Instance.CreateCamera(Camera.EProjection.Perspective, 4f / 3f, MathHelper.PiOver2, 10, 1, 1000);
            camera.Location = new Vector3(0, 0, 10);
            RotateGizmo gizmo = Engine.Instance.CreateRotateGizmo();
            gizmo.Rotation = Quaternion.Identity;
            // Snapping is on with a step of pi/4, about 0.785 rad.
            gizmo.MagnitudeGrid = new MagnitudeGrid();
            gizmo.MagnitudeGrid.Gap = MathHelper.Pi / 4;
            gizmo.MagnitudeGrid.Active = true;

            // The ray meets the gizmo's sphere on the ring that turns about +X.
            Ray ray = new Ray(new Vector3(0, 2, 10), Vector3.Forward);
            // RayLock both tests the ray and stores the locked ring in AxisLoc.
            Assert.True(gizmo.RayLock(camera, ref ray));
            Assert.Equal(RotateGizmo.EAxisLoc.AxisY, gizmo.AxisLoc);

            // Two drags of half a radian down the screen: the first stays under one step of the
            // grid, the second completes one step of pi/4.
            Matrix transform = Matrix.Identity;
            // BeginDrag must succeed before Drag; the transform is passed by reference to each
            // Drag.
            Assert.True(gizmo.BeginDrag(camera));
            gizmo.Drag(new Vector2(0, 0.5f), ref transform, camera);
            gizmo.Drag(new Vector2(0, 0.5f), ref transform, camera);
            gizmo.EndDrag();

            // A pi/4 turn about +X sends Up (0, 1, 0) to (0, cos 45°, sin 45°) = (0, 0.7071068,
            // 0.7071068); the tolerance is 1e-4, and the vector's text is the failure message.
            Vector3 up = Vector3.Transform(Vector3.Up, gizmo.Rotation);
            Assert.True(Vector3.Distance(new Vector3(0, 0.7071068f, 0.7071068f), up) < 1e-4f, up.ToString());
            Engine.Instance.DestroyGizmo(gizmo);
            Engine.Instance.DestroyCamera(camera);
        }
    }
}
