/*
 * Exposes the VISA instrument I/O library to managed code as named status codes, attribute ids and
 * P/Invoke declarations for visa32.dll. Under the VISA standard a caller opens the default
 * resource manager, opens an instrument session through it, sets attributes, reads and writes,
 * then closes both sessions. Each native call returns a status int that callers compare with these
 * constants.
 */
using System;
using System.Runtime.InteropServices;

namespace Elvadex.Hardware.Visa
{
	public class Visa32
	{
		public const int VI_SUCCESS = 0;
		/// <summary>
		/// Error statuses have the high bit set; unchecked reinterprets the hex pattern as the
		/// negative int the native calls return, since the constant would not compile otherwise.
		/// </summary>
		public const int VI_ERROR_RSRC_NFOUND = unchecked((int)0xbfff0011);
		
		// for serial lines
		public const int VI_ATTR_TERMCHAR = 0x3FFF0018;
		/// <summary>
		/// Read returns this when input stopped at the termination character, which the library
		/// does while VI_ATTR_TERMCHAR_EN is enabled.
		/// </summary>
		public const int VI_SUCCESS_TERM_CHAR = 0x3FFF0005;         // EOS was received
		public const int VI_ATTR_TERMCHAR_EN = 0x3FFF0038;
		/// <summary>
		/// Timeout in milliseconds; when it runs out, Read returns VI_ERROR_TMO.
		/// </summary>
		public const int VI_ATTR_TMO_VALUE = 0x3FFF001A;

		public const int VI_ATTR_GPIB_REN_STATE =0x3FFF0181;

		public const int VI_STATE_ASSERTED = 1;
		public const int VI_STATE_UNASSERTED = 0;
		public const int VI_STATE_UNKNOWN =  (- 1);

		public const int VI_EVENT_SERVICE_REQ = 0x3FFF200B;
		/// <summary>
		/// Events enabled with this mechanism are queued and fetched with WaitOnEvent until
		/// DisableEvent stops them.
		/// </summary>
		public const int VI_QUEUE = 1;
		public const int VI_ALL_ENABLED_EVENTS = 0x3FFF7FFF;
		public const int VI_ALL_MECH = 0xFFFF;

		// Serial line definitions
		public const int VI_ATTR_ASRL_BAUD = 0x3FFF0021;
		public const int VI_ATTR_ASRL_DATA_BITS = 0x3FFF0022;
		public const int VI_ATTR_ASRL_PARITY = 0x3FFF0023;
		public const int VI_ATTR_ASRL_STOP_BITS = 0x3FFF0024;
		public const int VI_ATTR_ASRL_FLOW_CNTRL = 0x3FFF0025;
		public const int VI_ATTR_ASRL_END_IN = 0x3FFF00B3;
		public const int VI_ATTR_ASRL_END_OUT = 0x3FFF00B4;

		public const int VI_ASRL_PAR_NONE = 0;
		public const int VI_ASRL_PAR_ODD = 1;
		public const int VI_ASRL_PAR_EVEN = 2;
		public const int VI_ASRL_PAR_MARK = 3;
		public const int VI_ASRL_PAR_SPACE = 4;

		/// <summary>
		/// Stop bits are given in tenths, so 10 means one, 15 one and a half and 20 two.
		/// </summary>
		public const int VI_ASRL_STOP_ONE = 10;
		public const int VI_ASRL_STOP_ONE5 = 15;
		public const int VI_ASRL_STOP_TWO = 20;

		public const int VI_ASRL_FLOW_NONE = 0;
		public const int VI_ASRL_FLOW_XON_XOFF = 1;
		public const int VI_ASRL_FLOW_RTS_CTS = 2;
		public const int VI_ASRL_FLOW_DTR_DSR = 4;

		public const int VI_ASRL_END_NONE = 0;
		public const int VI_ASRL_END_LAST_BIT = 1;
		public const int VI_ASRL_END_TERMCHAR = 2;
		public const int VI_ASRL_END_BREAK = 3;

		public const int VI_EXCLUSIVE_LOCK = 1;
		public const int VI_SHARED_LOCK = 2;

		/// <summary>
		/// Lock returns these positive success codes when the session already holds a lock of that
		/// type.
		/// </summary>
		public const int VI_SUCCESS_NESTED_EXCLUSIVE = 0x3FFF009A;
		public const int VI_SUCCESS_NESTED_SHARED = 0x3FFF0099;
		public const int VI_ERROR_RSRC_LOCKED = unchecked(( int)0xbfff000f);
		public const int VI_ERROR_INV_LOCK_TYPE = unchecked(( int)0xbfff0020);
		public const int VI_ERROR_INV_ACCESS_KEY = unchecked(( int)0xbfff0021);

