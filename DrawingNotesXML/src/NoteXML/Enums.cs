/*
 * Declares one nested enum, DictionaryUpdateMode_e, with two values: AddNotes and SerializeOnly.
 */
namespace NoteXML
{
    public class Enums
    {
        public enum DictionaryUpdateMode_e
        {
            AddNotes,
            SerializeOnly
        }
    }
}
