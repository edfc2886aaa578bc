/*
 * Wraps an ICommand in a Freezable whose Command dependency property can be data-bound, so the
 * wrapper can be declared as a WPF resource. CanExecute and Execute pass through to the wrapped
 * command, and CanExecute returns false when none is set. When Command changes, the property
 * callback moves a stored handler from the old command's CanExecuteChanged to the new one. That
 * handler re-raises the event with the wrapper as the sender.
 */
namespace NoteBuilder.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    public class CommandReference : Freezable, ICommand
    {
        /// <summary>
        /// A single delegate instance, created in the constructor, is both added to and removed
        /// from the wrapped command's event.
        /// </summary>
        private readonly EventHandler commandCanExecuteChanged;

        public CommandReference()
        {
            commandCanExecuteChanged = OnCommandCanExecuteChanged;
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty CommandProperty =
                DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandReference), new PropertyMetadata(OnCommandChanged));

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

        /// <summary>
        /// This runs on every change of Command, including the first set, when the old value is
        /// null, and clearing to null.
        /// </summary>
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommandReference commandReference = d as CommandReference;
            ICommand oldCommand = e.OldValue as ICommand;
            ICommand newCommand = e.NewValue as ICommand;

            if (oldCommand != null)
            {
                // This forwards the command's changes to whatever handlers are on the wrapper
                // when the change is raised, including handlers added later.
                oldCommand.CanExecuteChanged -= commandReference.commandCanExecuteChanged;
            }
            if (newCommand != null)
            {
                newCommand.CanExecuteChanged += commandReference.commandCanExecuteChanged;
            }
        }

        private void OnCommandCanExecuteChanged(object sender, EventArgs e)
        {
            // The handler is copied to a local first, so the null check and the call see the same
            // delegate.
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Freezable cloning creates new wrappers through this override; a new instance starts with
        /// Command unset.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new CommandReference();
        }

    }
}
