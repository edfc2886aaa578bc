using Caliburn.Micro;

namespace NoteBuilder.ViewModels
{
    /// <summary>
    /// Base of every view model: a Caliburn screen (activation, closing) whose change notices are
    /// raised by name.
    /// </summary>
    public class ViewModelBase : Screen
    {
        protected void OnPropertyChanged(string propertyName)
        {
            NotifyOfPropertyChange(propertyName);
        }
    }
}
