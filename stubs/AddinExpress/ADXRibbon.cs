// Stand-in for Add-in Express (AddinExpress.MSO): ribbon tab, group and button components with their click event.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace AddinExpress.MSO
{
	public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

	[Flags]
	public enum ADXRibbons
	{
		msrOutlookMailRead = 0x200,
		msrOutlookExplorer = 0x2000000
	}

	public enum ADXRibbonXControlSize
	{
		Regular = 0,
		Large = 1
	}

	/// <summary>The control Office hands to a ribbon callback.</summary>
	public interface IRibbonControl
	{
	}

	public abstract class ADXRibbonControl : Component
	{
		protected ADXRibbonControl(IContainer container)
		{
			container?.Add(this);
		}

		public string Caption { get; set; }
		public string Id { get; set; }
		public ADXRibbons Ribbons { get; set; }
		public Color ImageTransparentColor { get; set; }

		/// <summary>Child controls: a tab's groups, a group's buttons.</summary>
		public List<ADXRibbonControl> Controls { get; } = new List<ADXRibbonControl>();
	}

	public class ADXRibbonTab : ADXRibbonControl
	{
		public ADXRibbonTab(IContainer container) : base(container) { }

		/// <summary>The built-in tab this tab adds to; empty for an own tab.</summary>
		public string IdMso { get; set; }
	}

	public class ADXRibbonGroup : ADXRibbonControl
	{
		public ADXRibbonGroup(IContainer container) : base(container) { }

		public string InsertAfterId { get; set; }
		public string InsertAfterIdMso { get; set; }
	}

	public class ADXRibbonButton : ADXRibbonControl, IRibbonControl
	{
		public ADXRibbonButton(IContainer container) : base(container) { }

		public Image Glyph { get; set; }
		public ADXRibbonXControlSize Size { get; set; }

		public event ADXRibbonOnAction_EventHandler OnClick;

		/// <summary>Host side: clicks the button.</summary>
		public void Click()
		{
			OnClick?.Invoke(this, this, false);
		}
	}
}
