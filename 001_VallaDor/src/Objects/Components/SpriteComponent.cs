/*
 * Draws a textured quad that always faces the camera, sized from the texture's pixel dimensions
 * times a size factor and placed at the component's world translation. The Texture setter manages
 * a texture obtained from the resource manager, releasing the old one and loading a new one only
 * when the name or the loaded resource no longer matches. LoadResources re-runs that setter with
 * the stored name, while UnloadResources and Dispose release the texture. Both render paths
 * rebuild the same four vertices on every call from the camera's inverse view matrix, using the
 * default diffuse texture when none is loaded. They then draw the vertices as a two-triangle fan,
 * either with the pick-buffer shader or with the unlit G-buffer shader.
 */
#region Using Directives

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using VallaDor.Core;
using VallaDor.Shaders;

#endregion Using Directives

namespace VallaDor.Objects.Components
{
    /// <summary>
    /// Sprite component
    /// </summary>
    public class SpriteComponent : PrimitiveComponent
    {
        #region Variables

        /// <summary>
        /// Texture name
        /// </summary>
        protected ResourceName m_TextureName = new ResourceName();

        /// <summary>
        /// Texture
        /// </summary>
        protected Core.Texture m_Texture = null;

        /// <summary>
        /// Size factor
        /// </summary>
        protected float m_fTextureSizeFactor = 1f;

        /// <summary>
        /// Vertex declaration
        /// </summary>
        private VertexDeclaration m_Decl;

        /// <summary>
        /// Vertices
        /// </summary>
        private VertexPositionTexture[] m_Vertices = new VertexPositionTexture[4];

        #endregion Variables

        #region Accessors

        /// <summary>
        /// Get/Set the texture name
        /// </summary>
        public ResourceName Texture
        {
            get { return m_TextureName; }
            set
            {
                // bLoad decides whether the texture must be swapped. Three cases set it: the name
                // differs; the name is the same and valid but nothing is loaded (for example after
                // UnloadResources); or a loaded texture's own resource name does not match value.
                bool bLoad = false;

                if (m_TextureName.FullName != value.FullName)
                {
                    bLoad = true;
                }
                else if (value.IsValid == true && m_Texture == null)
                {
                    bLoad = true;
                }
                else if (m_Texture != null)
                {
                    // This catches a loaded texture whose resource name disagrees with the
                    // requested name, even though m_TextureName already equals value.
                    if (m_Texture.ResourceName.FullName != value.FullName)
                    {
                        bLoad = true;
                    }
                }

                if ( bLoad == true )
                {
                    // The old texture is handed back to the resource manager before any new one is
                    // loaded. If the new name is invalid, m_Texture stays null and the renderers
                    // fall back to the default texture.
                    if (m_Texture != null)
                    {
                        Engine.Instance.ResourceMgr.ReleaseTexture(m_Texture);
                        m_Texture = null;
                    }

                    if (value.IsValid == true)
                    {
                        m_Texture = Engine.Instance.ResourceMgr.LoadTexture(value);
                    }
                }

                // The name is stored even when nothing was loaded or the name is invalid, so a
                // later LoadResources can retry with it.
                m_TextureName = value;
            }
        }

        /// <summary>
        /// Get/Set texture size factor
        /// </summary>
        public float TextureSizeFactor
        {
            get { return m_fTextureSizeFactor; }
            set { m_fTextureSizeFactor = value; }
        }

        #endregion Accessors

