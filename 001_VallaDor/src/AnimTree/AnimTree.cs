using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using VallaDor.Core;
using VallaDor.Objects.Components;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.Reflection;

namespace VallaDor.AnimTree
{
    /*! \brief An AnimTree defines how animations set on skeletal mesh components are mixed together.
     *
     */
    public class AnimTree : Resource
    {
        //! The List of AnimNodes of this animation tree
        protected List<AnimNode> m_Nodes = new List<AnimNode>();

        //! The skeletal mesh component that owns this AnimTree
        protected SkeletalMeshComponent m_OwnerComponent = null;

        /// <summary>
        /// Node that Update starts from with a weight of 1; it is always also in m_Nodes, since
        /// SetRootNode adds it there first.
        /// </summary>
        protected AnimNode m_RootNode = null;

        protected Vector2 m_Location = new Vector2(50f, 100f);

        public static string FileExtension { get { return "eat"; } }

        /// <summary>
        /// Per-bone world matrices, either taken from the root node or built from the bind pose;
        /// reset to null when the root is cleared.
        /// </summary>
        protected Matrix[] m_WorldTransforms = null;
        /// <summary>
        /// Matrix palette sent to the skinning effect; sized to the bone count in Init, so Update
        /// needs Init with a non-null component first.
        /// </summary>
        protected Matrix[] m_SkinTransforms = null;

        private ResourceName m_PreviewSkeletalMesh = new ResourceName();
        private List<ResourceName> m_PreviewAnimSets = new List<ResourceName>();

        /// <summary>
        /// Branch names for this tree; the constructor always adds "Animation" as the first entry.
        /// </summary>
        private List<string> m_Branches = new List<string>();

        public List<AnimNode> Nodes
        {
            get { return m_Nodes; }
        }
        public Vector2 Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }
        public ResourceName PreviewSkeletalMesh
        {
            get { return m_PreviewSkeletalMesh; }
            set { m_PreviewSkeletalMesh = value; }
        }
        public List<ResourceName> PreviewAnimSets
        {
            get { return m_PreviewAnimSets; }
            set { m_PreviewAnimSets = value; }
        }
        public SkeletalMeshComponent OwnerComponent
        {
            get { return m_OwnerComponent; }
        }

        public AnimNode RootNode
        {
            get { return m_RootNode; }
        }

        public List<string> Branches
        {
            get { return m_Branches; }
        }

        /*! \brief creates a new instance of the AnimTree class
         *
         */
        public AnimTree() { m_Branches.Add("Animation"); }

        /*! \brief Destroys the instance and all child animnodes.
         *
         */
        public override void Dispose()
        {
            if (m_RootNode != null)
            {
                m_RootNode.Dispose();
                m_RootNode = null;
            }
            foreach (AnimNode node in m_Nodes)
            {
                node.Dispose();
            }
            m_Nodes.Clear();

            m_OwnerComponent = null;
            base.Dispose();
        }

        /*! \brief Initialises the animation tree.
         * \details This method sets the owner component for this animation tree.
         * \param component The skeletal mesh animation component, that is using
         * this animation tree.
         */
        public void Init(SkeletalMeshComponent component)
        {
            // The owner supplies the bind pose size and the skinning data that Update reads, so it
            // has to be set before any Update call.
            m_OwnerComponent = component;
            if (m_OwnerComponent != null)
            {
                // Create instances for transformation matrices
                m_SkinTransforms = new Matrix[m_OwnerComponent.Mesh.SkinningData.BindPose.Count];
            }
            // init all nodes
            foreach (AnimNode node in m_Nodes)
            {
                node.Init(this);
            }
        }

        /*! \brief This method adds a new node to the list of nodes
         * \param node The new node that has to be added.
         */
        public void AddNode(AnimNode node)
        {
            AddNode(node, -1);
        }

        public void AddNode(AnimNode node, int index)
        {
            // A node already in the list is ignored, so adding it twice neither inserts a
            // duplicate nor runs Init again.
            if (m_Nodes.IndexOf(node) == -1)
            {
                // An index of -1 appends; any other index goes to List.Insert and must lie between
                // 0 and Count.
                if (index == -1)
                {
                    m_Nodes.Add(node);
                }
                else
                {
                    m_Nodes.Insert(index, node);
                }
                node.Init(this);
            }
        }

