/*
 * Identifies a loadable resource by package, optional group and name. It turns those parts into a
 * dotted full name or a slash-separated path under Packages/, and parses a dotted name back into
 * its parts. A content reader builds the value from a single string read from a content stream.
 */
using System;
using Microsoft.Xna.Framework.Content;

using VallaDor.Core;

namespace VallaDor.Core
{
	public struct ResourceName
	{
		private string m_Package;
		private string m_Group;
		private string m_Name;

		public string Package { get { return m_Package; } set { m_Package = value; } }
		public string Group { get { return m_Group; } set { m_Group = value; } }
		public string Name { get { return m_Name; } set { m_Name = value; } }
		/// <summary>
		/// Example: package Engine, group Textures and name Trigger give Engine.Textures.Trigger;
		/// an empty group gives Engine.Trigger; a null or empty package gives an empty string.
		/// </summary>
		public string FullName { get { if(m_Package == null || m_Package.Length == 0) { return ""; } else { string resourcePath = m_Package; if(m_Group.Length > 0) { resourcePath = resourcePath + "." + m_Group; } resourcePath = resourcePath + "." + m_Name; return resourcePath; } } }
		/// <summary>
		/// Built from the same parts as FullName, e.g. Packages/Engine/Textures/Trigger.
		/// </summary>
		public string LoadPath { get { string resourcePath = "Packages/" + m_Package; if(m_Group.Length > 0) { resourcePath = resourcePath + "/" + m_Group; } resourcePath = resourcePath + "/" + m_Name; return resourcePath; } }
		public bool IsValid { get { return m_Package != null && m_Name != null && m_Package.Length > 0 && m_Name.Length > 0; } }

		public ResourceName(string package, string group, string name)
		{
			m_Package = package;
			m_Group = group;
			m_Name = name;
		}
		/// <summary>
		/// Only two or three dot-separated parts are parsed; any other count leaves all three
		/// fields empty, so IsValid is false.
		/// </summary>
		public ResourceName(string fullname)
		{					
			m_Package = "";
			m_Group = "";
			m_Name = "";

			// Split by dot
			string[] elems = fullname.Split(new Char[] { '.' });

			// If format Package.Group.Name
			if(elems.Length == 3)
			{
				m_Package = elems[0];
				m_Group = elems[1];
				m_Name = elems[2];
			}
			// If format Package.Name
			else if(elems.Length == 2)
			{
				m_Package = elems[0];
				m_Name = elems[1];
				m_Group = "";
			}
		}
		/// <summary>
		/// String == compares by content, so two separately built names with the same parts are
		/// equal.
		/// </summary>
		static public bool operator==(ResourceName a, ResourceName b) 
		{ 
			return a.m_Package == b.m_Package && a.m_Group == b.m_Group && a.m_Name == b.m_Name;
		}

		static public bool operator!=(ResourceName a, ResourceName b) 
		{ 
			return a.m_Package != b.m_Package || a.m_Group != b.m_Group || a.m_Name != b.m_Name;
		}		

		public override bool Equals( object a )
		{
			if(a is ResourceName)
			{
				return (ResourceName)a == this;
			}
			return false;
		}
		/// <summary>
		/// Every value returns 0, which keeps the hash consistent with == for any pair.
		/// </summary>
		public override int GetHashCode() 
		{
			return 0;
		}
		public override string ToString() { return FullName;  }
	}

	public class ResourceNameReader : ContentTypeReader<ResourceName>
	{
		protected override ResourceName Read(ContentReader input, ResourceName existingInstance)
		{
			string resourcePath = input.ReadString();
			return new ResourceName(resourcePath);
		}
	}
}
