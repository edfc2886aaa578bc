using System.Windows.Controls;

namespace StandAlone
{
    /// <summary>
    /// The sheet, category and note lists of the open file; its DataContext is the window's
    /// MainViewModel.
    /// </summary>
    public partial class NoteListView2 : UserControl
    {
        public NoteListView2()
        {
            InitializeComponent();
        }
    }
}
