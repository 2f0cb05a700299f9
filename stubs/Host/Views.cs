// Stand-in for the desktop client's views (the client itself is not in this repository): the base
// of the plug-ins' views and wizard pages. Only ViewControl is a WPF type; the wizard models run
// without WPF.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client.Main.Views
{
    /// <summary>The root of a plug-in's XAML view.</summary>
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }
}

namespace Finkit.ManicTime.Client.Views
{
    public enum MessageButtons
    {
        Ok,
        Cancel,
    }

    public interface IDialogManager
    {
        void ShowErrorDialog(Exception error);
    }

    /// <summary>Writes the errors a wizard would show to the error output.</summary>
    public class DialogManager : IDialogManager
    {
        public void ShowErrorDialog(Exception error)
        {
            if (error != null)
                Console.Error.WriteLine(error.Message);
        }
    }

    /// <summary>What the timeline editor wizard works on, and what its pages leave for the client to save.</summary>
    public class TimelineEditorWizardState
    {
        /// <summary>The edited timeline, or null for a new one.</summary>
        public Timeline Timeline { get; set; }
        public List<Timeline> NewTimelines { get; } = new();
        public List<Timeline> UpdatedTimelines { get; } = new();
    }

    /// <summary>One page of a wizard, shown by the client with the state it hands in.</summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public TState WizardState { get; set; }
        public string DisplayName { get; set; }
        public string HelpTopic { get; set; }
        public bool CanMoveNext { get; set; } = true;
        public bool CanMoveBack { get; set; } = true;
        public IDialogManager DialogManager { get; set; } = new DialogManager();
        public MessageButtons? DialogResult { get; private set; }

        public virtual bool IsLastPage => false;

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public virtual Task<bool> CanMoveToNextPage() => Task.FromResult(true);

        public abstract WizardModel<TState> GetNextPage();

        public void Cancel() => OnCancel();

        protected virtual void OnCancel()
        {
        }

        protected void CloseDialog(MessageButtons result) => DialogResult = result;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private bool _isEnabled = true;

        public DelegateCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter) => IsEnabled;

        public void Execute(object parameter) => _execute();
    }
}
