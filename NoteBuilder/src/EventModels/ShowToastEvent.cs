/*
 * Carries a toast's title and Notification.Wpf type, plus an optional message that defaults to
 * empty and an optional click action that defaults to null.
 */
using System;
using Notification.Wpf;

namespace NoteBuilder.EventModels;

public class ShowToastEvent(string title, NotificationType notificationType, string message = "", Action onClickAction = null)
{
    public string Title { get; set; } = title;
    public NotificationType NotificationType { get; set; } = notificationType;
    public string Message { get; set; } = message;
    public Action OnClickAction { get; set; } = onClickAction;
}
