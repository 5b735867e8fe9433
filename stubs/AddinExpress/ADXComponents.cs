// Stand-in for Add-in Express (AddinExpress.MSO): Outlook application events and keyboard shortcut components.
using System;
using System.ComponentModel;
using System.Linq;

namespace AddinExpress.MSO
{
	public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);

	public delegate void ADXAction_EventHandler(object sender);

	public class ADXOutlookAppEvents : Component
	{
		public ADXOutlookAppEvents(IContainer container)
		{
			container?.Add(this);
		}

		public event ADXOlExplorer_EventHandler ExplorerClose;

		/// <summary>
		/// Outlook raises ExplorerClose in Add-in Express; this stub raises it only when
		/// RaiseExplorerClose is called.
		/// </summary>
		internal void RaiseExplorerClose(object explorer)
		{
			ExplorerClose?.Invoke(this, explorer);
		}
	}

	public class ADXKeyboardShortcut : Component
	{
		public ADXKeyboardShortcut(IContainer container)
		{
			container?.Add(this);
		}

		/// <summary>The keys, e.g. "Ctrl+Shift+F12".</summary>
		public string ShortcutText { get; set; }

		public event ADXAction_EventHandler Action;

		internal void RaiseAction()
		{
			Action?.Invoke(this);
		}

		/// <summary>Same keys whatever their order, case and spacing.</summary>
		internal static bool SameKeys(string a, string b)
		{
			if (string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b))
				return false;
			Func<string, string> norm = s => string.Join("+", s.Split('+').Select(k => k.Trim().ToUpperInvariant()).OrderBy(k => k));
			return norm(a) == norm(b);
		}
	}
}
