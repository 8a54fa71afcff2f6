// Stand-in for XNA Game Studio 3.1's content pipeline (a build-time host program): compiles the
// game's maps and writes blank placeholder art as .xnb files, each payload in the layout that its
// reader reads.
//
// Usage: ContentPipeline --out <dir> --game <SampleGame.dll> [--maps <dir>] [--manifest <file>]
//   --out       the Content folder to fill; .xnb files there that this run did not write are deleted
//   --game      the game assembly, loaded so that class names in the sources resolve and are checked
//   --maps      every <dir>/*.xml (level XML as Level.SaveToFile writes it) becomes Maps/<name>.xnb
//   --manifest  the placeholder list (format in Placeholders.cs and at the top of the list itself)
// Errors are printed as "file(line): error CP0001: message" and make the exit code 1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace ContentPipeline
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string outDir = null;
			string gamePath = null;
			string mapsDir = null;
			string manifestPath = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--out": outDir = args[i + 1]; break;
					case "--game": gamePath = args[i + 1]; break;
					case "--maps": mapsDir = args[i + 1]; break;
					case "--manifest": manifestPath = args[i + 1]; break;
					default:
						Console.Error.WriteLine("ContentPipeline: unknown option " + args[i]);
						return 2;
				}
			}
			if (outDir == null || gamePath == null || args.Length % 2 != 0)
			{
				Console.Error.WriteLine("Usage: ContentPipeline --out <dir> --game <game.dll> [--maps <dir>] [--manifest <file>]");
				return 2;
			}

			TypeNames.LoadGameAssembly(Path.GetFullPath(gamePath));

			ContentOutput output = new ContentOutput(Path.GetFullPath(outDir));
			if (mapsDir != null && Directory.Exists(mapsDir))
			{
				foreach (string mapFile in Directory.GetFiles(mapsDir, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
				{
					MapCompiler.Compile(mapFile, output);
				}
			}
			if (manifestPath != null)
			{
				Placeholders.BuildAll(Path.GetFullPath(manifestPath), output);
			}

			if (Diagnostics.ErrorCount > 0)
			{
				return 1;
			}
			output.RemoveStale();
			Console.WriteLine("ContentPipeline: " + output.WrittenCount + " of " + output.AssetCount + " assets written to " + output.Root);
			return 0;
		}
	}

	/// <summary>
	/// Errors and warnings in the canonical format that MSBuild picks up from a tool's output.
	/// </summary>
	internal static class Diagnostics
	{
		private static int s_ErrorCount;

		public static int ErrorCount { get { return s_ErrorCount; } }

		public static void Error(string file, int line, string message)
		{
			s_ErrorCount++;
			Console.WriteLine(Location(file, line) + ": error CP0001: " + message);
		}

		public static void Warning(string file, int line, string message)
		{
			Console.WriteLine(Location(file, line) + ": warning CP0002: " + message);
		}

		private static string Location(string file, int line)
		{
			return line > 0 ? file + "(" + line + ")" : file;
		}
	}

	/// <summary>
	/// The output folder. A file is rewritten only when its bytes change, so unchanged assets keep
	/// their time stamps and later copies skip them.
	/// </summary>
	internal sealed class ContentOutput
	{
		private string m_Root;
		private HashSet<string> m_Assets = new HashSet<string>(StringComparer.Ordinal);
		private int m_WrittenCount;

		public ContentOutput(string root)
		{
			m_Root = root;
		}

		public string Root { get { return m_Root; } }
		public int AssetCount { get { return m_Assets.Count; } }
		public int WrittenCount { get { return m_WrittenCount; } }

		/// <summary>
		/// Writes the asset "<Root>/<assetName>.xnb"; assetName uses '/'. False when another source
		/// already wrote this asset.
		/// </summary>
		public bool Write(string assetName, byte[] data)
		{
			string path = Path.GetFullPath(Path.Combine(m_Root, assetName.Replace('/', Path.DirectorySeparatorChar) + ".xnb"));
			if (!m_Assets.Add(path))
			{
				return false;
			}
			if (File.Exists(path) && File.ReadAllBytes(path).AsSpan().SequenceEqual(data))
			{
				return true;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
			m_WrittenCount++;
			return true;
		}

		/// <summary>
		/// Deletes the .xnb files that this run did not produce (their source was removed).
		/// </summary>
		public void RemoveStale()
		{
			if (!Directory.Exists(m_Root))
			{
				return;
			}
			foreach (string file in Directory.GetFiles(m_Root, "*.xnb", SearchOption.AllDirectories))
			{
				if (!m_Assets.Contains(Path.GetFullPath(file)))
				{
					File.Delete(file);
				}
			}
		}
	}

	/// <summary>
	/// Finds the classes that the sources name, in the engine, the base game and the game assembly,
	/// and writes their names the way the engine's Type.GetType calls can resolve them.
	/// </summary>
	internal static class TypeNames
	{
		private static Assembly s_GameAssembly;

		public static void LoadGameAssembly(string path)
		{
			// Loaded by path into the default context; names that ask for its simple name (from
			// Type.GetType inside the engine) are answered with it.
			s_GameAssembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
			string gameName = s_GameAssembly.GetName().Name;
			AssemblyLoadContext.Default.Resolving += delegate(AssemblyLoadContext context, AssemblyName name)
			{
				if (string.Equals(name.Name, gameName, StringComparison.OrdinalIgnoreCase))
				{
					return s_GameAssembly;
				}
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (string.Equals(assembly.GetName().Name, name.Name, StringComparison.OrdinalIgnoreCase))
					{
						return assembly;
					}
				}
				return null;
			};
		}

		/// <summary>
		/// The type a name in a source stands for (assembly-qualified or not; version, culture and
		/// key ignored), or null.
		/// </summary>
		public static Type Resolve(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				return null;
			}
			try
			{
				return VallaDor.Core.Serialization.GetTypeFromString(name.Trim());
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// "Namespace.Class, Assembly" (nested classes with '+'); the core library is called
		/// mscorlib, as the original content wrote it.
		/// </summary>
		public static string Qualify(Type type)
		{
			string assemblyName = type.Assembly == typeof(object).Assembly ? "mscorlib" : type.Assembly.GetName().Name;
			return type.FullName + ", " + assemblyName;
		}
	}
}
