/*
 * Empty class with no members; its type alone is the message.
 */
namespace NoteBuilder.EventModels;

public class RequestLeaseEvent;
