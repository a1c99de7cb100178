using System;
using System.Linq;

using Daltalix.Hardware.Common;
using Daltalix.Measurement.Common;
using Daltalix.Measurement.Settings;
using Daltalix.Hardware.Communication;
using System.Threading;

namespace Daltalix.Hardware.Common
{
    /// <summary>
    /// Base for mast drivers. All mast access goes through one lock, and Monitor locks are
    /// reentrant, so a thread already holding it can call the other ThreadSafe methods without
    /// deadlocking.
    /// </summary>
    public abstract class MastDriver : DeviceDriver
    {
        readonly object locker = new object();

        // will be set to true when the driver starts a thread managing 
        // the mast moves
        protected bool isMastBusy;

        /// <summary>
        /// Polls once per second while the isMastBusy field is true. It returns at once when the
        /// field is false and never returns if the field stays true.
        /// </summary>
        protected void WaitIfMastIsBusy(bool isMastBusy)
        {
            while (this.isMastBusy) Thread.Sleep(1000);
        }

        public ICommunication getComm()
        {
            return comm;
        }

        protected void MoveMast(int height, bool nowaitforstop = false)
        {
            // The lock is held for the whole move, so ThreadSafe calls from other threads wait
            // until moveToHeight returns.
            lock (locker)
            {
                // use a MastStatusSpecification to wrap and raise the mast status events
                MastStatusSpecification status = new MastStatusSpecification(height, true);
                DriverEventArgs args = new DriverEventArgs((System.Xml.XmlElement)status.Parameters.WrappedElement);
                // Announces the target height, flagged as moving, before the movement command is
                // sent.
                MeasurementDataSendAsync(args);

                // send movement command
                moveToHeightThreadSafe(height, nowaitforstop);

                // let listeners know we are ready to receive data
                status.MastMoving = false;
                status.MastHeight = height;
                MeasurementDataSendAsync(args);
            }
        }

        protected void moveToHeightThreadSafe(int height, bool nowaitforstop)
        {
            lock (locker)
            {
                moveToHeight(height, nowaitforstop);
            }
        }

        /// <summary>
        /// This method is used to send commands to the device. Usually defers to the generatic request() interface 
        /// unless there is a need for additional processing (e.g. in the XYTableDriver, to prevent another send before a 
        /// receive has completed).
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public DeviceDescriptionWrapper requestThreadSafe(DeviceDescriptionWrapper command)
        {
            lock (locker)
            {
                // send and wait for response
                return request(command);
            }
        }

        /// <summary>
        /// Fills the HeightScan and Moving parameters in place when they are present and returns
        /// the same command object. Absent parameters are left untouched.
        /// </summary>
        public override DeviceDescriptionWrapper request(DeviceDescriptionWrapper command)
        {
            // get parameter from command
            SettingsParameterWrapper param = command.GetParameter("HeightScan");
            if (param != null)
            {
                // read test height
                if (isHighPrecisionMast())
                {
                    param.Value = ReadMastHeightPrecise();
                }
                else
                {
                    param.Value = ReadMastHeightThreadSafe();
                }
            }
            param = command.GetParameter("Moving");
            if (param != null)
            {
                param.Value = isMastMoving();
            }

            return command;
        }

        protected bool isMastMovingThreadSafe()
        {
            lock (locker)
            {
                return isMastMoving();
            }
        }

        protected int ReadMastHeightThreadSafe()
        {
            lock (locker)
            {
                return ReadMastHeight();
            }
        }


        protected double ReadMastHeightPreciseThreadSafe()
        {
            lock (locker)
            {
                return ReadMastHeightPrecise();
            }

        }

        public bool IsMastMovingExported()
        {
            return isMastMoving();
        }

        public double ReadMastHeightExported()
        {
            if (isHighPrecisionMast())
            {
                return ReadMastHeightPreciseThreadSafe();
            }
            else
            {
                return ReadMastHeightThreadSafe();
            }
        }

        protected abstract void moveToHeight(int targetHeight, bool nowaitforstop);
        protected abstract bool isMastMoving();
        protected abstract int ReadMastHeight();

        /// <summary>
        /// The default widens the integer reading, so a mast that is not high precision reports
        /// whole values, e.g. 1250 becomes 1250.0.
        /// </summary>
        protected virtual double ReadMastHeightPrecise()
        {
            return ReadMastHeight();
        }

        /// <summary>
        /// Reads the mast height twice, a moment apart, to see whether the mast is moving.
        /// </summary>
        /// <returns></returns>
        protected bool isMastMovingDifferntialCheck()
        {
            // Each read takes the lock on its own, so the lock is free during the sleep. Only a
            // change of at least one whole unit within 1.1 s counts as moving.
            int h1 = ReadMastHeightThreadSafe();
            System.Threading.Thread.Sleep(1100);
            int h2 = ReadMastHeightThreadSafe();

            Console.WriteLine("h1 h2: " + h1 + " " + h2);

            if ((h1 != h2))
            {
                return true;
            }

            return false;
        }

        public virtual bool isHighPrecisionMast()
        {
            return false;
        }
    }
}
