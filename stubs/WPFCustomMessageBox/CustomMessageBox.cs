// Stand-in for WPFCustomMessageBox (CustomMessageBox): a console dialog that prints the title, message and button captions.
using System;
using System.Windows;

namespace WPFCustomMessageBox
{
	public static class CustomMessageBox
	{
		public static MessageBoxResult ShowOK(string messageBoxText, string caption, string okButtonText, MessageBoxImage icon)
		{
			Print(messageBoxText, caption, icon, okButtonText);
			return MessageBoxResult.OK;
		}

		/// <summary>
		/// Reads the answer from standard input: the Yes or No caption, or y/n. End of input or any other answer is No.
		/// </summary>
		public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText, string noButtonText, MessageBoxImage icon)
		{
			Print(messageBoxText, caption, icon, yesButtonText, noButtonText);
			var answer = (Console.In.ReadLine() ?? string.Empty).Trim();
			return answer.Equals(yesButtonText?.Trim(), StringComparison.OrdinalIgnoreCase) || answer.Equals("y", StringComparison.OrdinalIgnoreCase)
				? MessageBoxResult.Yes
				: MessageBoxResult.No;
		}

		/// <summary>As ShowYesNo; the Cancel caption, c or end of input is Cancel.</summary>
		public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption, string yesButtonText, string noButtonText, string cancelButtonText, MessageBoxImage icon)
		{
			Print(messageBoxText, caption, icon, yesButtonText, noButtonText, cancelButtonText);
			var answer = (Console.In.ReadLine() ?? "c").Trim();
			if (answer.Equals(cancelButtonText?.Trim(), StringComparison.OrdinalIgnoreCase) || answer.Equals("c", StringComparison.OrdinalIgnoreCase))
				return MessageBoxResult.Cancel;
			return answer.Equals(yesButtonText?.Trim(), StringComparison.OrdinalIgnoreCase) || answer.Equals("y", StringComparison.OrdinalIgnoreCase)
				? MessageBoxResult.Yes
				: MessageBoxResult.No;
		}

		private static void Print(string messageBoxText, string caption, MessageBoxImage icon, params string[] buttons)
		{
			Console.Out.WriteLine("[" + icon + "] " + caption);
			Console.Out.WriteLine(messageBoxText);
			Console.Out.WriteLine("[" + string.Join("] [", buttons) + "]");
			Console.Out.Flush();
		}
	}
}
