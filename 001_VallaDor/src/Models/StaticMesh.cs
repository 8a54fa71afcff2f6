/*
 * Holds a renderable static mesh made of parts, each with its own vertex declaration, vertex and
 * index buffers and material name, plus a list of collision shapes, and moves it between three
 * forms. ReadFromFile parses the binary .esm layout that WriteToFile produces into a plain
 * StaticMeshData, and CreateFromFile turns that data into GPU buffers; ReadData instead fills the
 * mesh from a content-pipeline reader. Both loading paths leave part material names in a backing
 * field, so Init must follow to push them through the MaterialName property. Rendering draws every
 * part as an indexed triangle list after combining the object matrix, whose translation is Offset,
 * with the caller's world matrix, and Bounds is recomputed lazily whenever Offset changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Core;

namespace VallaDor.Models
{
    /// <summary>
    /// This class represents an engine's rendereable static mesh.
    /// </summary>
    public class StaticMesh : Resource
    {
        /// <summary>
        /// File extension, without the dot, that GetResourceDataPath appends to editor data paths.
        /// </summary>
        public static string FileExtension
        {
            get { return "esm"; }
        }

        /// <summary>
        /// Cached result of the Bounds getter; it is only current while m_bBoundsDirty is false.
        /// </summary>
        private BoxSphereBounds m_Bounds = new BoxSphereBounds();

        /// <summary>
        /// Returns the StaticMesh bounding box.
        /// </summary>
        public BoxSphereBounds Bounds
        {
            // Recomputes only when the dirty flag is set (initially true, and again on every
            // Offset write), so repeated reads reuse the cached value.
            get
            {
                if(m_bBoundsDirty)
                {
                    //Compute the new bounds.
                    Quaternion rot;
                    Vector3 scale, translation;
                    // Splits the object matrix into scale, rotation and translation; only the
                    // rotation and translation are used below.
                    m_ObjectMatrix.Decompose(out scale, out rot, out translation);
                    // Origin is the centre of the model box shifted by the translation; e.g. Min
                    // (-1,0,-1), Max (1,2,1) and translation (5,0,0) give origin (5,1,0).
                    m_Bounds.Origin = (m_ModelBoundingBox.Min + m_ModelBoundingBox.Max) * 0.5f + translation;
                    m_Bounds.SphereRadius = m_ModelBoundingSphere.Radius;
                    // The two stored corners are rotated, and the per-axis max and min below
                    // reorder them, so the extent stays non-negative even when a rotation flips an
                    // axis.
                    Vector3 max = Vector3.Transform(m_ModelBoundingBox.Max, rot);
                    Vector3 min = Vector3.Transform(m_ModelBoundingBox.Min, rot);
                    Vector3 newMax = new Vector3(System.Math.Max(max.X, min.X), System.Math.Max(max.Y, min.Y), System.Math.Max(max.Z, min.Z));
                    Vector3 newMin = new Vector3(System.Math.Min(max.X, min.X), System.Math.Min(max.Y, min.Y), System.Math.Min(max.Z, min.Z));
                    // BoxExtent is the full size, max minus min, not half of it; with the example
                    // box and no rotation it is (2,2,2).
                    m_Bounds.BoxExtent = newMax - newMin;
                    m_bBoundsDirty = false;
                }
                return m_Bounds;
            }
        }

        /// <summary>
        /// List of mesh parts.
        /// </summary>
        private List<StaticMeshPart> m_ModelParts = new List<StaticMeshPart>();

        /// <summary>
        /// Offset of the static mesh (to center it for rotation).
        /// </summary>
        private Matrix m_ObjectMatrix = Matrix.Identity;

        /// <summary>
        /// Whether the bounds must be recomputed.
        /// </summary>
        private bool m_bBoundsDirty = true;

        /// <summary>
        /// Returns the bounding sphere corresponding to the whole per-part rendered geometry
        /// </summary>
        private BoundingSphere m_ModelBoundingSphere;
        
        /// <summary>
        /// Returns the bounding box corresponding to the whole per-part rendered geometry
        /// </summary>
        private BoundingBox m_ModelBoundingBox;

        /// <summary>
        /// Position offset of the mesh, kept as the translation of m_ObjectMatrix that every render
        /// method multiplies into the world matrix.
        /// </summary>
        public Vector3 Offset
        {
            get { return m_ObjectMatrix.Translation; }
            set
            {
                // Marks the bounds stale so the next Bounds read recomputes Origin with the new
                // translation.
                m_bBoundsDirty = true;
                m_ObjectMatrix.Translation = value;
            }
        }

        public Matrix ObjectMatrix
        {
            // Matrix is a struct, so callers get a copy and cannot change the mesh's transform
            // through it.
            get { return m_ObjectMatrix; }
        }

        /// <summary>
        /// Returns the tree of rendered parts for this StaticMesh. It can be browsed in full detail to obtain all the
        /// relevent geometrical information, as well as materials for the parts that are rendered.
        /// </summary>
        public List<StaticMeshPart> Parts
        {
            // Returns the live list, so callers that add or remove parts change what Render,
            // WriteToFile and Dispose see.
            get { return m_ModelParts; }
        }

        /// <summary>
        /// Collision shapes for collision detection.
        /// </summary>
        private List<VallaDor.Collision.CollisionShape> m_CollisionShapes = new List<VallaDor.Collision.CollisionShape>();

        public List<VallaDor.Collision.CollisionShape> CollisionShapes
        {
            // Also the live list; CreateFromFile replaces it wholesale with the list from the
            // loaded data.
            get { return m_CollisionShapes; }
        }

        /// <summary>
        /// Initialize the object.
        /// </summary>
        /// <returns></returns>
        public override bool Init(ResourceName resname)
        {
            // m_bInit is inherited; the parts are touched only when the base initialization
            // succeeds.
            m_bInit = base.Init(resname);
            if (m_bInit)
            {
                // Re-assigns each part's stored material name through the MaterialName property so
                // its setter runs; ReadData and CreateFromFile only fill the backing field.
                foreach (StaticMeshPart part in m_ModelParts)
                    part.MaterialName = part.m_MaterialName;
            }
            return m_bInit;
        }

        /// <summary>
        /// Release all resources used by this mesh.
        /// </summary>
        public override void Dispose()
        {
            // Disposes and removes the first part until none remain, so the list is empty before
            // the collision shapes are cleared and the base is disposed.
            while (m_ModelParts.Count > 0)
            {
                m_ModelParts[0].Dispose();
                m_ModelParts.Remove(m_ModelParts[0]);
            }
            m_CollisionShapes.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Parses an .esm file into StaticMeshData without touching the graphics device, so
        /// CreateFromFile can build buffers afterward. A short or malformed file surfaces as the
        /// reader's end-of-stream exception or an Enum.Parse failure.
        /// </summary>
        public static StaticMeshData ReadFromFile(string filename)
        {
            StaticMeshData Data = new StaticMeshData();
            // Reads the layout WriteToFile writes, in the same order.
            using (BinaryReader In = new BinaryReader(File.OpenRead(filename)))
            {
                // Skips the leading Int32 that WriteToFile writes as zero.
                In.ReadInt32();

                // Read general info.
                Data.Offset = new Vector3(In.ReadSingle(), In.ReadSingle(), In.ReadSingle());
                // The sphere centre is read before its radius, then box min and max, matching the
                // writer's order.
                Vector3 Center = new Vector3(In.ReadSingle(), In.ReadSingle(), In.ReadSingle());
                Data.BoundingSphere = new BoundingSphere(Center, In.ReadSingle());
                Vector3 Min = new Vector3(In.ReadSingle(), In.ReadSingle(), In.ReadSingle());
                Vector3 Max = new Vector3(In.ReadSingle(), In.ReadSingle(), In.ReadSingle());
                Data.BoundingBox = new BoundingBox(Min, Max);

                // Read model parts info.
                int PartsCount = In.ReadInt32();
                // Each part's header, vertex elements, vertex channels and indices are read in
                // sequence; a count of zero yields data with no parts.
                for (int p = 0; p < PartsCount; ++p)
                {
                    StaticMeshPartData Part = new StaticMeshPartData();
                    Part.Name = In.ReadString();
                    Part.TriangleCount = In.ReadInt32();
                    Part.VertexCount = In.ReadInt32();
                    Part.VertexStride = In.ReadInt32();
                    Part.MaterialName = In.ReadString();

                    // Count of vertex elements; it also sets how many vertex channels follow.
                    int Streams = In.ReadInt32();
                    for (int i = 0; i < Streams; ++i)
                    {
                        short Stream = In.ReadInt16();
                        short Offset = In.ReadInt16();
                        // Format, method and usage were written as enum names, so Enum.Parse maps
                        // them back and throws on a name the enum lacks.
                        VertexElementFormat Format = (VertexElementFormat)Enum.Parse(typeof(VertexElementFormat), In.ReadString());
                        VertexElementMethod Method = (VertexElementMethod)Enum.Parse(typeof(VertexElementMethod), In.ReadString());
                        VertexElementUsage Usage = (VertexElementUsage)Enum.Parse(typeof(VertexElementUsage), In.ReadString());
                        // UsageIndex is the last field of each element, read as a single byte.
                        Part.VertexElements.Add(new VertexElement(Stream, Offset, Format, Method, Usage, In.ReadByte()));
                    }

                    // Vertex data: the positions first, then one channel per further element,
                    // named after its usage.
                    List<Vector3> Positions = new List<Vector3>();
                    // The first channel is VertexCount positions of three floats each, with no
                    // name before it.
                    for (int i = 0; i < Part.VertexCount; ++i)
                        Positions.Add(new Vector3(In.ReadSingle(), In.ReadSingle(), In.ReadSingle()));
                    Part.Channels["Position"] = Positions;
                    // Starts at 1 because element 0 is taken as the position channel already read;
                    // each later channel is prefixed by its usage name, such as "Normal" or
                    // "TextureCoordinate", which becomes its dictionary key.
                    for (int i = 1; i < Streams; ++i)
                    {
                        string Usage = In.ReadString();
                        // Element i's format picks the reader: Vector3 reads three floats per
                        // vertex, any other format reads two, mirroring the writer, which emits
                        // only Vector3 or Vector2 channels.
                        if (Part.VertexElements[i].VertexElementFormat == VertexElementFormat.Vector3)
                        {
                            List<Vector3> Channel = new List<Vector3>();
                            for (int j = 0; j < Part.VertexCount; ++j)
                                Channel.Add(new Vector3(In.ReadSingle(), In.ReadSingle(), In.ReadSingle()));
                            Part.Channels[Usage] = Channel;
                        }
                        else
                        {
                            List<Vector2> Channel = new List<Vector2>();
                            for (int j = 0; j < Part.VertexCount; ++j)
                                Channel.Add(new Vector2(In.ReadSingle(), In.ReadSingle()));
                            Part.Channels[Usage] = Channel;
                        }
                    }

                    // Index data.
                    Part.IndexSize = In.ReadInt32();
                    // The size marker is 16 or 32; any value other than 16 is read as 32-bit
                    // indices.
                    if (Part.IndexSize == 16)
                    {
                        List<Int16> Inds = new List<Int16>();
                        // Three indices per triangle, e.g. 100 triangles give 300 Int16 values,
                        // 600 bytes.
                        for (int i = 0; i < Part.TriangleCount * 3; ++i)
                            Inds.Add(In.ReadInt16());
                        Part.Channels["Indices"] = Inds;
                    }
                    else
                    {
                        List<Int32> Inds = new List<Int32>();
                        for (int i = 0; i < Part.TriangleCount * 3; ++i)
                            Inds.Add(In.ReadInt32());
                        Part.Channels["Indices"] = Inds;
                    }
                    Data.AddPart(Part);
                }

                // Read colliders.
                ReadCollisionShapes(In, Data.CollisionShapes);
            }
            return Data;
        }

        /// <summary>
        /// Serializes this Static Mesh to a file stream.
        /// </summary>
        /// <param name="filename">File to save the static mesh.</param>
        public void WriteToFile(string filename)
        {
            // File.Create overwrites an existing file of the same name.
            BinaryWriter Out = new BinaryWriter(File.Create(filename));
            Int32 FileSize = 0;
            // A zero Int32 fills the leading size field that both ReadFromFile and ReadData read
            // and discard.
            Out.Write(FileSize);

            // Write general info.
            Vector3 PositionOffset = Offset;
            // Offset is written first, then sphere centre and radius, then box min and max; both
            // readers depend on this exact order.
            Out.Write(PositionOffset.X);
            Out.Write(PositionOffset.Y);
            Out.Write(PositionOffset.Z);
            Out.Write(m_ModelBoundingSphere.Center.X);
            Out.Write(m_ModelBoundingSphere.Center.Y);
            Out.Write(m_ModelBoundingSphere.Center.Z);
            Out.Write(m_ModelBoundingSphere.Radius);

            Out.Write(m_ModelBoundingBox.Min.X);
            Out.Write(m_ModelBoundingBox.Min.Y);
            Out.Write(m_ModelBoundingBox.Min.Z);
            Out.Write(m_ModelBoundingBox.Max.X);
            Out.Write(m_ModelBoundingBox.Max.Y);
            Out.Write(m_ModelBoundingBox.Max.Z);

            // Write model parts info.
            Out.Write(m_ModelParts.Count);
            // Writes each part's header, element table, vertex channels and index data in the
            // order ReadFromFile expects.
            foreach (StaticMeshPart part in m_ModelParts)
            {
                // General data.
                Out.Write(part.Name);
                Out.Write(part.m_TriangleCount);
                Out.Write(part.m_VertexCount);
                Out.Write(part.m_VertexStride);
                // Stores the material's full name string, which the loaders wrap back into a
                // ResourceName.
                Out.Write(part.MaterialName.FullName);

                // Number of vertex elements; each element becomes one data channel below.
                int Streams = part.m_VertexDeclaration.GetVertexElements().GetLength(0);
                Out.Write(Streams);
                VertexElement[] Elements = part.m_VertexDeclaration.GetVertexElements();
                for (int i = 0; i < Streams; ++i)
                {
                    // Stream and Offset are shorts, matching ReadInt16 on load, while the three
                    // enums are stored by name.
                    Out.Write(Elements[i].Stream);
                    Out.Write(Elements[i].Offset);
                    Out.Write(Elements[i].VertexElementFormat.ToString());
                    Out.Write(Elements[i].VertexElementMethod.ToString());
                    Out.Write(Elements[i].VertexElementUsage.ToString());
                    Out.Write(Elements[i].UsageIndex);
                }

                // Vertex data.
                Vector3[] V = new Vector3[part.m_VertexCount];
                // Positions are fetched from byte offset 0 with the vertex stride, so element 0
                // must be a Vector3 position at offset 0 for the layout to hold.
                part.m_VertexBuffer.GetData<Vector3>(0, V, 0, part.m_VertexCount, part.m_VertexStride);
                for (int i = 0; i < V.Length; ++i)
                {
                    Vector3 Pos = V[i];
                    Out.Write(Pos.X);
                    Out.Write(Pos.Y);
                    Out.Write(Pos.Z);
                }
                // Each remaining element is pulled out of the interleaved buffer by starting at
                // its byte offset and stepping by the stride; e.g. with stride 32, a normal at
                // offset 12 is read from bytes 12, 44, 76 and so on.
                for (int i = 1; i < Streams; ++i)
                {
                    // The usage name written here becomes the channel key in ReadFromFile and is
                    // the name CreateFromFile looks up.
                    Out.Write(Elements[i].VertexElementUsage.ToString());
                    if (Elements[i].VertexElementFormat == VertexElementFormat.Vector3) // Vector3
                    {
                        Vector3[] V2 = new Vector3[part.m_VertexCount];
                        part.m_VertexBuffer.GetData<Vector3>((int)Elements[i].Offset, V2, 0, part.m_VertexCount, part.m_VertexStride);
                        for (int j = 0; j < V2.Length; ++j)
                        {
                            Vector3 Pos = V2[j];
                            Out.Write(Pos.X);
                            Out.Write(Pos.Y);
                            Out.Write(Pos.Z);
                        }
                    }
                    else if (Elements[i].VertexElementFormat == VertexElementFormat.Vector2) // Vector2
                    {
                        Vector2[] V2 = new Vector2[part.m_VertexCount];
                        part.m_VertexBuffer.GetData<Vector2>((int)Elements[i].Offset, V2, 0, part.m_VertexCount, part.m_VertexStride);
                        for (int j = 0; j < V2.Length; ++j)
                        {
                            Vector2 Pos = V2[j];
                            Out.Write(Pos.X);
                            Out.Write(Pos.Y);
                        }
                    }
                    else
                        throw new ApplicationException("Unsupported vertex element format: " + Elements[i].VertexElementFormat.ToString());
                }
                
                // Index buffer declaration.
                if (part.m_IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits)
                {
                    // Marker 16 tells ReadFromFile to read Int16 indices.
                    Out.Write(16);
                    // Sized to three indices per triangle so GetData copies exactly that many.
                    Int16[] Inds = new Int16[part.m_TriangleCount * 3];
                    part.m_IndexBuffer.GetData<Int16>(Inds);
                    for (int i = 0; i < Inds.Length; ++i)
                        Out.Write(Inds[i]);
                }
                else
                {
                    // Marker 32 tells ReadFromFile to read Int32 indices.
                    Out.Write(32);
                    Int32[] Inds = new Int32[part.m_TriangleCount * 3];
                    part.m_IndexBuffer.GetData<Int32>(Inds);
                    for (int i = 0; i < Inds.Length; ++i)
                        Out.Write(Inds[i]);
                }
            }

            // Write colliders.
            Int32 CollidersCount = m_CollisionShapes.Count;
            // The collider count precedes the shapes, as ReadCollisionShapes expects.
            Out.Write(CollidersCount);
            foreach (VallaDor.Collision.CollisionShape Shape in m_CollisionShapes)
            {
                // The assembly-qualified name lets Type.GetType resolve the class, together with
                // its assembly, when reading back.
                Out.Write(Shape.GetType().AssemblyQualifiedName); // Type of collision shape.

                // Writable properties are counted first because their count must be written before
                // the entries themselves.
                int ValidProperties = 0;
                System.Reflection.PropertyInfo[] Props = Shape.GetType().GetProperties();
                for (int i = 0; i < Props.Length; ++i)
                {
                    if (Props[i].CanWrite)
                        ++ValidProperties;
                }

                Out.Write(ValidProperties);
                for (int i = 0; i < Props.Length; ++i)
                {
                    System.Reflection.PropertyInfo Prop = Props[i];
                    // Only writable public properties are saved, since only those can be assigned
                    // back on load.
                    if (Prop.CanWrite)
                    {
                        object val = Prop.GetValue(Shape, null);
                        Out.Write(Prop.Name);
                        Out.Write(Prop.PropertyType.AssemblyQualifiedName);
                        // Values are stored as their ToString text; a null value is written as an
                        // empty string, which the reader hands to AssignObjectProperty as is.
                        if (val != null)
                            Out.Write(val.ToString());
                        else
                            Out.Write(""); // It is valid to be null.
                    }
                }
            }

            // Closing flushes the writer and closes the underlying file stream.
            Out.Close();
        }


        public void WriteToXmlFile(string filename)
        {
        }

        /// <summary>
        /// Reads the file's data.
        /// </summary>
        /// <param name="input">The content reader.</param>
        internal void ReadData(ContentReader input)
        {
            // Leading size field, read and not used.
            Int32 FileSize = input.ReadInt32();

            // Read general info.
            Offset = input.ReadVector3();
            // Setting Offset above also marked the bounds dirty, so Bounds picks up the sphere and
            // box read here on its next access.
            Vector3 Center = input.ReadVector3();
            // The radius is read with ReadObject<float>, not as a plain float, so the content
            // stream must hold it in that object form.
            float Radius = input.ReadObject<float>();
            m_ModelBoundingSphere = new BoundingSphere(Center, Radius);

            Vector3 Min = input.ReadVector3();
            Vector3 Max = input.ReadVector3();
            m_ModelBoundingBox = new BoundingBox(Min, Max);

            // Read model parts info.
            int ModelPartsCount = input.ReadInt32();
            for (int i = 0; i < ModelPartsCount; ++i)
            {
                // Each part keeps a back reference to this mesh.
                StaticMeshPart Part = new StaticMeshPart(this);
                Part.m_Name = input.ReadString();
                Part.m_TriangleCount = input.ReadInt32();
                Part.m_VertexCount = input.ReadInt32();
                Part.m_VertexStride = input.ReadInt32();
                string PartMatName = input.ReadString();
                // Only the name is stored here; Init later pushes it through MaterialName.
                Part.m_MaterialName = new ResourceName(PartMatName);
                // Declaration, vertex buffer and index buffer arrive as typed content objects
                // rather than the per-channel layout of the .esm file.
                Part.m_VertexDeclaration = input.ReadObject<VertexDeclaration>();
                Part.m_VertexBuffer = input.ReadObject<VertexBuffer>();
                Part.m_IndexBuffer = input.ReadObject<IndexBuffer>();
                m_ModelParts.Add(Part);
            }

            // Read collision shapes.
            ReadCollisionShapes(input, m_CollisionShapes);
        }

        /// <summary>
        /// Reads a count of collision shapes, then each shape's type name and its properties
        /// (name, type name, value text), and adds the shapes to the list.
        /// </summary>
        internal static void ReadCollisionShapes(BinaryReader input, List<VallaDor.Collision.CollisionShape> shapes)
        {
            // Takes a BinaryReader, so it serves both ReadFromFile and ReadData, whose
            // ContentReader derives from BinaryReader.
            int CollisionShapesCount = input.ReadInt32();
            for (int i = 0; i < CollisionShapesCount; ++i)
            {
                string typeName = input.ReadString();
                // Type.GetType returns null when the class cannot be found, which is turned into
                // an exception naming the type.
                Type type = Type.GetType(typeName);
                if (type == null)
                    throw new System.ApplicationException("Collision shape class: " + typeName + " not found.");
                // Activator needs a public parameterless constructor on the shape class.
                VallaDor.Collision.CollisionShape Shape = (VallaDor.Collision.CollisionShape)Activator.CreateInstance(type);

                int PropertiesCount = input.ReadInt32();
                for (int j = 0; j < PropertiesCount; ++j)
                {
                    string propName = input.ReadString();
                    string propTypeName = input.ReadString();
                    string valStr = input.ReadString();

                    // Each property arrives as name, type name and value text, in the order the
                    // writer used.
                    VallaDor.Core.Serialization.AssignObjectProperty(Shape, propName, propTypeName, valStr);
                }
                // Shapes are appended, so entries already in the list are kept.
                shapes.Add(Shape);
            }
        }

        /// <summary>
        /// Render function.
        /// </summary>
        /// <param name="worldMatrix"></param>
        internal void Render(Matrix worldMatrix)
        {
            // A mesh with no parts draws nothing and leaves the world matrix untouched.
            if (m_ModelParts.Count == 0) return;

            // Object matrix first, then the caller's world matrix, so Offset is applied in model
            // space before the world transform.
            Engine.Instance.WorldMatrix = m_ObjectMatrix * worldMatrix;
            GraphicsDevice device = Engine.Instance.Device;
            
            // Draw the model, using an appropriate effect from each mesh part.
            foreach (StaticMeshPart part in m_ModelParts)
            {
                // Parts without a resolved material fall back to the resource manager's default
                // material.
                Materials.BaseMaterial material = (part.m_Material != null ? part.m_Material : Engine.Instance.ResourceMgr.DefaultMaterial);
                // Parameters are set before Effect.Begin so the passes use this part's material
                // values.
                material.Shader.SetParameters(material);

                device.VertexDeclaration = part.m_VertexDeclaration;
                // All vertex data comes from stream 0 with the part's stride.
                device.Vertices[0].SetSource(part.m_VertexBuffer, 0, part.m_VertexStride);
                device.Indices = part.m_IndexBuffer;
                material.Shader.Effect.Begin();
                foreach (EffectPass pass in material.Shader.Effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    // Draws once per pass of the current technique; start index 0 and
                    // TriangleCount primitives cover all TriangleCount*3 indices.
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.m_VertexCount, 0, part.m_TriangleCount);
                    pass.End();
                }
                material.Shader.Effect.End();
            }
        }

        /// <summary>
        /// Draws every part with the one pick-buffer shader, ignoring part materials; the id
        /// reaches the shader through SetId.
        /// </summary>
        internal void RenderToPickBuffer(int id, Matrix worldMatrix)
        {
            if (m_ModelParts.Count == 0) return;
            Engine.Instance.WorldMatrix = m_ObjectMatrix * worldMatrix;
            GraphicsDevice device = Engine.Instance.Device;
            VallaDor.Shaders.ShaderFillPickBuffer Shader = VallaDor.Engine.Instance.ResourceMgr.PickBufferFillShader;
            // The id is set before SetParameters(null) and Begin, since this shader gets no
            // material.
            Shader.SetId(id);
            Shader.SetParameters(null);

            // Only the technique seems important. No custom shaders allowed at this stage.
            Shader.Effect.Begin();
            // A single pass begins around the whole part loop, unlike Render, which begins the
            // effect once per part.
            Shader.Effect.Techniques[0].Passes[0].Begin();
            foreach (StaticMeshPart part in m_ModelParts)
            {
                device.VertexDeclaration = part.m_VertexDeclaration;
                device.Vertices[0].SetSource(part.m_VertexBuffer, 0, part.m_VertexStride);
                device.Indices = part.m_IndexBuffer;
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.m_VertexCount, 0, part.m_TriangleCount);
            }
            Shader.Effect.Techniques[0].Passes[0].End();
            Shader.Effect.End();
        }

        /// <summary>
        /// materialParams is keyed by each part's 0-based position in Parts; e.g. key 1 overrides
        /// only the second part.
        /// </summary>
        internal void RenderDeferred(Matrix worldMatrix, 
            Vector3 highLight, 
            Dictionary<int, List<Materials.MaterialParameter>> materialParams)
        {
            if (m_ModelParts.Count == 0) return;
            Engine.Instance.WorldMatrix = m_ObjectMatrix * worldMatrix;
            GraphicsDevice device = Engine.Instance.Device;

            // Render each mesh part separately.
            int nMesh = 0;
            foreach (StaticMeshPart part in m_ModelParts)
            {
                Materials.BaseMaterial material = (part.m_Material != null ? part.m_Material : Engine.Instance.ResourceMgr.DefaultMaterial);

                // set material parameters if they correspond to the right mesh part.
                List<Materials.MaterialParameter> matParams = null;
                // TryGetValue sets matParams to null when the index has no entry, which also skips
                // the restore step below.
                if (materialParams.TryGetValue(nMesh, out matParams))
                {
                    // Overrides are written into the material before SetParameters so they reach
                    // the shader.
                    foreach (Materials.MaterialParameter param in matParams)
                        param.UpdateMaterial(material);
                }
                material.Shader.SetParameters(material, highLight);

                material.Shader.Effect.Begin();
                // Uses technique 0, pass 0 only, not the current technique as Render does.
                material.Shader.Effect.Techniques[0].Passes[0].Begin();

                device.VertexDeclaration = part.m_VertexDeclaration;
                device.Vertices[0].SetSource(part.m_VertexBuffer, 0, part.m_VertexStride);
                device.Indices = part.m_IndexBuffer;
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, part.m_VertexCount, 0, part.m_TriangleCount);

                material.Shader.Effect.Techniques[0].Passes[0].End();
                material.Shader.Effect.End();

                // restore material parameters.
                if(matParams != null)
                {
                    // Restores after drawing because one material object can be shared by several
                    // parts, as ApplyMaterial shows.
                    foreach (Materials.MaterialParameter param in matParams)
                        param.RestoreMaterial(material);
                }
                
                // The index advances for every part, including those without overrides, to stay in
                // step with the dictionary keys.
                nMesh++;
            }
        }

        /// <summary>
        /// Parts already using this material are skipped and not released; every other part
        /// releases its old material through the resource manager before taking the new one and its
        /// resource name.
        /// </summary>
        public void ApplyMaterial(Materials.BaseMaterial material)
        {
            foreach (StaticMeshPart part in m_ModelParts)
            {
                if (part.m_Material != material)
                {
                    Engine.Instance.ResourceMgr.ReleaseMaterial(part.m_Material);
                    part.m_Material = material;
                    part.m_MaterialName = material.ResourceName;
                }
            }
        }

        /// <summary>
        /// Allows the game to construct a StaticMesh object from an XNB file. This does
        /// essentially the same as loading by using the ContentManager.
        /// </summary>
        /// <param name="filename">File name to load. Full path if not in a registered content directory, path from the content root otherwise.</param>
        /// <returns></returns>
        public static StaticMesh CreateFromFile(string filename)
        {
            // Buffers are created on Engine.Instance.Device, so the device must exist before this
            // is called.
            GraphicsDevice device = Engine.Instance.Device;

            // The file is parsed completely before any buffer is created.
            StaticMeshData Data = ReadFromFile(filename);

            StaticMesh NewMesh = new StaticMesh();
            // The Offset setter marks the bounds dirty, so the loaded box and sphere are used on
            // the next Bounds read.
            NewMesh.Offset = Data.Offset;
            NewMesh.m_ModelBoundingSphere = Data.BoundingSphere;
            NewMesh.m_ModelBoundingBox = Data.BoundingBox;

            // Populates the static mesh from the data given in argument.
            foreach(StaticMeshPartData PartData in Data.PartsData)
            {
                StaticMeshPart NewPart = new StaticMeshPart(NewMesh);
                NewPart.m_Name = PartData.Name;
                NewPart.m_TriangleCount = PartData.TriangleCount;
                NewPart.m_VertexCount = PartData.VertexCount;
                NewPart.m_VertexStride = PartData.VertexStride;
                NewPart.m_MaterialName = new ResourceName(PartData.MaterialName);
                NewPart.m_VertexDeclaration = new VertexDeclaration(device, PartData.VertexElements.ToArray());

                // Load all data channels.
                NewPart.m_VertexBuffer = new VertexBuffer(device, NewPart.m_VertexCount * NewPart.m_VertexStride, BufferUsage.None);
                // The buffer was sized VertexCount*VertexStride bytes, e.g. 4 vertices at stride
                // 32 give 128 bytes; each element's channel is written at its byte offset with
                // that stride, interleaving the channels.
                foreach(VertexElement Element in PartData.VertexElements)
                {
                    // The channel is chosen by the element's usage and looked up by that usage's
                    // enum name, the same text WriteToFile wrote; only Position, Normal,
                    // TextureCoordinate and Tangent are handled, and any other usage throws.
                    if(Element.VertexElementUsage == VertexElementUsage.Position)
                    {
                        object Channel = null;
                        if (PartData.Channels.TryGetValue("Position", out Channel))
                        {
                            List<Vector3> Data_Position = (List<Vector3>)Channel;
                            NewPart.m_VertexBuffer.SetData<Vector3>((int)Element.Offset, Data_Position.ToArray(),
                                0, NewPart.m_VertexCount, NewPart.m_VertexStride);
                        }
                        else
                            throw new System.ApplicationException("Channel not found: " + Element.VertexElementUsage.ToString());
                    }
                    else if (Element.VertexElementUsage == VertexElementUsage.Normal)
                    {
                        object Channel = null;
                        if (PartData.Channels.TryGetValue("Normal", out Channel))
                        {
                            List<Vector3> Data_Normal = (List<Vector3>)Channel;
                            NewPart.m_VertexBuffer.SetData<Vector3>((int)Element.Offset, Data_Normal.ToArray(),
                                0, NewPart.m_VertexCount, NewPart.m_VertexStride);
                        }
                        else
                            throw new System.ApplicationException("Channel not found: " + Element.VertexElementUsage.ToString());
                    }
                    else if (Element.VertexElementUsage == VertexElementUsage.TextureCoordinate)
                    {
                        object Channel = null;
                        if (PartData.Channels.TryGetValue("TextureCoordinate", out Channel))
                        {
                            List<Vector2> Data_Texture = (List<Vector2>)Channel;
                            NewPart.m_VertexBuffer.SetData<Vector2>((int)Element.Offset, Data_Texture.ToArray(),
                                0, NewPart.m_VertexCount, NewPart.m_VertexStride);
                        }
                        else
                            throw new System.ApplicationException("Channel not found: " + Element.VertexElementUsage.ToString());
                    }
                    else if (Element.VertexElementUsage == VertexElementUsage.Tangent)
                    {
                        object Channel = null;
                        if (PartData.Channels.TryGetValue("Tangent", out Channel))
                        {
                            List<Vector3> Data_Tangent = (List<Vector3>)Channel;
                            NewPart.m_VertexBuffer.SetData<Vector3>((int)Element.Offset, Data_Tangent.ToArray(),
                                0, NewPart.m_VertexCount, NewPart.m_VertexStride);
                        }
                        else
                            throw new System.ApplicationException("Channel not found: " + Element.VertexElementUsage.ToString());
                    }
                    else
                        throw new System.ApplicationException("Unsupported channel: " + Element.VertexElementUsage.ToString());
                }

                // Load index buffer.
                NewPart.m_IndexBuffer = new IndexBuffer(device, PartData.IndexSize == 16 ? typeof(Int16) : typeof(Int32),
                    NewPart.m_TriangleCount * 3, BufferUsage.None);
                // The index type follows the stored marker: 16 gives Int16 indices, anything else
                // Int32, the same rule ReadFromFile uses.
                if (PartData.IndexSize == 16)
                {
                    object Channel = null;
                    if (PartData.Channels.TryGetValue("Indices", out Channel))
                    {
                        List<Int16> Inds = (List<Int16>)Channel;
                        NewPart.m_IndexBuffer.SetData<Int16>(Inds.ToArray());
                    }
                    else
                        throw new System.ApplicationException("Channel not found: Indices (16)");
                }
                else
                {
                    object Channel = null;
                    if (PartData.Channels.TryGetValue("Indices", out Channel))
                    {
                        List<Int32> Inds = (List<Int32>)Channel;
                        NewPart.m_IndexBuffer.SetData<Int32>(Inds.ToArray());
                    }
                    else
                        throw new System.ApplicationException("Channel not found: Indices (32)");
                }

                // Add the new part.
                NewMesh.m_ModelParts.Add(NewPart);
            }

            // Takes over the list that ReadCollisionShapes filled instead of copying it.
            NewMesh.m_CollisionShapes = Data.CollisionShapes;

            // Init is not called here; CreateStaticMesh calls it afterward.
            return NewMesh;
        }

        /// <summary>
        /// Creates a static mesh object indiferently from an editor
        /// or in game context.
        /// </summary>
        public static StaticMesh CreateStaticMesh(ResourceName resname)
        {
            // Editor builds read the raw .esm file from the data directory, other builds load the
            // compiled asset through the engine; either way null is returned unless a mesh loads
            // and its Init succeeds.
            StaticMesh staticMesh = null;
            if (Engine.Instance.IsEditor)
                staticMesh = StaticMesh.CreateFromFile(GetResourceDataPath(resname));
            else
                staticMesh = Engine.Instance.LoadAsset<StaticMesh>(resname.LoadPath);

            if (staticMesh != null && staticMesh.Init(resname)) return staticMesh;
            return null;
        }

        public static string GetResourceDataPath(ResourceName resname)
        {
            // Joins data directory, separator, load path and extension; e.g. load path Meshes/Rock
            // ends in Meshes/Rock.esm under the data directory.
            return VallaDor.Core.Directories.DataDirectory + Path.DirectorySeparatorChar + resname.LoadPath + "." + FileExtension;
        }
    }
}
