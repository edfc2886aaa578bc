namespace NoteBuilder.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    /// <summary>
    /// A Freezable wrapper that exposes a bound ICommand as a resource, so key bindings outside the
    /// data context can reach it.
    /// </summary>
    public class CommandReference : Freezable, ICommand
    {
        public CommandReference()
        {
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty =
                DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandReference), new PropertyMetadata(OnCommandChanged));

        /// <summary>
        /// With no command bound, this reports that it cannot run, so the control stays disabled.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (Command != null)
                return Command.CanExecute(parameter);
            return false;
        }

        public void Execute(object parameter)
        {
            Command.Execute(parameter);
        }

        public event EventHandler CanExecuteChanged;

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommandReference commandReference = d as CommandReference;
            ICommand oldCommand = e.OldValue as ICommand;
            ICommand newCommand = e.NewValue as ICommand;

            if (oldCommand != null)
            {
                // This passes the handlers on the wrapper at the moment the command changes;
                // handlers added to CanExecuteChanged later are not forwarded.
                oldCommand.CanExecuteChanged -= commandReference.CanExecuteChanged;
            }
            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += commandReference.CanExecuteChanged;
            }
        }

        /// <summary>
        /// Freezable needs this factory so WPF can clone the wrapper.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new CommandReference();
        }

    }
}
