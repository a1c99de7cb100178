using System;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace SingleInstance
{
    /// <summary>
    /// Single instance implementation via a named mutex and a message window. Do not forget to
    /// add SingleInstanceApplication.Close() in plugin's Stop method.
    /// </summary>
    public class SingleInstanceApplication
    {
        #region Private fields

        private static readonly SingleInstanceApplication singleInstanceApplication;
        private readonly string mutexIndentifier;
        private Mutex mutex;
        readonly bool exists;

        private MessageWindow window;

        #endregion Private fields

        #region Constructor

        static SingleInstanceApplication()
        {
            singleInstanceApplication = new SingleInstanceApplication();
        }

        private SingleInstanceApplication()
        {
            mutexIndentifier = "SIA_" + GetApplicationName();
            mutex = new Mutex(false, mutexIndentifier, out exists);
        }
        #endregion Constructor

        #region Static methods

        /// <summary>
        /// Returns a value indicating whether another instance of the application is already running
        /// </summary>
        public static bool AlreadyExists
        {
            get { return singleInstanceApplication.IsSecondInstance(); }
        }

        /// <summary>
        /// Call this function on application startup, i.e. as first command in on top of program,
        /// to notify an already running instance of the application.
        /// </summary>
        /// <param name="message">An object being passed to the other instance, usually a string</param>
        /// <returns>True, if the function found an already running instance, False otherwise. It is also possible that communication will fail if you use incompatible versions of class.</returns>
        public static bool NotifyExistingInstance(object message)
        {
            if (singleInstanceApplication.IsSecondInstance())
            {
                return singleInstanceApplication.SignalFirstInstance(message);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Simpler version of NotifyExistingInstance for use with simple strings or no tags.
        /// </summary>
        public static bool NotifyExistingInstance()
        {
            return NotifyExistingInstance(null);
        }

        public static void Initialize()
        {
            singleInstanceApplication.CreateMessageReceiver();
        }

        /// <summary>
        /// Closes the mutex. Must be called before Stop plugin is started, otherwise it keeps being locked.
        /// </summary>
        public static void Close()
        {
            singleInstanceApplication.PerformClose();
        }

        #endregion Static methods

        #region Static events

        public static event NewInstanceMessageEventHandler NewInstanceMessage;

        #endregion Static events

        #region Private methods

        void CreateMessageReceiver()
        {
            window = new MessageWindow();
        }

        private static string GetApplicationName()
        {
            return Path.GetFileName(Environment.GetCommandLineArgs()[0]);
        }

        private void PerformClose()
        {
            mutex.Close();
            if (window != null)
            {
                try { window.DestroyHandle(); } catch (InvalidCastException) { } // Mono's X11 layer takes every window for a Control
            }
        }

        /// <summary>
        /// Returns a value indicating whether another instance already created the mutex.
        /// </summary>
        private bool IsSecondInstance()
        {
            return (!exists);
        }

        /// <summary>
        /// Notificates the other instance via an message window..
        /// </summary>
        /// <param name="e">Signal detail.</param>
        private bool SignalFirstInstance(object e)
        {
            IntPtr wnd = NativeMethods.FindWindow(null, mutexIndentifier);

            if (wnd != IntPtr.Zero)
            {
                GCHandle handle = default(GCHandle);
                try
                {
                    byte[] message;
                    NativeMethods.CopyDataStruct data;

                    if (e == null)
                    {
                        data = new NativeMethods.CopyDataStruct();
                    }
                    else
                    {
                        message = ObjectSerialize(e);
                        handle = GCHandle.Alloc(message, GCHandleType.Pinned);
                        data.DwData = IntPtr.Zero;
                        data.CbData = message.Length;
                        data.LpData = handle.AddrOfPinnedObject();
                    }

                    GCHandle dataWindowsHandle = GCHandle.Alloc(data, GCHandleType.Pinned);

                    try
                    {
                        NativeMethods.SendMessage(wnd, NativeMethods.WM_COPYDATA, IntPtr.Zero, dataWindowsHandle.AddrOfPinnedObject());
                    }
                    finally
                    {
                        dataWindowsHandle.Free();
                    }

                    return (true);
                }
                finally
                {
                    if (handle.IsAllocated)
                    {
                        handle.Free();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Invokes the function NewInstanceMessage.
        /// </summary>
        /// <param name="e">Eventargs serialized object.</param>
        private void OnNewInstanceMessage(object e)
        {
            if (NewInstanceMessage != null)
            {
                NewInstanceMessage(this, e);
            }
        }

        /// <summary>
        /// Deserializes received memory stream into object
        /// </summary>
        /// <param name="e">Source.</param>
        /// <returns>Copy of object inside the memory stream</returns>
        static object ObjectDeserialize(object e)
        {
            using (MemoryStream stream = new MemoryStream((byte[])e))
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new dotNETUtils.KnownTypesBinder();
                return bf.Deserialize(stream);
            }
        }

        /// <summary>
        /// Serializes object into memory stream
        /// </summary>
        /// <param name="e">Source.</param>
        /// <returns>Memory stream</returns>
        static byte[] ObjectSerialize(object e)
        {
            MemoryStream stream = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            try
            {
                bf.Serialize(stream, e);
                return stream.ToArray();
            }
            finally
            {
                if (stream != null)
                    stream.Dispose();
            }
        }

        #endregion Private methods

        #region Private message related class

        // Object is created by the main application on startup
        private class MessageWindow : NativeWindow
        {
            public MessageWindow()
            {
                // Create message receiver for the main instance
                CreateParams parms = new CreateParams();
                parms.Caption = singleInstanceApplication.mutexIndentifier;

                CreateHandle(parms);
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == NativeMethods.WM_COPYDATA)
                {
                    NativeMethods.CopyDataStruct data;
                    object arg = null;
                    byte[] message;
                    
                    #region Writes data from memory to array
                    data = (NativeMethods.CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(NativeMethods.CopyDataStruct));

                    arg = null;
                    if (data.CbData > 0)
                    {
                        if (data.LpData != IntPtr.Zero)
                        {
                            message = new byte[data.CbData];
                            Marshal.Copy(data.LpData, message, 0, message.Length);
                            arg = ObjectDeserialize(message);
                        }
                    }
                    #endregion Writes data from memory to array

                    singleInstanceApplication.OnNewInstanceMessage(arg);
                }
                else
                {
                    base.WndProc(ref m);
                }
            }
        }

        #endregion Private message related class

        #region Private native methods related class

        private class NativeMethods
        {
            public const int WM_COPYDATA = 0x004A;

            [DllImport("user32.dll")]
            public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);


            [DllImport("user32.dll")]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam);

            [StructLayout(LayoutKind.Sequential)]
            public struct CopyDataStruct
            {
                public IntPtr DwData;
                public int CbData;
                public IntPtr LpData;
            }
        }

        #endregion Private native methods related class
    }
}
