/*
 * Holds a row and a column as untyped values that can be changed after construction.
 */
namespace Daltalix.Measurement.Report
{
  public class CellCoordinates
  {
    public CellCoordinates(object row, object col)
    {
      Row = row;
      Col = col;
    }

    public object Col { get; set; }
    public object Row { get; set; }
  }
}
