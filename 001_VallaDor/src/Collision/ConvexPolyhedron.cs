/*
 * Models a convex polyhedron as local vertices plus faces and unique edges, keeps a transformed
 * copy of the vertices and face normals, and tests pairs of polyhedra for overlap with the
 * separating axis method. The Transform setter and AddVertex only mark the cached data stale, and
 * UpdateVertices rebuilds it before transformed vertices, edges or normals are read.
 * TestIntersection checks static overlap or, given velocities, the time window of contact up to
 * tmax. FindIntersection does the same while recording which vertex, edge or face touches first,
 * so it can return a contact normal taken from c1. Faces must be added after their vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace VallaDor.Collision
{
    public class ConvexPolyhedron
    {
        /// <summary>
        /// Vertices in local space, in the order AddVertex received them. Faces and edges store
        /// indices into this list.
        /// </summary>
        private List<Vector3> m_Vertices = new List<Vector3>();
        /// <summary>
        /// Always the same length as m_Vertices. It holds each vertex after m_Transform, but is
        /// current only after UpdateVertices has run.
        /// </summary>
        private List<Vector3> m_TransformedVertices = new List<Vector3>();
        private Matrix m_Transform = Matrix.Identity;
        /// <summary>
        /// Dirty flag. It is set when the transform or the vertex list changes and cleared by
        /// UpdateVertices.
        /// </summary>
        private bool m_bUpdateVertices = false;
        private List<TFace> m_Faces = new List<TFace>();
        /// <summary>
        /// Each undirected edge is stored once. The first face that adds it decides its direction.
        /// </summary>
        private List<TEdge> m_Edges = new List<TEdge>();

        private struct TEdge
        {
            public int v0;
            public int v1;
        };

        /// <summary>
        /// Vertex indices in order around the face. The normal is in local space after AddFace and
        /// in transformed space after UpdateVertices.
        /// </summary>
        private struct TFace
        {
            public List<int> vertices;
            public Vector3 normal;
        };

        /// <summary>
        /// Setting the transform does no work at once. Vertices and normals are rebuilt on the next
        /// read.
        /// </summary>
        public Matrix Transform { get { return m_Transform; } set { m_Transform = value; m_bUpdateVertices = true; } }
        public int VertexCount { get { return m_Vertices.Count; } }
        public int FaceCount { get { return m_Faces.Count; } }
        public int EdgeCount { get { return m_Edges.Count; } }

        public ConvexPolyhedron()
        {
            Reset();
        }

        public void Reset()
        {
            m_Vertices.Clear();
            m_TransformedVertices.Clear();
            m_Transform = Matrix.Identity;
            m_bUpdateVertices = false;
            m_Faces.Clear();
            m_Edges.Clear();
        }

        public Vector3 GetVertex(int vertexIndex)
        {
            // Indices follow AddVertex order, and the returned point includes the current
            // transform.
            UpdateVertices();
            return m_TransformedVertices[vertexIndex];
        }

        /// <summary>
        /// Adds the normals of every face that uses the vertex, then normalises the sum. Dividing
        /// by the count first does not change the direction. A vertex that is on no face gives a
        /// zero vector. Example: a corner on faces with normals (1,0,0), (0,1,0) and (0,0,1) gives
        /// about (0.577,0.577,0.577).
        /// </summary>
        public Vector3 GetVertexNormal(int vertexIndex)
        {
            int faceCount = 0;
            Vector3 faceNormal = Vector3.Zero;
            UpdateVertices();
            foreach (TFace face in m_Faces)
            {
                if (face.vertices.Contains(vertexIndex))
                {
                    faceCount++;
                    faceNormal += face.normal;
                }
            }
            if (faceCount > 0)
            {
                faceNormal /= (float)faceCount;
                faceNormal.Normalize();
            }

            return faceNormal;
        }

        /// <summary>
        /// Calls UpdateVertices first, so the normal follows the current transform.
        /// </summary>
        public Vector3 GetFaceNormal(int faceIndex)
        {
            UpdateVertices();
            return m_Faces[faceIndex].normal;
        }

        /// <summary>
        /// Works on indices only, so no transform update is needed.
        /// </summary>
        public int GetFaceVertexIndex(int faceIndex, int vertexIndex)
        {
            return m_Faces[faceIndex].vertices[vertexIndex];
        }

        /// <summary>
        /// Returns the first face that contains all three vertices in any order, or -1 if no face
        /// does.
        /// </summary>
        public int GetFaceIndexFromVertices(int v0, int v1, int v2)
        {
            int faceIndex = 0;
            foreach (TFace face in m_Faces)
            {
                if (face.vertices.Contains(v0) && face.vertices.Contains(v1) && face.vertices.Contains(v2))
                {
                    return faceIndex;
                }
                faceIndex++;
            }

            return -1;
        }

        /// <summary>
        /// Appends to faces without clearing it, so callers must pass an empty list to get only
        /// this vertex's faces.
        /// </summary>
        public void GetFacesWithVertex(int v, ref List<int> faces)
        {
            int faceIndex = 0;
            foreach (TFace face in m_Faces)
            {
                if (face.vertices.Contains(v))
                {
                    faces.Add(faceIndex);
                }
                faceIndex++;
            }
        }

        /// <summary>
        /// Points from the edge's v0 to its v1 in transformed space, so its sign depends on the
        /// stored order. The separating axis tests use it only inside cross products. A flipped
        /// axis flips both intervals and the speed, which leaves separation and contact times
        /// unchanged.
        /// </summary>
        public Vector3 GetEdge(int edgeIndex)
        {
            UpdateVertices();
            TEdge edge = m_Edges[edgeIndex];
            return m_TransformedVertices[edge.v1] - m_TransformedVertices[edge.v0];
        }

        /// <summary>
        /// Matches the edge in either direction and returns its index in m_Edges, or -1 if there is
        /// none.
        /// </summary>
        public int FindEdge(int v0, int v1)
        {
            int edgeIndex = 0;
            foreach (TEdge edge in m_Edges)
            {
                if ((edge.v0 == v0 && edge.v1 == v1) || (edge.v0 == v1 && edge.v1 == v0))
                {
                    return edgeIndex;
                }
                edgeIndex++;
            }

            return -1;
        }

        /// <summary>
        /// Appends to edges without clearing it, like GetFacesWithVertex.
        /// </summary>
        public void GetEdgesWithVertex(int v, ref List<int> edges)
        {
            int edgeIndex = 0;
            foreach (TEdge edge in m_Edges)
            {
                if (edge.v0 == v || edge.v1 == v)
                {
                    edges.Add(edgeIndex);
                }

                edgeIndex++;
            }
        }

        /// <summary>
        /// Draws each stored edge once as a debug line in transformed space.
        /// </summary>
        public void Draw(Microsoft.Xna.Framework.Graphics.Color color)
        {
            UpdateVertices();
            foreach (TEdge edge in m_Edges)
            {
                Vector3 v0 = m_TransformedVertices[edge.v0];
                Vector3 v1 = m_TransformedVertices[edge.v1];
                Engine.Instance.RenderView.DebugDrawer.DrawLine3D(v0, v1, color);
            }
        }

        /// <summary>
        /// Empties only the two vertex lists. Faces and edges are left in place.
        /// </summary>
        public void ClearVertices()
        {
            m_Vertices.Clear();
            m_TransformedVertices.Clear();
        }

        /// <summary>
        /// Both lists grow together so they stay the same length. The transformed copy holds the
        /// raw point until UpdateVertices applies the transform.
        /// </summary>
        public void AddVertex(Vector3 vertex)
        {
            m_Vertices.Add(vertex);
            m_TransformedVertices.Add(vertex);
            m_bUpdateVertices = true;
        }

        public void AddFace(List<int> faceVertices)
        {
            // Fewer than three indices cannot define a normal, so such faces are refused with a
            // warning.
            if (faceVertices.Count > 2)
            {
                TFace face;
                face.vertices = new List<int>();

                foreach (int vertex in faceVertices)
                {
                    // An index past the end of the vertex list drops the whole face with a
                    // warning, before any edge is added.
                    if (vertex< m_Vertices.Count)
                        face.vertices.Add(vertex);
                    else
                    {
                        VallaDor.Core.Log.LogWarning("ConvexPolyhedron::AddFace failed. Vertex index for face out of range.");
                        return;
                    }
                }

                // The normal comes from the first three listed vertices in local space, so their
                // order decides which way it points. UpdateVertices later replaces it with the
                // transformed normal.
                Plane facePlane = new Plane(m_Vertices[faceVertices[0]], m_Vertices[faceVertices[1]], m_Vertices[faceVertices[2]]);
                face.normal = facePlane.Normal;

                // The modulo closes the loop. For example, face [0,1,2,3] adds edges 0-1, 1-2, 2-3
                // and 3-0.
                for (int vIndex = 0; vIndex < faceVertices.Count; vIndex++)
                {
                    AddEdge(faceVertices[vIndex], faceVertices[(vIndex + 1) % faceVertices.Count]);
                }

                m_Faces.Add(face);
            }
            else
            {
                VallaDor.Core.Log.LogWarning("ConvexPolyhedron::AddFace failed. Cannot add faces with less than 3 verttices.");
            }
        }

        public void AddEdge(int v0, int v1)
        {
            // Scans every stored edge in either direction, so an edge shared by two faces is kept
            // only once.
            foreach (TEdge edge in m_Edges)
            {
                if ((edge.v0 == v0 && edge.v1 == v1) || (edge.v0 == v1 && edge.v1 == v0))
                {
                    return;// edge already added
                }
            }

            TEdge newEdge;
            newEdge.v0 = v0;
            newEdge.v1 = v1;
            m_Edges.Add(newEdge);
        }

        /// <summary>
        /// extents holds full side lengths, and each one is halved here. X runs along
        /// Vector3.Forward, Y along Right and Z along Up. Example: extents (2,4,6) give the half
        /// vectors (0,0,-1), (2,0,0) and (0,3,0), so vertex 0 is center + (-2,3,1).
        /// </summary>
        public void BuildBox(Vector3 center, Vector3 extents)
        {
            // Reset clears earlier geometry. The box ends with 8 vertices, 6 quad faces and 12
            // edges, because each shared edge is stored once.
            Reset();

            List<int> face = new List<int>();
            Vector3 v3x = Vector3.Forward * extents.X * 0.5F;
            Vector3 v3y = Vector3.Right  * extents.Y * 0.5F;
            Vector3 v3z = Vector3.Up * extents.Z * 0.5F;

            // Vertices 0 to 3 lie on the -v3x side and 4 to 7 on the +v3x side in the same order,
            // so vertex i and vertex i+4 differ only in the sign of v3x.
            AddVertex(center - v3x - v3y + v3z);
            AddVertex(center - v3x + v3y + v3z);
            AddVertex(center - v3x + v3y - v3z);
            AddVertex(center - v3x - v3y - v3z);
            AddVertex(center + v3x - v3y + v3z);
            AddVertex(center + v3x + v3y + v3z);
            AddVertex(center + v3x + v3y - v3z);
            AddVertex(center + v3x - v3y - v3z);

            {
                // The same list is reused for every face. This is harmless because AddFace copies
                // the indices into a new list of its own.
                face.Clear();
                face.Add(0);
                face.Add(1);
                face.Add(2);
                face.Add(3);
                AddFace(face);
            }

            {
                face.Clear();
                face.Add(1);
                face.Add(5);
                face.Add(6);
                face.Add(2);
                AddFace(face);
            }

            {
                face.Clear();
                face.Add(5);
                face.Add(4);
                face.Add(7);
                face.Add(6);
                AddFace(face);
            }
            {
                face.Clear();
                face.Add(4);
                face.Add(0);
                face.Add(3);
                face.Add(7);
                AddFace(face);
            }

            {
                face.Clear();
                face.Add(0);
                face.Add(4);
                face.Add(5);
                face.Add(1);
                AddFace(face);
            }

            {
                face.Clear();
                face.Add(3);
                face.Add(2);
                face.Add(6);
                face.Add(7);
                AddFace(face);
            }
        }

        /// <summary>
        /// Static overlap test. It tries the face normals of both shapes and the cross product of
        /// every edge pair as axes. Any axis on which the projected intervals do not overlap proves
        /// the shapes apart. Intervals that only touch count as overlapping, because the
        /// comparisons are strict.
        /// </summary>
        public static bool TestIntersection(ConvexPolyhedron c0, ConvexPolyhedron c1)
        {
            float min0 = 0.0f;
            float min1 = 0.0f;
            float max0 = 0.0f;
            float max1 = 0.0f;

            // Brings both caches up to date once. The later accessor calls then cost only a flag
            // check.
            c0.UpdateVertices();
            c1.UpdateVertices();
            //  test faces of c0
            int faceCount = c0.FaceCount;
            for (int faceIndex = 0; faceIndex < faceCount; faceIndex++)
            {
                Vector3 vAxis = c0.GetFaceNormal(faceIndex);
                c0.ComputeInterval(vAxis, out min0, out max0);
                c1.ComputeInterval(vAxis, out min1, out max1);
                if (max1 < min0 || max0 < min1)
                    return false;
            }

            //  test faces of c1
            faceCount = c1.FaceCount;
            for (int faceIndex = 0; faceIndex < faceCount; faceIndex++)
            {
                Vector3 vAxis = c1.GetFaceNormal(faceIndex);
                c0.ComputeInterval(vAxis, out min0, out max0);
                c1.ComputeInterval(vAxis, out min1, out max1);
                if (max1 < min0 || max0 < min1)
                    return false;
            }

            //  test cross edges
            int edge0Count = c0.EdgeCount;
            int edge1Count = c1.EdgeCount;
            for (int edge0Index = 0; edge0Index < edge0Count; edge0Index++)
            {
                Vector3 vEdge0 = c0.GetEdge(edge0Index);
                for (int edge1Index = 0; edge1Index < edge1Count; edge1Index++)
                {
                    // Parallel edges give a zero axis. Every vertex then projects to 0, both
                    // intervals are [0,0] and the axis never separates, so such pairs need no
                    // special case.
                    Vector3 vAxis = Vector3.Cross(vEdge0, c1.GetEdge(edge1Index));
                    c0.ComputeInterval(vAxis, out min0, out max0);
                    c1.ComputeInterval(vAxis, out min1, out max1);
                    if (max1 < min0 || max0 < min1)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moving version, where w0 and w1 are the velocities of c0 and c1 and only their
        /// difference matters. On each axis, NoIntersect narrows the window [tfirst, tlast] in
        /// which the projections overlap. The shapes meet if the window survives every axis and
        /// starts no later than tmax. If they already overlap, no axis moves tfirst, so it stays 0.
        /// </summary>
        public static bool TestIntersection(ConvexPolyhedron c0, Vector3 w0, ConvexPolyhedron c1, Vector3 w1, float tmax, out float tfirst, out float tlast)
        {
            tfirst = 0.0f;
            tlast = float.MaxValue;
            float min0 = 0.0f;
            float min1 = 0.0f;
            float max0 = 0.0f;
            float max1 = 0.0f;

            // Motion of c1 as seen from c0, so c0 can be treated as standing still.
            Vector3 s = w1 - w0;

            c0.UpdateVertices();
            c1.UpdateVertices();
            //  test faces of c0
            int faceCount = c0.FaceCount;
            for (int faceIndex = 0; faceIndex < faceCount; faceIndex++)
            {
                Vector3 vAxis = c0.GetFaceNormal(faceIndex);
                c0.ComputeInterval(vAxis, out min0, out max0);
                c1.ComputeInterval(vAxis, out min1, out max1);
                // The axis is not normalised. The intervals and the speed both scale by its
                // length, so the times NoIntersect computes do not depend on it.
                float speed = Vector3.Dot(vAxis, s);
                if (NoIntersect(tmax, speed, min0, max0, min1, max1, ref tfirst, ref tlast))
                {
                    return false;
                }
            }

            //  test faces of c1
            faceCount = c1.FaceCount;
            for (int faceIndex = 0; faceIndex < faceCount; faceIndex++)
            {
                Vector3 vAxis = c1.GetFaceNormal(faceIndex);
                c0.ComputeInterval(vAxis, out min0, out max0);
                c1.ComputeInterval(vAxis, out min1, out max1);
                float speed = Vector3.Dot(vAxis, s);
                if (NoIntersect(tmax, speed, min0, max0, min1, max1, ref tfirst, ref tlast))
                {
                    return false;
                }
            }

            //  test cross edges
            int edge0Count = c0.EdgeCount;
            int edge1Count = c1.EdgeCount;
            for (int edge0Index = 0; edge0Index < edge0Count; edge0Index++)
            {
                Vector3 vEdge0 = c0.GetEdge(edge0Index);
                for (int edge1Index = 0; edge1Index < edge1Count; edge1Index++)
                {
                    Vector3 vAxis = Vector3.Cross(vEdge0, c1.GetEdge(edge1Index));
 
                    c0.ComputeInterval(vAxis, out min0, out max0);
                    c1.ComputeInterval(vAxis, out min1, out max1);
                    float speed = Vector3.Dot(vAxis, s);
                    if (NoIntersect(tmax, speed, min0, max0, min1, max1, ref tfirst, ref tlast))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A projection result with its end features. min, index0 and type0 describe the low end;
        /// max, index1 and type1 describe the high end. The type is 'V', 'E' or 'F', and the index
        /// then refers to a vertex, an edge or a face.
        /// </summary>
        public struct Configuration
        {
            public float min;
            public float max;
            public int index0;
            public int index1;
            public char type0;
            public char type1;
        };

        /// <summary>
        /// Runs the same axis sweep as the moving TestIntersection, but projects each shape with
        /// ProjectGeneral. NoIntersect keeps the configurations of the axis that last pushed tfirst
        /// later. Those give the first touching features, and the normal is built from them after
        /// the sweep.
        /// </summary>
        public static bool FindIntersection(ConvexPolyhedron c0, Vector3 w0, ConvexPolyhedron c1, Vector3 w1, float tmax, out float tfirst, out float tlast, out Vector3 normal)
        {
            tfirst = 0.0f;
            tlast = float.MaxValue;
            normal = Vector3.Zero;
          

            // Set to -1 or 1 only when an axis pushes tfirst later. If it stays 0, the shapes
            // already overlap at t = 0: a hit at tfirst 0 for which no normal can be found.
            int side = 0;
            // Configurations of the axis that currently sets tfirst. currConfig1 feeds the normal,
            // and currConfig0 is used only in the warning text.
            Configuration currConfig0 = new Configuration();
            Configuration currConfig1 = new Configuration();

            // Scratch configurations, refilled for every axis.
            Configuration cfg0 = new Configuration();
            Configuration cfg1 = new Configuration();

            Vector3 s = w1 - w0;

            c0.UpdateVertices();
            c1.UpdateVertices();
            //  test faces of c0
            int faceCount = c0.FaceCount;
            for (int faceIndex = 0; faceIndex < faceCount; faceIndex++)
            {
                Vector3 vAxis = c0.GetFaceNormal(faceIndex);
                c0.ProjectGeneral(vAxis, ref cfg0);
                c1.ProjectGeneral(vAxis, ref cfg1);
                float speed = Vector3.Dot(vAxis, s);
                if (NoIntersect(tmax, speed, cfg0, cfg1, ref currConfig0, ref currConfig1, ref side, ref tfirst, ref tlast))
                {
                    return false;
                }
            }

            //  test faces of c1
            faceCount = c1.FaceCount;
            for (int faceIndex = 0; faceIndex < faceCount; faceIndex++)
            {
                Vector3 vAxis = c1.GetFaceNormal(faceIndex);
                // The projection order differs from the first loop, but each call fills only its
                // own configuration, so the result is the same.
                c1.ProjectGeneral(vAxis, ref cfg1);
                c0.ProjectGeneral(vAxis, ref cfg0);
 
                float speed = Vector3.Dot(vAxis, s);
                if (NoIntersect(tmax, speed, cfg0, cfg1, ref currConfig0, ref currConfig1, ref side, ref tfirst, ref tlast))
                {
                    return false;
                }
            }

            //  test cross edges
            int edge0Count = c0.EdgeCount;
            int edge1Count = c1.EdgeCount;
            for (int edge0Index = 0; edge0Index < edge0Count; edge0Index++)
            {
                Vector3 vEdge0 = c0.GetEdge(edge0Index);
                for (int edge1Index = 0; edge1Index < edge1Count; edge1Index++)
                {
                    Vector3 vAxis = Vector3.Cross(vEdge0, c1.GetEdge(edge1Index));
                    c0.ProjectGeneral(vAxis, ref cfg0);
                    c1.ProjectGeneral(vAxis, ref cfg1);

                    float speed = Vector3.Dot(vAxis, s);
                    if (NoIntersect(tmax, speed, cfg0, cfg1, ref currConfig0, ref currConfig1, ref side, ref tfirst, ref tlast))
                    {
                        return false;
                    }
                }
            }

            // side 1 means c1 was on the high side of the axis, so its min feature touches c0.
            // side -1 means its max feature touches. Edge contacts are only logged, and the normal
            // then stays zero, as it does for side 0.
            if (side == 1)
            {
                if (currConfig1.type0 == 'F')
                {
                    normal = -c1.GetFaceNormal(currConfig1.index0);
                }
                else if (currConfig1.type0 == 'V')
                {
                    // A vertex has no single normal, so the average normal of its faces from
                    // GetVertexNormal is used instead.
                    normal = -c1.GetVertexNormal(currConfig1.index0);
                }
                else
                {
                    VallaDor.Core.Log.LogWarning("Unmanaged case: " + currConfig0.type1.ToString() + currConfig1.type0.ToString());
                }
            }
            else if (side == -1)
            {
                if (currConfig1.type1 == 'F')
                {
                    normal = -c1.GetFaceNormal(currConfig1.index1);
                }
                else if (currConfig1.type1 == 'V')
                {
                    normal = -c1.GetVertexNormal(currConfig1.index1);
                }
                else
                {
                    VallaDor.Core.Log.LogWarning("Unmanaged case: " + currConfig0.type0.ToString() + currConfig1.type1.ToString());
                }
            }

          
            return true;
        }

        /// <summary>
        /// Rebuilds the transformed vertices and face normals only when the dirty flag is set, so
        /// repeated reads between changes cost nothing. The accessors that return transformed
        /// vertices, edges or normals call it first.
        /// </summary>
        private void UpdateVertices()
        {
            if (m_bUpdateVertices)
            {
                for (int vIndex = 0; vIndex < m_Vertices.Count; vIndex++)
                {
                    // Vector3.Transform applies the full matrix, including the translation.
                    m_TransformedVertices[vIndex] = Vector3.Transform(m_Vertices[vIndex], m_Transform);
                }

                for (int fIndex = 0; fIndex < m_Faces.Count; fIndex++)
                {
                    TFace face = m_Faces[fIndex];
                    // The face normal is rebuilt from the untransformed vertices, so the
                    // transform is applied only once.
                    Plane facePlane = new Plane(m_Vertices[face.vertices[0]], m_Vertices[face.vertices[1]], m_Vertices[face.vertices[2]]);
                    // TransformNormal uses only the rotation and scale part of the matrix, not the
                    // translation.
                    face.normal = Vector3.TransformNormal(facePlane.Normal, m_Transform);
                    // TFace is a struct, so the changed copy must be written back into the list or
                    // the update is lost.
                    m_Faces[fIndex] = face;
                }

                m_bUpdateVertices = false;
            }
        }

        /// <summary>
        /// Finds the lowest and highest dot product of the transformed vertices with d. An empty
        /// shape gives [0,0]. Example: vertices (0,0,0) and (2,1,0) projected on d = (1,0,0) give
        /// [0,2].
        /// </summary>
        private void ComputeInterval(Vector3 d, out float min, out float max)
        {
            min = max = 0;
            if (m_Vertices.Count > 0)
            {
                UpdateVertices();
                float value = Vector3.Dot(d, m_TransformedVertices[0]);
                min = max = value;
                for (int vIndex = 1; vIndex < m_TransformedVertices.Count; vIndex++)
                {
                    value = Vector3.Dot(d, m_TransformedVertices[vIndex]);
                    // The first vertex sets both ends, so else-if is enough: since min never
                    // exceeds max, one value cannot be both a new min and a new max.
                    if (value < min)
                    {
                        min = value;
                    }
                    else if (value > max)
                    {
                        max = value;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the contact window for one axis, with c1 moving at the given speed along it
        /// relative to c0. It returns true when this axis rules out contact within tmax. Example:
        /// c0 on [0,2], c1 on [-3,-1] and speed 2 give entry at (0-(-1))/2 = 0.5 and exit at
        /// (2-(-3))/2 = 2.5. With tmax 0.4 the entry comes too late, and the axis separates.
        /// </summary>
        static bool NoIntersect(
            float tmax, float speed, float min0, float max0, float min1, float max1, ref float tfirst, ref float tlast)
        {
            // c1 lies wholly below c0 on this axis, and only a positive speed brings it closer.
            if (max1 < min0)  
            {  
                if (speed <= 0.0f)  // moving away
                    return true;
 
                // Entry time, when c1's max reaches c0's min. tfirst keeps the latest entry over
                // all axes.
                float t = (min0 - max1)/speed;
                if (t > tfirst)
                    tfirst = t;
                if (tfirst > tmax)
                    return true;

                // Exit time, when c1's min passes c0's max. tlast keeps the earliest exit. An
                // empty window means there is no common time of overlap.
                t = (max0 - min1)/speed;
                if (t < tlast)
                    tlast = t;
                if (tfirst > tlast)
                    return true;
            }
            else if (max0 < min1)  
            {  
                // Mirror case: c1 lies wholly above c0 and must move in the negative direction.
                // The numerators and the speed are both negative, so the times come out positive.
                if (speed >= 0.0f)  // moving away
                    return true;
 
                float t = (max0 - min1)/speed;
                if (t > tfirst)
                    tfirst = t;
                if (tfirst > tmax)
                    return true;
 
                t = (min0 - max1)/speed;
                if (t < tlast)
                    tlast = t;
                if (tfirst > tlast)
                    return true;
            }
            else  // interpenetrating
            {
                // Already overlapping on this axis, so tfirst cannot move and only the exit time
                // is bounded. With speed 0 the overlap lasts, and the axis imposes nothing.
                if (speed > 0.0f)
                {
                    float t = (max0 - min1)/speed;
                    if (t < tlast)
                        tlast = t;
                    if (tfirst > tlast)
                        return true;
                }
                else if (speed < 0.0f)
                {
                    float t = (min0 - max1)/speed;
                    if (t < tlast)
                        tlast = t;
                    if (tfirst > tlast)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same rules as the interval version, with one addition. When an axis pushes tfirst later,
        /// it records that axis's configurations and the side c1 came from, so the last recorded
        /// axis is the one of first contact. On a tie the earlier axis is kept, because the test is
        /// strictly greater.
        /// </summary>
        static bool NoIntersect(
            float tmax, float speed, Configuration cfg0, Configuration cfg1, ref Configuration curr0, ref Configuration curr1, ref int side, ref float tfirst, ref float tlast)
        {
            if (cfg1.max < cfg0.min)  
            {  
                if (speed <= 0.0f)  // moving away
                    return true;
 
                float t = (cfg0.min - cfg1.max)/speed;
                if (t > tfirst)
                {   
                    tfirst = t;
                    side = -1;
                    // Configuration is a struct, so these are copies that later scratch
                    // projections cannot overwrite.
                    curr0 = cfg0;
                    curr1 = cfg1;
                }
                if (tfirst > tmax)
                    return true;

                t = (cfg0.max - cfg1.min)/speed;
                if (t < tlast)
                    tlast = t;
                if (tfirst > tlast)
                    return true;
            }
            else if (cfg0.max < cfg1.min)  
            {  
                if (speed >= 0.0f)  // moving away
                    return true;

                float t = (cfg0.max - cfg1.min)/speed;
                if (t > tfirst)
                {
                    tfirst = t;
                    side = 1;
                    curr0 = cfg0;
                    curr1 = cfg1;
                }
                if (tfirst > tmax)
                    return true;
 
                t = (cfg0.min - cfg1.max)/speed;
                if (t < tlast)
                    tlast = t;
                if (tfirst > tlast)
                    return true;
            }
            else  // interpenetrating
            {
                if (speed > 0.0f)
                {
                    float t = (cfg0.max - cfg1.min) / speed;
                    if (t < tlast)
                        tlast = t;
                    if (tfirst > tlast)
                        return true;
                }
                else if (speed < 0.0f)
                {
                    float t = (cfg0.min - cfg1.max) / speed;
                    if (t < tlast)
                        tlast = t;

                    if (tfirst > tlast)
                        return true;
                }
            }
 
            return false;
        }

        /// <summary>
        /// Projects onto d, starting from the face's first vertex. The max end is reported as the
        /// face itself. The min end is the lowest vertex, upgraded to an edge when two vertices tie
        /// there and to a face when three do. The loop never raises cfg.max, so it stays at the
        /// face's level.
        /// </summary>
        private void ProjectNormal(Vector3 d, int faceIndex, ref Configuration cfg)
        {
            int minCount = 1;
            // Room for three tied vertices. The loop stops at the third, so the array cannot
            // overflow.
            int[] minIndices = new int[3];
            minIndices[0] = GetFaceVertexIndex(faceIndex, 0);
            cfg.min = Vector3.Dot(d, GetVertex(minIndices[0]));
            cfg.max = cfg.min;
            cfg.index1 = faceIndex;
            cfg.type1 = 'F';
            int vertexCount = VertexCount;
            for (int vIndex = 0; vIndex < vertexCount; vIndex++)
            {
                float value = Vector3.Dot(d, GetVertex(vIndex));
                if (value < cfg.min)
                {
                    minCount = 1;
                    minIndices[0] = vIndex;
                    cfg.min = value;
                    cfg.index0 = vIndex;
                    cfg.type0 = 'V';
                }
                else if (value == cfg.min && cfg.min < cfg.max)
                {
                    // A tie counts only after the minimum has dropped below the face's level. This
                    // keeps the face's own first vertex, met again in the loop, from counting as a
                    // tie.
                    minIndices[minCount++] = vIndex;
                    if (minCount == 2)
                    {
                        // Two tied vertices become an edge only if they share a stored edge.
                        // Otherwise the end stays a vertex.
                        int edgeIndex = FindEdge(minIndices[0], minIndices[1]);
                        if (edgeIndex > -1)
                        {
                            cfg.index0 = edgeIndex;
                            cfg.type0 = 'E';
                        }
                    }
                    else if (minCount == 3)
                    {
                        // Three vertices tied at the minimum are taken as a face, and the search
                        // stops here.
                        cfg.index0 = GetFaceIndexFromVertices(minIndices[0], minIndices[1], minIndices[2]);
                        cfg.type0 = 'F';
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Projects onto d and finds which vertex gives the min and which the max. Each end is then
        /// upgraded to a face if a nearby face normal is parallel to d within the threshold, or
        /// else to an edge if an edge is almost perpendicular to d. The face and edge checks use a
        /// unit-length copy of d, so d itself need not be unit length. Needs at least one
        /// vertex.
        /// </summary>
        private void ProjectGeneral(Vector3 d, ref Configuration cfg)
        {
            // Vertex 0 sets both ends. Because the comparisons are strict, a tie keeps the lower
            // vertex index.
            cfg.min = Vector3.Dot(d, GetVertex(0));
            cfg.max = cfg.min;
            cfg.index0 = 0;
            cfg.index1 = 0;

            float value;
            int vertexCount = VertexCount;
            for (int vIndex = 1; vIndex < vertexCount; vIndex++)
            {
                value = Vector3.Dot(d, GetVertex(vIndex));
                if (value < cfg.min)
                {
                    cfg.min = value;
                    cfg.index0 = vIndex;
                }
                else if (value > cfg.max)
                {
                    cfg.max = value;
                    cfg.index1 = vIndex;
                }
            }
            cfg.type0 = 'V';
            cfg.type1 = 'V';
            // A zero d stays zero, since normalising it would divide by zero. Then no face passes
            // the parallel test, but the first edge at the vertex passes the perpendicular test,
            // because every dot product is 0.
            Vector3 dUnit = d;
            if (dUnit.LengthSquared() > 0.0f)
                dUnit.Normalize();

            {
                // Fresh lists are needed for each end, because GetFacesWithVertex and
                // GetEdgesWithVertex append.
                List<int> faces = new List<int>();
                List<int> edges = new List<int>();

                GetFacesWithVertex(cfg.index0, ref faces);
                foreach (int face in faces)
                {
                    // The absolute value lets a normal pointing along d or against it count. A
                    // threshold of 0.999 allows about 2.6 degrees between the normal and d.
                    if (System.Math.Abs(Vector3.Dot(GetFaceNormal(face), dUnit)) >= 0.999f)
                    {
                        cfg.index0 = face;
                        cfg.type0 = 'F';
                        break;
                    }
                }

                // Reached only while index0 is still a vertex index. Once a face is chosen, it
                // holds a face index and the edge search must not run.
                if (cfg.type0 != 'F')
                {
                    GetEdgesWithVertex(cfg.index0, ref edges);
                    foreach (int edge in edges)
                    {
                        Vector3 e = GetEdge(edge);
                        e.Normalize();
                        // An edge nearly perpendicular to d projects to almost a single point, so
                        // the whole edge sits at this end of the interval.
                        if (System.Math.Abs(Vector3.Dot(e, dUnit)) <= 0.001f)
                        {
                            cfg.index0 = edge;
                            cfg.type0 = 'E';
                            break;
                        }
                    }
                }
            }

            {
                List<int> faces = new List<int>();
                List<int> edges = new List<int>();

                GetFacesWithVertex(cfg.index1, ref faces);
                foreach (int face in faces)
                {
                    // The max end uses a looser face tolerance than the min end: 0.99, about 8
                    // degrees.
                    if (System.Math.Abs(Vector3.Dot(GetFaceNormal(face), dUnit)) >= 0.99f)
                    {
                        cfg.index1 = face;
                        cfg.type1 = 'F';
                        break;
                    }
                }
                
                if (cfg.type1 != 'F')
                {
                    GetEdgesWithVertex(cfg.index1, ref edges);
                    foreach (int edge in edges)
                    {
                        Vector3 e = GetEdge(edge);
                        e.Normalize();
                        if (System.Math.Abs(Vector3.Dot(e, dUnit)) < 0.001f)
                        {
                            cfg.index1 = edge;
                            cfg.type1 = 'E';
                            break;
                        }
                    }
                }
            }
        }
    }
}
