// Stand-in for WPF's System.Windows.MessageBoxResult and MessageBoxImage, which the dialog library's signatures carry.
namespace System.Windows
{
	public enum MessageBoxResult
	{
		OK = 1,
		Cancel = 2,
		Yes = 6,
		No = 7
	}

	public enum MessageBoxImage
	{
		Question = 32,
		Asterisk = 64
	}
}
