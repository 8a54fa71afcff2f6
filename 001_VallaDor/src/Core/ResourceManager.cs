using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using VallaDor.Models;
using VallaDor.Materials;
using VallaDor.Shaders;
using VallaDor.Animation;
using VallaDor.AnimTree;

namespace VallaDor.Core
{
	/// <summary>
	/// Shared cache of engine resources keyed by ResourceName.FullName. Every Load call adds one
	/// reference (a fresh resource starts at whatever count its constructor or factory gives) and
	/// each must be matched by the Release call of the same kind; the resource is removed and
	/// disposed only when its count reaches zero.
	/// </summary>
	public class ResourceManager : IDisposable
	{
		// Textures by resource name.
		protected Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

		// Materials by resource name.
		protected Dictionary<string, BaseMaterial> m_Materials = new Dictionary<string, BaseMaterial>();
		
		// Shaders by resource name.
		protected Dictionary<string, Shader> m_Shaders = new Dictionary<string, Shader>();
		
		// Static Meshes by resource name.
		protected Dictionary<string, StaticMesh> m_StaticMeshes = new Dictionary<string, StaticMesh>();

		// Skeletal Meshes by resource name.
		protected Dictionary<string, SkeletalMesh> m_SkeletalMeshes = new Dictionary<string, SkeletalMesh>();

		// Animation sets by resource name.
		protected Dictionary<string, AnimationSet> m_AnimationSets = new Dictionary<string, AnimationSet>();

		// Default Texture with color map.
		protected Texture m_DefaultTextureDiffuse = null;

		// Default Texture with normal map.
		protected Texture m_DefaultTextureNormal = null;

		// Default Texture with single-channel
		protected Texture m_DefaultTextureWhite = null;

		/// <summary>
		/// Loaded lazily by LineShader; holds one reference in m_Shaders until Dispose releases it.
		/// </summary>
		protected Shader m_LineShader = null;

		protected Shader m_PickBufferClearShader = null;

		// Shader to apply selection effect to normal objects (not skinned).
		protected ShaderSelection m_SelectionShader = null;

		// Shader to apply selection effect to skinned objects.
		protected ShaderSelectionSkin m_SelectionSkinShader = null;

		// Shader used to fill the pick buffer for color picking.
		protected ShaderFillPickBuffer m_PickBufferFillShader = null;
		/// <summary>
		/// Shader used to fill the pick buffer for color picking on skinned objects.
		/// </summary>
		protected ShaderFillPickBufferSkin m_PickBufferFillSkinShader = null;

		// Shader to apply a ShockWave effect to an existing scene.
		protected Shader m_ShockWaveShader = null;

		// Default material.
		protected BaseMaterial m_DefaultMaterial = null;

		// Clears the GBuffer Render Targets.
		protected Shader m_ClearGBufferShader = null;

		// First pass of the deferred renderer. Writes attributes of meshes to the GBuffers.
		protected Shader m_RenderGBufferShader = null;

		// First pass of the deferred renderer. Writes attributes of meshes to the GBuffers.
		protected RenderGBufferUnlitShader m_RenderGBufferUnlitShader = null;

		// Adds lighting produced by a directional light source to the light pre-pass render target (light accumulation buffer).
		protected Shader m_DirectionalLightShader = null;

		// Adds lighting produced by a point light source to the light pre-pass render target (light accumulation buffer).
		protected Shader m_PointLightShader = null;

		// Combines normal lighting pass with additional lights, effects.
		protected Shader m_CombineFinalShader = null;

		// Combines post-processed bloom-extract with the fully lit scene.
		protected Shader m_BloomCombineShader = null;

		// Extracts areas of the fully lit scene that contribute to bloom (offset-based bloom).
		protected Shader m_BloomExtractShader = null;

		// Gaussian Blurr.
		protected Shader m_GaussianBlurShader = null;

		// Sphere used for debug purposes.
		protected Model m_SphereModel = null;

