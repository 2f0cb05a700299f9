// Stand-in for the client's shared automation helpers: an automation path is a list of rules
// followed down a window's automation tree (see the UIAComWrapper stand-in) to the browser's
// address box, whose text is the current address.
using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Plugins.Common
{
    public class AutomationUrlRetreiverHelper
    {
    }

    /// <summary>One step of a path: an element of this control type that the predicate (if any) accepts.</summary>
    public class AutomationNodeRule
    {
        public AutomationNodeRule(ControlType controlType, Predicate<AutomationElement> predicate)
        {
            ControlType = controlType;
            Predicate = predicate;
        }

        public ControlType ControlType { get; }
        public Predicate<AutomationElement> Predicate { get; }

        public bool Matches(AutomationElement element) =>
            element.ControlType == ControlType && (Predicate == null || Predicate(element));
    }

    public class AutomationPath
    {
        private readonly AutomationNodeRule[] _rules;
        private readonly ILogger _logger;
        private readonly bool _searchDescendants;

        /// <param name="searchDescendants">Each rule looks among all elements below the last match, not only its children.</param>
        public AutomationPath(AutomationNodeRule[] rules, ILogger logger, bool searchDescendants)
        {
            _rules = rules;
            _logger = logger;
            _searchDescendants = searchDescendants;
        }

        /// <summary>The address in the window's address box, or null when the path leads nowhere.</summary>
        public Uri GetCurrentDocumentUri(IntPtr windowHandle)
        {
            var text = Follow(windowHandle) is { } box ? (string.IsNullOrEmpty(box.Value) ? box.Name : box.Value) : null;
            if (string.IsNullOrWhiteSpace(text))
                return null;
            // The address box hides the scheme of web addresses.
            return Uri.TryCreate(text.Contains("://") ? text : "http://" + text, UriKind.Absolute, out var uri) ? uri : null;
        }

        /// <summary>Whether the rules lead to an element in this window.</summary>
        public bool TestRules(IntPtr windowHandle) => Follow(windowHandle) != null;

        private AutomationElement Follow(IntPtr windowHandle)
        {
            var element = AutomationElement.FromHandle(windowHandle);
            for (var i = 0; i < _rules.Length && element != null; i++)
            {
                var candidates = _searchDescendants ? element.Descendants() : element.Children;
                element = candidates.FirstOrDefault(_rules[i].Matches);
                if (element == null)
                    _logger.Debug("No element matches rule {Rule} in window {Window}", i, windowHandle);
            }
            return element;
        }
    }
}
