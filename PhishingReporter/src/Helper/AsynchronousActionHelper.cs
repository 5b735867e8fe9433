/*
 * Runs callbacks directly on the calling thread; Run catches any exception from its main action
 * and shows it in a message box instead of letting it propagate.
 */
using System;
using AddinExpress.MSO;
using PhishingReporter.Ui;

namespace PhishingReporter.Helper
{
    internal static class AsynchronousActionHelper
    {
        public static void Run(Action beforeAction, Action action, Action afterAction)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                MsgBox.ShowOk("Error: " + e);
            }
        }

        public static void RunWithLoadingEffect(ADXRibbonButton[] senders, Action action)
        {
            action();
        }
    }
}
