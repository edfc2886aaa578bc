/*
 * Code-behind for a field-editing window that feeds text into the view model. On load it runs the
 * view model's FormLoadedCommand. Picking a list entry copies its text into the edit box. Picks
 * from the property, GTol and symbol combo boxes in a right-click menu are written into the view
 * model's SelectedItemText, after which the combo box is reset and the menu closes.
 */
#region Using Directives

using NoteBuilder.ViewModels;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using MahApps.Metro.Controls;
using NoteBuilder.Models;

#endregion

namespace NoteBuilder.Views
{
    /// <summary>
    /// Interaction logic for FieldEditorView.xaml
    /// </summary>
    public partial class FieldEditorView : MetroWindow
    {
        public FieldEditorView()
        {
            InitializeComponent();
            this.FieldItemTextBox.Focus();
            // Casts DataContext when Loaded fires, so it must already be a FieldEditorViewModel by
            // then; the command gets null as its parameter.
            Loaded += (s, e) => ((FieldEditorViewModel)DataContext).FormLoadedCommand.Execute(null);
        }

        public BindableCollection<string> ItemList
        {
            get => (BindableCollection<string>)GetValue(ItemListProperty);
            set => SetValue(ItemListProperty, value);
        }
        public static readonly DependencyProperty ItemListProperty =
            DependencyProperty.Register("ItemList", typeof(BindableCollection<string>), typeof(FieldEditorView), new PropertyMetadata(null));

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = (ListView)sender;
            // SelectedIndex is -1 when nothing is selected, and then the edit box is emptied.
            if (selectedItem.SelectedIndex > -1)
            {
                var item = (FieldItemModel)selectedItem.Items[selectedItem.SelectedIndex];
                this.FieldItemTextBox.Text = item.ItemText;
                this.FieldItemTextBox.Focus();
                // Puts the caret after the copied text so typing continues at the end.
                this.FieldItemTextBox.CaretIndex = FieldItemTextBox.Text.Length;
            }
            else
                this.FieldItemTextBox.Text = "";
        }

        private void PropList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            if (comboBox.SelectedIndex > -1)
            {
                var item = (FieldItemModel)comboBox.SelectedValue;

                //get parent contextmenu to close when done w/ selection
                var rightClickMenu = (ContextMenu)((Grid)comboBox.Parent).Parent;
                //viewmodel
                var vm = (FieldEditorViewModel)comboBox.DataContext;

                // Link entries replace SelectedItemText with generated code, while plain
                // properties are appended. For example, ModelProp true and text Weight appends
                // $PRPSHEET:"Weight".
                if (item.ItemText.Contains("Link Assy Child Property ("))
                {
                    vm.SelectedItemText = HelperMethods.GetChildLinkCode(item.ItemText);
                }
                else if (item.ItemText.Contains("Linked BOM Item ("))
                {
                    vm.SelectedItemText = HelperMethods.GetBomLinkCode(item.ItemText);
                }
                else
                {
                    var type = item.ModelProp ? Enums.PropType.PRPSHEET : Enums.PropType.PRP;
                    vm.SelectedItemText += $"$" +
                        $"{type}:" +
                        $"\"" + item.ItemText + "\"";
                }

                // Clearing the selection lets the same entry be picked again; the resulting
                // SelectionChanged sees -1 and does nothing.
                comboBox.SelectedIndex = -1;
                rightClickMenu.IsOpen = false;
            }
        }

        private void GTolList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InsertSymbol(sender);
        }

        private void SymbolList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InsertSymbol(sender);
        }

        /// <summary>
        /// Shared by the GTol and symbol lists: appends the entry's text unchanged, then resets the
        /// selection and closes the menu, as above.
        /// </summary>
        private void InsertSymbol(object sender)
        {
            var comboBox = (ComboBox)sender;

            if (comboBox.SelectedIndex > -1)
            {
                var item = (FieldItemModel)comboBox.SelectedValue;

                //get parent contextmenu to close when done w/ selection
                var rightClickMenu = (ContextMenu)((Grid)comboBox.Parent).Parent;

                //viewmodel
                var vm = (FieldEditorViewModel)comboBox.DataContext;

                vm.SelectedItemText += item.ItemText;

                comboBox.SelectedIndex = -1;
                rightClickMenu.IsOpen = false;
            }
        }
    }
}
