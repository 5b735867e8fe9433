/*
 * Shows add-in dialogs through WPFCustomMessageBox, taking the title and button captions from
 * AppSettings. ShowOk stops any running asynchronous loading indicator first, and ShowGenericError
 * builds on ShowOk.
 */
using PhishingReporter.Dto;
using PhishingReporter.Helper;
using System.Runtime.CompilerServices;
using System;
using System.Windows;

using WPFCustomMessageBox;

namespace PhishingReporter.Ui
{
    public static class MsgBox
    {
        public static MessageBoxResult ShowYesNo(string message)
        {
            return CustomMessageBox.ShowYesNo(message, AppSettings.MsgBoxTitle, AppSettings.MsgBoxBtnYesText, AppSettings.MsgBoxBtnNoText, MessageBoxImage.Question);
        }

        public static MessageBoxResult ShowYesNoCancel(string message)
        {
            return CustomMessageBox.ShowYesNoCancel(message, AppSettings.MsgBoxTitle, AppSettings.MsgBoxBtnYesText, AppSettings.MsgBoxBtnNoText, AppSettings.MsgBoxBtnCancelText, MessageBoxImage.Question);
        }

        public static void ShowOk(string message)
        {
            // The stop call goes through FunctionHelper.SafeCallAction and only happens when a
            // loading instance is current.
            if (AsynchronousActionLoadingDto.Current != null)
            {
                FunctionHelper.SafeCallAction(delegate
                {
                    AsynchronousActionLoadingDto.Current.LoadingStop();
                });
            }
            CustomMessageBox.ShowOK(message, AppSettings.MsgBoxTitle, AppSettings.MsgBoxBtnOkText, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// operationName defaults to the calling member, so a call from SendReport ends the message
        /// with "Operation: SendReport" on its own line.
        /// </summary>
        public static void ShowGenericError([CallerMemberName] string operationName = "")
        {
            ShowOk(AppSettings.GenericErrorMessage + Environment.NewLine + "Operation: " + operationName);
        }
    }
}
