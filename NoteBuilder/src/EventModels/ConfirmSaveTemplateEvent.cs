/*
 * Carries a downloaded template path, an empty string when none is passed.
 */
namespace NoteBuilder.EventModels;

public class ConfirmSaveTemplateEvent(string downloadedTemplatePath = "")
{
    public string DownloadedTemplatePath { get; set; } = downloadedTemplatePath;
}
