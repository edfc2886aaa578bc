/*
 * Carries a SourceModel_e value naming one of four sources: Categories, Editor, QR or Settings.
 */
namespace NoteBuilder.EventModels;

public class AddModifyPropsEvent(AddModifyPropsEvent.SourceModel_e sourceModel)
{
    public SourceModel_e SourceModel { get; set; } = sourceModel;

    public enum SourceModel_e
    {
        Categories,
        Editor,
        QR,
        Settings
    }
}