		//
		// Default texture with UV-index bitmap.
		//
		public Texture DefaultTextureDiffuse
		{
			get
			{
				// Lazy load keeps one extra reference for the manager's lifetime; Dispose releases
				// it. A failed load leaves the field null, so the next access tries again.
				if (m_DefaultTextureDiffuse == null)
				{
					m_DefaultTextureDiffuse = LoadTexture(new ResourceName("Engine.Textures.DefaultDiffuse"));
				}

				return m_DefaultTextureDiffuse;
			}
		}

		//
		// Default texture with straight up normals.
		// 
		public Texture DefaultTextureNormal
		{
			get
			{
				if (m_DefaultTextureNormal == null)
				{
					m_DefaultTextureNormal = LoadTexture(new ResourceName("Engine.Textures.DefaultNormal"));
				}

				return m_DefaultTextureNormal;
			}
		}

		//
		// Default texture that sets displacement maps, alpha maps etc to full.
		//
		public Texture DefaultTextureWhite
		{
			get
			{
				if (m_DefaultTextureWhite == null)
				{
					m_DefaultTextureWhite = LoadTexture(new ResourceName("Engine.Textures.DefaultWhite"));
				}

				return m_DefaultTextureWhite;
			}
		}

		//
		// LineShader
		//
		public Shader LineShader
		{
			get
			{
				if (m_LineShader == null)
				{
					m_LineShader = LoadShader(new ResourceName("Engine.Shaders.LineRendering"), typeof(Shader));
				}
				
				return m_LineShader;
			}
		}

		//
		// PickBufferClearShader
		//
		public Shader PickBufferClearShader
		{
			get
			{
				if (m_PickBufferClearShader == null)
				{
					m_PickBufferClearShader = LoadShader(new ResourceName("Engine.Shaders.ClearPickBuffer"), typeof(Shader));
				}
				
				return m_PickBufferClearShader;
			}
		}

		//
		// Shader to apply selection effect to normal objects (not skinned)
		//
		public ShaderSelection SelectionShader
		{
			get
			{
				if (m_SelectionShader == null)
				{
					// The "as" cast yields null if the cached shader under this name was first
					// created with a different class, because LoadShader reuses the cached
					// instance regardless of the requested type.
					m_SelectionShader = LoadShader(new ResourceName("Engine.Shaders.SelectionEffect"), typeof(ShaderSelection)) as ShaderSelection;
				}

				return m_SelectionShader;
			}
		}

		//
		// Shader to apply selection effect to normal objects (skinned)
		//
		public ShaderSelectionSkin SelectionSkinShader
		{
			get
			{
				if (m_SelectionSkinShader == null)
				{
					m_SelectionSkinShader = LoadShader(new ResourceName("Engine.Shaders.SelectionEffectSkin"), typeof(ShaderSelectionSkin)) as ShaderSelectionSkin;
				}

				return m_SelectionSkinShader;
			}
		}

		//
		// Shader to fill pick buffer.
		//
		public ShaderFillPickBuffer PickBufferFillShader
		{
			get
			{
				if (m_PickBufferFillShader == null)
				{
					m_PickBufferFillShader = LoadShader(new ResourceName("Engine.Shaders.FillPickBuffer"), typeof(ShaderFillPickBuffer)) as ShaderFillPickBuffer;
				}

				return m_PickBufferFillShader;
			}
		}

		//
		// Shader to fill pick buffer (skinned).
		//
		public ShaderFillPickBufferSkin PickBufferFillSkinShader
		{
			get
			{
				if (m_PickBufferFillSkinShader == null)
				{
					m_PickBufferFillSkinShader = LoadShader(new ResourceName("Engine.Shaders.FillPickBufferSkin"), typeof(ShaderFillPickBufferSkin)) as ShaderFillPickBufferSkin;
				}

				return m_PickBufferFillSkinShader;
			}
		}

