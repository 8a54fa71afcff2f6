// Stand-in for XNA Game Studio 3.1's content pipeline: compiles a map from the level XML that
// Level.SaveToFile writes into the layout that Level.ReadData reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using VallaDor.Core;
using VallaDor.Level;
using VallaDor.Objects;
using VallaDor.Objects.Components;
using VallaDor.Sequences;

namespace ContentPipeline
{
	/// <summary>
	/// Maps/&lt;name&gt;.xml becomes Maps/&lt;name&gt;.xnb. The XML is parsed by the engine's own
	/// Level.ReadFromFile. Class names are written assembly-qualified (a name may be given without
	/// its assembly), property records are kept as written, and the sequence links are checked
	/// against the classes' own input, output and variable links.
	/// </summary>
	internal static class MapCompiler
	{
		public static void Compile(string file, ContentOutput output)
		{
			LevelData data;
			try
			{
				data = VallaDor.Level.Level.ReadFromFile(file);
			}
			catch (Exception ex)
			{
				Diagnostics.Error(file, 0, "cannot read the level XML: " + ex.Message);
				return;
			}

			int errorCount = Diagnostics.ErrorCount;
			XnbWriter xnb = new XnbWriter();
			BinaryWriter writer = xnb.Writer;
			xnb.WriteObjectHeader(TypeNames.Qualify(typeof(LevelReader)));
			writer.Write(0);	// size placeholder, skipped by the reader

			writer.Write(data.TypeIdentifiers.Count);
			foreach (KeyValuePair<Type, int> identifier in data.TypeIdentifiers)
			{
				writer.Write(TypeNames.Qualify(identifier.Key));
				writer.Write(identifier.Value);
			}

			HashSet<string> actorNames = new HashSet<string>(StringComparer.Ordinal);
			writer.Write(data.Actors.Count);
			foreach (LevelData.ActorData actor in data.Actors)
			{
				string where = "actor " + actor.ActorName;
				if (string.IsNullOrEmpty(actor.ActorName) || !actorNames.Add(actor.ActorName))
				{
					Diagnostics.Error(file, 0, "actor of class " + actor.ActorClass + " has an empty or repeated Name \"" + actor.ActorName + "\".");
				}
				Type actorType = ResolveClass(file, actor.ActorClass, typeof(Actor), where);
				writer.Write(actorType != null ? TypeNames.Qualify(actorType) : "");
				writer.Write(actor.ActorName ?? "");
				WriteProperties(file, xnb, actorType, actor.ActorProperties, where);

				writer.Write(actor.ActorComponents.Count);
				foreach (LevelData.ComponentData component in actor.ActorComponents)
				{
					string componentWhere = where + ", component " + component.ComponentIndex;
					Type componentType = ResolveClass(file, component.ComponentType, typeof(ActorComponent), componentWhere);
					if (component.ComponentIndex < 0)
					{
						Diagnostics.Error(file, 0, componentWhere + ": the component Index must be 0 or more.");
					}
					writer.Write(component.ComponentName ?? "");
					writer.Write(componentType != null ? TypeNames.Qualify(componentType) : "");
					writer.Write(component.ComponentIndex);
					WriteProperties(file, xnb, componentType, component.ComponentProperties, componentWhere);
				}
			}

			writer.Write(data.Sequences.Count);
			for (int s = 0; s < data.Sequences.Count; s++)
			{
				WriteSequence(file, xnb, data.Sequences[s], "sequence " + s, actorNames);
			}

			if (Diagnostics.ErrorCount == errorCount)
			{
				output.Write("Maps/" + Path.GetFileNameWithoutExtension(file), xnb.ToArray());
			}
		}

		private static void WriteSequence(string file, XnbWriter xnb, LevelData.SequenceData sequence, string where, HashSet<string> actorNames)
		{
			BinaryWriter writer = xnb.Writer;
			List<LevelData.SequenceObjectData> objects = sequence.SequenceObjects;
			SequenceObject[] instances = new SequenceObject[objects.Count];

			writer.Write(objects.Count);
			for (int o = 0; o < objects.Count; o++)
			{
				string objectWhere = where + ", object " + o + " (" + objects[o].ObjectClass + ")";
				Type objectType = ResolveClass(file, objects[o].ObjectClass, typeof(SequenceObject), objectWhere);
				writer.Write(objectType != null ? TypeNames.Qualify(objectType) : "");
				WriteProperties(file, xnb, objectType, objects[o].ObjectProperties, objectWhere);
				if (objectType != null)
				{
					instances[o] = CreateForCheck(objectType);
				}
				CheckActorReference(file, objects[o], objectWhere, actorNames);
			}

			for (int o = 0; o < objects.Count; o++)
			{
				string objectWhere = where + ", object " + o + " (" + objects[o].ObjectClass + ")";
				LevelData.SequenceObjectData data = objects[o];

				writer.Write(data.OutputLinks.Count);
				foreach (KeyValuePair<int, LevelData.OutputLinksData> output in data.OutputLinks)
				{
					CheckOutput(file, objectWhere, instances[o], output.Key);
					writer.Write(output.Key);
					writer.Write(output.Value.Connections.Count);
					foreach (LevelData.ConnectionData connection in output.Value.Connections)
					{
						CheckConnection(file, objectWhere, output.Key, connection, instances);
						writer.Write(connection.ObjectIndex);
						writer.Write(connection.LinkIndex);
					}
				}

				writer.Write(data.VariableLinks.Count);
				for (int v = 0; v < data.VariableLinks.Count; v++)
				{
					CheckVariable(file, objectWhere, instances[o], v, data.VariableLinks[v], instances);
					writer.Write(data.VariableLinks[v]);
				}
			}
		}

