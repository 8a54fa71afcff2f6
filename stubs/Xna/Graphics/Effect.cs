// Stand-in for XNA Framework 3.1: Effect, EffectTechnique(Collection), EffectPass(Collection).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// An effect that runs no shader: its parameters hold the values set on them, and any
	/// parameter or technique named (or technique indexed) exists, made on first use, so a blank
	/// effect file works. Array parameters take their element count from the effect code when it
	/// is source text that declares them (for example "float SampleWeights[15];").
	/// </summary>
	public class Effect : GraphicsResource
	{
		private static readonly Regex s_ArrayDeclaration = new Regex(@"\b\w+\s+(\w+)\s*\[\s*(\d+)\s*\]");

		private EffectParameterCollection m_Parameters = new EffectParameterCollection(true);
		private EffectTechniqueCollection m_Techniques = new EffectTechniqueCollection();
		private EffectTechnique m_CurrentTechnique;

		internal Effect(GraphicsDevice graphicsDevice, byte[] effectCode)
		{
			string code = Encoding.UTF8.GetString(effectCode);
			foreach (Match match in s_ArrayDeclaration.Matches(code))
			{
				string name = match.Groups[1].Value;
				if (!m_Parameters.Contains(name))
				{
					m_Parameters.Add(new EffectParameter(name, int.Parse(match.Groups[2].Value)));
				}
			}
		}

		public EffectParameterCollection Parameters { get { return m_Parameters; } }
		public EffectTechniqueCollection Techniques { get { return m_Techniques; } }

		/// <summary>
		/// The technique that Begin uses; the first technique until one is set.
		/// </summary>
		public EffectTechnique CurrentTechnique
		{
			get
			{
				if (m_CurrentTechnique == null)
				{
					m_CurrentTechnique = m_Techniques[0];
				}
				return m_CurrentTechnique;
			}
			set { m_CurrentTechnique = value; }
		}

		public void Begin()
		{
		}

		public void Begin(SaveStateMode saveStateMode)
		{
		}

		public void End()
		{
		}

		public void CommitChanges()
		{
		}
	}

	/// <summary>
	/// An effect's techniques; indexing by a name or an index not there yet adds the technique.
	/// </summary>
	public sealed class EffectTechniqueCollection
	{
		private List<EffectTechnique> m_Techniques = new List<EffectTechnique>();

		internal EffectTechniqueCollection()
		{
		}

		public int Count { get { return m_Techniques.Count; } }

		public EffectTechnique this[int index]
		{
			get
			{
				while (m_Techniques.Count <= index)
				{
					m_Techniques.Add(new EffectTechnique("Technique" + m_Techniques.Count));
				}
				return m_Techniques[index];
			}
		}

		public EffectTechnique this[string name]
		{
			get
			{
				foreach (EffectTechnique technique in m_Techniques)
				{
					if (technique.Name == name)
					{
						return technique;
					}
				}
				EffectTechnique added = new EffectTechnique(name);
				m_Techniques.Add(added);
				return added;
			}
		}
	}

	/// <summary>
	/// A technique of one pass (more are added when indexed).
	/// </summary>
	public sealed class EffectTechnique
	{
		private string m_Name;
		private EffectPassCollection m_Passes = new EffectPassCollection();

		internal EffectTechnique(string name)
		{
			m_Name = name;
		}

		public string Name { get { return m_Name; } }
		public EffectPassCollection Passes { get { return m_Passes; } }
	}

	public sealed class EffectPassCollection : IEnumerable<EffectPass>
	{
		private List<EffectPass> m_Passes = new List<EffectPass>();

		internal EffectPassCollection()
		{
			m_Passes.Add(new EffectPass());
		}

		public int Count { get { return m_Passes.Count; } }

		public EffectPass this[int index]
		{
			get
			{
				while (m_Passes.Count <= index)
				{
					m_Passes.Add(new EffectPass());
				}
				return m_Passes[index];
			}
		}

		public IEnumerator<EffectPass> GetEnumerator()
		{
			return m_Passes.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public sealed class EffectPass
	{
		public void Begin()
		{
		}

		public void End()
		{
		}
	}
}