		//
		// Shader to apply a ShockWave effect.
		//
		public Shader ShockWaveShader
		{
			get
			{
				if (m_ShockWaveShader == null)
				{
					m_ShockWaveShader = LoadShader(new ResourceName("Engine.Shaders.ShockWave"), typeof(Shader));
				}

				return m_ShockWaveShader;
			}
		}

		//
		// Default material.
		//
		public BaseMaterial DefaultMaterial
		{
			get
			{
				// The two shaders below are loaded with a reference each but are not kept in
				// fields, so Dispose never releases them here; they are logged as unreleased at
				// shutdown.
				if (m_DefaultMaterial == null)
				{
					// Standard diffuse shaders.
					Shader staticShader = LoadShader(new ResourceName("Engine.Shaders.RenderGBufferDiffuse"), typeof(RenderGBufferDiffuseShader));
					// The "as" cast gives null if the loaded shader does not derive from
					// ShaderSkin.
					ShaderSkin skeletalShader = LoadShader(new ResourceName("Engine.Shaders.RenderGBufferDiffuseSkin"), typeof(RenderGBufferDiffuseSkinShader)) as ShaderSkin;

					// The default material is built directly and never added to m_Materials, so
					// LoadMaterial never returns it and ReleaseMaterial ignores it.
					m_DefaultMaterial = new StdDiffuse(staticShader, skeletalShader);
				
					var mat = m_DefaultMaterial as StdDiffuse;
					mat.EmissiveColor = new Microsoft.Xna.Framework.Graphics.Color(4, 4, 4);
					// Reading DefaultTextureDiffuse here loads that texture if it is not loaded
					// yet.
					mat.DiffuseMapName = DefaultTextureDiffuse.ResourceName;
				}

				return m_DefaultMaterial;
			}
		}

		//
		// Clears the GBuffer Render Targets.
		//
		public Shader ClearGBufferShader
		{
			get
			{
				if (m_ClearGBufferShader == null)
				{
					// Clears GBuffers for a new frame.
					m_ClearGBufferShader = LoadShader(new ResourceName("Engine.Shaders.ClearGBuffer"), typeof(Shader));
				}

				return m_ClearGBufferShader;
			}
		}

		//
		// First pass of the deferred renderer. Writes attributes of meshes to the GBuffers.
		//
		public Shader RenderGBufferShader
		{
			get
			{
				if (m_RenderGBufferShader == null)
				{
					// Fills the GBuffers.
					m_RenderGBufferShader = LoadShader(new ResourceName("Engine.Shaders.RenderGBuffer"), typeof(Shader));
				}

				return m_RenderGBufferShader;
			}
		}

		//
		// First pass for unlit objects. Writes attributes of meshes to the GBuffers.
		//
		public RenderGBufferUnlitShader RenderGBufferUnlitShader
		{
			get
			{
				if (m_RenderGBufferUnlitShader == null)
				{
					// Fills parts of the GBuffer.
					m_RenderGBufferUnlitShader = LoadShader(new ResourceName("Engine.Shaders.RenderGBufferUnlit"), typeof(RenderGBufferUnlitShader)) as RenderGBufferUnlitShader;
				}

				return m_RenderGBufferUnlitShader;
			}
		}
		
		//
		// Adds lighting produced by a directional light source to the light pre-pass render target (light accumulation buffer).
		//
		public Shader DirectionalLightShader
		{
			get
			{
				if (m_DirectionalLightShader == null)
				{
					// Takes light color and renders lighting into an rgba buffer (first rgb, then a).
					m_DirectionalLightShader = LoadShader(new ResourceName("Engine.Shaders.DirectionalLight"), typeof(Shader));
				}

				return m_DirectionalLightShader;
			}
		}
		
		//
		// Adds lighting produced by a point light source to the light pre-pass render target (light accumulation buffer).
		//
		public Shader PointLightShader
		{
			get
			{
				if (m_PointLightShader == null)
				{
					m_PointLightShader = LoadShader(new ResourceName("Engine.Shaders.PointLight"), typeof(Shader));
				}

				return m_PointLightShader;
		}
		}