		/// <summary>
		/// PROP* as Level.ReadData reads it: name, type name, then the ToString text, or for a generic
		/// type a content object.
		/// </summary>
		private static void WriteProperties(string file, XnbWriter xnb, Type ownerType, List<LevelData.PropertyData> properties, string where)
		{
			BinaryWriter writer = xnb.Writer;
			writer.Write(properties.Count);
			foreach (LevelData.PropertyData property in properties)
			{
				writer.Write(property.PropertyName ?? "");
				writer.Write(property.PropertyType ?? "");

				Type type = TypeNames.Resolve(property.PropertyType);
				if (type == null)
				{
					Diagnostics.Error(file, 0, where + ": type " + property.PropertyType + " of property " + property.PropertyName + " not found.");
					continue;
				}
				if (ownerType != null && !HasProperty(ownerType, property.PropertyName, type))
				{
					Diagnostics.Error(file, 0, where + ": " + ownerType.Name + " has no writable property " + property.PropertyName + " of type " + type.Name + ".");
				}

				if (type.IsGenericType)
				{
					WriteGenericObject(file, xnb, type, property.PropertyObject, where + ", property " + property.PropertyName);
				}
				else
				{
					writer.Write(property.PropertyValue ?? "");
				}
			}
		}

		/// <summary>
		/// A generic property value as ReadObject&lt;object&gt; reads it. Lists are written for
		/// ListReader: Int32 count, then value-type elements raw and reference-type elements each as
		/// an object.
		/// </summary>
		private static void WriteGenericObject(string file, XnbWriter xnb, Type type, object value, string where)
		{
			BinaryWriter writer = xnb.Writer;
			if (value == null)
			{
				writer.Write7BitEncodedInt(0);
				return;
			}
			if (type.GetGenericTypeDefinition() != typeof(List<>))
			{
				Diagnostics.Error(file, 0, where + ": generic type " + type + " has no content writer (only List<T>).");
				return;
			}

			Type elementType = type.GetGenericArguments()[0];
			xnb.WriteObjectHeader("Microsoft.Xna.Framework.Content.ListReader`1[[" + TypeNames.Qualify(elementType) + "]]");
			IList list = (IList)value;
			writer.Write(list.Count);
			foreach (object element in list)
			{
				if (elementType == typeof(string))
				{
					if (element == null)
					{
						writer.Write7BitEncodedInt(0);
					}
					else
					{
						xnb.WriteObjectHeader(XnbWriter.StringReader);
						writer.Write((string)element);
					}
				}
				else if (elementType == typeof(ResourceName))
				{
					// Read raw by the reader listed for ResourceName.
					xnb.AddReader(TypeNames.Qualify(typeof(ResourceNameReader)));
					ResourceName name = (ResourceName)element;
					writer.Write(ResourceFullName(name));
				}
				else if (elementType == typeof(int))
				{
					writer.Write((int)element);
				}
				else if (elementType == typeof(float))
				{
					writer.Write((float)element);
				}
				else
				{
					Diagnostics.Error(file, 0, where + ": list elements of type " + elementType + " have no content writer.");
					return;
				}
			}
		}

		/// <summary>
		/// ResourceName.FullName, also for names whose XML left a part out (null).
		/// </summary>
		private static string ResourceFullName(ResourceName name)
		{
			if (string.IsNullOrEmpty(name.Package))
			{
				return "";
			}
			string fullName = name.Package;
			if (!string.IsNullOrEmpty(name.Group))
			{
				fullName += "." + name.Group;
			}
			return fullName + "." + (name.Name ?? "");
		}

		private static Type ResolveClass(string file, string className, Type baseType, string where)
		{
			Type type = TypeNames.Resolve(className);
			if (type == null)
			{
				Diagnostics.Error(file, 0, where + ": class " + className + " not found.");
				return null;
			}
			if (!baseType.IsAssignableFrom(type) || type.IsAbstract)
			{
				Diagnostics.Error(file, 0, where + ": class " + className + " is not a " + baseType.Name + " that can be created.");
				return null;
			}
			return type;
		}

