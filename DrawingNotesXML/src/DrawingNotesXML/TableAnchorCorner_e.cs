/*
 * Lists the four table corners, valued 0 through 3 in declaration order.
 */
namespace DrawingNotesXML
{
  public enum TableAnchorCorner_e
  {
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
  }
}
