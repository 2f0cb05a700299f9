namespace Plugins.Acrobat.Properties
{
	/// <summary>
	/// The names the tracker uses: Acrobat's main window class and its automation members.
	/// </summary>
	internal static class Resources
	{
		internal static string Acrobat => "AcrobatSDIWindow";
		internal static string Application => "AcroExch.App";
		internal static string ActiveDoc => "GetActiveDoc";
		internal static string FindObject => "GetPDDoc";
		internal static string ActiveWindow => "GetJSObject";
		internal static string Caption => "path";
		internal static string DigitalSignature => "/";
		internal static string Colon => ":";
		internal static string File => "File";
	}
}
