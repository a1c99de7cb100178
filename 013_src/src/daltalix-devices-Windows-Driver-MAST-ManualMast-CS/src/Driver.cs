/*
 * Drives a mast that has no motor interface by asking the operator to set the height by hand.
 * StartMeasurement reads the HeightScan and NoWait parameters and passes them to the base class's
 * MoveMast. moveToHeight raises the mastMoving flag and shows the prompt, either inline or on a
 * new thread. The prompt records the requested height in lastReachedHeight and clears the flag.
 * ReadMastHeight and isMastMoving report that shared state back.
 */
using System;
using System.Threading;

using System.Resources;

using Daltalix.Common;
using Daltalix.Hardware.Common;
using Daltalix.Measurement.Settings;

namespace Daltalix.Hardware.Drivers.Mast.ManualMast
{
    [Driver]
    public class Driver : MastDriver
    {
        /// <summary>
        /// Used only by LocalizeString to look up the prompt text.
        /// </summary>
        private readonly ResourceManager resourceManager;
        /// <summary>
        /// Stays -1 until the first prompt, so ReadMastHeight returns -1 before any move. It also
        /// lets a repeated request for the same height skip the prompt.
        /// </summary>
        int lastReachedHeight = -1;
        /// <summary>
        /// Reported by isMastMoving. It is cleared when a prompt finishes or when Interrupt is
        /// called.
        /// </summary>
        bool mastMoving = false;

        public Driver()
        {
            this.version = "1.1";
            this.name = "Manual";

            resourceManager = Loader.getLanguageResource();
        }

        public override string GetDescription()
        {
            string deviceDescription;
            // Lists the HeightScan choices in cm, with 20cm as the default value, and marks every
            // DeviceInfo field as not editable.
            deviceDescription = @"<Devicedescription>
                               <Parameters>                                    
                                    <HeightScan type='System.Int32' unit='cm'>                                         
                                         <Values customval='True'>                                            
                                            <Val>1cm</Val>                                            
                                            <Val>5cm</Val>
                                            <Val>10cm</Val>
                                            <Val>20cm</Val>
                                            <Val>50cm</Val>
                                            <Val>ParameterFile</Val>
                                         </Values>
                                         <Value>20cm</Value>
                                    </HeightScan>                          
                                </Parameters>
                                <DeviceInfo>                                      
                                    <Manufacturer editable='false'>
                                        <Value>Example Instruments</Value>
                                    </Manufacturer>
                                    <Model editable='false'>
                                        <Value>Manual</Value>
                                    </Model>                                                                                                                                                            
                                    <Type editable='false'>
                                        <Value>Mast</Value>
                                    </Type>
                                    <Interface editable='false'>  
                                        <Value>None</Value>
                                    </Interface>
                                </DeviceInfo>                                                                                                   
                         </Devicedescription>";
            return deviceDescription;			
        }

        public override void InitDevice(DeviceDescriptionWrapper parameters)
        {
        }

        protected override void StartMeasurement(DeviceDescriptionWrapper commands)
        {
            // With no commands the mast is not moved and the recorded height is left as it was.
            if(commands==null) return;

            SettingsParameterWrapper heightScanParam = commands.GetParameter("HeightScan");
            if (heightScanParam != null)
            {
                // The cast throws if ConvertedValue is not a boxed int.
                int targetHeightScan = (int)heightScanParam.ConvertedValue;
                SettingsParameterWrapper noWaitParam = commands.GetParameter("NoWait");
                // "" + true yields "True", so only that text selects no-wait. A missing NoWait, or
                // any other value, makes the move wait.
                if (noWaitParam!=null && noWaitParam.Value.Equals("" + true))
                    MoveMast(targetHeightScan,true);
                else
                    MoveMast(targetHeightScan, false);
            }
        }

        protected override void moveToHeight(int targetHeight, bool nowaitforstop)
        {
            // Set before the thread starts so that a caller polling isMastMoving sees true at
            // once, even before the background prompt runs.
            this.mastMoving = true;
            if (nowaitforstop)
            {
                // In no-wait mode the prompt runs on its own thread and the method returns
                // immediately. Completion is then visible only through the mastMoving flag.
                Thread thread = new Thread(ShowMoveToHeightDialog);
                thread.Start(targetHeight);
                return;
            }
            ShowMoveToHeightDialog(targetHeight);
        }

        protected void ShowMoveToHeightDialog(object heightObject)
        {
            // Takes an object because Thread.Start passes its argument boxed. Start(targetHeight)
            // hands in a boxed int.
            int targetHeight = (int)heightObject;
            // Two requests for 50 in a row show one prompt. The flag is still cleared on the
            // second call.
            if (targetHeight != lastReachedHeight)
            {
                Messages.Info(string.Format(LocalizeString("SetMastTo"), targetHeight));

                // Recorded as reached straight after the prompt, with no reading taken back from
                // the operator.
                lastReachedHeight = targetHeight;
            }
            this.mastMoving = false;
        }

        protected override bool isMastMoving()
        {
            return this.mastMoving;
        }

        protected override int ReadMastHeight()
        {
            return lastReachedHeight;
        }

        public override void Interrupt()
        {
            // Clears only the flag and leaves lastReachedHeight and any prompt thread untouched.
            this.mastMoving = false;
        }

        public override void Deinit()
        {
        }

        private string LocalizeString(string str)
        {
            // Falls back to the key itself when no resource is found. A missing "SetMastTo" entry
            // therefore makes the prompt read just "SetMastTo", since that key has no placeholder
            // for the height.
            string value = resourceManager.GetString(str);

            if (value == null)
            {
                value = str;
            }

            return value;
        }
    }
}
