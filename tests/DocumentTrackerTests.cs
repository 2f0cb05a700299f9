using System.Reflection;
using System.Runtime.InteropServices;
using Example;
using ManicTime.Client.Plugins.Edge;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging.Abstractions;
using Plugins.Acrobat;
using Plugins.AutoDeskInventor;
using Plugins.Common;
using Plugins.Visio;
using UIAComWrapper;
using Xunit;

namespace Tests;

/// <summary>The document trackers and the status provider, as the example asks them.</summary>
public class DocumentTrackerTests
{
    private static readonly ApplicationInfo Other = new() { ProcessName = "notepad", ClassName = "Notepad", ApplicationProcessPath = @"C:\Windows\notepad.exe" };

    public DocumentTrackerTests() =>
        Environment.SetEnvironmentVariable("AUTOMATION_TREE_FILE", Path.Combine(AppContext.BaseDirectory, "data", "edge", "windows.json"));

    private static PluginHost Load()
    {
        // Each host gets a new directory under the temp folder, so loads never share stored data.
        var host = new PluginHost(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        host.LoadAll((_, _) => { });
        return host;
    }

    /// <summary>
    /// Single throws unless exactly one registered tracker is of the given type.
    /// </summary>
    private static IDocumentRetreiver Tracker(Type type) =>
        Load().Builder.GetAllInstances<IDocumentRetreiver>().Single(type.IsInstanceOfType);

    [Fact]
    public void AcrobatAnswersOnlyForItsWindowAndTurnsItselfOffWhenTheReadFails()
    {
        var tracker = Tracker(typeof(AcrobatRetreiver));
        // Reads the private field by name. If it is renamed, GetField gives null and GetValue
        // below throws.
        var supported = typeof(AcrobatRetreiver).GetField("supported", BindingFlags.NonPublic | BindingFlags.Instance)!;

        // A window of another application must get null and must leave the tracker switched on.
        // Only the failed read of an Acrobat window switches it off.
        Assert.Null(tracker.GetDocument(Other));
        Assert.True((bool)supported.GetValue(tracker)!);
        Assert.Null(tracker.GetDocument(new ApplicationInfo { ClassName = "AcrobatSDIWindow", WindowTitle = "a.pdf - Adobe Acrobat" }));
        Assert.False((bool)supported.GetValue(tracker)!);
    }

    [Theory]
    [InlineData(typeof(InventorRetriever), "Inventor", @"C:\Program Files\Autodesk\Inventor 2024\Bin\Inventor.exe")]
    [InlineData(typeof(VisioRetriever), "VISIO", @"C:\Program Files\Microsoft Office\root\Office16\VISIO.EXE")]
    public void ComTrackerAnswersOnlyForItsApplicationThenAsksTheRunningOne(Type type, string process, string path)
    {
        var tracker = Tracker(type);

        Assert.Null(tracker.GetDocument(Other));
        // The COM failure comes through to the caller rather than becoming null. The HResult pins
        // which failure it was.
        var missing = Assert.Throws<COMException>(() => tracker.GetDocument(new ApplicationInfo { ProcessName = process, ApplicationProcessPath = path }));
        Assert.Equal(unchecked((int)0x800401E3), missing.HResult);
    }

    [Fact]
    public void EdgeTrackerAndStatusEndAtTheHiddenProcessName()
    {
        var host = Load();
        var tracker = host.Builder.GetAllInstances<IDocumentRetreiver>().OfType<EdgeUrlRetreiver>().Single();
        var status = host.Builder.GetAllInstances<IApplicationStatusProvider>().OfType<EdgeApplicationStatusProvider>().Single();

        // Both calls reach a type initializer that throws, so the runtime reports
        // TypeInitializationException. The test checks the NotSupportedException inside it.
        Assert.IsType<NotSupportedException>(Assert.Throws<TypeInitializationException>(() => tracker.GetDocument(Other)).InnerException);
        Assert.IsType<NotSupportedException>(Assert.Throws<TypeInitializationException>(
            () => status.GetApplicationStatus(new ActiveProcess { ProcessName = "msedge" }, IntPtr.Zero)).InnerException);
    }

    [Theory]
    [InlineData(1, true, true, "http://localhost:8080/docs?q=1")]
    [InlineData(1, false, false, null)]
    [InlineData(2, false, true, "https://127.0.0.1/a")]
    [InlineData(3, true, true, null)]
    [InlineData(9, true, false, null)]
    public void AutomationPathFollowsItsRulesToTheAddressBox(int window, bool searchDescendants, bool found, string expected)
    {
        // One rule: the first Edit element. Without searchDescendants, only the window's direct
        // children are tried. Window 1's box is found only with a descendant search, window 2's is
        // a direct child, and window 9 is not in the tree file. Window 3's box is found, but its
        // text gives no address.
        var path = new AutomationPath(new[] { new AutomationNodeRule(ControlType.Edit, null) }, NullLogger.Instance, searchDescendants);

        Assert.Equal(expected, path.GetCurrentDocumentUri(window)?.ToString());
        Assert.Equal(found, path.TestRules(window));
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(2, false)]
    [InlineData(9, false)]
    public void PrivateTabIsAWindowShowingTheInPrivateButton(int window, bool expected) =>
        Assert.Equal(expected, new EdgeApplicationStatusProvider().IsEdgePrivateTab(window));
}