        /*! \brief Removes a node from the node list and disposes it
         * \param node The node that has to be removed. If node is used by another
         * node it is also removed from there.
         */
        public void RemoveNode(AnimNode node)
        {
            // Every child slot that points at the node is cleared first, so no parent keeps a
            // reference to a disposed node.
            foreach(AnimNode parent in m_Nodes)
            {
                for (int i = 0; i < parent.Childs.Count; i++)
                {
                    if (parent.Childs[i].Node == node)
                    {
                        parent.SetChildNode(null, i);
                    }
                }
            }
            if (m_RootNode == node)
            {
                SetRootNode(null);
            }
            m_Nodes.Remove(node);
            node.Dispose();
        }

        /*! \brief Sets the root node of the animation tree.
         * \param node Any instance of an AnimNode, including all types of blends
         * and triggers. Setting root to null clears the root node and the
         * world transformations.
         */
        public void SetRootNode(AnimNode node)
        {
            if (node == null)
            {
                m_RootNode = null;
                // Dropping the world transforms makes the next Update allocate a new array and
                // fall back to the bind pose.
                m_WorldTransforms = null;
                return;
            }

            // A root that is not yet in the list is added, so it is also serialised and updated
            // with the other nodes.
            if (m_Nodes.IndexOf(node) == -1)
            {
                AddNode(node);
            }
            m_RootNode = node;
        }

        /*! \brief Updates all dependend animnodes, and calculates the transformations
         * \details If an AnimTree has no AnimNode set as Root Node, this
         * method will just calculate the transformations of the bind pose.
         * \param DeltaTime the time, that has passed since the last update.
         */
        public void Update(TimeSpan DeltaTime)
        {
            // Stays false when there is no root or the root returns null; in both cases the bind
            // pose is used.
            bool bTransformsUpdated = false;
            if (m_RootNode != null)
            {
                // update nodes first
                foreach (AnimNode node in m_Nodes)
                {
                    // Every node is advanced, including ones outside the root's subtree, before
                    // any weights or transforms are computed.
                    node.Update(DeltaTime);
                }
                // Weights are pushed down from the root at full strength, so the blend nodes below
                // share out 1.0.
                m_RootNode.UpdateWeight(1.0f);
                m_WorldTransforms = m_RootNode.GetWorldTransforms();

#region UpdateTransformations
                if (m_WorldTransforms != null)
                {
                    // WorldTransforms have been already calculated by 
                    // our AnimNode structure. So put the boned transformation 
                    // matrices into an array for sending to the effect.
                    bTransformsUpdated = true;
                    for (int i = 0; i < m_SkinTransforms.Length; i++)
                    {
                        // Palette entry equals inverse bind pose times world, e.g. a bone still at
                        // its bind pose gets the bind pose inverse times the bind pose times the
                        // owner world matrix.
                        m_SkinTransforms[i] = m_OwnerComponent.Mesh.SkinningData.InverseBindPose[i] * m_WorldTransforms[i];
                    }
                }
#endregion // UpdateTransformations          
            }

            if (!bTransformsUpdated)
            {
                // no transform has been calculated yet, just
                // prepare a bind pose.
                if (m_WorldTransforms == null)
                {
                    m_WorldTransforms = new Matrix[m_OwnerComponent.Mesh.SkinningData.BindPose.Count];
                }

                // First root bone
                m_WorldTransforms[0] = m_OwnerComponent.Mesh.SkinningData.BindPose[0] * m_OwnerComponent.WorldMatrix;


                // calculate the worldTransforms with the help of the bindTransforms
                for (int i = 1; i < m_WorldTransforms.Length; i++)
                {
                    int ParentIndex = m_OwnerComponent.Mesh.SkinningData.SkeletonHierarchy[i];
                    m_WorldTransforms[i] = m_OwnerComponent.Mesh.SkinningData.BindPose[i] * m_WorldTransforms[ParentIndex];
                }


                // calculate matrix palette
                for (int i = 0; i < m_SkinTransforms.Length; i++)
                {
                    m_SkinTransforms[i] = m_OwnerComponent.Mesh.SkinningData.InverseBindPose[i] * m_WorldTransforms[i];
                }
            }
        }

