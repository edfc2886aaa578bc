namespace DrawingNotesXML
{
  /// <summary>
  /// Serialized by member name. Static is 0 and is the default value.
  /// </summary>
  public enum SegmentTypes_e
  {
    Static = 0,
    Field = 1,
    // A fixed-value text segment, named by the add-in's editor.
    FIXED = 2
  }
}
