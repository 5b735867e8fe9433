/*
 * Runs inside Outlook as an Add-in Express module that lets the user report a mail message through
 * ribbon buttons and sends crash information on a keyboard shortcut. The designer code builds four
 * ribbon buttons: two for the main window, on a custom tab and the Home tab, and two for the
 * read-message window. When startup completes, the module hooks global exception handlers and
 * loads settings from the configuration file if one exists. It then recaptions the ribbon from
 * those settings, wires the button clicks and ensures the warning category exists in each
 * account's store. A click takes the selected or open mail item, asks for confirmation if the
 * settings require it, and passes the item to EmailNotifier; every COM object it obtains along the
 * way is released.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using AddinExpress.MSO;

using Exception = System.Exception;
using Outlook = Microsoft.Office.Interop.Outlook;
using PhishingReporter.Helper;
using PhishingReporter.Logging;
using PhishingReporter.Ui;

namespace PhishingReporter
{
	/// <summary>
	/// ADX Add-in Module
	/// </summary>
	[Guid("D0F2562C-3BC1-42E3-B34E-8A735974A173")]
	[ProgId("PhishingReporter.Outlook.Addin")]

	public class AddinModule : ADXAddinModule
	{
		/// <summary>
		/// Owns every designer component; created in InitializeComponent or lazily by GetContainer,
		/// and disposed in Dispose.
		/// </summary>
		private IContainer components;

		private ADXRibbonTab tabExplorer;
		private ADXOutlookAppEvents outlookAppEvents;
		private ADXRibbonGroup grpExplorer;
		private ADXRibbonButton btnExplorer;

		private ADXRibbonTab tabInspector;
		private ADXRibbonGroup grpInspector;
		private ADXRibbonButton btnInspector;

		private ADXRibbonTab tabExplorerHomeTab;
		private ADXRibbonGroup grpExplorerHomeTab;
		private ADXRibbonButton btnExplorerHomeTab;

		private ADXRibbonTab tabInspectorMessageTab;
		private ADXRibbonGroup grpInspectorMessageTab;
		private ADXRibbonButton btnInspectorMessageTab;
		/// <summary>
		/// Bound to Ctrl+Shift+F9 in InitializeComponent; it sends crash information and plays no
		/// part in reporting mail.
		/// </summary>
		private ADXKeyboardShortcut adxKeyboardShortcut;

		public AddinModule()
		{
			Application.EnableVisualStyles();

			Logger.LogInfo("AddIn InitializeComponent starting");
			InitializeComponent();
			Logger.LogInfo("AddIn InitializeComponent finished");
		}

		/// <summary>
		/// Gets the single instance of this add-in.
		/// </summary>
		/// <value>The current instance.</value>
		public static AddinModule CurrentInstance
		{
			get
			{
				// Yields null if the framework's current module is not an AddinModule.
				return ADXAddinModule.CurrentInstance as AddinModule;
			}
		}

		/// <summary>
		/// Gets the array of all ribbon buttons.
		/// </summary>
		/// <value>The array of buttons.</value>
		public ADXRibbonButton[] AllRibbonButtons
		{
			get
			{
				// A new array on each read, in the order explorer, explorer Home tab, inspector,
				// read-message tab; every click handler passes it to RunWithLoadingEffect.
				return new ADXRibbonButton[] {btnExplorer, btnExplorerHomeTab, btnInspector, btnInspectorMessageTab};
			}
		}

		/// <summary>
		/// Gets the reference to the Outlook application object.
		/// </summary>
		/// <value>The Outlook application object.</value>
		public Outlook._Application OutlookApp
		{
			get
			{
				// Null when the host application is not Outlook.
				return HostApplication as Outlook._Application;
			}
		}



		/// <summary>
		/// The order matters: exception handlers are hooked first so later failures are reported,
		/// and settings are loaded before InitializeUi because the captions and warning label come
		/// from AppSettings.
		/// </summary>
		private void AddinModule_AddinStartupComplete(object sender, System.EventArgs e)
		{
			// FOR UNHANDLED EXCEPTIONS FROM ANY THREAD
			AppDomain.CurrentDomain.UnhandledException += delegate(object o, UnhandledExceptionEventArgs args)
			{
				Exception ex = (Exception)args.ExceptionObject;

				MsgBox.ShowGenericError(ex.Message);
				Logger.LogError("UnhandledException " + Environment.NewLine + " " + ex.StackTrace + " " + Environment.NewLine, ex);
			};

			// FOR DELIBERATE EXCEPTION CATCHES THROWN FROM CONTROLS /UI 
			Application.ThreadException += delegate(object o, System.Threading.ThreadExceptionEventArgs args)
			{
				MsgBox.ShowGenericError(args.Exception.Message);
				Logger.LogError("ThreadException " + Environment.NewLine + " " + args.Exception.StackTrace + " " + Environment.NewLine, args.Exception);
			};

			Logger.LogInfo("AddIn starting");

			// Without the file, AppSettings.Load and the logger reconfiguration are both skipped,
			// so the logger keeps its initial setup.
			if (ConfigurationFile.IsExists())
			{
				AppSettings.Load(ConfigurationFile.GetPath());
				Logger.ReconfigureLoggerUsingAppSettings();
			}
			else
			{
				Logger.LogInfo("Configuration file does not exist");
			}

			CurrentInstance.HandleShortcuts = true;

			Logger.LogInfo("AddIn started");

			InitializeUi();
			AddIn.Instance.Initialize();
		}

		private void OutlookAppEvents_ExplorerClose(object sender, object explorer)
		{
			Logger.LogInfo("AddIn closed");
		}

		/// <summary>
		/// The captions set here replace the designer's placeholder captions. Click handlers are
		/// attached only here, so the buttons do nothing until startup has completed.
		/// </summary>
		private void InitializeUi()
		{
			//Explorer UI Caption Settings
			tabExplorer.Caption = AppSettings.AddInName;
			grpExplorer.Caption = AppSettings.BrandName;
			btnExplorer.Caption = AppSettings.AddInName;

			//ExplorerHomeTab UI Caption Settings
			tabExplorerHomeTab.Caption = AppSettings.BrandName;
			grpExplorerHomeTab.Caption = AppSettings.BrandName;
			btnExplorerHomeTab.Caption = AppSettings.AddInName;

			//Inspector UI Caption Settings
			tabInspector.Caption = AppSettings.AddInName;
			grpInspector.Caption = AppSettings.BrandName;
			btnInspector.Caption = AppSettings.AddInName;

			//InspectorMessageTab UI Caption Settings
			tabInspectorMessageTab.Caption = AppSettings.BrandName;
			grpInspectorMessageTab.Caption = AppSettings.BrandName;
			btnInspectorMessageTab.Caption = AppSettings.AddInName;

			//Button Click Event listeners
			btnInspector.OnClick += Notify_btnInspector;
			btnExplorerHomeTab.OnClick += Notify_btnExplorerHomeTab;
			btnInspectorMessageTab.OnClick += Notify_btnInspectorMessageTab;
			btnExplorer.OnClick += Notify_btnExplorer;

			InitializeCategoryTitle();
		}

		/// <summary>
		/// Walks all accounts and adds the warning label as a red category to any delivery store
		/// that lacks it. A failed Add is logged and the loop moves on to the next account; any
		/// other failure ends the loop, is logged and is shown to the user.
		/// </summary>
		private static void InitializeCategoryTitle()
		{
			Microsoft.Office.Interop.Outlook.NameSpace nameSpace = null;
			Microsoft.Office.Interop.Outlook.Accounts accounts = null;
			try
			{
				nameSpace = CurrentInstance.OutlookApp.Session;
				accounts = nameSpace.Accounts;

				// Outlook collections are 1-based, so the loop runs from 1 through Count
				// inclusive.
				for (var i = 1; i <= accounts.Count; i++)
				{
					var account = accounts[i];
					var store = account.DeliveryStore;
					var categories = store.Categories;

					// The Categories indexer gives null when no category has that name.
					if (categories[AppSettings.WarningLabel] == null)
					{
						try
						{
							categories.Add(AppSettings.WarningLabel, Outlook.OlCategoryColor.olCategoryColorRed);
						}
						catch (Exception e)
						{
							Logger.LogError(e.Message, e);
						}
					}

					ComHelper.ReleaseComObjects(categories, store, account);
				}
			}
			catch (Exception ex)
			{
				Logger.LogError("Category initialization error", ex);
				MsgBox.ShowGenericError("InitializeCategoryTitle");
			}
			finally
			{
				ComHelper.ReleaseComObjects(accounts, nameSpace);
			}
		}

		//Start Button Events
		/// <summary>
		/// Notify_s the button inspector.
		/// </summary>
		private void Notify_btnInspector(object sender, IRibbonControl control, bool pressed)
		{
			// Both read-message buttons lead to NotifyUsingInspector; both main-window buttons
			// lead to NotifyUsingExplorer.
			AsynchronousActionHelper.RunWithLoadingEffect(AllRibbonButtons, () => { NotifyUsingInspector(); });
		}

		/// <summary>
		/// Notify_s the button explorer home tab.
		/// </summary>
		private void Notify_btnExplorerHomeTab(object sender, IRibbonControl control, bool pressed)
		{
			AsynchronousActionHelper.RunWithLoadingEffect(AllRibbonButtons, () => { NotifyUsingExplorer(); });
		}

		/// <summary>
		/// Notify_s the button inspector message tab.
		/// </summary>
		private void Notify_btnInspectorMessageTab(object sender, IRibbonControl control, bool pressed)
		{
			AsynchronousActionHelper.RunWithLoadingEffect(AllRibbonButtons, () => { NotifyUsingInspector(); });
		}

		/// <summary>
		/// Notify_on the button explorer.
		/// </summary>
		private void Notify_btnExplorer(object sender, IRibbonControl control, bool pressed)
		{
			AsynchronousActionHelper.RunWithLoadingEffect(AllRibbonButtons, () => { NotifyUsingExplorer(); });
		}

		/// <summary>
		/// Notify the button explorer.
		/// </summary>
		private void NotifyUsingExplorer()
		{
			// Only the first selected item is reported. If explorer is null, the Count check
			// compares null with 0 and is false; selectedItem is then null and the user sees the
			// format error message, not the selection error.
			var explorer = CurrentInstance.OutlookApp.ActiveExplorer();
			try
			{
				if (explorer?.Selection?.Count == 0)
				{
					MsgBox.ShowOk(AppSettings.EmailSelectionErrorMessage);
					return;
				}

				var selectedItem = explorer?.Selection?[1];
				if (selectedItem is Microsoft.Office.Interop.Outlook.MailItem)
				{
					// Takes a second reference to the same item, which is released in the finally
					// block; selectedItem is released separately afterwards.
					var selectedMailItem = explorer.Selection?[1] as Microsoft.Office.Interop.Outlook.MailItem;
					try
					{
						Notify(selectedMailItem, false);
					}
					catch (Exception ex)
					{
						Logger.LogError("Notify error", ex);
						MsgBox.ShowOk(AppSettings.EmailSendingErrorMessage);
					}
					finally
					{
						ComHelper.ReleaseComObject(selectedMailItem);
					}
				}
				else
				{
					// Selections that are not mail items, such as meeting requests, end here.
					MsgBox.ShowOk(AppSettings.EmailFormatErrorMessage);
				}

				ComHelper.ReleaseComObject(selectedItem);
			}
			catch (Exception ex)
			{
				Logger.LogError("Notify error", ex);
				MsgBox.ShowOk(AppSettings.EmailSendingErrorMessage);
			}
		}

		/// <summary>
		/// Notify the button inspector.
		/// </summary>
		private void NotifyUsingInspector()
		{
			// With no open inspector the user gets the format error message; an inspector whose
			// current item is null is released without any message.
			var inspector = CurrentInstance.OutlookApp.ActiveInspector();

			if (inspector != null)
			{
				object currentItem = inspector.CurrentItem;
				if (currentItem != null)
				{
					if (currentItem is Microsoft.Office.Interop.Outlook.MailItem activeMailItem)
					{
						try
						{
							Notify(activeMailItem, true);
						}
						catch (Exception ex)
						{
							Logger.LogError("Notify error", ex);
							MsgBox.ShowOk(AppSettings.EmailSendingErrorMessage);
						}
						finally
						{
							ComHelper.ReleaseComObject(activeMailItem);
						}
					}
					else
					{
						MsgBox.ShowOk(AppSettings.EmailFormatErrorMessage);
					}

					// The inspector is released with its current item; with a null item it is
					// released alone below.
					ComHelper.ReleaseComObjects(currentItem, inspector);
				}
				else
				{
					ComHelper.ReleaseComObject(inspector);
				}
			}
			else
			{
				MsgBox.ShowOk(AppSettings.EmailFormatErrorMessage);
			}
		}

		/// <summary>
		/// Notify with the specified mail object and the boolean value that represents button press action
		/// </summary>
		private void Notify(Microsoft.Office.Interop.Outlook.MailItem mail, bool isInspector)
		{
			// Exceptions are not caught here; both callers log them and show the sending error
			// message.
			Logger.LogDebug("---Email Notification Process Started---");
			Logger.LogDebug($"IsConfirmationBeforeAnalysis : {AppSettings.IsConfirmationBeforeAnalysis}");

			// When confirmation is on, only Yes starts processing; No and Cancel end the call
			// quietly. isInspector is passed through unchanged to EmailNotifier.Process.
			if (AppSettings.IsConfirmationBeforeAnalysis)
			{
				var messageBoxResult = MsgBox.ShowYesNoCancel(AppSettings.AnalysisConfirmationMessage);

				if (messageBoxResult == System.Windows.MessageBoxResult.Yes)
				{
					var emailNotifier = new Modules.EmailNotifier.EmailNotifier(mail);
					emailNotifier.Process(isInspector);
				}
			}
			else
			{
				var emailNotifier = new Modules.EmailNotifier.EmailNotifier(mail);
				emailNotifier.Process(isInspector);
			}
		}

		/// <summary>
		/// Creates the container on first call if InitializeComponent has not set it yet.
		/// </summary>
		public override IContainer GetContainer()
		{
			if (components == null)
				components = new Container();
			return components;
		}

		/// <summary>
		/// Called during COM registration and unregistration; the designer sets
		/// RegisterForAllUsers, which the framework's register and unregister calls act on.
		/// </summary>
		[ComRegisterFunction]
		public static void AddinRegister(System.Type t)
		{
			ADXRegister(t);
		}
		[ComUnregisterFunction]
		public static void AddinUnregister(System.Type t)
		{
			ADXUnregister(t);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tabExplorer = new AddinExpress.MSO.ADXRibbonTab(this.components);
			this.grpExplorer = new AddinExpress.MSO.ADXRibbonGroup(this.components);
			this.btnExplorer = new AddinExpress.MSO.ADXRibbonButton(this.components);
			this.outlookAppEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
			this.tabInspector = new AddinExpress.MSO.ADXRibbonTab(this.components);
			this.grpInspector = new AddinExpress.MSO.ADXRibbonGroup(this.components);
			this.btnInspector = new AddinExpress.MSO.ADXRibbonButton(this.components);
			this.tabExplorerHomeTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
			this.grpExplorerHomeTab = new AddinExpress.MSO.ADXRibbonGroup(this.components);
			this.btnExplorerHomeTab = new AddinExpress.MSO.ADXRibbonButton(this.components);
			this.tabInspectorMessageTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
			this.grpInspectorMessageTab = new AddinExpress.MSO.ADXRibbonGroup(this.components);
			this.btnInspectorMessageTab = new AddinExpress.MSO.ADXRibbonButton(this.components);
			this.adxKeyboardShortcut = new AddinExpress.MSO.ADXKeyboardShortcut(this.components);
			// 
			// tabExplorer
			// 
			this.tabExplorer.Caption = "PhishingReporter";
			this.tabExplorer.Controls.Add(this.grpExplorer);
			this.tabExplorer.Id = "adxRibbonTab_a4b6cbbf45a940a58b118fe3e6febdf8";
			this.tabExplorer.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
			// 
			// grpExplorer
			// 
			this.grpExplorer.Caption = "PhishingReporter";
			this.grpExplorer.Controls.Add(this.btnExplorer);
			this.grpExplorer.Id = "adxRibbonGroup_af27b8dbb58845a98257e717d29a308f";
			this.grpExplorer.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.grpExplorer.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
			// 
			// btnExplorer
			// 
			this.btnExplorer.Caption = " Suspicious E-Mail Reporter2";
			this.btnExplorer.Glyph = Properties.Resources._default;
			this.btnExplorer.Id = "adxRibbonButton_bbe4fb69e6e04e9f8efa85d4be231b94";
			this.btnExplorer.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.btnExplorer.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
			this.btnExplorer.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
			// 
			// outlookAppEvents
			// 
			this.outlookAppEvents.ExplorerClose += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.OutlookAppEvents_ExplorerClose);
			// 
			// tabInspector
			// 
			this.tabInspector.Caption = "PhishingReporter";
			this.tabInspector.Controls.Add(this.grpInspector);
			this.tabInspector.Id = "adxRibbonTab_26430d2f5cfc48748d0e6f65565afd0a";
			this.tabInspector.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
			// 
			// grpInspector
			// 
			this.grpInspector.Caption = "PhishingReporter";
			this.grpInspector.Controls.Add(this.btnInspector);
			this.grpInspector.Id = "adxRibbonGroup_bf6dd68f4d634bd788aab395703d4676";
			this.grpInspector.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.grpInspector.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
			// 
			// btnInspector
			// 
			this.btnInspector.Caption = " Suspicious E-Mail Reporter4";
			this.btnInspector.Glyph = Properties.Resources._default;
			this.btnInspector.Id = "adxRibbonButton_c5bd08a2d03f4a0589a1ccd2e3916e3d";
			this.btnInspector.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.btnInspector.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
			this.btnInspector.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
			// 
			// tabExplorerHomeTab
			// 
			this.tabExplorerHomeTab.Caption = "PhishingReporter";
			this.tabExplorerHomeTab.Controls.Add(this.grpExplorerHomeTab);
			this.tabExplorerHomeTab.Id = "adxRibbonTab_ad8476c28bcd48bf9450f8c081137532";
			this.tabExplorerHomeTab.IdMso = "TabMail";
			this.tabExplorerHomeTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
			// 
			// grpExplorerHomeTab
			// 
			this.grpExplorerHomeTab.Caption = "PhishingReporter";
			this.grpExplorerHomeTab.Controls.Add(this.btnExplorerHomeTab);
			this.grpExplorerHomeTab.Id = "adxRibbonGroup_5407dc7131714fdb84c928d17bad9def";
			this.grpExplorerHomeTab.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.grpExplorerHomeTab.InsertAfterId = "GroupMailRespond";
			this.grpExplorerHomeTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
			// 
			// btnExplorerHomeTab
			// 
			this.btnExplorerHomeTab.Caption = " Suspicious E-Mail Reporter1";
			this.btnExplorerHomeTab.Glyph = Properties.Resources._default;
			this.btnExplorerHomeTab.Id = "adxRibbonButton_d338660f37dd4ccda78d263d47e5f1ac";
			this.btnExplorerHomeTab.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.btnExplorerHomeTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
			this.btnExplorerHomeTab.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
			// 
			// tabInspectorMessageTab
			// 
			this.tabInspectorMessageTab.Caption = "PhishingReporter";
			this.tabInspectorMessageTab.Controls.Add(this.grpInspectorMessageTab);
			this.tabInspectorMessageTab.Id = "adxRibbonTab_6a0799115929451abd6fae1272acbc1b";
			this.tabInspectorMessageTab.IdMso = "TabReadMessage";
			this.tabInspectorMessageTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
			// 
			// grpInspectorMessageTab
			// 
			this.grpInspectorMessageTab.Caption = "PhishingReporter";
			this.grpInspectorMessageTab.Controls.Add(this.btnInspectorMessageTab);
			this.grpInspectorMessageTab.Id = "adxRibbonGroup_821b869232e44b18b6a2248670fb6d46";
			this.grpInspectorMessageTab.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.grpInspectorMessageTab.InsertAfterIdMso = "GroupRespond";
			this.grpInspectorMessageTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
			// 
			// btnInspectorMessageTab
			// 
			this.btnInspectorMessageTab.Caption = " Suspicious E-Mail Reporter3";
			this.btnInspectorMessageTab.Glyph = Properties.Resources._default;
			this.btnInspectorMessageTab.Id = "adxRibbonButton_ca2e1fb8ae554e2fb53f0ff58df4c7fd";
			this.btnInspectorMessageTab.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.btnInspectorMessageTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
			this.btnInspectorMessageTab.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
			// 
			// adxKeyboardShortcut
			// 
			this.adxKeyboardShortcut.ShortcutText = "Ctrl+Shift+F9";
			this.adxKeyboardShortcut.Action += new AddinExpress.MSO.ADXAction_EventHandler(this.adxKeyboardShortcut_Action);
			// 
			// AddinModule
			// 
			this.AddinName = "PhishingReporterAddIn";
			this.HandleShortcuts = true;
			this.RegisterForAllUsers = true;
			this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
			this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
		}

		/// <summary>
		/// Runs on Ctrl+Shift+F9 and hands off to CrashButtonHelper to report crash information.
		/// </summary>
		private void adxKeyboardShortcut_Action(object sender)
		{
			CrashButton.CrashButtonHelper.ReportCrashInfo();
		}
		#endregion
	}
}
