using System;
using System.Linq;
using UIAComWrapper;
namespace ManicTime.Client.Plugins.Edge
{
	public partial class EdgeApplicationStatusProvider
	{
		/// <summary>
		/// A private window shows its "InPrivate" button in the toolbar of its automation tree.
		/// </summary>
		public bool IsEdgePrivateTab(IntPtr windowHandle)
		{
			AutomationElement window = AutomationElement.FromHandle(windowHandle);
			return window != null && window.Descendants().Any(e =>
				e.ControlType == ControlType.Button && string.Equals(e.Name, "InPrivate", StringComparison.OrdinalIgnoreCase));
		}
	}
}
