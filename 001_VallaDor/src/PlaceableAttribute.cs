using System;

namespace VallaDor
{
    /// <summary>
    /// Determines if an actor is a placeable
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class PlaceableAttribute : Attribute
    {
        /// <summary>
        /// Member holding if the actor is placeable or not.
        /// </summary>
        private bool m_bPlaceable;

        /// <summary>
        /// Member pointing to the editor actor factory to be used to create a
        /// preview actor in the editor.
        /// </summary>
        private string m_EditorFactory;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bPlaceable">True if actor is placeable</param>
        public PlaceableAttribute(bool bPlaceable)
        {
            m_bPlaceable = bPlaceable;
            // With the one-argument form, the default factory name is used. Subclasses that need a
            // custom preview pass the name, as StaticMeshActor and Mover do.
            m_EditorFactory = "DefaultEditorActorFactory";
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bPlaceable">True if actor is placeable</param>
        /// <param name="strEditorActorFactory">Name of the default editor actor factory to use</param>
        public PlaceableAttribute(bool bPlaceable, string strEditorActorFactory)
        {
            m_bPlaceable = bPlaceable;
            // The name is stored as given. Null or an unknown name is not checked here.
            m_EditorFactory = strEditorActorFactory;
        }

        /// <summary>
        /// Whether or not the actor is placeable
        /// </summary>
        public virtual bool Placeable
        {
            // Inherited is true, so a subclass without its own attribute reports its base class's
            // settings.
            get { return m_bPlaceable; }
        }

        /// <summary>
        /// Returns the name of the editor factory
        /// </summary>
        public virtual string EditorFactory
        {
            get { return m_EditorFactory; }
        }
    }
}
