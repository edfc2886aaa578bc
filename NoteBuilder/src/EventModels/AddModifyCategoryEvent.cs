/*
 * Carries a category together with the kind of category change, both given at construction; the
 * category can be replaced later through its property.
 */
using NoteBuilder.Models;

namespace NoteBuilder.EventModels;

public class AddModifyCategoryEvent
{
    private CategoryModel _category;

    public Enums.CategoryEventType_e EventType { get; set; }

    public CategoryModel Category
    {
        get => _category;
        set => _category = value;
    }

    public AddModifyCategoryEvent(CategoryModel modifiedCategory, Enums.CategoryEventType_e eventType)
    {
        _category = modifiedCategory;
        EventType = eventType;
    }
}
