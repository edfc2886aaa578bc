/*
 * Declares the COM-visible types that a COM client of the note API exchanges: an enum of note
 * types with explicit numeric values, and small result classes that each pair a Success flag and a
 * Message with any returned data. The returned data is a new note id, an array of linked
 * annotations or an array of sheet notes. The types hold no logic. Note and LinkedAnnotation exist
 * only as the element types of the arrays in the Get…Result classes.
 */
using System.Runtime.InteropServices;

namespace VersaNote.Interop
{
    /// <summary>
    /// Note types as returned by the COM API. The names equal the note type names stored in the
    /// note XML (DrawingNotesXML.NoteTypes_e), which are parsed by name.
    /// </summary>
    [ComVisible(true)]
    public enum NoteTypes_e
    {
        /// <summary>
        /// Every value is set explicitly and the sequence is not consecutive, so a COM client sees
        /// exactly these numbers; renumbering one changes what existing callers read.
        /// </summary>
        Blank = 0,
        Custom = 1,
        GTol = 2,
        NewColumn = 3,
        Standard = 4,
        Unknown = 5,
        DATUM = 6,
        Revision = 8,
        Note = 9,
        PropLinked = 10,
        Table = 11,
        BOM_TABLE_ITEMS = 12,
        StandardText = 14
    }

    /// <summary>
    /// Carries the id of the created note next to the usual Success and Message pair.
    /// </summary>
    [ComVisible(true)]
    public class AddCustomNoteResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string NoteId { get; set; }
    }

    [ComVisible(true)]
    public class DeleteCustomNoteResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    [ComVisible(true)]
    public class RefreshNoteTablesResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    [ComVisible(true)]
    public class UpdatedCustomNoteResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    [ComVisible(true)]
    public class UpdatedLinkedAnnotationResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    [ComVisible(true)]
    public class LinkedAnnotation
    {
        public string Text { get; set; }
        public string NoteId { get; set; }
    }

    /// <summary>
    /// LinkedAnnotations holds one entry per annotation, each pairing its text with the id of its
    /// note.
    /// </summary>
    [ComVisible(true)]
    public class GetLinkedAnnotationsResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public LinkedAnnotation[] LinkedAnnotations { get; set; }
    }

    [ComVisible(true)]
    public class Note
    {
        public string Id { get; set; }
        public bool Indented { get; set; }
        /// <summary>
        /// Typed with this interop enum rather than the XML one, so a value has to be mapped by
        /// name before it is returned.
        /// </summary>
        public NoteTypes_e NoteType { get; set; }
        public string Text { get; set; }
    }

    [ComVisible(true)]
    public class GetSheetNotesResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public Note[] Notes { get; set; }
    }
}
