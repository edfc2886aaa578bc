/*
 * Declares the NotesViewModel field of the partial MainViewModel class.
 */
using DrawingNotes;

namespace StandAlone
{
    public partial class MainViewModel
    {
        private NotesViewModel _notesVM;
    }
}
