/*
 * Defines tour element ids as static readonly strings in six classes. Because each value comes
 * from nameof, renaming a field also changes the id text, and any view marking or navigator key
 * that still holds the old text no longer matches.
 */
namespace NoteBuilder.Tour
{
    // Tour element ids. Each value is its own field name: the views mark their elements with these
    // values and the navigator is keyed by field name. The field order is the step order.

    public static class ElementID_Intro
    {
        /// <summary>
        /// nameof is resolved at compile time, so NotesList holds exactly the text "NotesList".
        /// </summary>
        public static readonly string NotesList = nameof(NotesList);
        public static readonly string NotesTab = nameof(NotesTab);
        public static readonly string AddNoteButton = nameof(AddNoteButton);
        public static readonly string NoteSegment1 = nameof(NoteSegment1);
        public static readonly string NoteField1 = nameof(NoteField1);
    }

    public static class ElementID_FieldEditor
    {
        public static readonly string FieldEditorTextBox = nameof(FieldEditorTextBox);
        public static readonly string FieldDefaultButton = nameof(FieldDefaultButton);
    }

    public static class ElementID_IntroCont
    {
        /// <summary>
        /// The digit is part of the id text, so the second segment must be marked with exactly
        /// "NoteSegment2", distinct from NoteSegment1 in ElementID_Intro.
        /// </summary>
        public static readonly string NoteSegment2 = nameof(NoteSegment2);
        public static readonly string ShowField2 = nameof(ShowField2);
        public static readonly string DefaultButton = nameof(DefaultButton);
        /// <summary>
        /// CategoryList here and CategoriesList in ElementID_Categories are two different ids,
        /// because each value is its own field name; one letter of difference is enough to break a
        /// match.
        /// </summary>
        public static readonly string CategoryList = nameof(CategoryList);
        public static readonly string CategoryFilter = nameof(CategoryFilter);
        public static readonly string CategoriesTab = nameof(CategoriesTab);
        public static readonly string ImportTab = nameof(ImportTab);
        public static readonly string RecycleBinTab = nameof(RecycleBinTab);
        public static readonly string QrCodeTab = nameof(QrCodeTab);
        public static readonly string SettingsTab = nameof(SettingsTab);
    }

    public static class ElementID_Categories
    {
        public static readonly string CategoriesList = nameof(CategoriesList);
        public static readonly string CategoryTextBox = nameof(CategoryTextBox);
        public static readonly string DefaultCategory = nameof(DefaultCategory);
        public static readonly string LinkedCategory = nameof(LinkedCategory);
        public static readonly string PropertyButton = nameof(PropertyButton);
        public static readonly string PropertyList = nameof(PropertyList);
        public static readonly string LinkValue = nameof(LinkValue);
        public static readonly string ShowNextValue = nameof(ShowNextValue);
    }

    public static class ElementID_Import
    {
        public static readonly string ImportList = nameof(ImportList);
        public static readonly string ExcelButton = nameof(ExcelButton);
        public static readonly string ImportBrowse = nameof(ImportBrowse);
        public static readonly string ImportButton = nameof(ImportButton);
    }

    public static class ElementID_Settings
    {
        public static readonly string SettingsOverview = nameof(SettingsOverview);
        /// <summary>
        /// This field's value is simply the text "TemplatePath"; it has no link to the TemplatePath
        /// properties of the models.
        /// </summary>
        public static readonly string TemplatePath = nameof(TemplatePath);
        public static readonly string BasicTab = nameof(BasicTab);
        public static readonly string AdvancedTab = nameof(AdvancedTab);
        public static readonly string TemplateTab = nameof(TemplateTab);
        public static readonly string SwxButton = nameof(SwxButton);
        public static readonly string LicenseTab = nameof(LicenseTab);
    }
}
