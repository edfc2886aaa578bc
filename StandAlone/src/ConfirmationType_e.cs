/// <summary>
/// Five confirmation kinds with implicit values 0 through 4 in declaration order.
/// </summary>
public enum ConfirmationType_e
{
    ClearNotes,
    DeleteNote,
    SaveChanges,
    SaveChangesLoadRecent,
    SwitchSheets
}
