/*
 * Code-behind for an editor list in which each note row carries its own buttons. Each row handler
 * first uses SelectNoteOf to make the clicked row's note the view model's selected note, then acts
 * on that note. Field buttons open the field editor, the user-edit and optional toggles flip
 * per-segment flags and refresh the list, and a category tick recounts the note's assigned
 * categories.
 */
using NoteBuilder.Models;
using NoteBuilder.ViewModels;
using NoteBuilder.Views.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace NoteBuilder.Views
{
    /// <summary>
    /// Interaction logic for EditorView.xaml: the buttons of a note row act on that row's note.
    /// </summary>
    public partial class EditorView : UserControl
    {
        public EditorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sender's DataContext is the note bound to its row. After IndexOf moves the
        /// selection, callers read the same note back through Notes[SelectedIndex].
        /// </summary>
        private EditorViewModel SelectNoteOf(object sender)
        {
            var vm = (EditorViewModel)DataContext;
            var note = (INoteModel)((FrameworkElement)sender).DataContext;
            vm.SelectedIndex = vm.Notes.IndexOf(note);
            return vm;
        }

        /// <summary>
        /// A field's edit button, or the + button that opens the next field, opens the field
        /// editor on that field.
        /// </summary>
        private void Field_EditClick(object sender, RoutedEventArgs e)
        {
            // A combo box supplies its SegNum. A plain button's Tag string is parsed instead, so a
            // Tag of "3" gives segment 3, and a non-numeric Tag makes int.Parse throw.
            int segNum = sender is EditButtonComboBox combo ? combo.SegNum : int.Parse((string)((Button)sender).Tag);
            SelectNoteOf(sender).CmdOpenDialog.Execute(segNum);
        }

        private void Field_UserEditClick(object sender, RoutedEventArgs e)
        {
            var combo = (EditButtonComboBox)sender;
            var vm = SelectNoteOf(sender);
            INoteModel note = vm.Notes[vm.SelectedIndex];
            // Only segments 2, 4, 6 and 8 have these flags; any other SegNum flips nothing, but
            // the list is still refreshed.
            switch (combo.SegNum)
            {
                case 2: note.Seg2UserEdit = !note.Seg2UserEdit; break;
                case 4: note.Seg4UserEdit = !note.Seg4UserEdit; break;
                case 6: note.Seg6UserEdit = !note.Seg6UserEdit; break;
                case 8: note.Seg8UserEdit = !note.Seg8UserEdit; break;
            }
            vm.RefreshList(false, false);
        }

        private void Field_OptionalClick(object sender, RoutedEventArgs e)
        {
            var combo = (EditButtonComboBox)sender;
            var vm = SelectNoteOf(sender);
            INoteModel note = vm.Notes[vm.SelectedIndex];
            switch (combo.SegNum)
            {
                case 2: note.Seg2Optional = !note.Seg2Optional; break;
                case 4: note.Seg4Optional = !note.Seg4Optional; break;
                case 6: note.Seg6Optional = !note.Seg6Optional; break;
                case 8: note.Seg8Optional = !note.Seg8Optional; break;
            }
            vm.RefreshList(false, false);
        }

        private void GTolSettings_Click(object sender, RoutedEventArgs e)
        {
            SelectNoteOf(sender).OpenGTolSettingsCommand.Execute(null);
        }

        /// <summary>
        /// Ticking a category updates the note's category count and marks the template changed.
        /// </summary>
        private void Category_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the field handlers, this one does not call SelectNoteOf, so it acts on
            // whichever note is already selected.
            var vm = (EditorViewModel)DataContext;
            // An index of -1 means no note is selected, and the click then changes nothing.
            if (vm.SelectedIndex > -1)
            {
                INoteModel note = vm.Notes[vm.SelectedIndex];
                int count = 0;
                foreach (CategoryModel category in note.Categories)
                {
                    if (category.IsAssigned)
                    {
                        count++;
                    }
                }
                // The count is stored as text, so three ticked categories out of five give "3".
                note.CategoryCount = count.ToString();
                vm.NoteModified();
            }
        }
    }
}
