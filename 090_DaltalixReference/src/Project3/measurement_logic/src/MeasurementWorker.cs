using System.Collections.Generic;
using System;
using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using System.Data;
using System.Resources;


namespace Daltalix.Measurement.MsmntLogic {
    /// <summary>
    /// Base class for performing measurements. Runs the measurement logic, relays its events 
    /// and stores the measured traces and their metadata in the dataset.
    /// </summary>

    public class MeasurementWorker {


        #region Fields

        protected string currentPositionID;

        // The current trace number for streaming measurements.
        protected int currentTrace;


        protected DataSet data;


        protected DeviceDriverPool driverPool;


        protected Generic msmntPerformer;



        protected System.Resources.ResourceManager resourceManager;


        // Flag for setting the buttons status in GUI layer.
        protected bool measurementRunning = false;

        protected bool showCommentInputDialog;


        #endregion Fields


        #region Constructors

        /// <summary>
        /// Creates a new MeasurementWorker for the supplied dataset and device drivers.
        /// </summary>

        public MeasurementWorker(DataSet data, DeviceDriverPool drivers) {
            // These defaults are set before the argument check. The constructor throws when either
            // argument is null, but the Data and DriverPool setters accept null later. CopyTrace
            // therefore re-checks the dataset.
            currentTrace = 1;
            showCommentInputDialog = true;

            if (data == null || drivers == null) {
                throw new System.ArgumentNullException("None of the constructor arguments can be null");
            }
            else {
                this.data = data;
            }

            driverPool = drivers;
            resourceManager = Loader.getLanguageResource();
        }

        #endregion  Constructors


        #region Properties

