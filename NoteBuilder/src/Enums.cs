namespace Enums
{
    public enum BrowseMode_e
    {
        Open,
        Save,
        DwgTemplate,
        Unknown
    }

    public enum CategoryEventType_e
    {
        Add,
        Update,
        Remove,
        Reorder,
        UpdateGTol
    }

    public enum ConfirmationType_e
    {
        DeleteNote,
        DeleteCategory,
        DeleteDwgTemplate,
        DestroyNote,
        NewTemplate,
        LoadTemplate,
        CloseApp
    }

    /// <summary>
    /// Normal lists every note, Import only live notes and Restore only deleted notes.
    /// </summary>
    public enum DisplayMode_e
    {
        Normal,
        Import,
        Restore
    }

    public enum FieldEditorMode_e
    {
        Notes,
        QR,
        Properties,
        Chars
    }

    public enum FieldItemType_e
    {
        Custom,
        System,
        GTol,
        Symbols
    }

    /// <summary>
    /// Index of the QR field list in QRViewModel.QRFields.
    /// </summary>
    public enum QRFields_e
    {
        Text = 0
    }

    /// <summary>
    /// The name is stored in the settings and forms the theme name with ".Steel".
    /// </summary>
    public enum Theme_e
    {
        Light,
        Dark
    }

    /// <summary>
    /// The name is written into the note text as $PRP:"name" or $PRPSHEET:"name".
    /// </summary>
    public enum PropType
    {
        PRP,
        PRPSHEET
    }
}
