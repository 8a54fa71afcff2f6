using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Components;
using VallaDor.Sequences;

namespace VallaDor.Level
{   
    /// <summary>
    /// Contains information about a level like all the actors and the property
    /// values the user gave them.
    /// </summary>
    public class LevelData
    {
        /// <summary>
        /// Contains all the actors that will have to be spawned for this level.
        /// </summary>
        public List<ActorData> Actors { get { return m_Actors; } }
        /// <summary>
        /// Contains all the sequence objects that compose this level's event system sequence.
        /// </summary>
        public List<SequenceData> Sequences { get { return m_Sequences; } }
        /// <summary>
        /// Maps each type to an identifier number; the dictionary holds at most one number per
        /// type.
        /// </summary>
        public Dictionary<Type, int> TypeIdentifiers { get { return m_TypeIdentifiers; } }

        private List<ActorData> m_Actors = new List<ActorData>();
        private Dictionary<Type, int> m_TypeIdentifiers = new Dictionary<Type, int>(); // provides an identifier number for each type
        private List<SequenceData> m_Sequences = new List<SequenceData>();

        /// <summary>
        /// Saved form of one placed actor: its class, name, property values and components.
        /// </summary>
        public class ActorData
        {
            /// <summary>
            /// Class of the actor to spawn, kept as a string so the data can be serialized.
            /// </summary>
            public string ActorClass;
            /// <summary>
            /// Name of the actor.
            /// </summary>
            public string ActorName;
            /// <summary>
            /// Contains the actor's properties.
            /// </summary>
            public List<PropertyData> ActorProperties = new List<PropertyData>();
            /// <summary>
            /// Contains the actor's components.
            /// </summary>
            public List<ComponentData> ActorComponents = new List<ComponentData>();
        }
        /// <summary>
        /// One named property value, kept both as a string and, where needed, as the object itself.
        /// </summary>
        public class PropertyData
        {
            /// <summary>
            /// Name of the property.
            /// </summary>
            public string PropertyName;
            /// <summary>
            /// A properly qualified type string. The Type.GetType( string ) method is used to obtain
            /// the type from this last.
            /// </summary>
            public string PropertyType;
            /// <summary>
            /// The property value with all the zones converted into propely formatted strings.
            /// </summary>
            public string PropertyValue;
            /// <summary>
            /// The property object. Stored in its native form to avoid string conversion.
            /// Used in sequence objects as it doesn't seem to serializable.
            /// </summary>
            public object PropertyObject;
        }
        /// <summary>
        /// Saved form of one component attached to an actor.
        /// </summary>
        public class ComponentData
        {
            /// <summary>
            /// Type of the component.
            /// A properly qualified type string. The Type.GetType( string ) method is used to obtain
            /// the type from this last.
            /// </summary>
            public string ComponentType;
            /// <summary>
            /// Name of the component.
            /// </summary>
            public string ComponentName;
            /// <summary>
            /// This index can be used to make sure the actor is spawned with the same components
            /// in the same order.
            /// </summary>
            public int ComponentIndex;
            /// <summary>
            /// Contains all the component's properties.
            /// </summary>
            public List<PropertyData> ComponentProperties = new List<PropertyData>();
        }

        /// <summary>
        /// Sequence data.
        /// </summary>
        public class SequenceData
        {
            /// <summary>
            /// Objects are kept in list order; connections and variable links refer to them by
            /// their position in this list.
            /// </summary>
            public List<SequenceObjectData> SequenceObjects = new List<SequenceObjectData>();
        }
        /// <summary>
        /// Saved form of one sequence object: its class, its properties and its links to other
        /// objects by index.
        /// </summary>
        public class SequenceObjectData
        {
            public string ObjectClass = null;
            public List<PropertyData> ObjectProperties = new List<PropertyData>();
            /// <summary>
            /// Keyed by output link number, so outputs without connections need no entry.
            /// </summary>
            public Dictionary<int, OutputLinksData> OutputLinks = new Dictionary<int, OutputLinksData>();
            /// <summary>
            /// Each entry is the index of a variable object in the owning sequence's object list.
            /// </summary>
            public List<int> VariableLinks = new List<int>();
        }
        /// <summary>
        /// All the connections leaving one output link.
        /// </summary>
        public class OutputLinksData
        {
            public List<ConnectionData> Connections = new List<ConnectionData>();
        }
        /// <summary>
        /// A link to input LinkIndex of the object at ObjectIndex in the same sequence.
        /// </summary>
        public class ConnectionData
        {
            public int ObjectIndex;
            public int LinkIndex;
        }
    }
}
