/*
 * A settings panel for antenna calibration that shows the antenna configuration in a parameter
 * grid and keeps it consistent as the user edits it. UpdateUI builds the grid from the current
 * AntennasSettings: antenna groups A1, A2 and the optional A3, each followed by its uncertainty
 * form when one exists, then a protective-attenuator holder. When a Type or Model parameter is
 * edited, the handler refills that antenna's settings from the antenna definitions. It then
 * narrows the measurement frequency range to the span that all selected antennas share.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Daltalix.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Gui;
using Daltalix.Measurement.Settings;
using Daltalix.Plugins;
using Daltalix.Measurement.Specific.AntennaCalibration.antennas;
using Daltalix.Measurement.Specific.AntennaCalibration.settingsclasses;
using Daltalix.Measurement.Settings.settingswrappers;

namespace Daltalix.Measurement.Specific.AntennaCalibration
{
    public class pAntennasSettings : pMeasurementSettings
    {
        /// <summary>
        /// Backing field for MeasurementSettings; it stays null until a caller assigns it.
        /// </summary>
        MeasurementSettingsAV measurementSettings;
        private System.ComponentModel.IContainer components = null;

        public pAntennasSettings() : base()
        {
               InitializeComponent();
        }

        public AntennasSettings      Settings
        {
            // Returns a fresh empty AntennasSettings when no measurement settings are attached, so
            // callers never receive null from this property.
            get { return (MeasurementSettings == null) ? new AntennasSettings() : (AntennasSettings)MeasurementSettings.AntennasSettings; }
        }
        
        public MeasurementSettingsAV   MeasurementSettings
        {
            set
            {
                measurementSettings = value;

                // Subscribes to the antennas settings' UI-update notifier, so every non-null
                // assignment adds this panel as a listener.
                if (measurementSettings != null)
                    measurementSettings.AntennasSettings.UpdateUINotifier += MeasurementSettings_UpdateUINotifier;
            }
            get { return measurementSettings; }
        }
        
        /// <summary>
        /// Rebuilds the whole grid on each call, in a fixed order: A1, its form, A2, its form, A3
        /// and its form if present, then the attenuator holder. The list is handed to pParameters
        /// at the end.
        /// </summary>
        public override void UpdateUI()
        {
            ArrayList grid = new ArrayList();
            
            ShowFormHolder f;
            
            grid.Add(new SettingsGroupWrapper(Settings.A1settings));

            f = (ShowFormHolder)Settings.AF1UncertainityForm;
            if (f != null)
                grid.Add(f);

            grid.Add(new SettingsGroupWrapper(Settings.A2settings));

            f = (ShowFormHolder)Settings.AF2UncertainityForm;
            if (f != null)
                grid.Add(f);
            
            // A3 is optional, so two-antenna setups add only the A1 and A2 entries.
            if ((Settings != null) && (Settings.A3settings != null))
            {
                grid.Add(new SettingsGroupWrapper(Settings.A3settings));

                f = (ShowFormHolder)Settings.AF3UncertainityForm;
                if (f != null)
                    grid.Add(f);
            }

            if (MeasurementSettings != null)
            {
                // The holder combines the protective attenuator plugin, an importer built on
                // PAParser, and a synchronizer that calls SynchnorizeWithProtectiveAttenuator.
                FFSholder m = new FFSholder((GenericPlugin)MeasurementSettings.ProtectiveAttenuator, new MeasurementImporter(new PAParser()), new FSettingsSynchronizer(MeasurementSettings.SynchnorizeWithProtectiveAttenuator));
                grid.Add(m);
            }
            
            pParameters.IgnoreFieldsLock = IgnoreFieldsLock;
            pParameters.GridData = grid;          
        }

        /// <summary>
        /// Intersects the frequency intervals of the selected antennas and writes the result into
        /// the measurement settings. noGeneric starts true and becomes false as soon as any antenna
        /// uses the generic model.
        /// </summary>
        void UpdateFrequencyRange()
        {
            AntennasSettings s = Settings;
            bool noGeneric = true;

            AntennaSettingsWrapper a1 = new AntennaSettingsWrapper(s.A1settings);
            AntennaSettingsWrapper a2 = new AntennaSettingsWrapper(s.A2settings);
            noGeneric &= ((string)a1.ModelParameter.Value != settingsclasses.SettingsFactory.GENERIC_ANTENNA_MODEL_NAME);
            noGeneric &= ((string)a2.ModelParameter.Value != settingsclasses.SettingsFactory.GENERIC_ANTENNA_MODEL_NAME);

            AntcalDefinitionsWrapper defs = (AntcalDefinitionsWrapper)s.AntennasDefinitions;
            Antenna     ant1 = (Antenna)defs.GetAntenna((string)a1.TypeParameter.Value, (string)a1.ModelParameter.Value);
            Antenna     ant2 = (Antenna)defs.GetAntenna((string)a2.TypeParameter.Value, (string)a2.ModelParameter.Value);

            Interval i = new Interval(ant1.StartFrequency, ant1.StopFrequency);
            // Example: A1 covering 30–1000 and A2 covering 200–3000 give 200–1000. A3 then narrows
            // it further if present.
            i = i.GetIntersection(new Interval(ant2.StartFrequency, ant2.StopFrequency));

            if (s.A3settings != null)
            {
                AntennaSettingsWrapper a3 = new AntennaSettingsWrapper(s.A3settings);
                noGeneric &= ((string)a3.ModelParameter.Value != settingsclasses.SettingsFactory.GENERIC_ANTENNA_MODEL_NAME);
                Antenna     a = (Antenna)defs.GetAntenna((string)a3.TypeParameter.Value, (string)a3.ModelParameter.Value);
                i = new Interval(a.StartFrequency, a.StopFrequency).GetIntersection(i);
            }

            // A null interval means there is no common range. In that case the error is shown only
            // when no antenna uses the generic model; otherwise nothing happens.
            if (i != null)
                MeasurementSettings.SetFrequencyRange(i.Start, "MHz", i.Stop, "MHz");

            else if (noGeneric)
                Messages.Error("Antenna frequency ranges doesn't overlap, please set valid antennas combination");
        }

        /// <summary>
        /// The edited parameter's parent XML element is the settings block of the antenna that
        /// changed. Null events or parameters are ignored.
        /// </summary>
        private void pAntennasSettings_ParameterEdited(object sender, ParameterChangedEventArgs e)
        {
            if (e == null)
                return;

            if (e.Parameter == null)
                return;

            AntennaSettingsWrapper antenna = new AntennaSettingsWrapper((System.Xml.XmlElement)e.Parameter.Parent);
            
            AntcalDefinitionsWrapper antdefwr = (AntcalDefinitionsWrapper)Settings.AntennasDefinitions;
            string type = (string)antenna.TypeParameter.Value;
            
            if (e.Parameter.Name == "Type")
            {
                // A type change refills the antenna with no model or serial number.
                settingsclasses.SettingsFactory.FillAntennaSettings(type, null, null, (System.Xml.XmlElement)e.Parameter.Parent, antdefwr);

                // Changing A1's type also applies that type to A2 and, if present, A3.
                if ((string)antenna.AntennaName == "A1")
                {
                    settingsclasses.SettingsFactory.FillAntennaSettings(type, null, null, Settings.A2settings, antdefwr);
                    if (Settings.A3settings != null)
                        settingsclasses.SettingsFactory.FillAntennaSettings(type, null, null, Settings.A3settings, antdefwr);
                }

                UpdateFrequencyRange();
            }
            else if (e.Parameter.Name == "Model")
            {
                // A model change looks up the matching definition and refills the antenna with
                // that model and its serial number.
                string model = (string)antenna.ModelParameter.Value;
                Antenna     ant = (Antenna)antdefwr.GetAntenna(type, model);
                settingsclasses.SettingsFactory.FillAntennaSettings(type, model, ant.Sn, (System.Xml.XmlElement)e.Parameter.Parent, antdefwr);
                UpdateFrequencyRange();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Sets the panel and grid sizes and wires ParameterEdited to the edit handler above.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // pParameters
            //
            this.pParameters.Size = new System.Drawing.Size(250, 457);
            //
            // pAntennasSettings
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "pAntennasSettings";
            this.Size = new System.Drawing.Size(250, 420);
            this.ParameterEdited += new ParameterChangedEventHandler(pAntennasSettings_ParameterEdited);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
