namespace NoteBuilder
{
    /// <summary>
    /// Texts of the flyout messages that are built from values.
    /// </summary>
    public static class StandardMessages
    {
        public static string ConfirmDeleteCategoryMessage(bool isAssigned)
        {
            if (isAssigned)
            {
                return "The selected category is assigned to one or more notes. Remove the category and its note assignments?";
            }
            return "Remove selected category?";
        }

        /// <summary>
        /// Example: ("imported", 5, 2) gives "5 notes imported. 2 notes were already in the template."
        /// </summary>
        public static string ImportRestoreMessage(string verb, int done, int notDone)
        {
            string message = done + (done == 1 ? " note " : " notes ") + verb + ".";
            if (notDone > 0)
            {
                message += " " + notDone + (notDone == 1 ? " note was" : " notes were") + " already in the template.";
            }
            return message;
        }

        public static string TemplateSaveLoadMessage(string path, string verb)
        {
            return "Template " + verb + ": " + path;
        }
    }
}