		//
		// Combines normal lighting pass with additional lights.
		//
		public Shader CombineFinalShader
		{
			get
			{
				if (m_CombineFinalShader == null)
				{
					m_CombineFinalShader = LoadShader(new ResourceName("Engine.Shaders.CombineFinal"), typeof(Shader));
				}

				return m_CombineFinalShader;
			}
		}

		//
		// Combines post-processed bloom-extract with the fully lit scene.
		//
		public Shader BloomCombineShader
		{
			get
			{
				if (m_BloomCombineShader == null)
				{
					m_BloomCombineShader = LoadShader(new ResourceName("Engine.Shaders.BloomCombine"), typeof(Shader));
				}
				
				return m_BloomCombineShader;
			}
		}

		//
		// Extracts areas of the fully lit scene that contribute to bloom.
		//
		public Shader BloomExtractShader
		{
			get
			{
				if (m_BloomExtractShader == null)
				{
					m_BloomExtractShader = LoadShader(new ResourceName("Engine.Shaders.BloomExtract"), typeof(Shader));
				}
				
				return m_BloomExtractShader;
			}
		}

		//
		// Gaussian Blurr.
		//
		public Shader GaussianBlurShader
		{
			get
			{
				if (m_GaussianBlurShader == null)
				{
					m_GaussianBlurShader = LoadShader(new ResourceName("Engine.Shaders.GaussianBlur"), typeof(Shader));
				}
				
				return m_GaussianBlurShader;
			}
		}

		//
		// Sphere mesh.
		//
		public Model SphereModel
		{
			get
			{
				if (m_SphereModel == null)
				{
					// Loaded through the engine's asset loader, not through these caches, so it
					// has no reference count and Dispose does not touch it.
					m_SphereModel = Engine.Instance.LoadAsset<Model>("Packages/Engine/Meshes/sphere");
				}

				return m_SphereModel;
			}
		}

		/// <summary>
		/// Releases the manager's own lazily loaded references, then disposes anything still cached
		/// and logs each one as unreleased. Meshes and animation sets go before materials, and
		/// materials before textures and shaders.
		/// </summary>
		public void Dispose()
		{
			// DefaultTextureWhite, the shockwave, GBuffer, light, combine, bloom and blur shaders
			// are not released here and end up in the unreleased loops below.
			ReleaseTexture(m_DefaultTextureDiffuse);
			ReleaseTexture(m_DefaultTextureNormal);

			ReleaseShader(m_LineShader);
			ReleaseShader(m_PickBufferClearShader);
			ReleaseShader(m_SelectionShader);
			ReleaseShader(m_SelectionSkinShader);
			ReleaseShader(m_PickBufferFillShader);
			ReleaseShader(m_PickBufferFillSkinShader);

			if(m_DefaultMaterial != null)
			{
				m_DefaultMaterial.Dispose();
			}

			// Anything still cached at this point was loaded more times than it was released.
			foreach (KeyValuePair<string, AnimationSet> pair in m_AnimationSets)
			{
				Log.LogError("Unreleased animation set -> " + pair.Value.ResourceName.FullName);
				pair.Value.Dispose();
			}
			m_AnimationSets.Clear();
			
			foreach (KeyValuePair<string, SkeletalMesh> pair in m_SkeletalMeshes)
			{
				Log.LogError("Unreleased skeletal mesh -> " + pair.Value.ResourceName.FullName);
				pair.Value.Dispose();
			}
			m_SkeletalMeshes.Clear();

			foreach (KeyValuePair<string, StaticMesh> pair in m_StaticMeshes)
			{
				Log.LogError("Unreleased static mesh -> " + pair.Value.ResourceName.FullName);
				pair.Value.Dispose();
			}
			m_StaticMeshes.Clear();

			foreach (KeyValuePair<string, BaseMaterial> pair in m_Materials)
			{
				Log.LogError("Unreleased material -> " + pair.Value.ResourceName.FullName);
				pair.Value.Dispose();
			}
			m_Materials.Clear();

			foreach (KeyValuePair<string, Texture> pair in m_Textures)
			{
				Log.LogError("Unreleased texture -> " + pair.Value.ResourceName.FullName);
				pair.Value.Dispose();
			}
			m_Textures.Clear();

			foreach (KeyValuePair<string, Shader> pair in m_Shaders)
			{
				Log.LogError("Unreleased shader -> " + pair.Value.ResourceName.FullName);
				pair.Value.Dispose();
			}
			m_Shaders.Clear();
		}
		
