/*
 * Carries whether categories were found and the imported template ID; both can be set only inside
 * the class.
 */
namespace NoteBuilder.EventModels;

public class ImportEvent(bool categoriesFound, string importedTemplateID)
{
    public bool CategoriesFound { get; private set; } = categoriesFound;
    public string ImportedTemplateID { get; private set; } = importedTemplateID;
}
