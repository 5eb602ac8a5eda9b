using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ElraRia.VM
{
    public enum ToastType
    {
        Question0,
        Success,
        Error,
        Information,
        Confirmation
    }

    /// <summary>
    /// A button of a toast and what it does.
    /// </summary>
    public class ToastButton
    {
        public string Title { get; set; }
        public Action Action { get; set; }

        /// <summary>
        /// The buttons of a question: the action's button and one that only dismisses.
        /// </summary>
        public static ToastButton[] MakeQuestion(string title, Action action)
        {
            return new[]
            {
                new ToastButton { Title = title, Action = action },
                new ToastButton { Title = "Dismiss", Action = () => { } }
            };
        }
    }

    public class Toast
    {
        public ToastType Type { get; set; }
        public string Title { get; set; }
        public string Details { get; set; }
        public ToastButton[] Buttons { get; set; } = new ToastButton[0];
    }

    /// <summary>
    /// The toast on screen. A toast shown with a delay is hidden after it; with a zero delay it
    /// stays until a button is pressed or it is dismissed.
    /// </summary>
    public class ToastModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Toast Toast { get; private set; }

        public bool IsShown => Toast != null;

        /// <summary>
        /// Runs a button's action (the parameter) and hides the toast.
        /// </summary>
        public ICommand PressCommand { get; }

        public ICommand DismissCommand { get; }

        public ToastModel()
        {
            PressCommand = new DelegateCommand(parameter =>
            {
                Hide();
                (parameter as ToastButton)?.Action?.Invoke();
            });
            DismissCommand = new DelegateCommand(parameter => Hide());
        }

        public async void Show(Toast toast, TimeSpan delay)
        {
            SetToast(toast);
            if (delay > TimeSpan.Zero)
            {
                await Task.Delay(delay);
                // A toast shown meanwhile keeps its own time.
                if (Toast == toast)
                {
                    Hide();
                }
            }
        }

        public void Hide()
        {
            SetToast(null);
        }

        private void SetToast(Toast toast)
        {
            Toast = toast;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Toast)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsShown)));
        }
    }

    /// <summary>
    /// A command that runs an action with its parameter.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> action;

        public DelegateCommand(Action<object> action)
        {
            this.action = action;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => action(parameter);
    }
}
