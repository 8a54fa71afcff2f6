// Stand-in for XNA Framework 3.1: EffectParameter and EffectParameterCollection.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>
	/// An effect parameter that holds the last value set on it (arrays are copied).
	/// </summary>
	public sealed class EffectParameter
	{
		private string m_Name;
		private EffectParameterCollection m_Elements = new EffectParameterCollection(false);
		private object m_Value;

		internal EffectParameter(string name, int elementCount)
		{
			m_Name = name;
			for (int i = 0; i < elementCount; i++)
			{
				m_Elements.Add(new EffectParameter(name + "[" + i + "]", 0));
			}
		}

		public string Name { get { return m_Name; } }

		/// <summary>
		/// The elements of an array parameter; empty for others.
		/// </summary>
		public EffectParameterCollection Elements { get { return m_Elements; } }

		public void SetValue(bool value)
		{
			m_Value = value;
		}

		public void SetValue(int value)
		{
			m_Value = value;
		}

		public void SetValue(float value)
		{
			m_Value = value;
		}

		public void SetValue(float[] value)
		{
			m_Value = value.Clone();
		}

		public void SetValue(Vector2 value)
		{
			m_Value = value;
		}

		public void SetValue(Vector2[] value)
		{
			m_Value = value.Clone();
		}

		public void SetValue(Vector3 value)
		{
			m_Value = value;
		}

		public void SetValue(Vector4 value)
		{
			m_Value = value;
		}

		public void SetValue(Matrix value)
		{
			m_Value = value;
		}

		public void SetValue(Matrix[] value)
		{
			m_Value = value.Clone();
		}

		public void SetValue(Texture value)
		{
			m_Value = value;
		}
	}

	/// <summary>
	/// An effect's parameters, or an array parameter's elements. In an effect's collection any
	/// name exists: a parameter not there yet is added when asked for.
	/// </summary>
	public sealed class EffectParameterCollection
	{
		private List<EffectParameter> m_Parameters = new List<EffectParameter>();
		private bool m_bAddOnDemand;

		internal EffectParameterCollection(bool addOnDemand)
		{
			m_bAddOnDemand = addOnDemand;
		}

		public int Count { get { return m_Parameters.Count; } }

		public EffectParameter this[string name]
		{
			get
			{
				foreach (EffectParameter parameter in m_Parameters)
				{
					if (parameter.Name == name)
					{
						return parameter;
					}
				}
				if (!m_bAddOnDemand)
				{
					return null;
				}
				EffectParameter added = new EffectParameter(name, 0);
				m_Parameters.Add(added);
				return added;
			}
		}

		internal bool Contains(string name)
		{
			return m_Parameters.Exists(delegate(EffectParameter parameter) { return parameter.Name == name; });
		}

		internal void Add(EffectParameter parameter)
		{
			m_Parameters.Add(parameter);
		}
	}
}
