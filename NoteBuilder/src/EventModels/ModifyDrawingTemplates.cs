/*
 * Carries a template count passed in at construction.
 */
namespace NoteBuilder.EventModels;

public class ModifyDrawingTemplates(int templateCount)
{
    public int TemplateCount { get; set; } = templateCount;
}
