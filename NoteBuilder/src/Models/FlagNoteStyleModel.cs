namespace NoteBuilder.Models
{
    /// <summary>
    /// A flag note style; FlagType is the name stored in NoteSettings.FlagStyle.
    /// </summary>
    public class FlagNoteStyleModel
    {
        public string FlagType { get; set; }

        public override string ToString()
        {
            return FlagType;
        }
    }
}
