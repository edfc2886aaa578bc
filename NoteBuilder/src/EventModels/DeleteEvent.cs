/*
 * Carries only the confirmation type given at construction.
 */
namespace NoteBuilder.EventModels;

public class DeleteEvent(Enums.ConfirmationType_e confirmationType)
{
    public Enums.ConfirmationType_e ConfirmationType { get; set; } = confirmationType;
}