		/// <summary>
		/// The property that Serialization.AssignObjectProperty would set: looked up by name and type,
		/// most derived class first.
		/// </summary>
		private static bool HasProperty(Type ownerType, string name, Type type)
		{
			for (Type t = ownerType; t != null; t = t.BaseType)
			{
				PropertyInfo candidate = t.GetProperty(name ?? "", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (candidate != null && candidate.CanWrite)
				{
					if (type.IsGenericType ? candidate.PropertyType.IsAssignableFrom(type) : candidate.PropertyType == type)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A fresh sequence object whose links the checks read; null when its constructor needs the
		/// running engine (its links are then not checked).
		/// </summary>
		private static SequenceObject CreateForCheck(Type type)
		{
			try
			{
				return (SequenceObject)Activator.CreateInstance(type);
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static void CheckOutput(string file, string where, SequenceObject instance, int outputIndex)
		{
			if (instance == null)
			{
				return;
			}
			int outputCount;
			if (instance is SequenceAction)
			{
				outputCount = ((SequenceAction)instance).OutputLinks.Count;
			}
			else if (instance is SequenceEvent)
			{
				outputCount = ((SequenceEvent)instance).OutputLinks.Count;
			}
			else
			{
				Diagnostics.Error(file, 0, where + ": only events and actions have outputs.");
				return;
			}
			if (outputIndex < 0 || outputIndex >= outputCount)
			{
				Diagnostics.Error(file, 0, where + ": output " + outputIndex + " does not exist (it has " + outputCount + ").");
			}
		}

		private static void CheckConnection(string file, string where, int outputIndex, LevelData.ConnectionData connection, SequenceObject[] instances)
		{
			string link = where + ", output " + outputIndex + " -> object " + connection.ObjectIndex + " input " + connection.LinkIndex;
			if (connection.ObjectIndex < 0 || connection.ObjectIndex >= instances.Length)
			{
				Diagnostics.Error(file, 0, link + ": no such object.");
				return;
			}
			SequenceObject target = instances[connection.ObjectIndex];
			if (target == null)
			{
				return;
			}
			SequenceAction action = target as SequenceAction;
			if (action == null)
			{
				Diagnostics.Error(file, 0, link + ": the target is a " + target.GetType().Name + ", not an action.");
			}
			else if (connection.LinkIndex < 0 || connection.LinkIndex >= action.InputLinks.Count)
			{
				Diagnostics.Error(file, 0, link + ": " + target.GetType().Name + " has " + action.InputLinks.Count + " inputs.");
			}
		}

		private static void CheckVariable(string file, string where, SequenceObject instance, int slot, int objectIndex, SequenceObject[] instances)
		{
			string link = where + ", variable " + slot + " -> object " + objectIndex;
			if (objectIndex != -1 && (objectIndex < 0 || objectIndex >= instances.Length))
			{
				Diagnostics.Error(file, 0, link + ": no such object.");
				return;
			}
			if (instance == null)
			{
				return;
			}
			SequenceAction action = instance as SequenceAction;
			if (action == null)
			{
				Diagnostics.Error(file, 0, link + ": only actions have variable links.");
				return;
			}
			if (slot >= action.VariableLinks.Count)
			{
				Diagnostics.Error(file, 0, link + ": " + instance.GetType().Name + " has " + action.VariableLinks.Count + " variable links.");
				return;
			}
			if (objectIndex == -1 || instances[objectIndex] == null)
			{
				return;
			}
			SequenceObject variable = instances[objectIndex];
			Type varType = action.VariableLinks[slot].VarType;
			if (!(variable is SequenceVariable))
			{
				Diagnostics.Error(file, 0, link + ": the target is a " + variable.GetType().Name + ", not a variable.");
			}
			else if (varType != null && !varType.IsInstanceOfType(variable))
			{
				Diagnostics.Error(file, 0, link + ": variable link \"" + action.VariableLinks[slot].Name + "\" takes a " + varType.Name + ", not a " + variable.GetType().Name + ".");
			}
		}

		/// <summary>
		/// An event's AssociatedActor and an object variable's ObjectName should name a placed actor.
		/// </summary>
		private static void CheckActorReference(string file, LevelData.SequenceObjectData data, string where, HashSet<string> actorNames)
		{
			foreach (LevelData.PropertyData property in data.ObjectProperties)
			{
				if ((property.PropertyName == "AssociatedActor" || property.PropertyName == "ObjectName")
					&& !string.IsNullOrEmpty(property.PropertyValue) && !actorNames.Contains(property.PropertyValue))
				{
					Diagnostics.Warning(file, 0, where + ": " + property.PropertyName + " \"" + property.PropertyValue + "\" names no actor of this map.");
				}
			}
		}
	}
}
