/*
 * Keeps one level's actors and level sequences, and moves that content between memory and two
 * stored forms. One form is an XML file that SaveToFile writes and ReadFromFile and LoadFromFile
 * read back; the other is a binary content stream that ReadData reads in a fixed field order.
 * Actors and sequence objects are rebuilt by creating their class through Activator and then
 * setting each stored property by name, and saving writes only properties that differ from a
 * freshly created instance of the same class. Sequence links are stored as indices into each
 * sequence's object list, so every object of a sequence is created before any link is restored.
 * Actors join the World either at once through AddActor, when asked and a world is set, or later
 * through AddSpawnedActorsToWorld when spawned at runtime.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using VallaDor.Core;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using VallaDor.Sequences;

namespace VallaDor.Level
{
    /// <summary>
    /// The constructor is protected, so outside code gets a level through CreateEmptyLevel,
    /// CreateLevel or a subclass; disposing a level tears down its sequences and actors and
    /// detaches it from its World.
    /// </summary>
    public class Level : IDisposable
    {
        /// <summary>
        /// Level Name.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Level FileName.
        /// </summary>
        public string FileName
        {
            get
            {
                return m_FileName;
            }
            set
            {
                m_FileName = value;
            }
        }

        /// <summary>
        /// Per-type counters for GenerateObjectName: the value stored for a type is how many names
        /// have been generated for it, which is also the suffix the next name gets. SaveToFile
        /// writes this map and both load paths restore it, so names created after a reload keep
        /// counting from where the saved level stopped instead of reusing suffixes.
        /// </summary>
        private Dictionary<Type, int> m_TypeIdentifiers = new Dictionary<Type, int>();
        private string m_FileName = "";
        private string m_Name = "";

        /// <summary>
        /// Pointer to world object;
        /// </summary>
        private World m_World;
        public World World
        {
            get { return m_World; }
        }

        /// <summary>
        /// Level actors.
        /// </summary>
        private List<Actor> m_Actors = new List<Actor>();
        public List<Actor> Actors
        {
            get { return m_Actors; }
        }

        /// <summary>
        /// Actors created by SpawnActor that already belong to this level but have not yet been
        /// passed to World.AddActor; the world only learns of them when AddSpawnedActorsToWorld
        /// runs, which also empties this list.
        /// </summary>
        private List<Actor> m_PendingSpawnedActors = new List<Actor>();

        private List<LevelSequence> m_LevelSequences = new List<LevelSequence>();
        public List<LevelSequence> Sequences
        {
            get { return m_LevelSequences; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected Level()
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes this level.
        /// </summary>
        public void Dispose()
        {
            // Dispose has no guard, so a second call runs ClearLevel again, which finds empty
            // lists and repeats only the World.RemoveLevel call.
            ClearLevel();
        }
        #endregion

        /// <summary>
        /// Teardown order is sequences first, then actors, then removal from the World, then the
        /// counters and the spawn queue; the pending list is only cleared, not disposed, because
        /// SpawnActor also put its actors in m_Actors.
        /// </summary>
        private void ClearLevel()
        {
            // The loop always takes index 0 and disposes each sequence before it leaves the list,
            // so removal during iteration cannot skip entries.
            while (m_LevelSequences.Count > 0)
            {
                m_LevelSequences[0].Dispose();
                m_LevelSequences.RemoveAt(0);
            }

            // Nothing in this loop removes from m_Actors, so it only ends if disposing an actor
            // takes that actor out of this list.
            while (m_Actors.Count > 0)
            {
                m_Actors[0].Dispose();
            }

            m_Actors.Clear();


            // A level made by CreateEmptyLevel, or loaded but never handed to a World, has no
            // world, so the detach step is skipped.
            if (m_World != null)
            {
                m_World.RemoveLevel(this);
            }

            // Clearing the counters means generated names on a level reused after this start again
            // at suffix 0.
            m_TypeIdentifiers.Clear();
            m_PendingSpawnedActors.Clear();
        }

        /// <summary>
        /// Builds a name from the type's full name and a per-type running number starting at 0.
        /// Example: for a type never seen before, TryGetValue leaves index at 0, the counter is
        /// stored as 1 and the result ends in "_0"; the next call for the same type stores 2 and
        /// returns "_1". Types are counted separately, and nothing checks that the name is not
        /// already used by an actor.
        /// </summary>
        public string GenerateObjectName(Type type)
        {
            int index = 0;
            m_TypeIdentifiers.TryGetValue(type, out index);

            index++;
            m_TypeIdentifiers[type] = index;

            return type.ToString() + "_" + (index - 1);
        }

        /// <summary>
        /// Only sets the back reference; actors already in the level are not passed to
        /// World.AddActor here.
        /// </summary>
        internal void SetWorld(World world)
        {
            m_World = world;
        }

        /// <summary>
        /// Add an actors to the level.
        /// </summary>
        /// <param name="actor">The actor to add.</param>
        /// <param name="bAddToWorld">Whether call needs to be made to World.AddActor()</param>
        public void AddActor(Actor actor, bool bAddToWorld)
        {
            // The level is set on the actor before it enters the list; the true argument is the
            // one difference from AddActorWithName, which passes false for actors whose names come
            // from saved data.
            actor.SetLevel(this, true);
            m_Actors.Add(actor);

            if (m_World != null)
            {
                // With no world yet, or with bAddToWorld false, the actor stays known only to the
                // level; SpawnActor uses the false case and queues the actor instead. Adding the
                // same actor twice lists it twice, since List.Add does not check.
                if (bAddToWorld == true)
                {
                    m_World.AddActor(actor, true);
                }
            }
        }

        /// <summary>
        /// Used to add actors of loaded levels.
        /// When an actor's names is already set we don't want to ReplaceInvalidActorName.
        /// </summary>
        /// <param name="actor">The actor to add.</param>
        /// <param name="bAddToWorld">Whether call needs to be made to World.AddActor()</param>
        public void AddActorWithName(Actor actor, bool bAddToWorld)
        {
            actor.SetLevel(this, false);
            m_Actors.Add(actor);

            if (m_World != null)
            {
                if (bAddToWorld == true)
                {
                    m_World.AddActor(actor, true);
                }
            }
        }

        /// <summary>
        /// Undoes AddActor in reverse: the world forgets the actor first, then the actor's level is
        /// cleared, then the list entry goes. Removing an actor that is not listed leaves m_Actors
        /// unchanged because List.Remove just returns false.
        /// </summary>
        public void RemoveActor(Actor actor)
        {
            if (m_World != null)
            {
                m_World.RemoveActor(actor);
            }

            actor.SetLevel(null, false);
            m_Actors.Remove(actor);
        }

        /// <summary>
        /// Spawns an actor during runtime.
        /// </summary>
        /// <param name="ActorClass">The actor class to spawn.</param>
        /// <returns>The newly created actor instance or null if it fails.</returns>
        public Actor SpawnActor(Type ActorClass, Vector3 location, Quaternion rotation)
        {
            // ActorClass needs a public parameterless constructor; Activator.CreateInstance throws
            // when it cannot build the object, and the cast throws if the class does not derive
            // from Actor.
            Actor newActor = (Actor)Activator.CreateInstance(ActorClass);
            if (newActor != null)
            {
                // The actor joins the level without the world; location and rotation are set after
                // it is listed and queued, so the actor already has its level when those setters
                // run.
                AddActor(newActor, false);

                m_PendingSpawnedActors.Add(newActor);

                newActor.Location = location;
                newActor.Rotation = rotation;
            }

            return newActor;
        }

        /// <summary>
        /// Expects m_World to be set whenever the queue holds actors; each queued actor is passed
        /// to World.AddActor in spawn order and the queue is then emptied, so a second call with no
        /// new spawns does nothing.
        /// </summary>
        internal void AddSpawnedActorsToWorld()
        {
            foreach (Actor actor in m_PendingSpawnedActors)
            {
                m_World.AddActor(actor, true);
            }

            m_PendingSpawnedActors.Clear();
        }

        /// <summary>
        /// Finds an actor by name.
        /// </summary>
        /// <param name="name">The name to find.</param>
        /// <returns>The actor if found, null if not.</returns>
        public Actor FindActor(string name)
        {
            // Linear scan in insertion order using ordinal string equality; with duplicate names
            // the first actor added wins, and a null name matches an actor whose Name is null.
            foreach (Actor a in m_Actors)
            {
                if (name == a.Name)
                {
                    return a;
                }
            }

            return null;
        }

        #region LevelSequences
        public void AddSequence(LevelSequence sequence)
        {
            // A sequence already in the list is ignored entirely, so SetLevel is not called again
            // for it.
            if (m_LevelSequences.IndexOf(sequence) == -1)
            {
                m_LevelSequences.Add(sequence);
                sequence.SetLevel(this);
            }
        }

        public void InsertSequence(LevelSequence sequence, int index)
        {
            // An index at or past the end appends, and a negative index makes List.Insert throw.
            // There is no duplicate check here, so inserting a sequence already present lists it
            // twice.
            if (index >= m_LevelSequences.Count)
            {
                m_LevelSequences.Add(sequence);
            }
            else
            {
                m_LevelSequences.Insert(index, sequence);
            }
            sequence.SetLevel(this);
        }

        public void RemoveSequence(LevelSequence sequence)
        {
            // Removing an unknown sequence is a no-op; a listed one is taken out and its level
            // reset to null but not disposed, so the caller keeps ownership of it.
            if (m_LevelSequences.IndexOf(sequence) != -1)
            {
                m_LevelSequences.Remove(sequence);
                sequence.SetLevel(null);
            }
        }

        /// <summary>
        /// Collects, across all sequences in list order, every sequence object whose runtime type
        /// is exactly EventClass; subclasses of EventClass do not match, and an empty list comes
        /// back when nothing matches.
        /// </summary>
        public List<SequenceEvent> GetEventsOfClass(Type EventClass)
        {
            List<SequenceEvent> eventList = new List<SequenceEvent>();

            foreach (LevelSequence sequence in m_LevelSequences)
            {
                foreach (SequenceObject seqObj in sequence.SequenceObjects)
                {
                    // The cast after this test throws InvalidCastException if EventClass is a
                    // sequence object type that does not derive from SequenceEvent.
                    if (seqObj.GetType() == EventClass)
                    {
                        SequenceEvent seqEvent = (SequenceEvent)seqObj;
                        eventList.Add(seqEvent);
                    }
                }
            }

            return eventList;
        }

        /// <summary>
        /// Same exact-type match as GetEventsOfClass, but each match is raised at once with a null
        /// argument instead of being collected.
        /// </summary>
        public void RaiseAllEventsOfClass(Type EventClass)
        {
            foreach (LevelSequence sequence in m_LevelSequences)
            {
                foreach (SequenceObject seqObj in sequence.SequenceObjects)
                {
                    if (seqObj.GetType() == EventClass)
                    {
                        SequenceEvent seqEvent = (SequenceEvent)seqObj;

                        seqEvent.RaiseEvent(null);
                    }
                }
            }
        }
            
        #endregion //LevelSequences

        /// <summary>
        /// Receives the time that passed since the previous progress report, or since ReadData
        /// started for the first report.
        /// </summary>
        public delegate void LevelLoadProgressUpdateEventHandler(object sender, TimeSpan DeltaTime);
        /// <summary>
        /// Static, so every subscriber hears about every level read through ReadData; the XML path
        /// in LoadFromFile does not raise it.
        /// </summary>
        public static event LevelLoadProgressUpdateEventHandler LevelLoadProgressUpdate;

        public void SaveToFile(string filename)
        {
            // XmlWriter.Create replaces an existing file. The layout written here is what
            // ReadFromFile walks: a root element holding TypeIdentifiers, Actors and Sequences in
            // that order.
            XmlWriter xmlOut = XmlWriter.Create(filename);

            xmlOut.WriteStartDocument();

            xmlOut.WriteStartElement("vallaDor_1.0_Level");

            // Save Type identifiers
            xmlOut.WriteStartElement("TypeIdentifiers");
            // Each counter is written with the assembly-qualified type name so Type.GetType can
            // resolve it on load, and Index is the counter itself, the suffix the next generated
            // name would get.
            foreach (Type type in m_TypeIdentifiers.Keys)
            {
                xmlOut.WriteStartElement("Identifier");
                xmlOut.WriteAttributeString("Class", type.AssemblyQualifiedName);
                xmlOut.WriteAttributeString("Index", m_TypeIdentifiers[type].ToString());
                xmlOut.WriteEndElement();
            }
            xmlOut.WriteEndElement(); // TypeIdentifiers

            // Save Actors
            xmlOut.WriteStartElement("Actors");
            // The Count attributes here and on the other containers are not used by ReadFromFile,
            // which counts elements as it meets them.
            xmlOut.WriteAttributeString("Count", Actors.Count.ToString());
            foreach (Actor actor in Actors)
            {
                WriteActor(actor, xmlOut);
            }
            xmlOut.WriteEndElement(); // Actors

            // Save Sequences
            xmlOut.WriteStartElement("Sequences");
            xmlOut.WriteAttributeString("Count", m_LevelSequences.Count.ToString());
            // Sequences are written in list order and loading adds them back in that order, which
            // keeps sequence positions stable across a save and load.
            foreach (LevelSequence seq in m_LevelSequences)
            {
                WriteLevelSequence(seq, xmlOut);
            }
            xmlOut.WriteEndElement(); // Sequences

            xmlOut.WriteEndElement();

            xmlOut.WriteEndDocument();

            xmlOut.Close();
        }

        /// <summary>
        /// Builds the level from the XML that SaveToFile writes, the way ReadData builds it from
        /// the compiled content.
        /// </summary>
        public void LoadFromFile(string filename)
        {
            LevelData data = ReadFromFile(filename);

            // The counters are copied into a new dictionary, replacing the old map instead of
            // merging into it.
            m_TypeIdentifiers = new Dictionary<Type, int>(data.TypeIdentifiers);

            // Each actor goes straight into m_Actors with SetLevel(this, false) and no World call,
            // so nothing here passes loaded actors to the World.
            foreach (LevelData.ActorData actorData in data.Actors)
            {
                // Records the actor being built in the static lastActorName before anything that
                // can fail for it runs.
                lastActorName = actorData.ActorName;

                // Type.GetType returns null for a class name it cannot resolve, and
                // Activator.CreateInstance then throws, so one unknown actor class stops the whole
                // load.
                Actor actor = (Actor)Activator.CreateInstance(Type.GetType(actorData.ActorClass));
                actor.SetName(actorData.ActorName);
                actor.SetLevel(this, false);
                m_Actors.Add(actor);
                AssignProperties(actor, actorData.ActorProperties);

                foreach (LevelData.ComponentData compData in actorData.ActorComponents)
                {
                    // Only components that the fresh actor already has at the same index, with
                    // exactly the same type, receive the saved name and properties; the rest are
                    // dropped with a warning. Components are never created here, so saved data can
                    // only update ones the actor already has.
                    if (CheckComponentCoherence(compData.ComponentIndex, Type.GetType(compData.ComponentType), actor))
                    {
                        ActorComponent component = actor.Components[compData.ComponentIndex];
                        component.SetName(compData.ComponentName);
                        AssignProperties(component, compData.ComponentProperties);
                    }
                }
            }

            // Each sequence is added through AddSequence, so it belongs to this level before any
            // objects or links are restored.
            foreach (LevelData.SequenceData seqData in data.Sequences)
            {
                LevelSequence sequence = new LevelSequence();
                AddSequence(sequence);

                foreach (LevelData.SequenceObjectData objData in seqData.SequenceObjects)
                {
                    SequenceObject seqObj = (SequenceObject)Activator.CreateInstance(Type.GetType(objData.ObjectClass));
                    sequence.AddSequenceObject(seqObj);
                    AssignProperties(seqObj, objData.ObjectProperties);
                }

                // Connect sequence objects
                for (int o = 0; o < seqData.SequenceObjects.Count; o++)
                {
                    // Links are restored in a second pass because a link may point at an object
                    // later in the list; o and conn.ObjectIndex both index
                    // sequence.SequenceObjects, which lines up with the saved order as long as
                    // AddSequenceObject appends.
                    SequenceObject seqObj = sequence.SequenceObjects[o];

                    // Each entry maps an output index of this object to the connections saved for
                    // it; the target at conn.ObjectIndex must be a SequenceAction or the cast
                    // throws, and ConnectInputOutput takes the target first and this object
                    // second.
                    foreach (KeyValuePair<int, LevelData.OutputLinksData> output in seqData.SequenceObjects[o].OutputLinks)
                    {
                        foreach (LevelData.ConnectionData conn in output.Value.Connections)
                        {
                            SequenceAction seqAction = (SequenceAction)sequence.SequenceObjects[conn.ObjectIndex];
                            sequence.ConnectInputOutput(seqAction, conn.LinkIndex, seqObj, output.Key);
                        }
                    }

                    // Position in this list is the variable slot, so the saved order of
                    // SeqObjVariable elements decides which slot each variable fills; -1 marks an
                    // empty slot and is skipped.
                    List<int> variableLinks = seqData.SequenceObjects[o].VariableLinks;
                    for (int varIndex = 0; varIndex < variableLinks.Count; varIndex++)
                    {
                        if (variableLinks[varIndex] != -1)
                        {
                            SequenceVariable seqVariable = (SequenceVariable)sequence.SequenceObjects[variableLinks[varIndex]];
                            sequence.ConnectVariable(seqObj, varIndex, seqVariable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the properties that ReadFromFile read: generic ones from their deserialized object,
        /// the others from their text.
        /// </summary>
        private static void AssignProperties(object target, List<LevelData.PropertyData> properties)
        {
            // The branch follows the saved type name, matching how it was written: generic
            // property types were stored as XmlSerializer output and arrive as PropertyObject, all
            // others as text in PropertyValue.
            foreach (LevelData.PropertyData propData in properties)
            {
                if (Serialization.GetTypeFromString(propData.PropertyType).IsGenericType)
                {
                    Serialization.AssignObjectProperty(target, propData.PropertyName, propData.PropertyObject);
                }
                else
                {
                    Serialization.AssignObjectProperty(target, propData.PropertyName, propData.PropertyType, propData.PropertyValue);
                }
            }
        }

        /// <summary>
        /// Reads the XML in one forward pass into a LevelData without creating any objects. Each
        /// Actor, Component, Sequence and SequenceObject element becomes the current one, and the
        /// property, output and variable elements that follow attach to whichever matching parent
        /// was opened last, so nesting is taken from document order rather than checked. Elements
        /// not named below, such as the root and the containers, are passed over.
        /// </summary>
        public static LevelData ReadFromFile(string filename)
        {
            LevelData newLevel = new LevelData();
            XmlReader xmlIn = XmlReader.Create(filename);

            LevelData.ActorData curActor = null;
            LevelData.ComponentData curComp = null;
            LevelData.SequenceData curSeq = null;
            LevelData.SequenceObjectData curSeqObject = null;

            // IsStartElement also moves past whitespace and comments to content; the checks below
            // then match on the element name.
            while (xmlIn.Read())
            {
                if (xmlIn.IsStartElement())
                {
                    if (xmlIn.Name == "Identifier")
                    {
                        string typeIdentifier = "";
                        // A missing Index attribute leaves -1, which is stored as the counter; an
                        // unresolvable class is logged and dropped rather than failing the read.
                        int index = -1;

                        if (xmlIn.MoveToAttribute("Class"))
                        {
                            typeIdentifier = xmlIn.Value;
                        }

                        if (xmlIn.MoveToAttribute("Index"))
                        {
                            index = Convert.ToInt32(xmlIn.Value);
                        }

                        Type type = Type.GetType(typeIdentifier);
                        if (type != null)
                        {
                            newLevel.TypeIdentifiers[type] = index;
                        }
                        else
                        {
                            Log.LogError("Class " + typeIdentifier + " not found.");
                        }
                    }
                    else if (xmlIn.Name == "Actor")
                    {
                        // Class and Name keep ActorData's defaults when their attributes are
                        // missing; the actor is listed at once so later Property and Component
                        // elements can attach to it through curActor.
                        curActor = new LevelData.ActorData();
                        if (xmlIn.MoveToAttribute("Class"))
                        {
                            curActor.ActorClass = xmlIn.Value;
                        }

                        if (xmlIn.MoveToAttribute("Name"))
                        {
                            curActor.ActorName = xmlIn.Value;
                        }

                        newLevel.Actors.Add(curActor);
                    }
                    else if (xmlIn.Name == "Property")
                    {
                        // Each Property attaches to the actor opened most recently, which matches
                        // how SaveToFile nests properties inside their Actor element.
                        LevelData.PropertyData propData = new LevelData.PropertyData();

                        if (xmlIn.MoveToAttribute("Name"))
                        {
                            propData.PropertyName = xmlIn.Value;
                        }

                        if (xmlIn.MoveToAttribute("Type"))
                        {
                            propData.PropertyType = xmlIn.Value;
                        }

                        // Type.GetType returns null for an unresolvable or missing type name; such
                        // a value is then kept as raw text.
                        Type type = Type.GetType(propData.PropertyType);
                        // A generic value was written by XmlSerializer as a nested element, so
                        // Read steps the reader off the Property element's attributes to that
                        // child before Deserialize consumes it; the loop's next Read continues
                        // after the deserialized content.
                        if (type != null && type.IsGenericType)
                        {
                            XmlSerializer serializer;
                            serializer = new XmlSerializer(type);
                            xmlIn.Read();

                            propData.PropertyObject = serializer.Deserialize(xmlIn);
                        }
                        else
                        {
                            // Non-generic values were written as plain text, so ReadString returns
                            // that text; a null value saved as empty text comes back as an empty
                            // string, and converting it is left to
                            // Serialization.AssignObjectProperty.
                            propData.PropertyValue = xmlIn.ReadString();
                        }

                        curActor.ActorProperties.Add(propData);
                    }
                    else if (xmlIn.Name == "Component")
                    {
                        curComp = new LevelData.ComponentData();
                        if (xmlIn.MoveToAttribute("Name"))
                        {
                            curComp.ComponentName = xmlIn.Value;
                        }

                        if (xmlIn.MoveToAttribute("Type"))
                        {
                            curComp.ComponentType = xmlIn.Value;
                        }

                        if (xmlIn.MoveToAttribute("Index"))
                        {
                            curComp.ComponentIndex = Convert.ToInt32(xmlIn.Value);
                        }

                        // Index is the position the component had in the actor's Components list
                        // when saved; LoadFromFile uses it with CheckComponentCoherence to find
                        // the live component again.
                        curActor.ActorComponents.Add(curComp);
                    }
                    else if (xmlIn.Name == "ComponentProperty")
                    {
                        LevelData.PropertyData propData = new LevelData.PropertyData();

                        if (xmlIn.MoveToAttribute("Name"))
                        {
                            propData.PropertyName = xmlIn.Value;
                        }

                        if (xmlIn.MoveToAttribute("Type"))
                        {
                            propData.PropertyType = xmlIn.Value;
                        }

                        // Same handling as Property, but the result goes to the component opened
                        // most recently.
                        Type type = Type.GetType(propData.PropertyType);
                        if (type.IsGenericType)
                        {
                            XmlSerializer serializer;
                            serializer = new XmlSerializer(type);
                            xmlIn.Read();

                            propData.PropertyObject = serializer.Deserialize(xmlIn);
                        }
                        else
                        {
                            propData.PropertyValue = xmlIn.ReadString();
                        }

                        curComp.ComponentProperties.Add(propData);
                    }
                    else if (xmlIn.Name == "Sequence")
                    {
                        // A Sequence element starts a new entry; its ObjCount attribute is not
                        // read, since objects are counted as SequenceObject elements arrive.
                        curSeq = new LevelData.SequenceData();
                        newLevel.Sequences.Add(curSeq);
                    }
                    else if (xmlIn.Name == "SequenceObject")
                    {
                        curSeqObject = new LevelData.SequenceObjectData();

                        if (xmlIn.MoveToAttribute("Class"))
                        {
                            curSeqObject.ObjectClass = xmlIn.Value;
                        }

                        // Objects are appended in document order, and that order is the index
                        // space used by every ObjectIndex attribute in the same sequence.
                        curSeq.SequenceObjects.Add(curSeqObject);
                    }
                    else if (xmlIn.Name == "SeqObjProperty")
                    {
                        LevelData.PropertyData propData = new LevelData.PropertyData();

                        if (xmlIn.MoveToAttribute("Name"))
                        {
                            propData.PropertyName = xmlIn.Value;
                        }

                        if (xmlIn.MoveToAttribute("Type"))
                        {
                            propData.PropertyType = xmlIn.Value;
                        }

                        // Same handling as Property, attached to the sequence object opened most
                        // recently.
                        Type type = Type.GetType(propData.PropertyType);
                        if (type.IsGenericType)
                        {
                            XmlSerializer serializer;
                            serializer = new XmlSerializer(type);
                            xmlIn.Read();

                            propData.PropertyObject = serializer.Deserialize(xmlIn);
                        }
                        else
                        {
                            propData.PropertyValue = xmlIn.ReadString();
                        }

                        curSeqObject.ObjectProperties.Add(propData);
                    }
                    else if (xmlIn.Name == "SeqObjOutput")
                    {
                        // An output without OutputIndex is dropped below; a missing InputIndex or
                        // ObjectIndex is kept as -1 and passed on as it is.
                        int outputIndex = -1;
                        LevelData.ConnectionData data = new LevelData.ConnectionData();

                        if (xmlIn.MoveToAttribute("OutputIndex"))
                        {
                            outputIndex = Convert.ToInt32(xmlIn.Value);
                        }

                        if (xmlIn.MoveToAttribute("InputIndex"))
                        {
                            data.LinkIndex = Convert.ToInt32(xmlIn.Value);
                        }
                        else
                        {
                            data.LinkIndex = -1;
                        }

                        if (xmlIn.MoveToAttribute("ObjectIndex"))
                        {
                            data.ObjectIndex = Convert.ToInt32(xmlIn.Value);
                        }
                        else
                        {
                            data.ObjectIndex = -1;
                        }

                        if (outputIndex != -1)
                        {
                            LevelData.OutputLinksData outputData = null;

                            // Connections are grouped per output index, so several SeqObjOutput
                            // elements with the same OutputIndex, one per connection as
                            // WriteSequenceObject writes them, end up in one OutputLinksData.
                            // Outputs that had no connections never appear here.
                            if (!curSeqObject.OutputLinks.TryGetValue(outputIndex, out outputData))
                            {
                                outputData = new LevelData.OutputLinksData();
                                curSeqObject.OutputLinks[outputIndex] = outputData;
                            }
                            outputData.Connections.Add(data);
                        }
                    }
                    else if (xmlIn.Name == "SeqObjVariable")
                    {
                        int objIndex = -1;

                        if (xmlIn.MoveToAttribute("ObjectIndex"))
                        {
                            objIndex = Convert.ToInt32(xmlIn.Value);
                        }

                        // Appended even when ObjectIndex is missing, as -1, so each element keeps
                        // its place and later positions still match their variable slots.
                        curSeqObject.VariableLinks.Add(objIndex);
                    }
                }
            }

            xmlIn.Close();

            return newLevel;
        }

        /// <summary>
        /// Reads the compiled level content.
        /// </summary>
        /// <param name="input">The content reader.</param>
        internal void ReadData(ContentReader input)
        {
            // The compiled form must hold its fields in exactly this order: a leading int that is
            // skipped, the type counters, the actors with their properties and components, then
            // the sequences with their objects and links. Progress is reported once after the
            // counters and then every fourth counted step, where a step is an actor property, a
            // finished actor or a sequence object, and one counter runs across all three kinds.
            int progressCounter = 0;
            DateTime lastProgressTime = DateTime.Now;

            // The leading int32 is read only to advance the stream; its value is not used.
            input.ReadInt32();

            // Read Type identifiers
            m_TypeIdentifiers.Clear();
            // Count-prefixed list of type name and counter pairs; names that no longer resolve are
            // skipped silently, while the XML path logs them.
            int identifierCount = input.ReadInt32();
            for (int i = 0; i < identifierCount; i++)
            {
                string typeIdentifier = input.ReadString();
                int index = input.ReadInt32();

                Type type = Type.GetType(typeIdentifier);
                if (type != null)
                {
                    m_TypeIdentifiers[type] = index;
                }
            }

            // The first report covers the time spent on the counters, measured from the start of
            // ReadData.
            if (LevelLoadProgressUpdate != null)
            {
                DateTime now = DateTime.Now;
                LevelLoadProgressUpdate(this, now.Subtract(lastProgressTime));
                lastProgressTime = now;
            }

            // Read Actors
            int actorCount = input.ReadInt32();
            for (int i = 0; i < actorCount; i++)
            {
                string actorClass = input.ReadString();
                string actorName = input.ReadString();
                // Actors are built as in LoadFromFile, including the lastActorName record and the
                // false flag to SetLevel, and they are not passed to the World here.
                lastActorName = actorName;

                Actor actor = (Actor)Activator.CreateInstance(Type.GetType(actorClass));
                actor.SetName(actorName);
                actor.SetLevel(this, false);
                m_Actors.Add(actor);

                int propertyCount = input.ReadInt32();
                for (int p = 0; p < propertyCount; p++)
                {
                    string propertyName = input.ReadString();
                    string propertyType = input.ReadString();

                    // GetTypeFromString decides how the value that follows is encoded: for a
                    // generic type it is an object read through ContentReader.ReadObject,
                    // otherwise a string passed to AssignObjectProperty with the type name.
                    // Reading the wrong kind would misalign every field after it.
                    Type type = Serialization.GetTypeFromString(propertyType);
                    if (type.IsGenericType)
                    {
                        object existingInstance = null;
                        // existingInstance is always null, so ReadObject builds a new object
                        // rather than filling an existing one.
                        object propertyObject = input.ReadObject<object>(existingInstance);
                        Serialization.AssignObjectProperty(actor, propertyName, propertyObject);
                    }
                    else
                    {
                        string propertyValue = input.ReadString();
                        Serialization.AssignObjectProperty(actor, propertyName, propertyType, propertyValue);
                    }

                    if (LevelLoadProgressUpdate != null)
                    {
                        progressCounter++;
                        // Example with a subscriber: an actor with seven properties raises a
                        // report after its fourth property; the counter is 3 after the seventh,
                        // and finishing the actor makes it 4, which gives a second report. Without
                        // subscribers the counter is not advanced at all.
                        if (progressCounter >= 4)
                        {
                            DateTime now = DateTime.Now;
                            LevelLoadProgressUpdate(this, now.Subtract(lastProgressTime));
                            lastProgressTime = now;
                            progressCounter = 0;
                        }
                    }
                }

                // For each component its name, type and index come first, then
                // CheckComponentCoherence decides whether the component's property block is read
                // and applied. Component property reads do not advance the progress counter.
                int componentCount = input.ReadInt32();
                for (int c = 0; c < componentCount; c++)
                {
                    ActorComponent component = null;

                    string componentName = input.ReadString();
                    string componentType = input.ReadString();
                    int componentIndex = input.ReadInt32();

                    // Type.GetType returning null for the stored name makes the type test fail, so
                    // the component is treated like any other mismatch.
                    if (CheckComponentCoherence(componentIndex, Type.GetType(componentType), actor))
                    {
                        component = actor.Components[componentIndex];
                    }

                    if (component != null)
                    {
                        component.SetName(componentName);

                        propertyCount = input.ReadInt32();
                        for (int p = 0; p < propertyCount; p++)
                        {
                            string propertyName = input.ReadString();
                            string propertyType = input.ReadString();

                            Type type = Serialization.GetTypeFromString(propertyType);
                            if (type.IsGenericType)
                            {
                                object existingInstance = null;
                                object propertyObject = input.ReadObject<object>(existingInstance);
                                Serialization.AssignObjectProperty(component, propertyName, propertyObject);
                            }
                            else
                            {
                                string propertyValue = input.ReadString();
                                Serialization.AssignObjectProperty(component, propertyName, propertyType, propertyValue);
                            }
                        }
                    }
                }

                if (LevelLoadProgressUpdate != null)
                {
                    progressCounter++;
                    if (progressCounter >= 4)
                    {
                        DateTime now = DateTime.Now;
                        LevelLoadProgressUpdate(this, now.Subtract(lastProgressTime));
                        lastProgressTime = now;
                        progressCounter = 0;
                    }
                }
            }

            // Read Sequences
            int sequenceCount = input.ReadInt32();
            // Each sequence goes through AddSequence before its objects, so objects are added to a
            // sequence that already belongs to this level.
            for (int s = 0; s < sequenceCount; s++)
            {
                LevelSequence sequence = new LevelSequence();
                AddSequence(sequence);

                // Objects are created and given their properties first; links are read in a second
                // pass below because they refer to objects by position, including ones later in
                // the same sequence.
                int objectCount = input.ReadInt32();
                for (int o = 0; o < objectCount; o++)
                {
                    string objectClass = input.ReadString();
                    int propertyCount = input.ReadInt32();

                    // The class name and property count are read before the instance is created;
                    // the class must resolve and have a public parameterless constructor, or
                    // Activator.CreateInstance throws.
                    SequenceObject seqObj = (SequenceObject)Activator.CreateInstance(Type.GetType(objectClass));
                    sequence.AddSequenceObject(seqObj);

                    for (int p = 0; p < propertyCount; p++)
                    {
                        string propertyName = input.ReadString();
                        string propertyType = input.ReadString();

                        Type type = Serialization.GetTypeFromString(propertyType);
                        if (type.IsGenericType)
                        {
                            object existingInstance = null;
                            object propertyObject = input.ReadObject<object>(existingInstance);
                            Serialization.AssignObjectProperty(seqObj, propertyName, propertyObject);
                        }
                        else
                        {
                            string propertyValue = input.ReadString();
                            Serialization.AssignObjectProperty(seqObj, propertyName, propertyType, propertyValue);
                        }
                    }

                    if (LevelLoadProgressUpdate != null)
                    {
                        progressCounter++;
                        if (progressCounter >= 4)
                        {
                            DateTime now = DateTime.Now;
                            LevelLoadProgressUpdate(this, now.Subtract(lastProgressTime));
                            lastProgressTime = now;
                            progressCounter = 0;
                        }
                    }
                }

                // Connect sequence objects
                for (int o = 0; o < objectCount; o++)
                {
                    // Link layout per object, in object order: an output count, then for each
                    // output its index and a connection count followed by object index and input
                    // index pairs; then a variable count with one object index per slot, where -1
                    // is an empty slot. Every object carries these counts in the stream, including
                    // ones without links.
                    SequenceObject seqObj = sequence.SequenceObjects[o];

                    int outputCount = input.ReadInt32();
                    for (int outLink = 0; outLink < outputCount; outLink++)
                    {
                        int outputIndex = input.ReadInt32();

                        int connectionCount = input.ReadInt32();
                        for (int conn = 0; conn < connectionCount; conn++)
                        {
                            // objectIndex points into sequence.SequenceObjects; the target must be
                            // a SequenceAction or the cast throws.
                            int objectIndex = input.ReadInt32();
                            int inputIndex = input.ReadInt32();

                            SequenceAction seqAction = (SequenceAction)sequence.SequenceObjects[objectIndex];
                            sequence.ConnectInputOutput(seqAction, inputIndex, seqObj, outputIndex);
                        }
                    }

                    int variableCount = input.ReadInt32();
                    for (int varIndex = 0; varIndex < variableCount; varIndex++)
                    {
                        int objectIndex = input.ReadInt32();
                        if (objectIndex != -1)
                        {
                            SequenceVariable seqVariable = (SequenceVariable)sequence.SequenceObjects[objectIndex];
                            sequence.ConnectVariable(seqObj, varIndex, seqVariable);
                        }
                    }
                }
            }
        }

        private void WriteActor(Actor actor, XmlWriter writer)
        {
            // A fresh instance of the same class is the reference for default values: only
            // properties and components that differ from it are written, so on load any property
            // not written keeps whatever value the class's constructor gives it.
            Actor archetype = (Actor)Activator.CreateInstance(actor.GetType());

            writer.WriteStartElement("Actor");

            writer.WriteAttributeString("Class", actor.GetType().AssemblyQualifiedName);
            writer.WriteAttributeString("Name", actor.Name);

            // Write Actor Data
            WriteActorProperties(actor, archetype, writer);

            writer.WriteStartElement("Components");

            // Count is the actor's full component count, while components skipped below are not
            // written, so it can exceed the number of Component elements.
            writer.WriteAttributeString("Count", actor.Components.Count.ToString());

            int index = 0;
            foreach (ActorComponent component in actor.Components)
            {
                Component compArchetype = null;

                // Components are matched by position only: the component at index i is compared
                // with the archetype's component at index i.
                if (index < archetype.Components.Count)
                {
                    compArchetype = archetype.Components[index];
                }
                else
                {
                    Log.LogWarning("Archetype for actor " + actor.Name + " does not have component " + component.Name + ". Ignoring component.");
                }


                // A type mismatch at the same position is treated like a missing archetype
                // component: it is logged and not written, so its values are absent from the file.
                if (compArchetype != null && compArchetype.GetType() != component.GetType())
                {
                    Log.LogWarning("Component " + index + " of actor " + actor.Name + " has a diferent type that component " + index + " in archetype. Ignoring component.");
                    compArchetype = null;
                }

                if (compArchetype != null)
                {
                    WriteActorComponent(component, compArchetype, index, writer);
                }
                ++index;
            }

            writer.WriteEndElement(); // Components

            writer.WriteEndElement(); // Actor
        }

        /// <summary>
        /// Writes a Property element for each writable public property whose value differs from the
        /// archetype's, comparing with the archetype value's Equals; a null archetype value counts
        /// as equal only when the actor's value is also null. Location and Rotation are written
        /// even when equal, so every saved actor carries its placement.
        /// </summary>
        private void WriteActorProperties(Actor actor, object archetype, XmlWriter writer)
        {
            Type actorType = actor.GetType();
            foreach (System.Reflection.PropertyInfo propInfo in actorType.GetProperties())
            {
                if (propInfo.CanWrite)
                {
                    object actorValue = propInfo.GetValue(actor, null);
                    object archetypeValue = propInfo.GetValue(archetype, null);

                    bool bEquals = false;
                    if (archetypeValue != null)
                    {
                        bEquals = archetypeValue.Equals(actorValue);
                    }
                    else
                    {
                        bEquals = archetypeValue == actorValue;
                    }

                    if ((!bEquals) || (propInfo.Name == "Location" || (propInfo.Name == "Rotation")))
                    {
                        writer.WriteStartElement("Property");

                        writer.WriteAttributeString("Name", propInfo.Name);
                        writer.WriteAttributeString("Type", propInfo.PropertyType.AssemblyQualifiedName);

                        // Generic property types go through XmlSerializer as a nested element and
                        // everything else as ToString text, which is what ReadFromFile expects
                        // when it checks IsGenericType on the same saved type name.
                        if (propInfo.PropertyType.IsGenericType == false)
                        {
                            if (actorValue != null)
                            {
                                writer.WriteValue(actorValue.ToString());
                            }
                            else
                            {
                                // A null non-generic value is written as empty text, so on load it
                                // arrives as an empty string rather than null.
                                writer.WriteValue("");
                            }
                        }
                        else
                        {
                            XmlSerializer serializer;
                            serializer = new XmlSerializer(propInfo.PropertyType);

                            serializer.Serialize(writer, actorValue);
                        }

                        writer.WriteEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// A generic-typed property is written whenever it is writable, because the comparison
        /// below is skipped for generic types and bProcded stays true; with a null archetype every
        /// writable property is written. Index is the component's position in the actor's list,
        /// which is how loading finds the live component again.
        /// </summary>
        private void WriteActorComponent(Component component, object archetype, int index, XmlWriter writer)
        {
            writer.WriteStartElement("Component");

            writer.WriteAttributeString("Name", component.Name);
            writer.WriteAttributeString("Type", component.GetType().AssemblyQualifiedName);
            writer.WriteAttributeString("Index", index.ToString());

            Type actorType = component.GetType();
            foreach (System.Reflection.PropertyInfo propInfo in actorType.GetProperties())
            {
                if (propInfo.CanWrite)
                {
                    bool bProcded = true;
                    if (archetype != null && propInfo.PropertyType.IsGenericType == false)
                    {
                        object actorValue = propInfo.GetValue(component, null);
                        object archetypeValue = propInfo.GetValue(archetype, null);

                        if (archetypeValue != null)
                        {
                            bProcded = !archetypeValue.Equals(actorValue);
                        }
                        else
                        {
                            bProcded = archetypeValue != actorValue;
                        }
                    }

                    if (bProcded)
                    {
                        writer.WriteStartElement("ComponentProperty");

                        writer.WriteAttributeString("Name", propInfo.Name);
                        writer.WriteAttributeString("Type", propInfo.PropertyType.AssemblyQualifiedName);

                        object value = propInfo.GetValue(component, null);
                        if (propInfo.PropertyType.IsGenericType == false)
                        {
                            if (value != null)
                            {
                                writer.WriteValue(value.ToString());
                            }
                            else
                            {
                                writer.WriteValue("");
                            }
                        }
                        else
                        {
                            XmlSerializer serializer;
                            serializer = new XmlSerializer(propInfo.PropertyType);

                            serializer.Serialize(writer, value);
                        }

                        writer.WriteEndElement();
                    }
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// ObjCount is written but not read back; objects are written in list order, and that order
        /// is the index space WriteSequenceObject uses through FindIndexOfSequenceObject for every
        /// link.
        /// </summary>
        private void WriteLevelSequence(LevelSequence sequence, XmlWriter writer)
        {
            writer.WriteStartElement("Sequence");

            writer.WriteAttributeString("ObjCount", sequence.SequenceObjects.Count.ToString());


            foreach (SequenceObject seqObj in sequence.SequenceObjects)
            {
                WriteSequenceObject(seqObj, sequence, writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes an object's properties against a fresh archetype, without the Location and
        /// Rotation exception that actors have, then its links. Actions get both outputs and
        /// variables, events get outputs only, and any other object gets properties alone.
        /// Generic-typed properties here are compared too and skipped when equal.
        /// </summary>
        private void WriteSequenceObject(SequenceObject seqObj, LevelSequence sequence, XmlWriter writer)
        {
            SequenceObject archetype = (SequenceObject)Activator.CreateInstance(seqObj.GetType());

            writer.WriteStartElement("SequenceObject");
            writer.WriteAttributeString("Class", seqObj.GetType().AssemblyQualifiedName);

            Type objType = seqObj.GetType();
            foreach (System.Reflection.PropertyInfo propInfo in objType.GetProperties())
            {
                if (propInfo.CanWrite)
                {
                    object actorValue = propInfo.GetValue(seqObj, null);
                    object archetypeValue = propInfo.GetValue(archetype, null);

                    bool bEquals = false;
                    if (archetypeValue != null)
                    {
                        bEquals = archetypeValue.Equals(actorValue);
                    }
                    else
                    {
                        bEquals = archetypeValue == actorValue;
                    }

                    if (!bEquals)
                    {
                        writer.WriteStartElement("SeqObjProperty");

                        writer.WriteAttributeString("Name", propInfo.Name);
                        writer.WriteAttributeString("Type", propInfo.PropertyType.AssemblyQualifiedName);

                        if (propInfo.PropertyType.IsGenericType == false)
                        {
                            if (actorValue != null)
                            {
                                writer.WriteValue(actorValue.ToString());
                            }
                            else
                            {
                                writer.WriteValue("");
                            }
                        }
                        else
                        {
                            XmlSerializer serializer;
                            serializer = new XmlSerializer(propInfo.PropertyType);

                            serializer.Serialize(writer, actorValue);
                        }

                        writer.WriteEndElement();
                    }
                }
            }

            if (seqObj is SequenceAction)
            {
                SequenceAction seqAction = (SequenceAction)seqObj;
                writer.WriteStartElement("SeqObjOutputs");
                writer.WriteAttributeString("Count", seqAction.OutputLinks.Count.ToString());

                // outputIndex counts every output link, including ones with no written
                // connections, so the saved OutputIndex stays the link's position in OutputLinks.
                // Connections whose Object is null are not written, and one SeqObjOutput is
                // written per connection for ReadFromFile to group back by OutputIndex.
                int outputIndex = 0;
                foreach (SequenceObject.TOutputLink outLink in seqAction.OutputLinks)
                {
                    foreach(SequenceObject.TConnection conn in outLink.Connections)
                    {
                        if (conn.Object != null)
                        {
                            writer.WriteStartElement("SeqObjOutput");
                            writer.WriteAttributeString("OutputIndex", outputIndex.ToString());
                            writer.WriteAttributeString("InputIndex", conn.linkIndex.ToString());
                            // InputIndex is the target's input link number from conn.linkIndex,
                            // and ObjectIndex is the target's position in this sequence.
                            writer.WriteAttributeString("ObjectIndex", sequence.FindIndexOfSequenceObject(conn.Object).ToString());
                            writer.WriteEndElement();
                        }
                    }

                    outputIndex++;
                }
                writer.WriteEndElement();

                writer.WriteStartElement("SeqObjVariables");
                writer.WriteAttributeString("Count", seqAction.VariableLinks.Count.ToString());

                int varIndex = 0;
                // One SeqObjVariable per variable link is written in slot order, whether or not a
                // variable is attached, so the element's position is the slot number on load.
                foreach (SequenceObject.TVariableLink varLink in seqAction.VariableLinks)
                {
                    writer.WriteStartElement("SeqObjVariable");
                    writer.WriteAttributeString("ObjectIndex", sequence.FindIndexOfSequenceObject(varLink.VarObject).ToString());
                    writer.WriteEndElement();

                    varIndex++;
                }
                writer.WriteEndElement();
            }
            else if (seqObj is SequenceEvent)
            {
                SequenceEvent seqEvent = (SequenceEvent)seqObj;
                writer.WriteStartElement("SeqObjOutputs");
                writer.WriteAttributeString("Count", seqEvent.OutputLinks.Count.ToString());

                int outputIndex = 0;
                foreach (SequenceObject.TOutputLink outLink in seqEvent.OutputLinks)
                {
                    foreach (SequenceObject.TConnection conn in outLink.Connections)
                    {
                        if (conn.Object != null)
                        {
                            writer.WriteStartElement("SeqObjOutput");
                            writer.WriteAttributeString("OutputIndex", outputIndex.ToString());
                            writer.WriteAttributeString("InputIndex", conn.linkIndex.ToString());
                            writer.WriteAttributeString("ObjectIndex", sequence.FindIndexOfSequenceObject(conn.Object).ToString());
                            writer.WriteEndElement();
                        }
                    }

                    outputIndex++;
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Name of the actor being built by the most recent LoadFromFile or ReadData; being static,
        /// it is shared by all levels and keeps the last value after loading ends or fails.
        /// </summary>
        protected static string lastActorName = "";

        /// <summary>
        /// Returns true only when ComponentIndex is below the actor's component count and the
        /// component there has exactly ComponentType as its runtime type, so a subclass or a null
        /// ComponentType fails. Each failure is logged as a warning with the actor's name, and the
        /// callers then skip the component.
        /// </summary>
        public static bool CheckComponentCoherence(int ComponentIndex, Type ComponentType, Actor Actor)
        {
            bool bResult = false;

            if (ComponentIndex >= Actor.Components.Count)
            {
                Log.LogWarning("Invalid component index " + ComponentIndex +" in actor " + Actor.Name);
            }
            else if (ComponentType != Actor.Components[ComponentIndex].GetType())
            {
                Log.LogWarning("Component coherence failed. Unexpected component type " + ComponentType + " in actor " + Actor.Name);
            }
            else
            {
                bResult = true;
            }

            return bResult;
        }

        #region Managed Content Adapter

        /// <summary>
        /// Returns a level with no world, actors or sequences; nothing is loaded.
        /// </summary>
        public static Level CreateEmptyLevel()
        {
            Level newLevel = new Level();

            return newLevel;
        }

        /// <summary>
        /// The editor path parses the XML file named by filename through LoadFromFile; otherwise
        /// filename is treated as an asset name under Directories.MapsContentDirectory and loaded
        /// through Engine.Instance.LoadAsset. A level from the editor path has no world until
        /// SetWorld is called.
        /// </summary>
        public static Level CreateLevel(string filename)
        {
            Level newLevel = null;

            if (Engine.Instance.IsEditor == true)
            {
                newLevel = new Level();
                newLevel.LoadFromFile(filename);
            }
            else
            {
                newLevel = Engine.Instance.LoadAsset<Level>(Directories.MapsContentDirectory + Path.DirectorySeparatorChar + filename);
            }

            return newLevel;
        }
        #endregion
    }
}