		/// <summary>
		/// Returns the cached texture with one more reference, or loads and caches a new one. An
		/// invalid name logs and returns null, and so does a failed Init, which leaves nothing
		/// cached.
		/// </summary>
		public Texture LoadTexture(ResourceName resname)
		{
			Texture tex = null;

			if (resname.IsValid)
			{
				// A hit adds a reference; a fresh texture is stored with its initial count, so the
				// first Load and the first Release balance.
				if (m_Textures.TryGetValue(resname.FullName, out tex))
				{
					tex.AddRef();
				}
				else
				{
					Log.LogInfo("Loading texture -> " + resname.FullName);
					tex = new Texture();
					if (tex.Init(resname) == true)
					{
						m_Textures[resname.FullName] = tex;
					}
					else
					{
						Log.LogError("Failed initializing resource " + resname.FullName);
						return null;
					}
				}
			}
			else
			{
				Log.LogError("Invalid resource name " + resname.FullName);
			}
			
			return tex;
		}
		
		// Release the texture (decrease refcounter first) and free it when needed.
		public void ReleaseTexture(Texture texture)
		{
			// Null is ignored. A texture that is not the exact cached instance under its name is
			// ignored too, and its count is left unchanged.
			if (texture != null)
			{
				if (m_Textures.ContainsKey(texture.ResourceName.FullName) == true)
				{
					// ReleaseRef runs only when the instance matches, so a stale or foreign object
					// never lowers the count of the cached one.
					if (m_Textures[texture.ResourceName.FullName] == texture &&
						texture.ReleaseRef() == 0)
					{
						Log.LogInfo("Unloaded texture -> " + texture.ResourceName.FullName);
						m_Textures.Remove(texture.ResourceName.FullName);
						texture.Dispose();			
					}
				}
			}
		}

		/// <summary>
		/// Same caching and reference rules as LoadTexture; BaseMaterial.CreateMaterial returning
		/// null means failure.
		/// </summary>
		public BaseMaterial LoadMaterial(ResourceName resname)
		{
			BaseMaterial mat = null;
			
			if (resname.IsValid)
			{
				if (m_Materials.TryGetValue(resname.FullName, out mat))
				{
					mat.AddRef();
				}
				else
				{
					Log.LogInfo("Loading material -> " + resname.FullName);
					mat = BaseMaterial.CreateMaterial(resname);
					if (mat != null)
					{
						m_Materials[resname.FullName] = mat;
					}
					else
					{
						Log.LogError("Failed initializing resource " + resname.FullName);
						return null;
					}
				}
			}
			else
			{
				Log.LogError("Invalid resource name " + resname.FullName);
			}
			
			return mat;
		}

		// Release the material (decrease refcounter first) and free it when needed.
		public void ReleaseMaterial(BaseMaterial material)
		{
			// Don't release default material.
			if (material != null && material != m_DefaultMaterial)
			{
				if (m_Materials.ContainsKey(material.ResourceName.FullName) == true)
				{
					if (m_Materials[material.ResourceName.FullName] == material &&
					    material.ReleaseRef() == 0)
					{
						Log.LogInfo("Unloaded material -> " + material.ResourceName.FullName);
						m_Materials.Remove(material.ResourceName.FullName);
						material.Dispose();
					}
				}
			}
		}
		
