/*
 * Carries one UpdateFromQR flag, taken from the constructor argument.
 */
namespace NoteBuilder.EventModels;

public class QRUpdateTemplateEvent(bool updateFromQR)
{
    public bool UpdateFromQR { get; set; } = updateFromQR;
}
