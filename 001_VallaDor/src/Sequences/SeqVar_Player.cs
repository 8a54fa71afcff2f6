using System;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using VallaDor.Objects.Controllers;

namespace VallaDor.Sequences
{
    /// <summary>
    /// This is a player object, generally valid for all players
    /// but in practice is going to be the main player.
    /// </summary>
    public class SeqVar_Player : SeqVar_Object
    {
        /// <summary>
        /// Object name
        /// </summary>
        public string ObjectName
        {
            // Used so we can save it
            get { return ""; }
            // The property always reads back as empty and ignores writes, so saving stores nothing
            // and loading restores nothing. The player is looked up at run time instead.
            set { }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SeqVar_Player()
        {
            Caption = "Player";
        }

        /// <summary>
        /// Returns the object (player 0)
        /// </summary>
        /// <returns>Object</returns>
        public override Objects.Object GetObject()
        {
            // In the editor there is no running world, so this returns null there. Callers must
            // handle null.
            if (!Engine.Instance.IsEditor)
                return m_LevelSequence.Level.World.GetPlayer(0);

            return null;
        }

        /// <summary>
        /// Updates the caption string.
        /// </summary>
        public override void UpdateCaption()
        {
            this.Caption = "Player";
        }
    }
}
