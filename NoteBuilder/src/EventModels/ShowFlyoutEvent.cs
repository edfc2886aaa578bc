/*
 * Carries a flyout message plus details that default to an empty string.
 */
namespace NoteBuilder.EventModels;

public class ShowFlyoutEvent(string flyoutMessage, string details = "")
{
    public string FlyoutMessage { get; set; } = flyoutMessage;
    public string Details { get; set; } = details;
}
