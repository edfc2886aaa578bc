/*
 * Carries one flag, EnableIndent, taken from the constructor argument.
 */
namespace NoteBuilder.EventModels;

public class EnableDisableIndent(bool enableIndent)
{
    public bool EnableIndent { get; set; } = enableIndent;
}
