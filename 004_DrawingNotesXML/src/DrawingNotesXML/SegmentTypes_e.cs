namespace DrawingNotesXML
{
  /// <summary>
  /// Serialized by member name. Static is 0 and is the default value.
  /// </summary>
  public enum SegmentTypes_e
  {
    Static = 0,
    Field = 1
  }
}
