/*
 * Holds the mutable state of a measurement grid: which table is shown, the current position's ID
 * and display name, the selected rows in the positions and traces tables, the current trace number
 * and the antenna side. The constructors set the starting values, translating the initial position
 * name through the language resources; after that, every property stores and returns its value
 * without checks.
 */
namespace Daltalix.Measurement.Gui
{
    using System.Resources;
    using Daltalix.Common;

    public class StandardMeasurementGridStatus
    {
       /// <summary>
       /// Used only in the constructor, to translate the initial position name.
       /// </summary>
       private readonly ResourceManager measurementMessages;
       private bool antennaLeft;
       private string currentPositionID;
       private string currentPositionName;
       private int currentPositionsTableRow;
       private string currentTableName;
       private int currentTraceNumber;
       private int currentTracesTableRow;

       /// <summary>
       /// Starts at ID "dir" with the display name looked up under the key "Direct".
       /// </summary>
       public StandardMeasurementGridStatus() : this("dir", "Direct")
       {
       }

       public StandardMeasurementGridStatus(string initialPositionID, string initialPositionName)
       {
          this.currentTableName = "";
          this.currentPositionName = "";
          this.currentPositionID = "";
          // Trace numbering starts at 1, while both table rows start at 0 and AntennaLeft at
          // false.
          this.currentTraceNumber = 1;
          this.currentPositionID = initialPositionID;
          // The cast throws InvalidCastException if the loader returns anything other than a
          // ResourceManager.
          this.measurementMessages = (ResourceManager) Loader.getLanguageResource();
          // The argument is a resource key, not display text; if the key is missing, GetString
          // returns null, so the name can be null.
          this.CurrentPositionName = this.measurementMessages.GetString(initialPositionName);
          // The grid always opens on the positions table.
          this.CurrentTableName = "Positions";
       }

       public string CurrentTableName
       {
          get
          {
             return this.currentTableName;
          }
          set
          {
             this.currentTableName = value;
          }
       }

       public string CurrentPositionName
       {
          get
          {
             return this.currentPositionName;
          }
          set
          {
             this.currentPositionName = value;
          }
       }

       public string CurrentPositionID
       {
          get
          {
             return this.currentPositionID;
          }
          set
          {
             this.currentPositionID = value;
          }
       }

       /// <summary>
       /// Not checked against the table size; callers must keep it within range.
       /// </summary>
       public int CurrentPositionsTableRow
       {
          get
          {
             return this.currentPositionsTableRow;
          }
          set
          {
             this.currentPositionsTableRow = value;
          }
       }

       public int CurrentTracesTableRow
       {
          get
          {
             return this.currentTracesTableRow;
          }
          set
          {
             this.currentTracesTableRow = value;
          }
       }

       public int CurrentTraceNumber
       {
          get
          {
             return this.currentTraceNumber;
          }
          set
          {
             this.currentTraceNumber = value;
          }
       }

       public bool AntennaLeft
       {
          get
          {
             return this.antennaLeft;
          }
          set
          {
             this.antennaLeft = value;
          }
       }
    }
}
