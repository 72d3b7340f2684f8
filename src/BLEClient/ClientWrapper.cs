/*
 * Exposes a native Bluetooth LE client library to Unity C# code through static P/Invoke bindings,
 * loading it from the module named by Constants.DLLPath. Most public methods forward directly to
 * one cdecl entry point and return its integer result. For each string argument they also pass its
 * UTF-16 character count, because strings are marshaled as LPWStr. Events from the native side
 * arrive through the delegates registered with the Set...Handler methods. Read adds a
 * size-query-then-fetch sequence, and WriteChunk sets the shared exclusive_write flag so that
 * Write refuses to send while a chunked transfer is running.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

namespace BLEClient
{
    public class ClientWrapper
    {
        private const string TAG = "BLEClient.ClientWrapper";

        /// <summary>
        /// Set only for the duration of the native _writeChunk call, and Write returns -1 while it
        /// is true. The P/Invoke call does not return until native code returns, so only writes
        /// made from another thread or from inside the progress callback can see the flag set.
        /// </summary>
        private static bool exclusive_write;

        private static class Constants
        {
            /// <summary>
            /// Library name handed to every DllImport below. The runtime resolves it to the
            /// platform's native plugin file, so each build needs a library that exports every
            /// entry point declared here.
            /// </summary>
            public const string DLLPath = "plugin";
        }

        #region Delegates
        public delegate void ScanStateChangedHandler(int state);

        /// <summary>
        /// Reports one discovered device. Both strings are marshaled as UTF-16, and the lengths are
        /// character counts supplied by the native side.
        /// </summary>
        public delegate void ScanResultHandler([MarshalAs(UnmanagedType.LPWStr)] string addr, int addrLength, [MarshalAs(UnmanagedType.LPWStr)] string name, int nameLength, int rssi);

        public delegate void ConnectionStateChangedHandler(int state);

        public delegate void ServiceDiscoveredHandler(int type, [MarshalAs(UnmanagedType.LPWStr)] string uuid, int uuidLength);

        public delegate void CharacteristicValueChangedHandler([MarshalAs(UnmanagedType.LPWStr)] string uuid, int uuidLength, [MarshalAs(UnmanagedType.LPWStr)] string value, int valueLength);

        /// <summary>
        /// SizeParamIndex 3 names the valueLength parameter, so the marshaled array
        /// length follows the value length.
        /// </summary>
        public delegate void NotificationHandler([MarshalAs(UnmanagedType.LPWStr)] string uuid, int uuidLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] value, int valueLength);

        public delegate void DownloadProgressHandler(int state, int total, int current);
        #endregion

        #region Native Bindings
        /// <summary>
        /// Each binding in this group registers a managed delegate as a native callback. The
        /// wrappers keep no reference to the delegate, so the caller must keep it reachable for as
        /// long as native code may invoke it, or the garbage collector can reclaim it.
        /// </summary>
        [DllImport(Constants.DLLPath, EntryPoint = "_setScanStateChangedHandler", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _setScanStateChangedHandler(ScanStateChangedHandler cbHandler);

        [DllImport(Constants.DLLPath, EntryPoint = "_setScanResultHandler", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _setScanResultHandler(ScanResultHandler cbHandler);

        [DllImport(Constants.DLLPath, EntryPoint = "_setConnectionStateChangedHandler", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _setConnectionStateChangedHandler(ConnectionStateChangedHandler cbHandler);

        [DllImport(Constants.DLLPath, EntryPoint = "_setServiceDiscoveredHandler", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _setServiceDiscoveredHandler(ServiceDiscoveredHandler cbHandler);

        [DllImport(Constants.DLLPath, EntryPoint = "_setCharacteristicValueChangedHandler", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _setCharacteristicValueChangedHandler(CharacteristicValueChangedHandler cbHandler);

        [DllImport(Constants.DLLPath, EntryPoint = "_setNotificationHandler", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _setNotificationHandler(NotificationHandler cbHandler);

        [DllImport(Constants.DLLPath, EntryPoint = "_open", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _open();

        [DllImport(Constants.DLLPath, EntryPoint = "_close", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _close();

        [DllImport(Constants.DLLPath, EntryPoint = "_startScan", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _startScan(bool enableFilter);

        [DllImport(Constants.DLLPath, EntryPoint = "_stopScan", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _stopScan();

        [DllImport(Constants.DLLPath, EntryPoint = "_isConnected", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool _isConnected();

        [DllImport(Constants.DLLPath, EntryPoint = "_connect", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _connect([MarshalAs(UnmanagedType.LPWStr)] string addr, int addrLength);

        [DllImport(Constants.DLLPath, EntryPoint = "_disconnect", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _disconnect();

        [DllImport(Constants.DLLPath, EntryPoint = "_discoverServices", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _discoverServices();

        [DllImport(Constants.DLLPath, EntryPoint = "_enableNotification", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _enableNotification([MarshalAs(UnmanagedType.LPWStr)] string uuid, int uuidLength);

        [DllImport(Constants.DLLPath, EntryPoint = "_disableNotification", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _disableNotification([MarshalAs(UnmanagedType.LPWStr)] string uuid, int uuidLength);

        [DllImport(Constants.DLLPath, EntryPoint = "_enableNotification", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _enableNotification();

        [DllImport(Constants.DLLPath, EntryPoint = "_disableNotification", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _disableNotification();

        /// <summary>
        /// The ref buffer and ref length let native code both report a size and fill a buffer; Read
        /// relies on this with two calls.
        /// </summary>
        [DllImport(Constants.DLLPath, EntryPoint = "_read", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _read([MarshalAs(UnmanagedType.LPWStr)] string uuid, int uuidLength, [MarshalAs(UnmanagedType.LPArray)] ref byte[] value, ref int valueLength);

        [DllImport(Constants.DLLPath, EntryPoint = "_release", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _release([MarshalAs(UnmanagedType.LPArray)] byte[] buffer);

        [DllImport(Constants.DLLPath, EntryPoint = "_write", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _write([MarshalAs(UnmanagedType.LPWStr)] string uuid, int uuidLength, [MarshalAs(UnmanagedType.LPArray)] byte[] value, int valueLength);

        [DllImport(Constants.DLLPath, EntryPoint = "_writeChunk", CallingConvention = CallingConvention.Cdecl)]
        private static extern int _writeChunk([MarshalAs(UnmanagedType.LPWStr)] string uuid, int uuidLength, [MarshalAs(UnmanagedType.LPArray)] byte[] value, int valueLength, [MarshalAs(UnmanagedType.LPWStr)] string filename, int filenameLength, DownloadProgressHandler cbHandler);
        #endregion

        /// <summary>
        /// Parses two hex digits per byte at each even index, so "0AFF" gives {0x0A, 0xFF}, and an
        /// empty string gives an empty array. An odd-length string makes the last Substring run
        /// past the end and throw ArgumentOutOfRangeException. A non-hex pair throws
        /// FormatException.
        /// </summary>
        public static byte[] HexStringToByteArray(string s)
        {
            return Enumerable.Range(0, s.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(s.Substring(x, 2), 16))
                             .ToArray();
        }

        public void SetScanStateChangedHandler(ScanStateChangedHandler cbHandler)
        {
            _setScanStateChangedHandler(cbHandler);
        }

        public static void SetScanResultHandler(ScanResultHandler cbHandler)
        {
            _setScanResultHandler(cbHandler);
        }

        public static void SetConnectionStateChangedHandler(ConnectionStateChangedHandler cbHandler)
        {
            _setConnectionStateChangedHandler(cbHandler);
        }

        public static void SetServiceDiscoveredHandler(ServiceDiscoveredHandler cbHandler)
        {
            _setServiceDiscoveredHandler(cbHandler);
        }

        public static void SetCharacteristicValueChangedHandler(CharacteristicValueChangedHandler cbHandler)
        {
            _setCharacteristicValueChangedHandler(cbHandler);
        }

        public static void SetNotificationHandler(NotificationHandler cbHandler)
        {
            _setNotificationHandler(cbHandler);
        }

        public static int Open()
        {
            return _open();
        }

        public static int Close()
        {
            return _close();
        }

        public static int StartScan(bool enableFilter)
        {
            return _startScan(enableFilter);
        }

        public static int StopScan()
        {
            return _stopScan();
        }

        /// <summary>
        /// A null address throws NullReferenceException on addr.Length before any native code runs.
        /// </summary>
        public static int Connect(string addr)
        {
            return _connect(addr, addr.Length);
        }

        public static int Disconnect()
        {
            return _disconnect();
        }

        public static int DiscoverServices()
        {
            return _discoverServices();
        }

        public static int EnableNotification(string uuid)
        {
            return _enableNotification(uuid, uuid.Length);
        }

        public static int DisableNotification(string uuid)
        {
            return _disableNotification(uuid, uuid.Length);
        }

        /// <summary>
        /// The first _read passes a null buffer and zero length, and a positive result is taken as
        /// the number of bytes available. The buffer is then allocated one byte larger, the second
        /// call fills it, and the extra trailing byte is forced to 0. For example, a first result
        /// of 5 allocates 6 bytes, passes length 5 to the second call and zeroes value[5]. The code
        /// returned is that of the last _read made.
        /// </summary>
        public static int Read(string uuid, out byte[] value)
        {
            int code = 0;
            int length = 0;
            value = null;

            // A null uuid returns -1 with value still null, and no native call is made.
            if (uuid == null)
            {
                return -1;
            }

            code = _read(uuid, uuid.Length, ref value, ref length);
            // A zero or negative first result is returned unchanged, with no second call.
            if (code > 0)
            {
                length = code;
                value = new byte[length + 1];
                code = _read(uuid, uuid.Length, ref value, ref length);
                value[value.Length - 1] = 0;
            }

            Debug.Log(string.Format("ClientWrapper.Read: ({0}) bytes, {1}", code, value));
            return code;
        }

        /// <summary>
        /// Returns -1 without calling native code when uuid is null or a chunked write holds
        /// exclusive_write; otherwise returns the native result. A null value throws on
        /// value.Length.
        /// </summary>
        public static int Write(string uuid, byte[] value)
        {
            if (uuid == null)
            {
                return -1;
            }
            if (exclusive_write)
            {
                return -1;
            }
            return _write(uuid, uuid.Length, value, value.Length);
        }

        /// <summary>
        /// Sends one chunk together with a file name and a progress callback, and discards the
        /// native result. A null uuid returns without sending anything.
        /// </summary>
        public static void WriteChunk(string uuid, byte[] chunk, string filename, DownloadProgressHandler cbHandler)
        {
            if (uuid == null)
            {
                return;
            }
            // Raised before the native call and cleared after it returns, so any Write issued in
            // between is refused.
            exclusive_write = true;
            _writeChunk(uuid, uuid.Length, chunk, chunk.Length, filename, filename.Length, cbHandler);
            exclusive_write = false;
        }
    }
}