		/// <summary>
		/// ShaderClass must derive from Shader and have a public parameterless constructor,
		/// otherwise the cast or Activator throws. On a cache hit ShaderClass is ignored and the
		/// existing instance is returned.
		/// </summary>
		public Shader LoadShader(ResourceName resname, Type ShaderClass)
		{
			Shader shader = null;

			if (resname.IsValid)
			{
				if (m_Shaders.TryGetValue(resname.FullName, out shader))
				{
					shader.AddRef();
				}
				else
				{
					Log.LogInfo("Loading shader -> " + resname.FullName);
					shader = (Shader)Activator.CreateInstance(ShaderClass);
					if (shader != null)
					{
						if (shader.Init(resname) == true)
						{
							m_Shaders[resname.FullName] = shader;
						}
						else
						{
							Log.LogError("Failed initializing resource " + resname.FullName);
							// A shader whose Init fails is disposed here because it was never
							// cached.
							shader.Dispose();
							return null;
						}
					}
					else
					{
						Log.LogError("Failed creating shader class " + ShaderClass.ToString());
						return null;
					}
				}
			}
			else
			{
				Log.LogError("Invalid resource name " + resname.FullName);
			}

			return shader;
		}
		
		// Release the shader (decrease refcounter first) and free it when needed.
		public void ReleaseShader(Shader shader)
		{
			if (shader != null)
			{
				if (m_Shaders.ContainsKey(shader.ResourceName.FullName) == true)
				{
					if (m_Shaders[shader.ResourceName.FullName] == shader &&
					    shader.ReleaseRef() == 0)
					{
						Log.LogInfo("Unloaded shader -> " + shader.ResourceName.FullName);
						m_Shaders.Remove(shader.ResourceName.FullName);
						shader.Dispose();			
					}
				}
			}
		}

		//
		// Load a static mesh.
		//
		public StaticMesh LoadStaticMesh(ResourceName resname)
		{
			StaticMesh mesh = null;

			if (resname.IsValid)
			{
				if (m_StaticMeshes.TryGetValue(resname.FullName, out mesh))
				{
					mesh.AddRef();
				}
				else
				{
					Log.LogInfo("Loading static mesh -> " + resname.FullName);
					mesh = StaticMesh.CreateStaticMesh(resname);
					if (mesh != null)
					{
						m_StaticMeshes[resname.FullName] = mesh;
					}
					else
					{
						Log.LogError("Failed initializing resource " + resname.FullName);
						return null;
					}
				}
			}
			else
			{
				Log.LogError("Invalid resource name " + resname.FullName);
			}
			
			return mesh;
		}
		
		// Release the static mesh (decrease refcounter first) and free it when needed.
		public void ReleaseStaticMesh(StaticMesh mesh)
		{
			if (mesh != null)
			{
				if (m_StaticMeshes.ContainsKey(mesh.ResourceName.FullName) == true)
				{
					if (m_StaticMeshes[mesh.ResourceName.FullName] == mesh &&
					    mesh.ReleaseRef() == 0)
					{
						Log.LogInfo("Unloaded static mesh -> " + mesh.ResourceName.FullName);
						m_StaticMeshes.Remove(mesh.ResourceName.FullName);
						mesh.Dispose();			
					}
				}
			}
		}

		//
		// Load a skeletal mesh.
		//
		public SkeletalMesh LoadSkeletalMesh(ResourceName resname)
		{
			SkeletalMesh mesh = null;

			if (resname.IsValid)
			{
				if (m_SkeletalMeshes.TryGetValue(resname.FullName, out mesh))
				{
					mesh.AddRef();
				}
				else
				{
					Log.LogInfo("Loading skeletal mesh -> " + resname.FullName);
					mesh = SkeletalMesh.CreateSkeletalMesh(resname);
					if (mesh != null)
					{
						m_SkeletalMeshes[resname.FullName] = mesh;
					}
					else
					{
						Log.LogError("Failed initializing resource " + resname.FullName);
						return null;
					}
				}
			}
			else
			{
				Log.LogError("Invalid resource name " + resname.FullName);
			}
			
			return mesh;
		}
		
