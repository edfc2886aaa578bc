/*
 * A row of up to five symbol buttons shown inside a combo box in a context menu. A click appends
 * that button's symbol to one segment value of the note model bound to the enclosing combo box.
 * InsertSymbol walks up the visual tree from the clicked button to the ComboBoxItem, the ComboBox
 * and the ContextMenu. It takes the target EditorNoteModel from the combo box's DataContext, the
 * symbols from the button's SymbolTileModel, and the segment from SymbolSegNum. Afterwards it
 * clears the combo box's selection and closes the menu.
 */
using DrawingNotes.Notes;
using MahApps.Metro.Controls;
using NoteBuilder.Models;
using System.Windows;
using System.Windows.Controls;

namespace NoteBuilder.Views.UserControls
{
    /// <summary>
    /// Interaction logic for SymbolTileRow.xaml
    /// </summary>
    public partial class SymbolTileRow : UserControl
    {
        #region NOTES:
        /* Used in the Glyph Dropdown Menu to Insert Chars/Strings into a VersaNote.
        */
        #endregion
        #region PROPERTIES

        public int SymbolSegNum
        {
            get => (int)GetValue(SymbolSegNumProperty);
            set => SetValue(SymbolSegNumProperty, value);
        }

        /// <summary>
        /// Selects which segment of the note receives the symbol; InsertSymbol acts only on 1, 3,
        /// 5, 7 and 9, and the default 0 appends nothing.
        /// </summary>
        public static readonly DependencyProperty SymbolSegNumProperty =
            DependencyProperty.Register("SymbolSegNum", typeof(int), typeof(SymbolTileRow),
            new PropertyMetadata(0));
        #endregion

