// Stand-in for Add-in Express (AddinExpress.MSO): the add-in module base the host creates, starts and drives.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
	public delegate void ADXEvents_EventHandler(object sender, EventArgs e);

	[Flags]
	public enum ADXOfficeHostApp
	{
		ohaOutlook = 4
	}

	public class ADXAddinModule : Component
	{
		public ADXAddinModule()
		{
			CurrentInstance = this;
		}

		/// <summary>The module created last.</summary>
		public static ADXAddinModule CurrentInstance { get; private set; }

		/// <summary>The host's application object (for Outlook its _Application); the host sets it before raising startup.</summary>
		public object HostApplication { get; set; }

		public string AddinName { get; set; }
		public bool HandleShortcuts { get; set; }
		public bool RegisterForAllUsers { get; set; }
		public ADXOfficeHostApp SupportedApps { get; set; }

		public event ADXEvents_EventHandler AddinStartupComplete;

		public virtual IContainer GetContainer()
		{
			return null;
		}

		/// <summary>Host side: raises AddinStartupComplete.</summary>
		public void RaiseAddinStartupComplete()
		{
			AddinStartupComplete?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Host side: the ribbon tabs among the module's components (each tab's Controls holds its groups, each group's its buttons).</summary>
		public IEnumerable<ADXRibbonTab> RibbonTabs
		{
			get { return Components<ADXRibbonTab>(); }
		}

		/// <summary>Host side: presses a keyboard shortcut ("Ctrl+Shift+X"); true when a shortcut with that text took it.</summary>
		public bool PressShortcut(string shortcutText)
		{
			if (!HandleShortcuts)
				return false;
			var shortcut = Components<ADXKeyboardShortcut>().FirstOrDefault(s => ADXKeyboardShortcut.SameKeys(s.ShortcutText, shortcutText));
			if (shortcut == null)
				return false;
			shortcut.RaiseAction();
			return true;
		}

		/// <summary>Host side: an explorer window closes.</summary>
		public void RaiseExplorerClose(object explorer)
		{
			foreach (var appEvents in Components<ADXOutlookAppEvents>())
				appEvents.RaiseExplorerClose(explorer);
		}

		private IEnumerable<T> Components<T>()
		{
			var container = GetContainer();
			return container == null ? Enumerable.Empty<T>() : container.Components.OfType<T>().ToList();
		}

		/// <summary>Writes the add-in's Outlook key (HKLM when RegisterForAllUsers, else HKCU): LoadBehavior 3, name and assembly path.</summary>
		public static void ADXRegister(Type t)
		{
			var module = CreateForRegistration(t);
			using (var key = RootKey(module).CreateSubKey(AddinKeyPath(t)))
			{
				key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
				key.SetValue("FriendlyName", module.AddinName ?? t.Name);
				key.SetValue("Description", module.AddinName ?? t.Name);
				key.SetValue("Path", new Uri(t.Assembly.CodeBase).LocalPath);
			}
		}

		/// <summary>Removes the key ADXRegister wrote.</summary>
		public static void ADXUnregister(Type t)
		{
			var module = CreateForRegistration(t);
			RootKey(module).DeleteSubKeyTree(AddinKeyPath(t), false);
		}

		/// <summary>An instance to read the module's settings from; CurrentInstance stays the running module.</summary>
		private static ADXAddinModule CreateForRegistration(Type t)
		{
			var current = CurrentInstance;
			var module = (ADXAddinModule)Activator.CreateInstance(t);
			CurrentInstance = current ?? module;
			return module;
		}

		private static RegistryKey RootKey(ADXAddinModule module)
		{
			return module.RegisterForAllUsers ? Registry.LocalMachine : Registry.CurrentUser;
		}

		private static string AddinKeyPath(Type t)
		{
			var progId = t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().FirstOrDefault()?.Value ?? t.FullName;
			return @"Software\Microsoft\Office\Outlook\Addins\" + progId;
		}
	}
}
