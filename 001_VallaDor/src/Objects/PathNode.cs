/*
 * Links path nodes by name. The names are stored in m_NextNodeNames, and NextNodes resolves them
 * lazily: any change through the setter, AddNextNode or RemoveNextNode sets a dirty flag. The next
 * read of NextNodes then looks each name up in the level and keeps only PathNode actors.
 * GetNextNode picks one resolved neighbour at random.
 */
namespace VallaDor.Objects
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using VallaDor.Core;
    using VallaDor.Objects;
    using VallaDor.Objects.Components;

    public class PathNode : Actor
    {
        protected float m_fRadius = 32;
        protected List<string> m_NextNodeNames = new List<string>();
        protected List<PathNode> m_NextNodes = new List<PathNode>();
        /// <summary>
        /// Only the NextNodeNames setter, AddNextNode and RemoveNextNode raise this flag. Adding to
        /// the list returned by the NextNodeNames getter does not, so NextNodes keeps the older
        /// resolution.
        /// </summary>
        protected bool m_bUpdateNextNodeList = false;

        public float Radius
        {
            get {
                return m_fRadius;
            }
            set {
                m_fRadius = value;
            }
        }

        public List<PathNode> NextNodes
        {
            get {
                // The flag is cleared after one rebuild, so later reads return the same list until
                // the names change again.
                if (m_bUpdateNextNodeList)
                {
                    UpdateNextNodeList();
                    m_bUpdateNextNodeList = false;
                }
                return m_NextNodes;
            }
        }

        public List<string> NextNodeNames 
        { 
            get { 
                return m_NextNodeNames; 
            } 
            set { 
                m_NextNodeNames = value;
                m_bUpdateNextNodeList = true;
            } 
        }

        public override void InitDefaultValues() {
            base.InitDefaultValues();
            CreateComponents();
        }

        public override void Dispose()
        {
            // Both lists are cleared, so a disposed node reports no neighbours.
            m_NextNodes.Clear();
            m_NextNodeNames.Clear();
            base.Dispose();
        }

        /// <summary>
        /// Adds the next node.
        /// </summary>
        public void AddNextNode(PathNode node)
        {
            // Duplicate names are ignored, and the flag is raised only when a name is actually
            // added.
            if (m_NextNodeNames.IndexOf(node.Name) == -1)
            {
                m_bUpdateNextNodeList = true;
                m_NextNodeNames.Add(node.Name);
            }
        }

        /// <summary>
        /// Removes the next node from the node.
        /// </summary>
        public void RemoveNextNode(PathNode node)
        {
            // The flag is raised even if the name was absent. List.Remove deletes only the first
            // match, which is enough because AddNextNode never stores duplicates.
            m_bUpdateNextNodeList = true;
            m_NextNodeNames.Remove(node.Name);
        }

        /// <summary>
        /// Whether node is a next node of this node
        /// </summary>
        public bool IsNextNode(PathNode node)
        {
            return (m_NextNodeNames.IndexOf(node.Name) != -1);
        }

        /// <summary>
        /// Gets a random next node
        /// </summary>
        public PathNode GetNextNode() {
            PathNode node = null;
            int size = NextNodes.Count;
            if (size > 0)
            {
                // Next(size) returns 0 to size−1, so with three neighbours the index is 0, 1 or 2.
                // The first NextNodes read above may rebuild the list, and the second read reuses
                // it.
                System.Random r = new System.Random();
                int n = r.Next(size);
                node = NextNodes[n];
            }

            return node;
        }

        /// <summary>
        /// Creates the components.
        /// </summary>
        private void CreateComponents()
        {
            ArrowComponent pArrowComponent = new ArrowComponent();
            pArrowComponent.HiddenGame = true;
            AddComponent(pArrowComponent); // Add new component to this object

            SpriteComponent pSprite = new SpriteComponent();
            AddComponent(pSprite);
            pSprite.Texture = new ResourceName("Engine.Textures.PathNode");
            pSprite.HiddenGame = true;
            // The sprite is lifted 16 units on Y from its current location and drawn at 0.75 of
            // its texture size.
            pSprite.Location = pSprite.Location + new Vector3(0, 16, 0);
            pSprite.TextureSizeFactor = 0.75f;
        }

        /// <summary>
        /// Updates the next node list.
        /// </summary>
        private void UpdateNextNodeList()
        {
            m_NextNodes.Clear();
            // Without a level the list stays empty, and because the getter still clears the flag,
            // it is not rebuilt until the names change.
            if (m_Level != null)
            {
                foreach (string node in m_NextNodeNames)
                {
                    Actor actor = m_Level.FindActor(node);
                    // Names with no actor, or with a non-PathNode actor, are skipped, so NextNodes
                    // can be shorter than NextNodeNames.
                    if (actor != null && actor is PathNode)
                    {
                        PathNode pNode = (PathNode)actor;
                        m_NextNodes.Add(pNode);
                    }
                }
            }
        }
    }
}
