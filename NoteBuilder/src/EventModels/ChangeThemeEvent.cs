/*
 * Carries the selected theme, taken from the constructor argument.
 */
namespace NoteBuilder.EventModels;

public class ChangeThemeEvent(Enums.Theme_e theme)
{
    public Enums.Theme_e SelectedTheme { get; set; } = theme;
}
