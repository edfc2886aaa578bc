/*
 * Carries one flag, EnableFlagNotes, taken from the constructor argument.
 */
namespace NoteBuilder.EventModels;

public class EnableDisableFlagNotes(bool enableFlagNotes)
{
    public bool EnableFlagNotes { get; set; } = enableFlagNotes;
}
