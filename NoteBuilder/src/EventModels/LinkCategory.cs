/*
 * Carries one EnableLink flag, taken from the constructor argument.
 */
namespace NoteBuilder.EventModels;

public class LinkCategory(bool enableLink)
{
    public bool EnableLink { get; set; } = enableLink;
}
