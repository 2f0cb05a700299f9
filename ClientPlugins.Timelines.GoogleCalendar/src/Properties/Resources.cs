using System.Resources;

namespace ClientPlugins.Timelines.GoogleCalendar.Properties
{
    /// <summary>The wizard's texts, from Resources.resx beside this file.</summary>
    internal static class Resources
    {
        internal static ResourceManager ResourceManager { get; } =
            new ResourceManager("ClientPlugins.Timelines.GoogleCalendar.Properties.Resources", typeof(Resources).Assembly);
    }
}
