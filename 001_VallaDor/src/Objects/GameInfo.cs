/*
 * Holds per-project game settings: the project name, the types to use for the audio manager, the
 * player controller and the player pawn, the pawn mesh resource, and the controlling player index.
 * The types are stored as Type values rather than as instances.
 */
using System;
using Microsoft.Xna.Framework;
using VallaDor.Core;
using VallaDor.Audio;
using VallaDor.Materials;
using VallaDor.Objects.Controllers;

namespace VallaDor.Objects
{
    public class GameInfo
    {
        /// <summary>
        /// The name has no setter, so only this class or a subclass can assign it.
        /// </summary>
        protected string m_ProjectName;
        protected Type m_AudioManagerClass;
        protected Type m_PlayerControllerClass;
        protected Type m_PlayerPawnClass;

        protected ResourceName m_PlayerPawnMesh = new ResourceName();

        /// <summary>
        /// Left unset, this is PlayerIndex.One, the first value of the enum.
        /// </summary>
        private PlayerIndex m_ControllingPlayer;

        public string ProjectName
        {
            get { return m_ProjectName; }
        }

        public Type AudioManagerClass
        {
            get { return m_AudioManagerClass; }
            set { m_AudioManagerClass = value; }
        }

        public Type PlayerControllerClass
        {
            get { return m_PlayerControllerClass; }
            set { m_PlayerControllerClass = value; }
        }

        public Type PlayerPawnClass
        {
            get { return m_PlayerPawnClass; }
            set { m_PlayerPawnClass = value; }
        }

        public ResourceName PlayerPawnMesh
        {
            get { return m_PlayerPawnMesh; }
            set { m_PlayerPawnMesh = value; }
        }

        public PlayerIndex ControllingPlayer
        {
            get { return m_ControllingPlayer; }
            set { m_ControllingPlayer = value; }
        }

        public GameInfo()
        {
            m_AudioManagerClass = typeof(AudioManager);
            m_PlayerControllerClass = typeof(PlayerController);
            // No pawn type is chosen by default, so code that reads PlayerPawnClass must allow for
            // null.
            m_PlayerPawnClass = null;
        }
    }
}
