// Stand-in for XNA Framework 3.1: resolves the type-reader names written in .xnb files.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Xna.Framework.Content
{
	/// <summary>
	/// Turns reader names such as "Microsoft.Xna.Framework.Content.ListReader`1[[System.String, mscorlib,
	/// Version=2.0.0.0, ...]]" into types (ignoring version, culture and key), and knows the built-in
	/// readers of primitive and math types.
	/// </summary>
	internal static class ContentTypeResolver
	{
		private static readonly Dictionary<string, Type> s_ResolvedTypes = new Dictionary<string, Type>();

		private static readonly Dictionary<Type, Type> s_BuiltInReaders = new Dictionary<Type, Type>
		{
			{ typeof(int), typeof(Int32Reader) },
			{ typeof(float), typeof(SingleReader) },
			{ typeof(string), typeof(StringReader) },
			{ typeof(TimeSpan), typeof(TimeSpanReader) },
			{ typeof(Matrix), typeof(MatrixReader) },
			{ typeof(Rectangle), typeof(RectangleReader) },
		};

		/// <summary>
		/// A new reader of the named type, or null when the name does not resolve.
		/// </summary>
		public static ContentTypeReader CreateReader(string readerName)
		{
			Type readerType = ResolveType(readerName);
			if (readerType == null || !typeof(ContentTypeReader).IsAssignableFrom(readerType))
			{
				return null;
			}
			return (ContentTypeReader)Activator.CreateInstance(readerType, true);
		}

		/// <summary>
		/// A new built-in reader for the target type, or null when there is none.
		/// </summary>
		public static ContentTypeReader CreateBuiltInReader(Type targetType)
		{
			Type readerType;
			if (!s_BuiltInReaders.TryGetValue(targetType, out readerType))
			{
				return null;
			}
			return (ContentTypeReader)Activator.CreateInstance(readerType, true);
		}

		/// <summary>
		/// The runtime parses the name (generic arguments, arrays, nested classes); the assembly and
		/// type callbacks below look the parts up.
		/// </summary>
		public static Type ResolveType(string typeName)
		{
			lock (s_ResolvedTypes)
			{
				Type type;
				if (s_ResolvedTypes.TryGetValue(typeName, out type))
				{
					return type;
				}
				try
				{
					type = Type.GetType(typeName, FindAssembly, FindType, false);
				}
				catch (Exception)
				{
					type = null;
				}
				if (type != null)
				{
					s_ResolvedTypes[typeName] = type;
				}
				return type;
			}
		}

		/// <summary>
		/// mscorlib names mean the core library; else the loaded assembly with that simple name, else
		/// the named assembly loaded. One that cannot be found is answered with the core library, so
		/// that FindType still searches every loaded assembly.
		/// </summary>
		private static Assembly FindAssembly(AssemblyName assemblyName)
		{
			if (string.Equals(assemblyName.Name, "mscorlib", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(assemblyName.Name, "System.Private.CoreLib", StringComparison.OrdinalIgnoreCase))
			{
				return typeof(object).Assembly;
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (string.Equals(assembly.GetName().Name, assemblyName.Name, StringComparison.OrdinalIgnoreCase))
				{
					return assembly;
				}
			}
			try
			{
				return Assembly.Load(new AssemblyName(assemblyName.Name));
			}
			catch (Exception)
			{
				return typeof(object).Assembly;
			}
		}

		/// <summary>
		/// A non-generic-instance type by full name: in the given assembly (the core library when none
		/// is named), else in any loaded assembly.
		/// </summary>
		private static Type FindType(Assembly assembly, string fullName, bool ignoreCase)
		{
			Type type = (assembly ?? typeof(object).Assembly).GetType(fullName, false, ignoreCase);
			if (type != null)
			{
				return type;
			}
			foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = loaded.GetType(fullName, false, ignoreCase);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}
	}
}