        #region METHODS
        /// <summary>
        /// The index (1–5) picks which of the tile's five symbols to append; it is fixed by the
        /// button handler that calls this method.
        /// </summary>
        private void InsertSymbol(object sender, int index)
        {
            var item = (Button)sender;
            // TryFindParent searches upward through the visual tree, so the button must sit inside
            // a ComboBoxItem, inside a ComboBox, inside a ContextMenu.
            var comboItem = item.TryFindParent<ComboBoxItem>();
            var symbol = comboItem.TryFindParent<ComboBox>();
            var menu = symbol.TryFindParent<ContextMenu>();
            // The combo box's DataContext must be an EditorNoteModel and the button's a
            // SymbolTileModel, or these casts throw InvalidCastException.
            var vf = (EditorNoteModel)symbol.DataContext;
            var gramCtx = (SymbolTileModel)item.DataContext;

            // The segment number is read from the first SymbolTileRow found below the
            // ComboBoxItem, not from the row that raised the click.
            var tileRow = comboItem.FindChild<SymbolTileRow>(null);
            int curr = tileRow.SymbolSegNum;
            // Segments 1, 3, 5, 7 and 9 are handled; any other value changes no text, but the
            // selection is still cleared and the menu still closed.
            switch (curr)
            {
                case 1:
                    // A null segment is treated as empty so the EndsWith check and the appends
                    // that follow have a string to work on.
                    if (vf.Seg1Value == null)
                        vf.Seg1Value = "";
                    // Ensures a single space separates the new symbol from existing text: "ABC"
                    // with symbol "X" becomes "ABC X", while an empty value becomes " X".
                    if (!vf.Seg1Value.EndsWith(" "))
                        vf.Seg1Value += " ";
                    switch (index)
                    {
                        case 1:
                            // An empty symbol is skipped, but the separating space has already
                            // been added, so "ABC" still becomes "ABC ".
                            if (gramCtx.Symbol1 != "")
                                vf.Seg1Value += gramCtx.Symbol1;
                            break;
                        case 2:
                            if (gramCtx.Symbol2 != "")
                                vf.Seg1Value += gramCtx.Symbol2;
                            break;
                        case 3:
                            if (gramCtx.Symbol3 != "")
                                vf.Seg1Value += gramCtx.Symbol3;
                            break;
                        case 4:
                            if (gramCtx.Symbol4 != "")
                                vf.Seg1Value += gramCtx.Symbol4;
                            break;
                        case 5:
                            if (gramCtx.Symbol5 != "")
                                vf.Seg1Value += gramCtx.Symbol5;
                            break;
                    }
                    break;

                case 3:
                    // Same null guard, spacing and symbol choice as segment 1, applied to the
                    // third segment.
                    if (vf.Seg3Value == null)
                        vf.Seg3Value = "";
                    if (!vf.Seg3Value.EndsWith(" "))
                        vf.Seg3Value += " ";

                    switch (index)
                    {
                        case 1:
                            if (gramCtx.Symbol1 != "")
                                vf.Seg3Value += gramCtx.Symbol1;
                            break;
                        case 2:
                            if (gramCtx.Symbol2 != "")
                                vf.Seg3Value += gramCtx.Symbol2;
                            break;
                        case 3:
                            if (gramCtx.Symbol3 != "")
                                vf.Seg3Value += gramCtx.Symbol3;
                            break;
                        case 4:
                            if (gramCtx.Symbol4 != "")
                                vf.Seg3Value += gramCtx.Symbol4;
                            break;
                        case 5:
                            if (gramCtx.Symbol5 != "")
                                vf.Seg3Value += gramCtx.Symbol5;
                            break;
                    }
                    break;


                case 5:
                    // Same steps as segment 1, applied to the fifth segment.
                    if (vf.Seg5Value == null)
                        vf.Seg5Value = "";
                    if (!vf.Seg5Value.EndsWith(" "))
                        vf.Seg5Value += " ";

                    switch (index)
                    {
                        case 1:
                            if (gramCtx.Symbol1 != "")
                                vf.Seg5Value += gramCtx.Symbol1;
                            break;
                        case 2:
                            if (gramCtx.Symbol2 != "")
                                vf.Seg5Value += gramCtx.Symbol2;
                            break;
                        case 3:
                            if (gramCtx.Symbol3 != "")
                                vf.Seg5Value += gramCtx.Symbol3;
                            break;
                        case 4:
                            if (gramCtx.Symbol4 != "")
                                vf.Seg5Value += gramCtx.Symbol4;
                            break;
                        case 5:
                            if (gramCtx.Symbol5 != "")
                                vf.Seg5Value += gramCtx.Symbol5;
                            break;
                    }
                    break;


                case 7:
                    // Same steps as segment 1, applied to the seventh segment.
                    if (vf.Seg7Value == null)
                        vf.Seg7Value = "";
                    if (!vf.Seg7Value.EndsWith(" "))
                        vf.Seg7Value += " ";

                    switch (index)
                    {
                        case 1:
                            if (gramCtx.Symbol1 != "")
                                vf.Seg7Value += gramCtx.Symbol1;
                            break;
                        case 2:
                            if (gramCtx.Symbol2 != "")
                                vf.Seg7Value += gramCtx.Symbol2;
                            break;
                        case 3:
                            if (gramCtx.Symbol3 != "")
                                vf.Seg7Value += gramCtx.Symbol3;
                            break;
                        case 4:
                            if (gramCtx.Symbol4 != "")
                                vf.Seg7Value += gramCtx.Symbol4;
                            break;
                        case 5:
                            if (gramCtx.Symbol5 != "")
                                vf.Seg7Value += gramCtx.Symbol5;
                            break;
                    }
                    break;


                case 9:
                    // Same steps as segment 1, applied to the ninth segment.
                    if (vf.Seg9Value == null)
                        vf.Seg9Value = "";
                    if (!vf.Seg9Value.EndsWith(" "))
                        vf.Seg9Value += " ";

                    // An index outside 1–5 matches no case and leaves only the added space.
                    switch (index)
                    {
                        case 1:
                            if (gramCtx.Symbol1 != "")
                                vf.Seg9Value += gramCtx.Symbol1;
                            break;
                        case 2:
                            if (gramCtx.Symbol2 != "")
                                vf.Seg9Value += gramCtx.Symbol2;
                            break;
                        case 3:
                            if (gramCtx.Symbol3 != "")
                                vf.Seg9Value += gramCtx.Symbol3;
                            break;
                        case 4:
                            if (gramCtx.Symbol4 != "")
                                vf.Seg9Value += gramCtx.Symbol4;
                            break;
                        case 5:
                            if (gramCtx.Symbol5 != "")
                                vf.Seg9Value += gramCtx.Symbol5;
                            break;
                    }
                    break;
            }//END of Switch

            // Clears the combo box selection so it shows no selected row once the symbol is
            // inserted.
            symbol.SelectedIndex = -1;
            // Closes the context menu that holds the combo box, ending the pick after one insert.
            menu.IsOpen = false;

        }//END of InsertSymbol

        /// <summary>
        /// Each button handler passes its fixed position, 1 to 5, to InsertSymbol, which maps it to
        /// the matching Symbol property.
        /// </summary>
        private void Symbol1Button_Click(object sender, RoutedEventArgs e)
        {
            InsertSymbol(sender, 1);
        }

        private void Symbol2Button_Click(object sender, RoutedEventArgs e)
        {
            InsertSymbol(sender, 2);
        }

        private void Symbol3Button_Click(object sender, RoutedEventArgs e)
        {
            InsertSymbol(sender, 3);
        }

        private void Symbol4Button_Click(object sender, RoutedEventArgs e)
        {
            InsertSymbol(sender, 4);
        }

        private void Symbol5Button_Click(object sender, RoutedEventArgs e)
        {
            InsertSymbol(sender, 5);
        }
        #endregion

        #region CONSTRUCTORS
        public SymbolTileRow()
        {
            // Builds the XAML row whose buttons are wired to the five click handlers.
            InitializeComponent();
        }
        #endregion
    }
}