        /// <summary>
        /// The A dataset holding data for the current or old measurement.
        /// </summary>
        public DataSet Data {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// The DeviceDriverPool that should be used for this measurement.
        /// </summary>
        public DeviceDriverPool DriverPool {
            get { return driverPool; }
            set { driverPool = value; }
        }


        /// <summary>
        /// Determines if a dialog asking for comments should be shown after a measurement is done.
        /// </summary>
        public bool ShowCommentInputDialog {
            get { return showCommentInputDialog; }
            set { showCommentInputDialog = value; }
        }




        /// <summary>
        /// True if the measurement is running, otherwise false.
        /// </summary>
        public bool MeasurementRunning {
            get {
                // A measurement counts as running only while a performer exists and its thread has
                // not finished. Before any performer is assigned this is false.
                if (msmntPerformer != null && msmntPerformer.MeasurementThreadFinished == false) {
                    return true;
                }
                else {
                    return false;
                }
            }
        }

        #endregion Properties


        #region Methods

        /// <summary>
        /// Initializes a measurement (sets method and data units).
        /// </summary>
        /// <param name="positionID">N/A</param>
        virtual public void Init(string positionID) { }


        /// <summary>
        /// Init runs only when CheckSettings passes. The base CheckSettings always passes.
        /// </summary>
        virtual public bool InitWithSettingsCheck(string positionID) {
            bool pass = CheckSettings();
            if (pass) {
                Init(positionID);
            }
            return pass;
        }


        /// <summary>
        /// Verifies that the current settings are OK for measurement/redraw.
        /// </summary>
        /// <returns>true if settings are OK, false otherwise.</returns>
        protected virtual bool CheckSettings() {
            return true;
        }


        #region Events
        /// <summary>
        /// Occurs when new (intermediate) data has been received.
        /// </summary>
        public event IntermediateDataEventHandler DataChanged;

        /// <summary>
        /// Occurs when the status of the measurement logic changes.
        /// </summary>
        public event StatusChangedEventHandler StatusChanged;


        /// <summary>
        /// Occurs when a status response has been received from the measurement logic.
        /// </summary>
        public event ProgressEvent ProgressResponse;


        /// <summary>
        /// Occurs when the measurement is done.
        /// </summary>
        public event MeasurementCompletedEvent MeasurementCompleted;

        #endregion Events

        /// <summary>
        /// Starts a measurement, results will be saved with the supplied ID/name. Returns immediately, so the caller thread can perform other duties.
        /// </summary>
        /// <param name="positionID">The name under which the measurement results will be saved.</param>
        virtual public void StartMeasurement(string positionID) {
        }

        /// <summary>
        /// Stops the current measurement.
        /// </summary>
        virtual public void StopMeasurement() {
            if (msmntPerformer != null) {
                // Without a performer this is a no-op.
                msmntPerformer.StopMeasurement();
            }
        }

        /// <summary>
        /// Raises the DataChanged event. 
        /// </summary>
        /// <param name="e">An IntermediateDataEventArgs object with information about arguments that will be passed to the recievers of the event.</param>
        protected virtual void OnDataChanged(IntermediateDataEventArgs e) {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException. The other
            // On... methods follow the same pattern.
            IntermediateDataEventHandler temp = DataChanged;
            if (temp != null) {
                temp(this, e);
            }
        }

        /// <summary>
        /// Raises the StatusChanged event. 
        /// </summary>
        protected virtual void OnStatusChanged() {
            StatusChangedEventHandler temp = StatusChanged;
            if (temp != null) {
                temp(this);
            }
        }

        /// <summary>
        /// Raises the ProgressResponse event. 
        /// </summary>
        protected virtual void OnProgressResponse(ProgressEventArgs e) {
            ProgressEvent temp = ProgressResponse;
            if (temp != null) {
                temp(this, e);
            }
        }

        /// <summary>
        /// Raises the MeasurementCompleted event. 
        /// </summary>
        protected virtual void OnMeasurementCompleted(MeasurementCompletedEventArgs e) {
            MeasurementCompletedEvent temp = MeasurementCompleted;
            if (temp != null) {
                temp(this, e);
            }
        }

        /// <summary>
        /// Creates a new instance of the Generic class, which implements measurement logic.
        /// </summary>
        /// <returns>A new Generic instance.</returns>
        protected virtual Daltalix.Measurement.MsmntLogic.Generic CreateMeasurementLogicInstance(DataSet data, Daltalix.Hardware.Common.DeviceDriverPool driverPool) {

            // Each call subscribes this worker's handlers to a fresh instance. The instance is
            // only returned, not stored. StopMeasurement, MeasurementRunning and
            // GetMeasurementLogic see it only after a caller assigns it to msmntPerformer.
            Daltalix.Measurement.MsmntLogic.Generic msmnt = new Daltalix.Measurement.MsmntLogic.Generic(data, driverPool);

            msmnt.DataAvailableEvent += new ResultDataEventHandler(msmntPerformer_DataAvailable);
            msmnt.IntermediateDataAvailableEvent += new IntermediateDataEventHandler(msmntPerformer_IntermediateDataAvailable);
            msmnt.MeasurementProgressEvent += new ProgressEvent(msmntPerformer_MeasurementProgress);
            msmnt.MeasurementCompletedEvent += new MeasurementCompletedEvent(msmntPerformer_MeasurementCompleted);

            return msmnt;

        }

        /// <summary>
        /// Callback that recieves data from the measurement logic when the measurement results are available.
        /// </summary>
        /// <param name="sender">N/A.</param>
        /// <param name="e">A ResultDataEventArgs object containning measured data.</param>
        virtual public void msmntPerformer_DataAvailable(object sender, ResultDataEventArgs e) {
            // Stores the result under the current position and trace number. The base
            // StoreTraceData stores nothing and returns -1, and the returned ID is not used here.
            // The trace counter is not advanced here.
            StoreTraceData(this.currentPositionID, this.currentTrace, e);
        }

        /// <summary>
        /// Callback that recieves data from the measurement logic when intermediate results are available.
        /// </summary>
        /// <param name="sender">N/A.</param>
        /// <param name="e">An IntermediateDataEventArgs object containning measured data.</param>
        virtual public void msmntPerformer_IntermediateDataAvailable(object sender, IntermediateDataEventArgs e) {
            OnDataChanged(e);
        }

        /// <summary>
        /// Callback that recieves notification from the measurement logic when the measurement is completed.
        /// </summary>
        /// <param name="sender">N/A.</param>
        /// <param name="ar">A MeasurementCompletedEventArgs object containning information on the measurement status.</param>
        virtual public void msmntPerformer_MeasurementCompleted(object sender, MeasurementCompletedEventArgs ar) {
        }


        virtual public void msmntPerformer_MeasurementProgress(object sender, ProgressEventArgs ar) {
            OnProgressResponse(ar);
        }


        /// <summary>
        /// Computes the results, which includes running any data analysis.
        /// </summary>
        virtual public void ComputeResults() {
            // Only positions that have their own data table, named by their ID, are computed. Init
            // runs first so each position is computed with its own settings. The cast throws if an
            // ID cell holds DBNull.
            foreach (DataRow row in Daltalix.Measurement.Settings.Data.GetDataTableFromDataset("Positions",data).Rows) {
                String posId = (String)row["id"];
                if (data.Tables.Contains(posId)) {
                    Init(posId);
                    this.ComputeResults(posId);
                }
            }
        }

        /// <summary>
        /// Computes the results for all traces in position, which includes running any data analysis.
        /// </summary>
        /// <param name="positionID"> The position for which result are to be computed.</param>
        virtual public void ComputeResults(string positionID) {
            // The base per-trace overload does nothing, so results appear only when a derived
            // class overrides it.
            foreach (int traceNumber in Daltalix.Measurement.Settings.Data.GetTraceNumbersForPosition(this.data, positionID)) {
                this.ComputeResults(positionID, traceNumber);
            }
        }

        /// <summary>
        /// Computes the results for a single trace in in position, which includes running any data analysis.
        /// </summary>
        /// <param name="positionID"> The position for which result are to be computed.</param>
        /// <param name="traceNumber"> The trace number for which result are to be computed.</param>
        virtual public void ComputeResults(string positionID, int traceNumber) { }


        /// <summary>
        /// Stores the trace data to the supplied dataset.
        /// </summary>
        /// <param name="positionID">The position ID in the dataset where the data is to be saved.</param>
        /// <param name="traceNumber">The number of the trace.</param>
        /// <param name="measurementData">The trace data to be saved in the dataset.</param>
        /// <returns>The trace ID of the new trace otherwise -1 on error. </returns>
        virtual protected int StoreTraceData(string positionID, int traceNumber, IMeasurementData measurementData) {
            return -1;
        }

        /// <summary>
        /// Stores the trace metadata to the supplied dataset, 
        /// </summary>
        /// <param name="positionID">The position ID in the dataset where the metadata is to be saved.</param>
        /// <param name="traceNumber">The number of the trace.</param>
        /// <param name="xUnit">The unit of the x axis of the trace data.</param>
        /// <param name="yUnit">The unit of the y axis of the trace data.</param>
        virtual protected void StoreTraceMetadata(string positionID, int traceNumber, string xUnit, string yUnit) {
            StoreTraceMetadata(positionID, traceNumber, xUnit, yUnit, null);
        }

        /// <summary>
        /// Stores the trace metadata to the supplied dataset, 
        /// </summary>
        /// <param name="positionID">The position ID in the dataset where the metadata is to be saved.</param>
        /// <param name="traceNumber">The number of the trace.</param>
        /// <param name="xUnit">The unit of the x axis of the trace data.</param>
        /// <param name="yUnit">The unit of the y axis of the trace data.</param>
        /// <param name="comment">The comment for the trace.</param>
        virtual protected void StoreTraceMetadata(string positionID, int traceNumber, string xUnit, string yUnit, string comment) {
            // Nothing is stored for a null position or a trace number below 1. Trace numbers start
            // at 1 (see currentTrace in the constructor).
            if (positionID == null || traceNumber <= 0) {
                return;
            }

            DataTable t = this.data.Tables["Positions"];
            DataTable traces = this.data.Tables["Traces"];

            DataRow row = traces.NewRow();
            row["id"] = positionID;
            row["no"] = traceNumber;
            traces.Rows.Add(row);

            // The new row is already in the table, so this loop clears its flags too. The flags
            // must be set true after the loop. That leaves the newest trace as the only default
            // and selected trace of its position.
            foreach (DataRow r in traces.Rows) {
                if (r["id"].Equals(positionID)) {
                    r["default"] = false;
                    r["selected"] = false;
                }
            }
            row["default"] = true;
            row["selected"] = true;
            row["color"] = GetPositionColor(positionID);
            row["xunit"] = xUnit;
            row["yunit"] = yUnit;

            // A supplied comment always wins. Otherwise the modal dialog appears only from trace 2
            // onward and only while ShowCommentInputDialog is true, so the first trace of a
            // position gets no comment unless one is passed. The dialog blocks the calling thread
            // until it is closed.
            if (comment != null) {
                row["comment"] = comment;
            } else if (traceNumber > 1 && showCommentInputDialog) {
                // show dialog for comments
                frmComment fc = new frmComment();
                fc.ShowDialog();
                row["comment"] = fc.Comment;
            }

            // Single quotes are doubled for the DataTable.Select filter syntax, e.g. A'1 becomes
            // "id = 'A''1'". Without this, such an ID breaks the expression. If no position row
            // matches, nothing is marked finished.
            DataRow[] pRow = t.Select("id = '" + positionID.Replace("'", "''") + "'");
            if (pRow.Length != 0) {
                pRow[0]["finished"] = true;
            }
        }

        /// <summary>
        /// Removes the specified trace dataset.
        /// </summary>
        /// <param name="positionID">The position where the trace data is located.</param>
        /// <param name="traceNumber">The number of the trace in that position.</param>
        virtual protected void RemoveTraceData(string positionID, List<int> traceNumber) {
            Daltalix.Measurement.Settings.Data.RemoveTraceData(this.data, positionID, traceNumber);
        }

        /// <summary>
        /// Removes the metadata for a specified trace.
        /// </summary>
        /// <param name="positionID">The position where the trace data is located.</param>
        /// <param name="traceNumbers">The numbers of the traces in that position.</param>
        protected void RemoveTraceMetadata(string positionID, List<int> traceNumbers) {
            if (positionID != null && traceNumbers != null) {
                int removeCount = Daltalix.Measurement.Settings.Data.RemoveTraceMetadata(this.data, "Traces", positionID, traceNumbers);
                // Only the first matching position row is updated. Its finished flag is set from
                // whether the removal helper reported any removed rows.
                DataRow[] rows = this.data.Tables["Positions"].Select("id = '" + positionID.Replace("'", "''") + "'");
                if (rows.Length != 0) {
                    rows[0]["finished"] = (removeCount > 0);
                }
            }
        }

        /// <summary>
        /// Removes the specified result trace dataset.
        /// </summary>
        /// <param name="positionID">The position where the trace data is located.</param>
        /// <param name="traceNumbers">The numbers of the traces in that position.</param>
        virtual public void RemoveResultsData(string positionID, List<int> traceNumbers) {
            if (positionID != null) {
                // Result traces live in a separate table whose name is the position ID plus "_r",
                // e.g. P1 gives P1_r. Their metadata is keyed the same way in the "Results" table.
                Daltalix.Measurement.Settings.Data.RemoveTraceData(this.data, positionID + "_r", traceNumbers);
                RemoveResultsMetadata(positionID, traceNumbers);
            }
        }

        /// <summary>
        /// Removes the result metadata for a specified trace.
        /// </summary>
        /// <param name="positionID">The position where the result data is located.</param>
        /// <param name="traceNumbers">The numbers of the traces in that position.</param>
        virtual public void RemoveResultsMetadata(string positionID, List<int> traceNumbers) {
            if (positionID != null) {
                Daltalix.Measurement.Settings.Data.RemoveTraceMetadata(this.data, "Results", positionID + "_r", traceNumbers);
            }
        }


        /// <summary>
        /// Copies the data, units and comment of a trace.
        /// </summary>
        /// <param name="positionID">The position where the trace data is located.</param>
        /// <param name="traceNumber">The number of the trace that should be copied.</param>
        /// <returns>The copied trace, or null if the trace could not be found.</returns>
        virtual public TraceCopyObject CopyTrace(string positionID, int traceNumber) {
            DataSet ds = this.data;
            if (ds == null || positionID == null) {
                return null;
            }
            if (!ds.Tables.Contains(positionID)) {
                return null;
            }

            DataTable t = ds.Tables[positionID];
            // Trace data is laid out as one "x" column plus one column per trace, named by its
            // number, e.g. trace 3 in column "3". Both columns must exist before any row is read.
            if (!t.Columns.Contains(traceNumber.ToString()) || !t.Columns.Contains("x")) {
                return null;
            }

            TraceCopyObject copy = new TraceCopyObject();
            // Index 0 is the x unit and index 1 the y unit. When no units are found, the copy
            // keeps its default units.
            string[] units = Daltalix.Measurement.Settings.Data.getTraceUnits(ds, "Traces", positionID, traceNumber);
            if (units != null) {
                copy.XDataUnit = units[0];
                copy.YDataUnit = units[1];
            }

            // Example: position name "Left", trace 2 and stored comment "warm" give "Left - Trace
            // 2: warm". A position with no name formats as an empty string, giving " - Trace 2".
            copy.Comment = String.Format("{0} - Trace {1}", GetPositionName(positionID, ds), traceNumber);
            string traceComment = Daltalix.Measurement.Settings.Data.getTraceComment(ds, positionID, traceNumber);
            if (!String.IsNullOrEmpty(traceComment)) {
                copy.Comment = copy.Comment + ": " + traceComment;
            }
            copy.TraceNumber = traceNumber;

            foreach (DataRow row in t.Rows) {
                // These unboxing casts throw InvalidCastException if a cell holds DBNull or a
                // non-double value. Points are copied in table row order.
                double x = (double)row["x"];
                double y = (double)row[traceNumber.ToString()];
                copy.Add(x, y);
            }
            return copy;
        }


        /// <summary>
        /// Returns the name of a position.
        /// </summary>
        /// <param name="positionID">The ID of the position.</param>
        /// <param name="dataset">The dataset holding the positions.</param>
        /// <returns>The position name, or null if it could not be found.</returns>
        public static string GetPositionName(string positionID, DataSet dataset) {
            if (positionID == null || dataset == null) {
                return null;
            }
            DataTable t = dataset.Tables["Positions"];
            if (t == null) {
                return null;
            }
            // Same quote doubling as in StoreTraceMetadata. Only the first matching row is used,
            // and a DBNull name makes the cast throw.
            DataRow[] rows = t.Select("id = '" + positionID.Replace("'", "''") + "'");
            if (rows.Length == 0) {
                return null;
            }
            return (string)rows[0]["position"];
        }


        /// <summary>
        /// Pastes a copied trace into the specified position.
        /// </summary>
        /// <param name="positionID">The position where the trace should be pasted.</param>
        /// <param name="traceCopyObject">The copied trace.</param>
        virtual public void PasteTrace(string positionID, TraceCopyObject traceCopyObject) {
        }


        /// <summary>
        /// Removes the specified trace and its metadata from the data sets.
        /// </summary>
        /// <param name="positionID">The position where the trace data is located.</param>
        /// <param name="traceNumbers">The numbers of the traces that should be removed.</param>
        virtual public void DeleteTrace(string positionID, List<int> traceNumbers) {
            // Raw trace data is removed first, then its metadata, then the "_r" result data and
            // result metadata for the same trace numbers.
            RemoveTraceData(positionID, traceNumbers);
            RemoveTraceMetadata(positionID, traceNumbers);
            RemoveResultsData(positionID, traceNumbers);
            RemoveResultsMetadata(positionID, traceNumbers);

        }

        /// <summary>
        /// Checks if this is the first run in the file by checking the status of Traces in "data" .
        /// </summary>
        /// <returns>True if it is the first run otherwise false.</returns>
        public bool isFirstRun() {
            if (this.Data != null) {
                // Only an existing but empty Traces table counts as a first run. A missing table
                // or a null dataset returns false.
                if (this.Data.Tables.Contains("Traces") && this.Data.Tables["Traces"].Rows.Count == 0)
                    return true;
            }
            return false;
        }

        protected bool isMsmntFinished(string measurementID) {
            return Daltalix.Measurement.Settings.Data.isMsmntFinished(measurementID, this.Data);
        }


        /// <summary>
        /// Finds or creates and position color.
        /// </summary>
        /// <param name="positionName"></param>
        protected virtual int GetPositionColor(string positionName) {
            return 0;
        }


        /// <summary>
        /// Returns the reference to the measurement logic instance.
        /// </summary>
        /// <returns>The measurement logic instance.</returns>
        public Daltalix.Measurement.MsmntLogic.Generic GetMeasurementLogic() {
            return msmntPerformer;
        }


        protected String LocalizeString(String str) {
            // ResourceManager.GetString throws on a null name, so null is looked up as an empty
            // key. When no resource is found, the input is returned unchanged, so null in gives
            // null out.
            String localizedString = resourceManager.GetString(str != null ? str : "");
            if (localizedString == null)
                localizedString = str;

            return localizedString;
        }


        #endregion Methods

    }
}
