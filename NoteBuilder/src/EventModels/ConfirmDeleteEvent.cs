/*
 * Carries a confirmation type and, optionally, a category, which is null when omitted.
 */
using NoteBuilder.Models;

namespace NoteBuilder.EventModels;

public class ConfirmDeleteEvent(Enums.ConfirmationType_e confirmationType, CategoryModel category = null)
{
    public Enums.ConfirmationType_e ConfirmationType { get; set; } = confirmationType;

    public CategoryModel Category { get; set; } = category;
}