		// Release the skeletal mesh (decrease refcounter first) and free it when needed.
		public void ReleaseSkeletalMesh(SkeletalMesh mesh)
		{
			if (mesh != null)
			{
				if (m_SkeletalMeshes.ContainsKey(mesh.ResourceName.FullName) == true)
				{
					if (m_SkeletalMeshes[mesh.ResourceName.FullName] == mesh &&
					    mesh.ReleaseRef() == 0)
					{
						Log.LogInfo("Unloaded skeletal mesh -> " + mesh.ResourceName.FullName);
						m_SkeletalMeshes.Remove(mesh.ResourceName.FullName);
						mesh.Dispose();			
					}
				}
			}
		}

		// Load an animation set.
		public AnimationSet LoadAnimationSet(ResourceName resname)
		{
			AnimationSet set = null;

			if (resname.IsValid)
			{
				if (m_AnimationSets.TryGetValue(resname.FullName, out set))
				{
					set.AddRef();
				}
				else
				{
					Log.LogInfo("Loading animation set -> " + resname.FullName);
					set = AnimationSet.CreateAnimationSet(resname);
					if (set != null)
					{
						m_AnimationSets[resname.FullName] = set;
					}
					else
					{
						Log.LogError("Failed initializing resource " + resname.FullName);
						return null;
					}
				}
			}
			else
			{
				Log.LogError("Invalid resource name " + resname.FullName);
			}
			
			return set;
		}
		
		// Release the animation set (decrease refcounter first) and free it when needed.
		public void ReleaseAnimationSet(AnimationSet set)
		{
			if (set != null)
			{
				if (m_AnimationSets.ContainsKey(set.ResourceName.FullName) == true)
				{
					if (m_AnimationSets[set.ResourceName.FullName] == set &&
					    set.ReleaseRef() == 0)
					{
						Log.LogInfo("Unloaded animation set -> " + set.ResourceName.FullName);
						m_AnimationSets.Remove(set.ResourceName.FullName);
						set.Dispose();			
					}
				}
			}
		}

		// Load an animation tree.
		public AnimTree.AnimTree LoadAnimTree(ResourceName resname)
		{
			AnimTree.AnimTree animtree = null;

			if (resname.IsValid)
			{
				// Logs "animation set" although this loads an animation tree.
				Log.LogInfo("Loading animation set -> " + resname.FullName);
				animtree = AnimTree.AnimTree.CreateAnimationTree(resname);
				if (animtree == null)
				{
					Log.LogError("Failed initializing resource " + resname.FullName);
					return null;
				}
			}
			else
			{
				Log.LogError("Invalid resource name " + resname.FullName);
			}

			return animtree;
		}

		// Release the animation tree (decrease refcounter first) and free it when needed.
		public void ReleaseAnimTree(AnimTree.AnimTree animTree)
		{
			if (animTree != null)
			{
				// No lookup in a cache; the tree is disposed as soon as its own count drops to
				// zero.
				if (animTree.ReleaseRef() == 0)
				{
					Log.LogInfo("Unloaded animation tree -> " + animTree.ResourceName.FullName);
					animTree.Dispose();
				}
			}
		}

		// Update all materials. This updates time dependent parameters (materials parameter animation).
		public void UpdateMaterials(float fDeltaSeconds)
		{
			// Only cached materials are updated; the default material is not in m_Materials and is
			// never updated here.
			foreach (KeyValuePair<string, BaseMaterial> pair in m_Materials)
			{
				pair.Value.Update(fDeltaSeconds);
			}
		}
	}
}