        /*! \brief Gets an up to date memory reference to the world transformations.
         * \details The reference is valid until the next call of Update(TimeSpan)
         * \return The array of world transformations of all bones.
         */
        public Matrix[] GetWorldTransforms()
        {
            return m_WorldTransforms;
        }
        /*! \brief Gets an up to date memory reference to the skinning transformations.
         * \details The reference is valid until the next call of Update(TimeSpan)
         * \return The matrix palette that is used for skinning.
         */
        public Matrix[] GetSkinTransforms()
        {
            return m_SkinTransforms;
        }

        /*! \brief Finds all nodes, that use the given node as a child.
         */
        public List<AnimNode> FindParentNodes(AnimNode node)
        {
            List<AnimNode> parent = new List<AnimNode>();
            foreach (AnimNode Node in m_Nodes)
            {
                foreach (AnimNode.AnimNodeChildData child in Node.Childs)
                {
                    if(child.Node == node && parent.IndexOf(Node) == -1)
                    {
                        parent.Add(Node);
                    }
                }
            }
            return parent;
        }


        /*	==============================================================
		loads a given tree and initialises it as a resource
		============================================================== */
		static public AnimTree CreateAnimationTree(ResourceName resname)
		{
			AnimTree animTree = null;
			// The editor reads the source file from the data directory, while a game build loads
			// the compiled asset through the content pipeline.
			if (Engine.Instance.IsEditor)
			{
                animTree = CreateAnimationTreeFromFile(GetResourceDataPath(resname));
			}
			else
			{
                animTree = Engine.Instance.LoadAsset<AnimTree>(resname.LoadPath);
			}
            // A tree whose resource init fails is thrown away and the caller gets null.
            if (animTree != null && animTree.Init(resname))
            {
                return animTree;
            }
            return null;
		}

        static public AnimTree CreateAnimationTreeFromFile(string filename)
        {
            AnimTree tree = null;

            // Reads back what WriteToFile writes, in its order: the tree's properties, the preview
            // sets, the nodes, the root index, then each node's children, as ReadData does.
            XmlDocument xmlIn = new XmlDocument();
            xmlIn.Load(filename);
            tree = new AnimTree();
            foreach (XmlElement elem in xmlIn.DocumentElement.ChildNodes)
            {
                if (elem.Name == "PreviewAnimSets")
                {
                    foreach (XmlElement animSet in elem.ChildNodes)
                    {
                        tree.m_PreviewAnimSets.Add(new ResourceName(animSet.GetAttribute("Value")));
                    }
                }
                else if (elem.Name == "AnimNodes")
                {
                    foreach (XmlElement nodeElem in elem.ChildNodes)
                    {
                        AnimNode animNode = (AnimNode)Activator.CreateInstance(Type.GetType(nodeElem.GetAttribute("Type")));
                        foreach (XmlElement prop in nodeElem.ChildNodes)
                        {
                            Serialization.AssignObjectProperty(animNode, prop.Name, prop.GetAttribute("Type"), prop.InnerText);
                        }
                        tree.AddNode(animNode);
                    }
                }
                else if (elem.Name == "RootNode")
                {
                    int index = Convert.ToInt32(elem.GetAttribute("Index"));
                    if (index != -1)
                    {
                        tree.SetRootNode(tree.m_Nodes[index]);
                    }
                }
                else if (elem.Name == "NodeChilds")
                {
                    AnimNode node = tree.m_Nodes[Convert.ToInt32(elem.GetAttribute("Index"))];
                    node.Childs.Clear();
                    foreach (XmlElement childElem in elem.ChildNodes)
                    {
                        AnimNode.AnimNodeChildData data = (AnimNode.AnimNodeChildData)Activator.CreateInstance(node.AnimNodeChildDatatype);
                        int nodeIndex = Convert.ToInt32(childElem.GetAttribute("NodeIndex"));
                        if (nodeIndex != -1)
                        {
                            data.SetNode(tree.m_Nodes[nodeIndex]);
                        }
                        node.Childs.Add(data);
                        foreach (XmlElement prop in childElem.ChildNodes)
                        {
                            Serialization.AssignObjectProperty(data, prop.GetAttribute("Name"), prop.GetAttribute("Type"), prop.InnerText);
                        }
                    }
                }
                else
                {
                    Serialization.AssignObjectProperty(tree, elem.Name, elem.GetAttribute("Type"), elem.InnerText);
                }
            }

            return tree;
        }

