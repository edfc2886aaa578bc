/*
 * Same shape as DeleteEvent: one confirmation type set at construction.
 */
namespace NoteBuilder.EventModels;

public class DeleteKeyEvent(Enums.ConfirmationType_e confirmationType)
{
    public Enums.ConfirmationType_e ConfirmationType { get; set; } = confirmationType;
}
