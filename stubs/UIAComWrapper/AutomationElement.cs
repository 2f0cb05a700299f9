// Stand-in for the UI Automation wrapper library (UI Automation is not here): a window's
// automation tree is read from the JSON window-tree file that the AUTOMATION_TREE_FILE
// environment variable names, keyed by window handle:
// {"<handle>": {"controlType": "Window", "name": "...", "value": "...", "children": [ ... ]}}.
using System.Text.Json;

namespace UIAComWrapper
{
    /// <summary>The kind of an automation element, by its name.</summary>
    public sealed record ControlType(string ProgrammaticName)
    {
        public static readonly ControlType Window = new("Window");
        public static readonly ControlType Edit = new("Edit");
        public static readonly ControlType Button = new("Button");
    }

    /// <summary>One element of a window's automation tree.</summary>
    public class AutomationElement
    {
        public ControlType ControlType { get; private init; }
        public string Name { get; private init; }
        public string Value { get; private init; }
        public IReadOnlyList<AutomationElement> Children { get; private init; }

        /// <summary>The root element of the window, or null when the tree file has no such window.</summary>
        public static AutomationElement FromHandle(IntPtr windowHandle)
        {
            var file = Environment.GetEnvironmentVariable("AUTOMATION_TREE_FILE");
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return null;
            using var document = JsonDocument.Parse(File.ReadAllText(file));
            return document.RootElement.TryGetProperty(windowHandle.ToInt64().ToString(), out var window) ? Read(window) : null;
        }

        /// <summary>Every element below this one, depth first.</summary>
        public IEnumerable<AutomationElement> Descendants() =>
            Children.SelectMany(child => child.Descendants().Prepend(child));

        private static AutomationElement Read(JsonElement element) => new()
        {
            ControlType = new ControlType(element.GetProperty("controlType").GetString()),
            Name = element.TryGetProperty("name", out var name) ? name.GetString() : null,
            Value = element.TryGetProperty("value", out var value) ? value.GetString() : null,
            Children = element.TryGetProperty("children", out var children) ? children.EnumerateArray().Select(Read).ToArray() : [],
        };
    }
}
