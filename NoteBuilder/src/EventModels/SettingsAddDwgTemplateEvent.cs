/*
 * Carries a flyout message that has no setter, so it is fixed once constructed.
 */
namespace NoteBuilder.EventModels;

public class SettingsAddDwgTemplateEvent(string flyoutMessage)
{
    public string FlyoutMessage { get; } = flyoutMessage;
}