        public void WriteToFile(string filename)
        {
            XmlWriter xmlWriter = XmlWriter.Create(filename);

            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("vallaDor_1.0_AnimTree");
            {
                // write all members
                foreach (PropertyInfo pi in GetType().GetProperties())
                {
                    // skip the following objects/properties since we write those manually
                    if (pi.CanWrite && !pi.PropertyType.IsGenericType) 
                    {
                        xmlWriter.WriteStartElement(pi.Name);
                        xmlWriter.WriteAttributeString("Type", pi.PropertyType.AssemblyQualifiedName);

                        object value = pi.GetValue(this, null);
                        if (value != null)
                        {
                            xmlWriter.WriteValue(value.ToString());
                        }
                        else
                        {
                            xmlWriter.WriteValue("");
                        }
                        xmlWriter.WriteEndElement();
                    }
                }

                xmlWriter.WriteStartElement("PreviewAnimSets");
                xmlWriter.WriteAttributeString("Count", m_PreviewAnimSets.Count.ToString());
                foreach (ResourceName name in m_PreviewAnimSets)
                {
                    xmlWriter.WriteStartElement("AnimSet");
                    xmlWriter.WriteAttributeString("Value", name.FullName);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
                
                xmlWriter.WriteStartElement("AnimNodes");
                xmlWriter.WriteAttributeString("Count", m_Nodes.Count.ToString());
                {
                    foreach (AnimNode node in m_Nodes)
                    {
                        xmlWriter.WriteStartElement("AnimNode");
                        xmlWriter.WriteAttributeString("Type", node.GetType().AssemblyQualifiedName);
                        {
                            // write all members
                            foreach (PropertyInfo pi in node.GetType().GetProperties())
                            {
                                // skip the following objects/properties since we write those manually
                                if (pi.CanWrite && !pi.PropertyType.IsGenericType)
                                {
                                    xmlWriter.WriteStartElement(pi.Name);
                                    xmlWriter.WriteAttributeString("Type", pi.PropertyType.AssemblyQualifiedName);

                                    object value = pi.GetValue(node, null);
                                    if (value != null)
                                    {
                                        xmlWriter.WriteValue(value.ToString());
                                    }
                                    else
                                    {
                                        xmlWriter.WriteValue("");
                                    }
                                    xmlWriter.WriteEndElement();
                                }
                            }
                        }
                        xmlWriter.WriteEndElement();
                    }
                }
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("RootNode");
                // The root is stored by its list position, and -1 means there is no root.
                xmlWriter.WriteAttributeString("Index", m_Nodes.IndexOf(m_RootNode).ToString());
                xmlWriter.WriteEndElement();
                
                // Children are written after all nodes so that each child can refer to its node by
                // list index, with -1 for an empty slot.
                int index = 0;
                foreach (AnimNode node in m_Nodes)
                {
                    xmlWriter.WriteStartElement("NodeChilds");
                    xmlWriter.WriteAttributeString("Index", index.ToString());
                    xmlWriter.WriteAttributeString("Count", node.Childs.Count.ToString());
                    xmlWriter.WriteAttributeString("Type", node.AnimNodeChildDatatype.AssemblyQualifiedName);
                    {
                        int childIndex = 0;
                        foreach (AnimNode.AnimNodeChildData data in node.Childs)
                        {
                            xmlWriter.WriteStartElement("NodeChild");
                            xmlWriter.WriteAttributeString("ChildIndex", childIndex.ToString());
                            xmlWriter.WriteAttributeString("NodeIndex", data.Node != null ? m_Nodes.IndexOf(data.Node).ToString() : "-1");
                            foreach (PropertyInfo pi in node.AnimNodeChildDatatype.GetProperties())
                            {
                                if (pi.CanRead && pi.CanWrite)
                                {
                                    xmlWriter.WriteStartElement("NodeChildProperty");
                                    xmlWriter.WriteAttributeString("Name", pi.Name);
                                    xmlWriter.WriteAttributeString("Type", pi.PropertyType.AssemblyQualifiedName);
                                    object value = pi.GetValue(data, null);
                                    if (value != null)
                                    {
                                        xmlWriter.WriteValue(value.ToString());
                                    }
                                    else
                                    {
                                        xmlWriter.WriteValue("");
                                    }
                                    xmlWriter.WriteEndElement();
                                }
                            }
                            xmlWriter.WriteEndElement();
                            
                            childIndex++;
                        }
                    }
                    xmlWriter.WriteEndElement();
                    index++;
                }

                xmlWriter.WriteEndDocument();
                xmlWriter.Close();
            }
        }

        public bool WriteToStream(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            
            // Only the root index and the preview data are written; the nodes are not, so reading
            // back needs m_Nodes to already match in the same order.
            int rootIndex = m_Nodes.IndexOf(m_RootNode);
            writer.Write(rootIndex);
            writer.Write(m_Location.X);
            writer.Write(m_Location.Y);
            writer.Write(m_PreviewSkeletalMesh.FullName);
            writer.Write(m_PreviewAnimSets.Count);
            foreach (ResourceName name in m_PreviewAnimSets)
            {
                writer.Write(name.FullName);
            }
            return true;
        }

        public bool ReadFromStream(Stream stream)
        {
            #region ReadChecks
            if (stream == null)
            {
                return false;
            }
            #endregion //ReadChecks
            BinaryReader reader = new BinaryReader(stream);

            // The index goes straight into m_Nodes, so the node list has to be filled before this
            // call.
            int rootIndex = reader.ReadInt32();
            if (rootIndex != -1)
            {
                SetRootNode(m_Nodes[rootIndex]);
            }
            else
            {
                SetRootNode(null);
            }
            m_Location.X = reader.ReadSingle();
            m_Location.Y = reader.ReadSingle();
            m_PreviewSkeletalMesh = new ResourceName(reader.ReadString());
            m_PreviewAnimSets.Clear();
            int num = reader.ReadInt32();
            for (int i = 0; i < num; i++)
            {
                ResourceName name = new ResourceName(reader.ReadString());
                m_PreviewAnimSets.Add(name);
            }
            return true;
        }

        internal void ReadData(ContentReader input)
        {
            // This leading value is read and discarded to keep the reader in step with the stream.
            input.ReadInt32();
            int index;

            // first we create all animnodes
            int nodeCount = input.ReadInt32();
            for (int i = 0; i < nodeCount; i++)
            {
                string fullNodeType = input.ReadString();
                // The stored name has to be an assembly-qualified type that has a parameterless
                // constructor; otherwise instance creation fails.
                Type nodeType = Type.GetType(fullNodeType);
                AnimNode animNode = (AnimNode)Activator.CreateInstance(nodeType);
                int properties = input.ReadInt32();
                for (int j = 0; j < properties; j++)
                {
                    string propertyname = input.ReadString();
                    string propertytype = input.ReadString();
                    string val = input.ReadString();
                    Serialization.AssignObjectProperty(animNode, propertyname, propertytype, val);
                }
                AddNode(animNode);
            }

            // Read only after all nodes exist, because it indexes into m_Nodes.
            index = input.ReadInt32();
            if (index != -1)
            {
                SetRootNode(m_Nodes[index]);
            }

            foreach (AnimNode node in m_Nodes)
            {
                // Child slots created by the node's constructor are discarded, so only what was
                // stored survives.
                node.Childs.Clear();
                int childCount = input.ReadInt32();
                // One property count is shared by every child of this node, because all of them
                // have the same child data type.
                int childProperties = input.ReadInt32();
                for (int j = 0; j < childCount; j++)
                {
                    AnimNode.AnimNodeChildData data = (AnimNode.AnimNodeChildData)Activator.CreateInstance(node.AnimNodeChildDatatype);
                    int nodeIndex = input.ReadInt32();
                    if (nodeIndex != -1)
                    {
                        // Each child index can refer to any node, including ones later in the
                        // list, since every node was created before this loop started.
                        data.SetNode(m_Nodes[nodeIndex]);
                    }
                    node.Childs.Add(data);
                    for (int i = 0; i < childProperties; i++)
                    {
                        string propertyname = input.ReadString();
                        string propertytype = input.ReadString();
                        string val = input.ReadString();
                        Serialization.AssignObjectProperty(data, propertyname, propertytype, val);
                    }
                }
            }
        }

        /*! \brief Input a resource name with load size, get the resource data path back.
         */
        static public  string GetResourceDataPath(ResourceName resname)
	    {
            // Gives the data directory, a directory separator, the load path and the "eat"
            // extension, so a load path of a/b becomes <data dir>/a/b.eat.
            return Directories.DataDirectory + Path.DirectorySeparatorChar + resname.LoadPath + "." + FileExtension;
	    }
    }
}
