// Stand-in for Microsoft Outlook: the console program (Outlook.exe <mailbox folder>), and the add-in registration a setup would do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Outlook
{
	public static class Program
	{
		/// <summary>Folders of loaded add-ins: the add-in and its references are found there, not beside Outlook.exe.</summary>
		public static readonly List<string> ProbeFolders = new List<string>();

		public const string AddinsKey = @"Software\Microsoft\Office\Outlook\Addins";

		public static int Main(string[] args)
		{
			AppDomain.CurrentDomain.AssemblyResolve += Resolve;
			if (args.Length == 2 && (args[0] == "--register" || args[0] == "--unregister"))
				return Register(args[1], args[0] == "--register");
			if (args.Length != 1)
			{
				Console.Error.WriteLine("Usage: Outlook.exe <mailbox folder>\n       Outlook.exe --register|--unregister <add-in assembly>");
				return 2;
			}
			// The add-in's folder must be known before any type that names the add-in's interop interfaces is touched.
			foreach (var addin in RegisteredAddins())
				ProbeFolders.Add(Path.GetDirectoryName(addin.Value));
			// The interop interfaces this host implements come with the add-in.
			if (!ProbeFolders.Any(d => File.Exists(Path.Combine(d, "PhishingReporter.dll"))))
			{
				Console.Error.WriteLine("No add-in is registered under HKCU/HKLM\\" + AddinsKey + " with LoadBehavior 3 (Outlook.exe --register <add-in assembly>).");
				return 1;
			}
			return Run(args[0]);
		}

		/// <summary>The add-ins under Outlook's Addins key (HKCU, then HKLM) that load at startup (LoadBehavior 3): ProgId and assembly path.</summary>
		public static List<KeyValuePair<string, string>> RegisteredAddins()
		{
			var result = new List<KeyValuePair<string, string>>();
			foreach (var root in new[] { Registry.CurrentUser, Registry.LocalMachine })
			{
				using (var addins = root.OpenSubKey(AddinsKey))
				{
					if (addins == null)
						continue;
					foreach (var progId in addins.GetSubKeyNames())
					{
						using (var key = addins.OpenSubKey(progId))
						{
							var path = key?.GetValue("Path") as string;
							if (path != null && Convert.ToInt32(key.GetValue("LoadBehavior", 0)) == 3 && !result.Any(r => string.Equals(r.Key, progId, StringComparison.OrdinalIgnoreCase)))
								result.Add(new KeyValuePair<string, string>(progId, path));
						}
					}
				}
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int Run(string mailbox)
		{
			var outlook = new Application(mailbox);
			outlook.LoadAddins();
			var echo = Console.IsInputRedirected;
			outlook.Out.WriteLine("Type help for the commands.");
			do
			{
				if (!echo)
					Console.Write("> ");
				var line = Console.In.ReadLine();
				if (echo && line != null)
					outlook.Out.WriteLine("> " + line);
				if (!outlook.Execute(line))
					break;
			} while (true);
			return 0;
		}

		/// <summary>Runs the assembly's COM register (or unregister) functions for its COM-visible classes, as regasm does.</summary>
		private static int Register(string assemblyPath, bool register)
		{
			ProbeFolders.Add(Path.GetDirectoryName(Path.GetFullPath(assemblyPath)));
			var assembly = Assembly.LoadFrom(assemblyPath);
			var attribute = register ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
			var count = 0;
			foreach (var type in assembly.GetTypes().Where(t => t.IsClass && t.IsPublic && !t.IsAbstract))
			{
				foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.IsDefined(attribute, false)))
				{
					method.Invoke(null, new object[] { type });
					Console.WriteLine((register ? "Registered " : "Unregistered ") + type.FullName);
					count++;
				}
			}
			return count > 0 ? 0 : 1;
		}

		private static Assembly Resolve(object sender, ResolveEventArgs e)
		{
			var name = new AssemblyName(e.Name).Name;
			var loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
			if (loaded != null)
				return loaded;
			var file = ProbeFolders.Select(d => Path.Combine(d, name + ".dll")).FirstOrDefault(File.Exists);
			return file == null ? null : Assembly.LoadFrom(file);
		}
	}
}
