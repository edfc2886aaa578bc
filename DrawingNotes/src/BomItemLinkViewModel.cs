using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using DrawingNotes.Notes;
using DrawingNotes.SWxMethods;
using DrawingNotesXML;
using SolidWorks.Interop.sldworks;

namespace DrawingNotes
{
    /// <summary>
    /// Picks a BOM row and column of the active drawing as a link for the note being edited.
    /// NewBomLinkItem keeps a null DwgNoteText until a link is made.
    /// </summary>
    public class BomItemLinkViewModel : ViewModelBase
    {
        /// <summary>
        /// GetBomTableItems puts these four columns before the BOM's own columns.
        /// </summary>
        private const int FIXED_COLUMNS = 4;

        public event EventHandler OnRequestClose;
        public LinkItem NewBomLinkItem { get; private set; } = new LinkItem();
        public ObservableCollection<int> BomTableIDs { get; }
        public System.Windows.Input.ICommand CancelCommand { get; }
        private ModelDoc2 _swDwg;
        private string _prevIdLinkColumn;
        private int _selectedBomTableID;
        private ObservableCollection<string> _idLinkColumns = new ObservableCollection<string>();
        private string _selectedIdLinkColumn;
        private DataTable _bomItems = new DataTable();
        private ObservableCollection<string> _bomColumns = new ObservableCollection<string>();
        private string _selectedColumnTitle;
        private DataRowView _selectedBomItem;

        /// <summary>
        /// prevIdLinkColumn is the id link column of the note's first BOM link, chosen again when
        /// the table has it.
        /// </summary>
        public BomItemLinkViewModel(ISldWorks iSwApp, ObservableCollection<int> bomTableIDs, string prevIdLinkColumn)
        {
            _swDwg = iSwApp.ActiveDoc;
            _prevIdLinkColumn = prevIdLinkColumn;
            BomTableIDs = bomTableIDs;
            CancelCommand = new ViewModelCommand(ExecuteCancel);
            SelectedBomTableID = bomTableIDs[0];
        }

        public int SelectedBomTableID
        {
            get { return _selectedBomTableID; }
            set
            {
                _selectedBomTableID = value;
                OnPropertyChanged("SelectedBomTableID");
                IdLinkColumns = LinkBomItems.GetAvailableBomLinkIdColumns(_swDwg, value);
                SelectedIdLinkColumn = IdLinkColumns.Contains(_prevIdLinkColumn) ? _prevIdLinkColumn : IdLinkColumns.FirstOrDefault();
            }
        }

        public ObservableCollection<string> IdLinkColumns
        {
            get { return _idLinkColumns; }
            set
            {
                _idLinkColumns = value;
                OnPropertyChanged("IdLinkColumns");
            }
        }

        /// <summary>
        /// Rows without a model take their id from this column, so the rows are read again.
        /// </summary>
        public string SelectedIdLinkColumn
        {
            get { return _selectedIdLinkColumn; }
            set
            {
                _selectedIdLinkColumn = value;
                OnPropertyChanged("SelectedIdLinkColumn");
                DataTable bomItems = new DataTable();
                LinkBomItems.GetBomTableItems(_swDwg, _selectedBomTableID, "", ref bomItems, value ?? "");
                BomItems = bomItems;
                BomColumns = new ObservableCollection<string>(bomItems.Columns.Cast<DataColumn>().Skip(FIXED_COLUMNS).Select(x => x.ColumnName));
            }
        }

        public DataTable BomItems
        {
            get { return _bomItems; }
            set
            {
                _bomItems = value;
                OnPropertyChanged("BomItems");
            }
        }

        public DataRowView SelectedBomItem
        {
            get { return _selectedBomItem; }
            set
            {
                _selectedBomItem = value;
                OnPropertyChanged("SelectedBomItem");
            }
        }

        public ObservableCollection<string> BomColumns
        {
            get { return _bomColumns; }
            set
            {
                _bomColumns = value;
                OnPropertyChanged("BomColumns");
            }
        }

        public string SelectedColumnTitle
        {
            get { return _selectedColumnTitle; }
            set
            {
                _selectedColumnTitle = value;
                OnPropertyChanged("SelectedColumnTitle");
            }
        }

        /// <summary>
        /// Returns why no link was made, or "" once NewBomLinkItem is set and the window asked to
        /// close.
        /// </summary>
        public string AddBomLink()
        {
            if (SelectedBomItem == null || SelectedColumnTitle == null)
            {
                return "Select a BOM item and the column to link to.";
            }
            DataRow row = SelectedBomItem.Row;
            string componentPath = row["ComponentPath"].ToString();
            TableAnnotation swTable = LinkBomItems.GetBomTable(_swDwg, _selectedBomTableID);
            int rowIndex = swTable.GetHeaderCount() + _bomItems.Rows.IndexOf(row);
            // Rows without a model are found again only through the id link column.
            if (!System.IO.Path.IsPathRooted(componentPath) && !LinkBomItems.IsLinkCellValid(swTable, rowIndex, SelectedIdLinkColumn))
            {
                return "The ID link column '" + SelectedIdLinkColumn + "' is empty in this row. Choose another ID link column.";
            }
            NewBomLinkItem = CreateBomLinkItem(row, _selectedBomTableID, SelectedColumnTitle, SelectedIdLinkColumn, rowIndex);
            OnRequestClose(this, new EventArgs());
            return "";
        }

        /// <summary>
        /// The link code names the item number and the column, e.g. &lt;BOM_ITEM_3:QTY&gt;; the
        /// drawing text is the cell's value.
        /// </summary>
        public static LinkItem CreateBomLinkItem(DataRow row, int tableID, string columnTitle, string idLinkColumn, int rowIndex)
        {
            string itemNum = row["ItemNum"].ToString();
            return new LinkItem
            {
                TableID = tableID,
                ComponentPath = row["ComponentPath"].ToString(),
                ItemNum = itemNum,
                PartNum = row["Partnum"].ToString(),
                ColumnTitle = columnTitle,
                IdLinkColumn = idLinkColumn,
                RowIndexAtInsertion = rowIndex,
                DisplayText = LinkMethods.BOM_ITEM_PREFIX + itemNum + ":" + columnTitle.ToUpper() + LinkMethods.BOM_ITEM_SUFFIX,
                DwgNoteText = row[columnTitle].ToString()
            };
        }

        private void ExecuteCancel(object obj)
        {
            OnRequestClose(this, new EventArgs());
        }
    }
}
