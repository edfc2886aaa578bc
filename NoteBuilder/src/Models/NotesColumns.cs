/*
 * Holds the Visibility of note list columns 3 to 9 as change-notifying properties for a view to
 * bind to. No property exists for columns 1 and 2, so this class only controls the extra columns.
 */
using Caliburn.Micro;
using System.Windows;

namespace NoteBuilder.Models
{
    /// <summary>
    /// Which segment columns of the note list are shown. Columns 3 and up open as notes use them.
    /// </summary>
    public class NotesColumns : PropertyChangedBase
    {
        /// <summary>
        /// Every column starts Collapsed and appears only when something sets its property to
        /// Visible.
        /// </summary>
        private Visibility _col3Vis = Visibility.Collapsed;
        private Visibility _col4Vis = Visibility.Collapsed;
        private Visibility _col5Vis = Visibility.Collapsed;
        private Visibility _col6Vis = Visibility.Collapsed;
        private Visibility _col7Vis = Visibility.Collapsed;
        private Visibility _col8Vis = Visibility.Collapsed;
        private Visibility _col9Vis = Visibility.Collapsed;

        /// <summary>
        /// Each setter stores the value and raises PropertyChanged under its own name, even when
        /// the value is unchanged, so a binding on Col3Vis refreshes only that column.
        /// </summary>
        public Visibility Col3Vis { get { return _col3Vis; } set { _col3Vis = value; NotifyOfPropertyChange(nameof(Col3Vis)); } }
        public Visibility Col4Vis { get { return _col4Vis; } set { _col4Vis = value; NotifyOfPropertyChange(nameof(Col4Vis)); } }
        public Visibility Col5Vis { get { return _col5Vis; } set { _col5Vis = value; NotifyOfPropertyChange(nameof(Col5Vis)); } }
        public Visibility Col6Vis { get { return _col6Vis; } set { _col6Vis = value; NotifyOfPropertyChange(nameof(Col6Vis)); } }
        public Visibility Col7Vis { get { return _col7Vis; } set { _col7Vis = value; NotifyOfPropertyChange(nameof(Col7Vis)); } }
        public Visibility Col8Vis { get { return _col8Vis; } set { _col8Vis = value; NotifyOfPropertyChange(nameof(Col8Vis)); } }
        public Visibility Col9Vis { get { return _col9Vis; } set { _col9Vis = value; NotifyOfPropertyChange(nameof(Col9Vis)); } }
    }
}
