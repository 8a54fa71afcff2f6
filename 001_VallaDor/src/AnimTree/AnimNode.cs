using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace VallaDor.AnimTree
{
    /// <summary>
    /// Base for blend-tree nodes. Each node is saved by reflection over its public settable
    /// properties, so any such property added to a subclass becomes part of the file format.
    /// </summary>
    public abstract class AnimNode
    {
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public virtual Type AnimNodeChildDatatype
        {
            // Gets the type of child structure used
            // by this node
            get { return typeof (AnimNodeChildData); }
        }

        /// <summary>
        /// Per-output record of a node. Subclasses swap in their own type through
        /// AnimNodeChildDatatype, and that type must have a public parameterless constructor
        /// because loading builds it with Activator.CreateInstance.
        /// </summary>
        public class AnimNodeChildData
        {
            public string Name
            {
                get { return m_Name; }
                set { m_Name = value; }
            }

            public AnimNode Node
            {
                get { return m_Node; }
            }
            
            // Sets the node in the child data structure
            public void SetNode(AnimNode node)
            {
                m_Node = node;
            }

            protected string m_Name;
            protected AnimNode m_Node;
        }

        // List which stores the child nodes that
        // provide poses to be blended
        public List<AnimNodeChildData> Childs
        {
            get { return m_Childs; }
            set { m_Childs = value; }
        }
        
        public Vector2 Location
        {
            get { return m_Location; }
            set { m_Location = value; }
        }

        // Gets if gui outputs are editable
        public bool EditableOutputs
        {
            get { return m_bEditableOutputs; }
        }

        public float Weight
        {
            get { return m_fWeight; }
        }

        protected List<AnimNodeChildData> m_Childs = new List<AnimNodeChildData>();
        protected AnimTree m_AnimTree = null;
        
        protected Vector2 m_Location = Vector2.Zero;
        protected string m_Name;

        // Tracks the total weight
        // of the data currently filtering down through this node.
        // Could be the weight being applied to a blend's child, or
        // the blend's weight
        protected float m_fWeight;

        // Is the name of the gui output editable
        protected bool m_bEditableOutputs;

        public virtual void Dispose()
        {
            m_Childs.Clear();
            m_AnimTree = null;
        }

        // At the level of the animation tree
        // in which the node will be used
        public virtual void Init(AnimTree animTree)
        {
            m_AnimTree = animTree;
        }

        // Update the node

        // DeltaTime: Elapsed time since last update
        public virtual void Update(TimeSpan DeltaTime)
        {
            // Reset weight
            m_fWeight = 0;
        }

        public virtual void Play()
        {
            
        }

        // Sets the child in the specified index
        public void SetChildNode(AnimNode node, int index)
        {
            // Throws when index is outside the child list. The output must already exist, for
            // example from AddOutput.
            m_Childs[index].SetNode(node);
        }

        // Adds a chlid
        public virtual void AddOutput()
        {
            
        }

        // Updates the child names
        // usually useful when removing an output and
        // possibly the name index changes
        public virtual void UpdateChildNames()
        {
            
        }

        // Updates the weight trickling down
        // through this node from above
        public virtual void UpdateWeight(float fWeight)
        {
            
        }
        // Gets the world transform of the pose coming
        // out of this node.  Dependent on node type
        public abstract Matrix[] GetWorldTransforms();

        // Gets the weight of the pose coming
        // through an output
        public virtual float GetOutputWeight(int index)
        {
            return 0;
        }

        // Write this node to a stream
        public bool WriteToStream(Stream stream, AnimTree animTree)
        {
            // Write ClassName
            BinaryWriter bw = new BinaryWriter(stream);
            // The assembly-qualified type name goes first so the loader can create the right
            // subclass before calling ReadFromStream, which expects this string already consumed.
            bw.Write(this.GetType().AssemblyQualifiedName);

            // Get the number of properties
            PropertyInfo[] props = this.GetType().GetProperties();

            int propCount = 0;

            for (int nIdx = 0; nIdx < props.Length; nIdx++)
            {
                // This filter must match the one in the writing loop below, or the count written
                // here will not equal the entries that follow and the reader will fall out of
                // step.
                if (props[nIdx].PropertyType.IsGenericType == true || props[nIdx].CanWrite == false)
                {
                    continue;
                }

                propCount++;
            }

            // Write the number of properties
            bw.Write(propCount);

            for (int nIdx = 0; nIdx < props.Length; nIdx++)
            {
                PropertyInfo prop = props[nIdx];

                if (prop.CanWrite == false || prop.PropertyType.IsGenericType == true)
                {
                    continue;
                }

                object value = prop.GetValue(this, null);

                // Write the property name
                bw.Write(prop.Name);

                // Write the property's type
                bw.Write(prop.PropertyType.AssemblyQualifiedName);

                // Write the property's value as a string
                if (value != null)
                {
                    // Values are stored as ToString text, so a property is only restored correctly
                    // when its type can be rebuilt from that text on load.
                    bw.Write (value.ToString());
                }
                else
                {
                    bw.Write("");
                }
            }

            // Write the number of children
            bw.Write(m_Childs.Count);

            // Get the number of properties of the child data
            propCount = 0;
            // Child data properties are filtered only on CanWrite, unlike node properties. The
            // reader trusts this single count for every child.
            props = AnimNodeChildDatatype.GetProperties();

            for (int nIdx = 0; nIdx < props.Length; nIdx++)
            {
                if (props[nIdx].CanWrite == false)
                {
                    continue;
                }

                propCount++;
            }

            // Write the number of properties a child has
            bw.Write(propCount);

            // Write child info here
            foreach (AnimNodeChildData cd in m_Childs)
            {
                // Write the name of the child
                // Find this child node's index
                bw.Write(((cd.Node != null) ? animTree.Nodes.IndexOf(cd.Node) : -1));

                for (int nIdx = 0; nIdx < props.Length; nIdx++)
                {
                    PropertyInfo prop = props[nIdx];

                    if (prop.CanWrite == false)
                    {
                        continue;
                    }

                    object value = prop.GetValue(cd, null);

                    // Write the property name
                    bw.Write(prop.Name);

                    // Write the property's type
                    bw.Write(prop.PropertyType.AssemblyQualifiedName);

                    // Write the property's value as a string
                    if (value != null)
                    {
                        bw.Write(value.ToString());
                    }
                    else
                    {
                        bw.Write("");
                    }
                }
            }

            // Always returns true. Stream failures surface as exceptions, not as false.
            return true;
        }

        // Read this node from a stream
        public bool ReadFromStream(Stream stream, AnimTree animTree, int NodeIndex)
        {
            if (stream == null)
            {
                return false;
            }

            BinaryReader br = new BinaryReader(stream);

            // Class name read already, read number of properties
            int numProperties = br.ReadInt32();

            for (int nIdx = 0; nIdx < numProperties; nIdx++)
            {
                // Read property name
                string PropertyName = br.ReadString();

                // Read type of property
                string PropertyType = br.ReadString();

                // Read property as string
                string PropertyValue = br.ReadString();

                Core.Serialization.AssignObjectProperty(this, PropertyName, 
                    PropertyType, PropertyValue);
            }

            // Properties loaded, add node to tree if needed
            if (animTree.Nodes.IndexOf(this) == -1)
            {
                animTree.AddNode(this, NodeIndex);
            }

            // This node won't be able to add outputs after it's loaded
            // because the outputs will be loaded from file
            if (EditableOutputs)
            {
                // Editable nodes rebuild their output list entirely from the file. Fixed-output
                // nodes keep their existing list and have entries replaced by position.
                m_Childs.Clear();
            }

            // Read the number of child entries
            int numChilds = br.ReadInt32();
            numProperties = br.ReadInt32();

            for (int nIdx = 0; nIdx < numChilds; nIdx++)
            {
                AnimNodeChildData child = (AnimNodeChildData)Activator.CreateInstance(AnimNodeChildDatatype);

                // Read the node index.
                // -1 specifies that this child has no child
                int childIndex = br.ReadInt32();

                if (childIndex != -1)
                {
                    // Throws when the saved index is beyond the nodes currently in the tree.
                    child.SetNode(animTree.Nodes[childIndex]);
                }

                // Add the child to the list if editable,
                // otherwise overwrite the
                // child data which is dependent on index
                if (EditableOutputs)
                {
                    m_Childs.Add(child);
                }
                else
                {
                    // For fixed-output nodes the file must not hold more children than the node
                    // already has, otherwise the indexer throws.
                    m_Childs[nIdx] = child;
                }

                // Read the properties
                for (int nPropIdx = 0; nPropIdx < numProperties; nPropIdx++)
                {
                    // Read property name
                    string PropertyName = br.ReadString();

                    // Read type of property
                    string PropertyType = br.ReadString();

                    // Read property as string
                    string PropertyValue = br.ReadString();

                    Core.Serialization.AssignObjectProperty(child, PropertyName,
                        PropertyType, PropertyValue);
                }
            }

            return true;
        }
    } // ~AnimNode
} // ~VallaDor.AnimTree
