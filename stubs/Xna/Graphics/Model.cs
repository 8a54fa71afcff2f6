// Stand-in for XNA Framework 3.1: Model, ModelMesh, ModelMeshPart and their collections.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// A model as its meshes: each mesh has one vertex and one index buffer that its parts draw
	/// ranges of.
	/// </summary>
	public sealed class Model
	{
		private ModelMeshCollection m_Meshes;

		/// <summary>
		/// Only meshes are kept here. XNA's Model also has Bones, Root, Tag and a Draw method, and
		/// XNA's ModelMesh also has a Name, a BoundingSphere, Effects and its own Draw.
		/// </summary>
		internal Model(IList<ModelMesh> meshes)
		{
			m_Meshes = new ModelMeshCollection(meshes);
		}

		public ModelMeshCollection Meshes { get { return m_Meshes; } }
	}

	public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
	{
		internal ModelMeshCollection(IList<ModelMesh> meshes)
			: base(meshes)
		{
		}
	}

	public sealed class ModelMesh
	{
		private VertexBuffer m_VertexBuffer;
		private IndexBuffer m_IndexBuffer;
		private ModelMeshPartCollection m_MeshParts;

		internal ModelMesh(VertexBuffer vertexBuffer, IndexBuffer indexBuffer, IList<ModelMeshPart> meshParts)
		{
			m_VertexBuffer = vertexBuffer;
			m_IndexBuffer = indexBuffer;
			m_MeshParts = new ModelMeshPartCollection(meshParts);
		}

		public VertexBuffer VertexBuffer { get { return m_VertexBuffer; } }
		public IndexBuffer IndexBuffer { get { return m_IndexBuffer; } }
		public ModelMeshPartCollection MeshParts { get { return m_MeshParts; } }
	}

	public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
	{
		internal ModelMeshPartCollection(IList<ModelMeshPart> meshParts)
			: base(meshParts)
		{
		}
	}

	/// <summary>
	/// Parts here have no Effect or Tag, unlike XNA's ModelMeshPart.
	/// </summary>
	public sealed class ModelMeshPart
	{
		private int m_StreamOffset;
		private int m_VertexStride;
		private int m_BaseVertex;
		private int m_NumVertices;
		private int m_StartIndex;
		private int m_PrimitiveCount;
		private VertexDeclaration m_VertexDeclaration;

		internal ModelMeshPart(int streamOffset, int vertexStride, int baseVertex, int numVertices, int startIndex, int primitiveCount, VertexDeclaration vertexDeclaration)
		{
			m_StreamOffset = streamOffset;
			m_VertexStride = vertexStride;
			m_BaseVertex = baseVertex;
			m_NumVertices = numVertices;
			m_StartIndex = startIndex;
			m_PrimitiveCount = primitiveCount;
			m_VertexDeclaration = vertexDeclaration;
		}

		public int StreamOffset { get { return m_StreamOffset; } }
		public int VertexStride { get { return m_VertexStride; } }
		public int BaseVertex { get { return m_BaseVertex; } }
		public int NumVertices { get { return m_NumVertices; } }
		public int StartIndex { get { return m_StartIndex; } }
		public int PrimitiveCount { get { return m_PrimitiveCount; } }
		public VertexDeclaration VertexDeclaration { get { return m_VertexDeclaration; } }
	}
}
