using Finkit.ManicTime.Client.Main.Views;
using System;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

/// <summary>
/// Interaction logic for AddExchangeCalendarSourceTimelineView.xaml
/// </summary>
public class AddExchangeCalendarSourceTimelineView : ViewControl, System.Windows.Markup.IComponentConnector
{
    private bool _contentLoaded;

    public AddExchangeCalendarSourceTimelineView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// InitializeComponent
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "6.0.1.0")]
    public void InitializeComponent()
    {
        if (_contentLoaded)
        {
            return;
        }
        _contentLoaded = true;
        System.Uri resourceLocater = new System.Uri("/ClientPlugins.Timelines.ExchangeCalendar;component/wizard/" +
                "addexchangecalendarsourcetimelineview.xaml", System.UriKind.Relative);

        System.Windows.Application.LoadComponent(this, resourceLocater);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "6.0.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
    {
        _contentLoaded = true;
    }
}
