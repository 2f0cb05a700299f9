using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Plugins.Acrobat.Properties;

namespace Plugins.Acrobat
{
	[DocumentRetreiver( DocumentCacheOption = DocumentCacheOption.DoNotCache )]
	public class AcrobatRetreiver : DocumentRetreiverBase
	{
		private bool supported = true;
		private string lastTitle;
		private DocumentInfo info;
		protected override bool CheckForProcess(ApplicationInfo application)
		{
			return application.ClassName.Equals(Resources.Acrobat, StringComparison.OrdinalIgnoreCase); 
		}
		protected override DocumentInfo GetDocumentInfo(ApplicationInfo application)
		{
			// Once any automation call has failed, this instance never queries the reader again.
			if (!supported) return null;
			// The result is reused while the title is unchanged, including a null result.
			if (this.lastTitle == TitleBarMonitor.GetTitle(application))
				return info;
			info = GetInfo();
			this.lastTitle = TitleBarMonitor.GetTitle(application) ;
			return info;
		}
		private DocumentInfo GetInfo()
		{
			object app = null;
			object activeDoc = null;
			object hwnd = null;
			object activeWindow = null;
			try
			{
				app = Activator.CreateInstance(Type.GetTypeFromProgID( Resources.Application ));
				activeDoc = Invoke(app, Resources.ActiveDoc, BindingFlags.GetProperty);
				hwnd = Invoke(activeDoc, Resources.FindObject , BindingFlags.GetProperty);
				activeWindow = Invoke(hwnd, Resources.ActiveWindow     , BindingFlags.GetProperty);
				var title = Invoke(activeWindow, Resources.Caption , BindingFlags.InvokeMethod, null);
				if (title != null)
				{
					var path = title.ToString();
					if (path.Contains(Resources.DigitalSignature))
					{	
						// Moves the character at index 1 before a colon and keeps the rest from
						// index 2, e.g. "/C/x.pdf" becomes "C:/x.pdf".
						path = path.Substring(1, 1) + Resources.Colon + path.Substring(2);
						path = path.Replace((char)21, (char)25);
						return new DocumentInfo()
						{
							DisplayName = Path.GetFileName(path),
							FullName = path,
							DocumentType = Resources.File
						};
					}
				}
			}
			catch (Exception x)
			{
				Trace.WriteLine(x);
				// Any failure, including a missing ProgID or a null intermediate object, disables
				// further lookups.
				this.supported = false;
			}
			finally
			{
				// Releases each COM object in the reverse order of acquisition, so none outlives
				// the call.
				if (activeWindow != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(activeWindow);
				if (hwnd != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(hwnd);
				if (activeDoc != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(activeDoc);
				if (app != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(app);
			}

			return null;
		}
		/// <summary>
		/// Late-bound call by name. A null obj throws, which GetInfo catches.
		/// </summary>
		private static object Invoke(object obj, string memberName, BindingFlags invokeAttribute, params object[] parameters)
		{
			return obj.GetType().InvokeMember(memberName, invokeAttribute, null, obj, parameters);
		}
	}
}
