namespace DrawingNotes.Models
{
    /// <summary>
    /// One entry of the editor's sheet list: a drawing sheet, a model annotation view, or in the
    /// standalone program a stored sheet or pending notes not yet placed on a sheet.
    /// </summary>
    public class NoteSheetModel
    {
        public string SheetName { get; set; }
        public bool PendingNotes { get; set; }
    }
}
