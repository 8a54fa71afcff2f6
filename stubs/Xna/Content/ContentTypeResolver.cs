// Stand-in for XNA Framework 3.1: resolves the type-reader names written in .xnb files.
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;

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
			{ typeof(bool), typeof(BooleanReader) },
			{ typeof(char), typeof(CharReader) },
			{ typeof(string), typeof(StringReader) },
			{ typeof(TimeSpan), typeof(TimeSpanReader) },
			{ typeof(Vector2), typeof(Vector2Reader) },
			{ typeof(Vector3), typeof(Vector3Reader) },
			{ typeof(Vector4), typeof(Vector4Reader) },
			{ typeof(Quaternion), typeof(QuaternionReader) },
			{ typeof(Matrix), typeof(MatrixReader) },
			{ typeof(Color), typeof(ColorReader) },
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

		public static Type ResolveType(string typeName)
		{
			lock (s_ResolvedTypes)
			{
				Type type;
				if (s_ResolvedTypes.TryGetValue(typeName, out type))
				{
					return type;
				}
				int pos = 0;
				type = ParseType(typeName, ref pos, 0);
				if (type != null)
				{
					s_ResolvedTypes[typeName] = type;
				}
				return type;
			}
		}

		/// <summary>
		/// Parses one type name from pos. mode 0: the whole string (an assembly name may follow up to the
		/// end); 1: a generic argument inside its own brackets (an assembly name may follow up to ']');
		/// 2: a bare generic argument (ends at ',' or ']').
		/// </summary>
		private static Type ParseType(string s, ref int pos, int mode)
		{
			SkipSpaces(s, ref pos);
			int start = pos;
			while (pos < s.Length && s[pos] != '[' && s[pos] != ',' && s[pos] != ']')
			{
				pos++;
			}
			string fullName = s.Substring(start, pos - start).Trim();

			List<Type> genericArguments = new List<Type>();
			if (pos + 1 < s.Length && s[pos] == '[' && s[pos + 1] != ']')
			{
				pos++;
				while (true)
				{
					SkipSpaces(s, ref pos);
					Type argument;
					if (pos < s.Length && s[pos] == '[')
					{
						pos++;
						argument = ParseType(s, ref pos, 1);
						Expect(s, ref pos, ']');
					}
					else
					{
						argument = ParseType(s, ref pos, 2);
					}
					genericArguments.Add(argument);
					SkipSpaces(s, ref pos);
					if (pos < s.Length && s[pos] == ',')
					{
						pos++;
						continue;
					}
					Expect(s, ref pos, ']');
					break;
				}
			}

			int arrayRanks = 0;
			while (pos + 1 < s.Length && s[pos] == '[' && s[pos + 1] == ']')
			{
				arrayRanks++;
				pos += 2;
			}

			string assemblyName = null;
			SkipSpaces(s, ref pos);
			if (mode != 2 && pos < s.Length && s[pos] == ',')
			{
				pos++;
				int assemblyStart = pos;
				if (mode == 0)
				{
					pos = s.Length;
				}
				else
				{
					while (pos < s.Length && s[pos] != ']')
					{
						pos++;
					}
				}
				string assemblySpec = s.Substring(assemblyStart, pos - assemblyStart);
				int comma = assemblySpec.IndexOf(',');
				assemblyName = (comma >= 0 ? assemblySpec.Substring(0, comma) : assemblySpec).Trim();
			}

			Type type = FindType(fullName, assemblyName);
			if (type == null)
			{
				return null;
			}
			if (genericArguments.Count > 0)
			{
				if (genericArguments.Contains(null))
				{
					return null;
				}
				type = type.MakeGenericType(genericArguments.ToArray());
			}
			for (int i = 0; i < arrayRanks; i++)
			{
				type = type.MakeArrayType();
			}
			return type;
		}

		private static void SkipSpaces(string s, ref int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
			{
				pos++;
			}
		}

		private static void Expect(string s, ref int pos, char c)
		{
			SkipSpaces(s, ref pos);
			if (pos >= s.Length || s[pos] != c)
			{
				throw new ContentLoadException("Bad type name \"" + s + "\": expected '" + c + "' at " + pos + ".");
			}
			pos++;
		}

		/// <summary>
		/// Finds a non-generic-instance type by full name: mscorlib names mean the core library; then the
		/// loaded assembly with the given simple name, any loaded assembly, and the named assembly loaded.
		/// </summary>
		private static Type FindType(string fullName, string assemblyName)
		{
			Type type = null;
			bool isCoreLibrary = assemblyName == null
				|| string.Equals(assemblyName, "mscorlib", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(assemblyName, "System.Private.CoreLib", StringComparison.OrdinalIgnoreCase);
			if (isCoreLibrary)
			{
				type = typeof(object).Assembly.GetType(fullName);
				if (type != null)
				{
					return type;
				}
			}

			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			if (assemblyName != null)
			{
				foreach (Assembly assembly in assemblies)
				{
					if (string.Equals(assembly.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
					{
						type = assembly.GetType(fullName);
						if (type != null)
						{
							return type;
						}
					}
				}
			}
			foreach (Assembly assembly in assemblies)
			{
				type = assembly.GetType(fullName);
				if (type != null)
				{
					return type;
				}
			}

			if (!isCoreLibrary)
			{
				try
				{
					type = Assembly.Load(new AssemblyName(assemblyName)).GetType(fullName);
				}
				catch (Exception)
				{
				}
			}
			return type;
		}
	}
}
