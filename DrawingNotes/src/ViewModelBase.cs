using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DrawingNotes
{
    /// <summary>
    /// Base of the add-in's view models and note/category models: raises PropertyChanged for the
    /// bound views.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