        /// <summary>
        /// Constructor
        /// </summary>
        public SpriteComponent()
        {
            // The vertex declaration is created once per component from the VertexPositionTexture
            // layout and is disposed in Dispose.
            m_Decl = new VertexDeclaration(Engine.Instance.Device, VertexPositionTexture.VertexElements);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose ()
        {
            if (m_Texture != null)
            {
                Engine.Instance.ResourceMgr.ReleaseTexture(m_Texture);
                m_Texture = null;
            }
			
			if (m_Decl != null)
			{
				m_Decl.Dispose();
				m_Decl = null;
			}
			
            base.Dispose();
        }

        /// <summary>
        /// Load all resources needed by this component
        /// </summary>
        public override void LoadResources()
        {
            base.LoadResources();
            // Assigning the stored name back through the setter reloads the texture. The names are
            // equal, so a load happens only when the name is valid and m_Texture is null, as it is
            // after UnloadResources.
            Texture = m_TextureName;
        }

        /// <summary>
        /// Unload all resources needed by this component
        /// </summary>
        public override void UnloadResources()
        {
            base.UnloadResources();

            if (m_Texture != null)
            {
                // Only the texture is released here. m_TextureName is kept so that LoadResources
                // can restore the texture later.
                Engine.Instance.ResourceMgr.ReleaseTexture(m_Texture);
                m_Texture = null;
            }
        }

        #region Renderers

        /// <summary>
        /// Render the object to the pick buffer
        /// </summary>
        internal override void RenderToPickBuffer()
        {
            base.RenderToPickBuffer();

            // Get camera inverse view transform
            Matrix InverseView = Matrix.Invert(Engine.Instance.RenderView.Camera.ViewMatrix);

            // Falling back to the engine's default diffuse texture means a sprite with no loaded
            // texture still gets a size and still writes to the pick buffer.
            Core.Texture tex = m_Texture;
            if (tex == null)
            {
                tex = Engine.Instance.ResourceMgr.DefaultTextureDiffuse;
            }

            // Build vertices
            float fWidth = tex.Width * m_fTextureSizeFactor;
            // For example, a 64x32 texture with a factor of 0.5 gives a 32 by 16 quad, with
            // corners at plus or minus 16 along the camera's right axis and plus or minus 8 along
            // its up axis.
            float fHeight = tex.Height * m_fTextureSizeFactor;
            // Up and Right of the inverse view matrix are the camera's axes in world space, so the
            // quad lies in the camera plane, centred on the local origin. The corner order
            // top-left, top-right, bottom-right, bottom-left forms a valid triangle fan.
            m_Vertices[0].Position = (InverseView.Up * fHeight * 0.5f) - (InverseView.Right * fWidth * 0.5f);
            m_Vertices[1].Position = (InverseView.Up * fHeight * 0.5f) + (InverseView.Right * fWidth * 0.5f);
            m_Vertices[2].Position = (-InverseView.Up * fHeight * 0.5f) + (InverseView.Right * fWidth * 0.5f);
            m_Vertices[3].Position = (-InverseView.Up * fHeight * 0.5f) - (InverseView.Right * fWidth * 0.5f);
            // Texture coordinate (0,0) is mapped to the top-left corner, so the image appears
            // upright as seen from the camera.
            m_Vertices[0].TextureCoordinate = new Vector2(0f, 0f);
            m_Vertices[1].TextureCoordinate = new Vector2(1f, 0f);
            m_Vertices[2].TextureCoordinate = new Vector2(1f, 1f);
            m_Vertices[3].TextureCoordinate = new Vector2(0f, 1f);

            // Set world matrix
            // Ignore world rotation and scale
            Engine.Instance.WorldMatrix = Matrix.CreateTranslation(WorldMatrix.Translation);

			// Set vertex declaration
			Engine.Instance.Device.VertexDeclaration = m_Decl;
			
            // Grab shader
            ShaderFillPickBuffer shader = Engine.Instance.ResourceMgr.PickBufferFillShader;
            // The owning actor's id is handed to the pick shader, so the pixels this quad covers
            // in the pick buffer identify that actor.
            shader.SetId(Owner.ActorId);
            shader.SetParameters(null);

            // Render shader vertices
            shader.Effect.Begin();
            // The draw is bracketed by Begin and End on the effect and its first pass. A fan of 4
            // vertices yields the 2 triangles requested.
            shader.Effect.Techniques[0].Passes[0].Begin();
            {
                Engine.Instance.Device.DrawUserPrimitives(PrimitiveType.TriangleFan, m_Vertices, 0, 2);
            }
            shader.Effect.Techniques[0].Passes[0].End();
            shader.Effect.End();
        }

        /// <summary>
        /// This will be called when deferred rendering mode is used
        /// </summary>
        internal override void RenderDeferred(Vector3 highLight)
        {
            base.RenderDeferred(highLight);

            // Get camera inverse view transform
            Matrix InverseView = Matrix.Invert(Engine.Instance.RenderView.Camera.ViewMatrix);

            Core.Texture tex = m_Texture;
            if (tex == null)
            {
                tex = Engine.Instance.ResourceMgr.DefaultTextureDiffuse;
            }

            // Build vertices
            float fWidth = tex.Width * m_fTextureSizeFactor;
            // This path sizes and builds the quad exactly like RenderToPickBuffer, so a sprite is
            // picked over the same area it is drawn on.
            float fHeight = tex.Height * m_fTextureSizeFactor;
            m_Vertices[0].Position = (InverseView.Up * fHeight * 0.5f) - (InverseView.Right * fWidth * 0.5f);
            m_Vertices[1].Position = (InverseView.Up * fHeight * 0.5f) + (InverseView.Right * fWidth * 0.5f);
            m_Vertices[2].Position = (-InverseView.Up * fHeight * 0.5f) + (InverseView.Right * fWidth * 0.5f);
            m_Vertices[3].Position = (-InverseView.Up * fHeight * 0.5f) - (InverseView.Right * fWidth * 0.5f);
            m_Vertices[0].TextureCoordinate = new Vector2(0f, 0f);
            m_Vertices[1].TextureCoordinate = new Vector2(1f, 0f);
            m_Vertices[2].TextureCoordinate = new Vector2(1f, 1f);
            m_Vertices[3].TextureCoordinate = new Vector2(0f, 1f);

            // Set world matrix
            // Ignore world rotation and scale
            Engine.Instance.WorldMatrix = Matrix.CreateTranslation(WorldMatrix.Translation);

            // Set vertex declaration
            Engine.Instance.Device.VertexDeclaration = m_Decl;

            // Grab shader
            Shader shader = Engine.Instance.ResourceMgr.RenderGBufferUnlitShader;
            // The world-view-projection matrix is read only after Engine.Instance.WorldMatrix has
            // been set to the sprite's translation above.
            shader.Effect.Parameters["WorldViewProj"].SetValue(Engine.Instance.WorldViewProjectionMatrix);
            // ViewDistance is the depth range between the clip planes. For example, far 1000 and
            // near 1 gives 999.
            shader.Effect.Parameters["ViewDistance"].SetValue(Engine.Instance.RenderView.Camera.FarClipPlane - Engine.Instance.RenderView.Camera.NearClipPlane);
            // A zero-length highlight means no highlight, so white is used. Any other highlight
            // replaces white entirely rather than being added to it.
            if (highLight.LengthSquared() == 0f)
            {
                shader.Effect.Parameters["EmissiveColor"].SetValue(Color.White.ToVector3());
            }
            else
            {
                shader.Effect.Parameters["EmissiveColor"].SetValue(highLight);
            }
            // The sprite's texture, or the default one, is bound as the unlit shader's
            // EmissiveMap.
            shader.Effect.Parameters["EmissiveMap"].SetValue((Microsoft.Xna.Framework.Graphics.Texture)tex.XnaTexture);
            // Render runs the "Default" technique and calls the delegate to issue the draw. The
            // delegate uses the m_Vertices array filled above.
            shader.Render(
                "Default",
                delegate()
                {
                    Engine.Instance.Device.DrawUserPrimitives(PrimitiveType.TriangleFan, m_Vertices, 0, 2);
                },
                null);
        }

        #endregion Renderers

    }
}
