// Stand-in for XNA Game Studio 3.1's content pipeline: compiles an anim tree from the XML that
// AnimTree.WriteToFile writes into the layout that AnimTree.ReadData reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using VallaDor.AnimTree;

namespace ContentPipeline
{
	/// <summary>
	/// Layout: Int32 size placeholder; Int32 nodeCount; per node { String class; Int32 n;
	/// { String name; String type; String value } * n }; Int32 rootIndex (-1 none); then per node in
	/// list order { Int32 childCount; Int32 childPropertyCount; per child { Int32 nodeIndex (-1 none);
	/// { String name; String type; String value } * childPropertyCount } }. The tree's own properties
	/// (Location, PreviewSkeletalMesh, PreviewAnimSets) are editor data and are left out.
	/// </summary>
	internal static class AnimTreeCompiler
	{
		public static byte[] Compile(string manifest, int manifestLine, string source)
		{
			if (source == null)
			{
				return null;
			}
			XDocument document;
			try
			{
				document = XDocument.Load(source, LoadOptions.SetLineInfo);
			}
			catch (Exception ex)
			{
				Diagnostics.Error(manifest, manifestLine, "cannot read anim tree " + source + ": " + ex.Message);
				return null;
			}

			int errorCount = Diagnostics.ErrorCount;
			XElement root = document.Root;
			XElement nodesElement = root.Element("AnimNodes");
			List<XElement> nodes = nodesElement != null ? nodesElement.Elements("AnimNode").ToList() : new List<XElement>();

			XnbWriter xnb = new XnbWriter();
			BinaryWriter writer = xnb.Writer;
			xnb.WriteObjectHeader(TypeNames.Qualify(typeof(AnimTreeReader)));
			writer.Write(0);

			Type[] childTypes = new Type[nodes.Count];
			writer.Write(nodes.Count);
			for (int i = 0; i < nodes.Count; i++)
			{
				string className = (string)nodes[i].Attribute("Type");
				Type nodeType = TypeNames.Resolve(className);
				if (nodeType == null || !typeof(AnimNode).IsAssignableFrom(nodeType) || nodeType.IsAbstract)
				{
					Diagnostics.Error(source, Line(nodes[i]), "anim node class " + className + " not found.");
					return null;
				}
				writer.Write(TypeNames.Qualify(nodeType));
				List<XElement> properties = nodes[i].Elements().ToList();
				writer.Write(properties.Count);
				foreach (XElement property in properties)
				{
					WriteProperty(source, writer, nodeType, property, property.Name.LocalName);
				}
				childTypes[i] = ChildDataType(nodeType);
			}

			int rootIndex = -1;
			XElement rootNode = root.Element("RootNode");
			if (rootNode != null && !int.TryParse((string)rootNode.Attribute("Index"), out rootIndex))
			{
				Diagnostics.Error(source, Line(rootNode), "RootNode Index is not a number.");
			}
			if (rootIndex < -1 || rootIndex >= nodes.Count)
			{
				Diagnostics.Error(source, Line(rootNode), "RootNode Index " + rootIndex + " names no node.");
			}
			writer.Write(rootIndex);

			Dictionary<int, XElement> childLists = new Dictionary<int, XElement>();
			foreach (XElement childList in root.Elements("NodeChilds"))
			{
				int index;
				if (!int.TryParse((string)childList.Attribute("Index"), out index) || index < 0 || index >= nodes.Count || childLists.ContainsKey(index))
				{
					Diagnostics.Error(source, Line(childList), "NodeChilds Index names no node, or names one twice.");
					continue;
				}
				childLists[index] = childList;
			}

			for (int i = 0; i < nodes.Count; i++)
			{
				XElement childList;
				List<XElement> children = childLists.TryGetValue(i, out childList) ? childList.Elements("NodeChild").ToList() : new List<XElement>();
				int propertyCount = children.Count > 0 ? children[0].Elements("NodeChildProperty").Count() : 0;
				writer.Write(children.Count);
				writer.Write(propertyCount);
				foreach (XElement child in children)
				{
					int nodeIndex = -1;
					XAttribute nodeIndexAttribute = child.Attribute("NodeIndex");
					if (nodeIndexAttribute != null && (!int.TryParse(nodeIndexAttribute.Value, out nodeIndex) || nodeIndex < -1 || nodeIndex >= nodes.Count))
					{
						Diagnostics.Error(source, Line(child), "NodeIndex " + nodeIndexAttribute.Value + " names no node.");
					}
					writer.Write(nodeIndex);

					List<XElement> properties = child.Elements("NodeChildProperty").ToList();
					if (properties.Count != propertyCount)
					{
						// The compiled form has one property count for all children of a node.
						Diagnostics.Error(source, Line(child), "every child of a node must list the same properties (" + propertyCount + ").");
					}
					foreach (XElement property in properties)
					{
						WriteProperty(source, writer, childTypes[i], property, (string)property.Attribute("Name"));
					}
				}
			}

			return Diagnostics.ErrorCount == errorCount ? xnb.ToArray() : null;
		}

		private static void WriteProperty(string source, BinaryWriter writer, Type ownerType, XElement element, string name)
		{
			string typeName = (string)element.Attribute("Type") ?? "";
			Type type = TypeNames.Resolve(typeName);
			if (type == null)
			{
				Diagnostics.Error(source, Line(element), "type " + typeName + " of property " + name + " not found.");
			}
			else if (ownerType != null && !HasProperty(ownerType, name, type))
			{
				Diagnostics.Error(source, Line(element), ownerType.Name + " has no writable property " + name + " of type " + type.Name + ".");
			}
			writer.Write(name ?? "");
			writer.Write(typeName);
			writer.Write(element.Value);
		}

		private static bool HasProperty(Type ownerType, string name, Type type)
		{
			for (Type t = ownerType; t != null; t = t.BaseType)
			{
				PropertyInfo candidate = t.GetProperty(name ?? "", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (candidate != null && candidate.CanWrite && candidate.PropertyType == type)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The node's AnimNodeChildDatatype, from a fresh node; null (child properties unchecked) when
		/// the node cannot be built outside the running engine.
		/// </summary>
		private static Type ChildDataType(Type nodeType)
		{
			try
			{
				return ((AnimNode)Activator.CreateInstance(nodeType)).AnimNodeChildDatatype;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static int Line(XElement element)
		{
			return element != null ? ((IXmlLineInfo)element).LineNumber : 0;
		}
	}
}