        public const int VI_ERROR_TMO = unchecked(( int)0xBFFF0015);


        /// <summary>
        /// Every member is a constant or static, so an instance carries no state.
        /// </summary>
        public Visa32()
        {}

		/// <summary>
		/// Byte array parameters are buffers the caller allocates and the native side fills; no
		/// length is passed, so they must be large enough.
		/// </summary>
		internal static class ViNativeMethods
		{
		
			/// <summary>
			/// Returns the first matching descriptor in desc, the match count in retCnt and, in vi,
			/// a find handle that FindNext takes for the remaining matches.
			/// </summary>
			[DllImport("visa32.dll", EntryPoint = "viFindRsrc")]
			public static extern int FindRsrc( UInt32 sesn, string expr,
												out UInt32 vi, out int retCnt, [MarshalAs(UnmanagedType.LPArray)]byte[] desc);

			[DllImport("visa32.dll", EntryPoint = "viFindNext")]
			public static extern int FindNext( UInt32 vi, [MarshalAs(UnmanagedType.LPArray)]byte[] desc);

			[DllImport("visa32.dll", EntryPoint = "viOpenDefaultRM")]
			public static extern int OpenDefaultRM(out UInt32 vi);

			/// <summary>
			/// sesn is the handle from OpenDefaultRM; the returned vi is the session that the other
			/// calls use and Close releases.
			/// </summary>
			[DllImport("visa32.dll", EntryPoint = "viOpen")]
			public static extern int Open( UInt32 sesn, string desc, UInt32 mode, UInt32 timeout, out UInt32 vi);

			[DllImport("visa32.dll", EntryPoint = "viClose")]
			public static extern int Close(UInt32 vi);

			/// <summary>
			/// cnt is the number of bytes to send and retCnt the number actually written.
			/// </summary>
			[DllImport("visa32.dll", EntryPoint = "viWrite")]
			public static extern int Write(UInt32 vi, string buf, UInt32 cnt, out UInt32 retCnt );

			[DllImport("visa32.dll", EntryPoint = "viRead")]
			public static extern int Read( UInt32 vi,  [MarshalAs(UnmanagedType.LPArray)] byte[] buf, UInt32 cnt, out UInt32 retCnt );

			[DllImport("visa32.dll", EntryPoint = "viStatusDesc")]
			public static extern int StatusDesc(UInt32 vi, int status,  [MarshalAs(UnmanagedType.LPArray)]byte[] desc);

			[DllImport("visa32.dll", EntryPoint = "viReadSTB")]
			public static extern int ReadStb(UInt32 vi, out UInt32 status );

			[DllImport("visa32.dll", EntryPoint = "viSetAttribute")]
			public static extern int SetAttribute(UInt32 vi, int attrName, int attrValue );
			
			[DllImport("visa32.dll", EntryPoint = "viGetAttribute")]
			public static extern int GetAttribute(UInt32 vi, int attrName, out int attrValue);

			[DllImport("visa32.dll", EntryPoint = "viParseRsrcEx")]
			public static extern int ParseRsrcEx(UInt32 vi, string desc, out short intfType, out short intfNum, [MarshalAs(UnmanagedType.LPArray)]byte[] rsrcClass, [MarshalAs(UnmanagedType.LPArray)]byte[] expndUnaliasedName, [MarshalAs(UnmanagedType.LPArray)]byte[] aliasIfExists);

			[DllImport("visa32.dll", EntryPoint = "viEnableEvent")]
			public static extern int EnableEvent(UInt32 vi, int eventType, UInt16 mechanism, UInt32 context);

			[DllImport("visa32.dll", EntryPoint = "viWaitOnEvent")]
			public static extern int WaitOnEvent(UInt32 vi, int eventType, UInt32 timeout, out UInt32 outEventType, out UInt32 outContext);

			[DllImport("visa32.dll", EntryPoint = "viDisableEvent")]
			public static extern int DisableEvent(UInt32 vi, int eventType, UInt16 mechanism);

			/// <summary>
			/// For a shared lock, requestedKey and the filled accessKey carry the key that other
			/// sessions need to share it.
			/// </summary>
			[DllImport("visa32.dll", EntryPoint = "viLock")]
			public static extern int Lock(UInt32 vi, int lockType, UInt32 timeout, string requestedKey, [MarshalAs(UnmanagedType.LPArray)] byte[] accessKey);
		
			[DllImport("visa32.dll", EntryPoint = "viUnlock")]
			public static extern int Unlock(UInt32 vi);
	}
	}

}
