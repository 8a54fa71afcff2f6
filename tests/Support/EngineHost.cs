using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using VallaDor;
using VallaDor.Objects;

namespace Tests.Support
{
    /// <summary>
    /// Starts the engine on the stand-in's headless device, as a game (or, with isEditor, the editor)
    /// does (its debug font comes from the Content folder beside the program), then points its
    /// content at a temporary folder that the test fills with .xnb files (ContentRoot). Dispose shuts the engine down. The engine
    /// is a singleton: tests using this run in the "Engine" collection.
    /// </summary>
    sealed class EngineHost : IDisposable
    {
        private readonly Game m_Game = new Game();
        public readonly string ContentRoot;

        public EngineHost(bool isEditor = false)
        {
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(m_Game);
            m_Game.Tick();	// start-up makes the device
            Engine.Init(graphics.GraphicsDevice, m_Game.Services, isEditor, typeof(GameInfo));

            // The engine offers no setting for its content folder.
            ContentRoot = Directory.CreateTempSubdirectory("vallador-enginetests-").FullName;
            FieldInfo contentField = typeof(Engine).GetField("m_ContentMgr", BindingFlags.NonPublic | BindingFlags.Instance);
            ((ContentManager)contentField.GetValue(Engine.Instance)).RootDirectory = ContentRoot;
        }

        public void Dispose()
        {
            Engine.Shutdown();
            m_Game.Dispose();
            Directory.Delete(ContentRoot, true);
        }
    }
}
