/*
 * Positions view for the experimental measurement. It marks the plugin root form as modified when
 * content changes, and it toggles field strength result traces together with position traces.
 */
using System.Collections;
using Daltalix.Measurement.Gui;

namespace Daltalix.Measurement.Plugins.ExperimentalMeasurement
{
  public partial class pPositionsView : pPositionsViewImageLoading
  {
    private frmExperimentalMeasurement pluginRoot;

    public frmExperimentalMeasurement PluginRoot
    {
      get { return pluginRoot; }
      set
      {
        pluginRoot = value;
      }
    }

    public pPositionsView()
    {
      InitializeComponent();
    }

    protected override void SetContentModifiedFlag()
    {
      // Without a root, edits are not flagged anywhere.
      if (pluginRoot != null)
        pluginRoot.isModified = true;
    }

    protected override void SetDisplayedPositionTraces(bool flag, IList posIDs)
    {
      // A null ID list returns early, so neither position nor result traces change.
      if (posIDs == null)
        return;
      base.SetDisplayedPositionTraces(flag, posIDs);
      // The field strength result traces for the same positions take the same flag.
      SetDisplayedResultTraces("_fieldstrength", "_fieldstrength", flag, posIDs);
    }
  }
}
