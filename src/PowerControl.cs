using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using RemoteBatteryWatcherWM.Properties;



namespace RemoteBatteryWatcherWM
{
    /// <summary>
    /// 指定デバイスを復帰状態に保ったり Sleep状態にしたりする
    /// </summary>
    class PowerControl
    {
        /// <summary>
        /// Kept in the executable's directory. It holds the last scheduled-launch handle as UTF-16
        /// decimal text.
        /// </summary>
        private const string HANDLE_FILE_NAME = "handle.xml";
        private int previousPowerState;


        #region win32
        /// <summary>
        /// 指定デバイスの電源をイベントの指定する状態に更新する
        /// WINBASE.H
        /// </summary>
        /// <param name="name">デバイス名</param>
        /// <param name="state">新しいデバイスの電源状態</param>
        /// <param name="flags">作動状態(POWER_NAME:文字列、デバイス名)</param>
        /// <returns></returns>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int DevicePowerNotify(string name,
                                         CEDEVICE_POWER_STATE state,
                                         int flags);


        /// <summary>
        /// DevicePowerNotifyで使う値
        /// </summary>
        public enum CEDEVICE_POWER_STATE
        {
            PwrDeviceUnspecified = -1,
            D0 = 0,       // fully on
            D1,
            D2,
            D3,
            D4,            // fully off
            PwrDeviceMaximum
        };

        /// <summary>
        /// 電源状態支持()
        /// </summary>
        enum PowerState
        {
            POWER_STATE_ON = 0x00010000,        // on state
            POWER_STATE_OFF = 0x00020000,            // no power, full off
            POWER_STATE_CRITICAL = 0x00040000,          // critical off
            POWER_STATE_BOOT = 0x00080000,              // boot state
            POWER_STATE_IDLE = 0x00100000,              // idle state (screen off, user idle)
            POWER_STATE_SUSPEND = 0x00200000,           // suspended off
            POWER_STATE_UNATTENDED = 0x00400000,        // unattended mode
            POWER_STATE_RESET = 0x00800000,             // representative reset mode
            POWER_STATE_USERIDLE = 0x01000000,          // user idle mode
            POWER_STATE_BACKLIGHTON = 0x02000000,       // backlight on
            POWER_STATE_BACKLIGHTOFF = 0x04000000,      // backlight off
            POWER_STATE_PASSWORD = 0x10000000           // pass
        }

        /// <summary>
        /// 電源要求支持()
        /// </summary>
        enum PowerRequirement
        {
            POWER_NAME = 0x00000001,
            POWER_FORCE = 0x00001000,
            POWER_DUMPDW = 0x00002000,
        }

        /// <summary>
        /// 電源メッセージ支持()
        /// </summary>
        enum PPN_Message
        {
            PPN_REEVALUATESTATE = 1,
            PPN_POWERCHANGE,
            
            PPN_SUSPENDKEYPRESSED = 0x00000004,
            PPN_SUSPENDKEYRELEASED = 0x00000005,
            PPN_APPBUTTONPRESSED = 0x00000006,
            PPN_POWERBUTTONPRESSED = 0x00000004,
            PPN_UNATTENDEDMODE = 0x00000003,
            PPN_OEMBASE = 0x00010000
        }

        /// <summary>
        /// 現在のシステムパワー状態が取得される
        /// </summary>
        /// <remarks>
        /// rief Gets the current system power state
        /// </remarks>
        /// <param name="pBuffer">
        /// [in] Poinnter to a user supplied buffer that for the system power state 
        /// This paramater must be retrieved. 
        /// </param>
        /// <param name="Length">
        /// [in] Size of the buffer pointed to by pBuffer. You should
        /// supply a buffer of size MAX_PATH characters to ensure
        /// that the buffer is large enough.
        /// </param>
        /// <param name="pFlags">
        /// [in] Pointer to a DWORD that receives additional information
        /// about the specified state. This is one of the following values:
        /// POWER_FORCE. Specifies that the given power transition occureed
        /// even if an application or device refuses to transition to the
        /// specified state.
        /// POWER_NAME. The specificed system power state is a named state, rather
        /// than an official one as described above. If the caller of this function
        /// supplies POWER_NAME, it proceeds by supplying a named state to the call.
        /// If this caller does not supply POWER_NAME, the state, must be one of the
        /// official states.
        ///if POWER_NAME is specified and pBuffer is null buffer length is populated 
        ///with the required size in characters
       ///This paramater is optional and can be NULL.
        /// </param>
        /// <returns></returns>
        [DllImportAttribute("coredll.dll", EntryPoint = "GetSystemPowerState", SetLastError = true)]
        private static extern int GetSystemPowerState(StringBuilder pBuffer, int Length, int pFlags);

        /// <summary>
        /// システム パワーの状態を変更する
        /// </summary>
        /// <param name="psState">変更する状態を指定する文字列 NULL の場合は、システムは標準状態に設定される</param>
        /// <param name="StateFlags">使用される状態。以下の値をビットごとに組み合わせた値</param>
        /// <param name="Options">Options. 今のところ、POWER_FORCE しかない</param>
        /// <returns>成功：0以外　失敗：0</returns>
        [DllImport("coredll.dll", SetLastError = true)]
        static extern int SetSystemPowerState(string psState,
                                                   int StateFlags,
                                                   int Options);

        /// <summary>
        /// 通知メッセージをSendMessage
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        static extern bool PowerPolicyNotify(int dwMessage, int dwData);



        [DllImport("coredll.dll")]
        private static extern IntPtr CeSetUserNotificationEx(
            IntPtr notification,
            ref CE_NOTIFICATION_TRIGGER notificationTrigger,
            IntPtr un);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool CeClearUserNotification(int hNotification);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool FileTimeToLocalFileTime(ref long lpFileTime, out long lpLocalFileTime);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool FileTimeToSystemTime(ref long lpFileTime, out SYSTEMTIME lpSystemTime);

        #endregion


        /// <summary>
        /// 参照しているライブラリ群のsleep状態を変更する。
        /// </summary>
        /// <remarks>
        /// libpm.dll (Wrapper for Power Manager)
        /// CoreDLL.dll
        /// </remarks>
        /// <param name="mode">sleep状態にするときture。</param>
        internal void changeSleeping(bool mode)
        {
            log.Debug(string.Format("changeSleeping Start: mode={0}", mode));

            // dwData is 1 while the device is kept awake (mode false) and 0 when it goes to sleep.
            int dwMessage = (int)PPN_Message.PPN_UNATTENDEDMODE;
            int dwData = (mode == true) ? 0 : 1;

            PowerPolicyNotify(dwMessage, dwData);
            if (mode)                //sleep状態にする場合
            {
                // In this branch the backlight-off state is set first, then the adapter is put
                // into D4.
                SetSystemPowerState(null, (int)PowerControl.PowerState.POWER_STATE_BACKLIGHTOFF, (int)PowerRequirement.POWER_FORCE);
                DevicePowerNotify("WLP1:", CEDEVICE_POWER_STATE.D4, (int)PowerRequirement.POWER_NAME); //Sleepに入る
            }
            else
            {
                // With POWER_NAME, "WLP1:" is passed as a device name.
                DevicePowerNotify("WLP1:", CEDEVICE_POWER_STATE.D0, (int)PowerRequirement.POWER_NAME);
                SetSystemPowerState(null, (int)PowerControl.PowerState.POWER_STATE_ON, (int)PowerRequirement.POWER_FORCE);
            }




        }

        /// <summary>
        /// 次の起動時刻を指定して自動起動予約
        /// </summary>
        public static void setFrequentryLaunch(int interval)
        {
            Common common = new Common();
            //Exeファイルのパスはアセンブリのパスから得られます。
            String notificationApplication = common.GetAssemblyPath();
            //起動時に付与する引数は"autoLaunch"とします。
            String notificationArguments = Defines.ARG_AUTO_LAUNCH;
            //interval(ミリ秒)後に自動起動設定をします
            DateTime next = DateTime.Now.AddMilliseconds(interval);
            // interval is in milliseconds; for example, 600000 schedules the launch 10 minutes
            // from now.
            log.Debug(string.Format("setFrequentryLaunch: now={0} , next={1}", DateTime.Now, next));

            // The trigger owns two native strings. They are released by Dispose at the end of the
            // using block.
            CE_NOTIFICATION_TRIGGER ceNT = new CE_NOTIFICATION_TRIGGER(notificationApplication, notificationArguments, next);

            using (ceNT) //IDisposableを実装しているので、usingで囲むことをオススメします
            {

                //事前に作っておいたCE_NOTIFICATION_TRIGGERのオブジェクトなどを使って
                IntPtr result = CeSetUserNotificationEx(IntPtr.Zero, ref ceNT, IntPtr.Zero);
                //指定時刻に起動通知するように設定します。
                if (result == IntPtr.Zero)
                {
                    log.Info("setFrequentryLaunch Failed");
                }
                else
                {
                    log.Info("setFrequentryLaunch Success");

                    // The handle is saved so that a later run can clear this pending launch.
                    saveHandle(result); //起動時にキャンセルできるように、ハンドルを保存。
                }

            }

        }

        /// <summary>
        /// 保存したハンドルを使って自動起動予約を取り消す。
        /// </summary>
        internal void cancelFrequentryLaunch()
        {
            log.Debug("cancelFrequentryLaunch start");
            IntPtr ptr = readHandle();
            // readHandle returns zero when the file is missing or unparsable, and then nothing is
            // cleared.
            if (ptr != IntPtr.Zero)
            {
                CeClearUserNotification((int)ptr);
            }

        }

        /// <summary>
        /// 自動起動予約のハンドルをファイルに保存する。
        /// </summary>
        /// <param name="ptr"></param>
        internal static void saveHandle(IntPtr ptr)
        {
            log.Debug("saveHandle start");
            Common common = new Common();

            //------ファイル書き込み
            try
            {
                FileStream writer = new FileStream(common.GetAssemblyDirectory() + "\\" + HANDLE_FILE_NAME, FileMode.Create);
                // The handle is written as decimal text in UTF-16; for example, 1234 becomes
                // "1234" in 8 bytes.
                Byte[] buffer = Encoding.Unicode.GetBytes(ptr.ToString());
                writer.Write(buffer, 0, buffer.Length);
                writer.Close();

            }
            catch (Exception exc) { log.Error(exc.Message); }
            //------ファイル書き込み ここまで

        }
        /// <summary>
        /// 保存した自動起動予約のハンドルをファイルから読み込む。
        /// </summary>
        /// <returns></returns>
        internal static IntPtr readHandle()
        {
            log.Debug("readHandle start");
            IntPtr hHandle = IntPtr.Zero;
            Common common = new Common();

            //------ファイル読み込み
            try
            {
                FileStream reader = new FileStream(common.GetAssemblyDirectory() + "\\" + HANDLE_FILE_NAME, FileMode.Open);
                // 260 bytes holds up to 130 UTF-16 characters, which is more than any Int32 text
                // needs.
                Byte[] buffer = new Byte[260];
                int length = reader.Read(buffer, 0, buffer.Length);
                reader.Close();
                // Text that is not a valid Int32 throws. The exception is logged and the method
                // returns zero.
                hHandle = (IntPtr)Int32.Parse(Encoding.Unicode.GetString(buffer, 0, length));
            }
            catch (Exception exc) { log.Error(exc.Message); }
            //------ファイル読み込み ここまで


            return hHandle;

        }


        // http://msdn.microsoft.com/en-us/library/aa928113.a
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            [MarshalAs(UnmanagedType.U2)]
            public short Year;
            [MarshalAs(UnmanagedType.U2)]
            public short Month;
            [MarshalAs(UnmanagedType.U2)]
            public short DayOfWeek;
            [MarshalAs(UnmanagedType.U2)]
            public short Day;
            [MarshalAs(UnmanagedType.U2)]
            public short Hour;
            [MarshalAs(UnmanagedType.U2)]
            public short Minute;
            [MarshalAs(UnmanagedType.U2)]
            public short Second;
            [MarshalAs(UnmanagedType.U2)]
            public short Milliseconds;

            public SYSTEMTIME(DateTime dt)
            {
                // This constructor converts to UTC. The trigger is built through
                // DateTimeToSystemTime instead.
                dt = dt.ToUniversalTime();
                Year = (short)dt.Year;
                Month = (short)dt.Month;
                DayOfWeek = (short)dt.DayOfWeek;
                Day = (short)dt.Day;
                Hour = (short)dt.Hour;
                Minute = (short)dt.Minute;
                Second = (short)dt.Second;
                Milliseconds = (short)dt.Millisecond;
            }
        }

        // http://msdn.microsoft.com/en-us/library/aa928457.aspx
        private enum CNT_TYPE : uint
        {
            CNT_EVENT = 0x00000001,
            CNT_TIME = 0x00000002,
            CNT_PERIOD = 0x00000003,
            CNT_CLASSICTIME = 0x00000004,
        }

        // http://msdn.microsoft.com/en-us/library/aa928601.aspx
        private enum NOTIFICATION_EVENT : uint
        {
            NONE = 0x00000000,
            TIME_CHANGE = 0x00000001,
            SYNC_END = 0x00000002,
            ON_AC_POWER = 0x00000003,
            OFF_AC_POWER = 0x00000004,
            NET_CONNECT = 0x00000005,
            NET_DISCONNECT = 0x00000006,
            DEVICE_CHANGE = 0x00000007,
            IR_DISCOVERED = 0x00000008,
            RS232_DETECTED = 0x00000009,
            RESTORE_END = 0x0000000a,
            WAKEUP = 0x0000000b,
            TZ_CHANGE = 0x0000000c,
        }
        private struct CE_NOTIFICATION_TRIGGER : IDisposable
        {
            public UInt32 dwSize;
            public CNT_TYPE dwType;
            public NOTIFICATION_EVENT dwEvent;
            public StringPtr lpszApplication;
            public StringPtr lpszArguments;
            public SYSTEMTIME startTime;
            public SYSTEMTIME endTime;

            public CE_NOTIFICATION_TRIGGER(string application, string arguments, DateTime start)
            {
                // The native side receives the marshalled size of this struct in dwSize.
                dwSize = (UInt32)Marshal.SizeOf(typeof(CE_NOTIFICATION_TRIGGER));
                // CNT_TIME launches once at startTime; endTime is left zeroed.
                dwType = CNT_TYPE.CNT_TIME;
                dwEvent = NOTIFICATION_EVENT.NONE;
                lpszApplication = new StringPtr(application);
                lpszArguments = new StringPtr(arguments);
                startTime = DateTimeToSystemTime(start);
                endTime = new SYSTEMTIME();
            }

            public void Dispose()
            {
                lpszApplication.Dispose();
                lpszArguments.Dispose();
            }
        }

        private static SYSTEMTIME DateTimeToSystemTime(DateTime dateTime)
        {
            SYSTEMTIME t;
            // ToFileTime yields a UTC file time. It is shifted to local time, so startTime holds
            // local wall-clock time.
            Int64 fileTime = dateTime.ToFileTime();
            FileTimeToLocalFileTime(ref fileTime, out fileTime);
            FileTimeToSystemTime(ref fileTime, out t);

            return t;
        }


        public struct StringPtr : IDisposable
        {
            public IntPtr szString;

            public StringPtr(string s)
            {
                // An empty string gives IntPtr.Zero, and a null string throws at s.Equals.
                szString = Memory.StringToHLocalUni(s);
            }

            public override string ToString()
            {
                return Marshal.PtrToStringUni(szString);
            }

            public void Dispose()
            {
                // FreeHLocal returns immediately for a zero pointer, so an empty-string StringPtr
                // disposes without a native call.
                Memory.FreeHLocal(szString);
            }
        }

        /// <summary>
        /// Native.Memory
        /// http://ntcompact.svn.sourceforge.net/viewvc/ntcompact/trunk/Native.cs?revision=59&view=markup
        /// </summary>
        public sealed class Memory
        {
            // winbase.h
            private const int LMEM_FIXED = 0x0000;
            private const int LMEM_MOVEABLE = 0x0002;
            private const int LMEM_ZEROINIT = 0x0040;
            /// <summary>
            /// LPTR is 0x0040: a fixed, zero-filled block.
            /// </summary>
            private const int LPTR = (LMEM_FIXED | LMEM_ZEROINIT);

            [DllImport("coredll.dll", SetLastError = true)]
            private static extern IntPtr LocalAlloc(int uFlags, int uBytes);
            [DllImport("coredll.dll", SetLastError = true)]
            private static extern IntPtr LocalFree(IntPtr hMem);
            [DllImport("coredll.dll", SetLastError = true)]
            private static extern IntPtr LocalReAlloc(IntPtr hMem, int uBytes, int fuFlags);

            private static IntPtr AllocHLocal(int cb)
            {
                return LocalAlloc(LPTR, cb);
            }

            // WinBase.h
            public static void FreeHLocal(IntPtr hlocal)
            {
                // A zero pointer is ignored, so freeing twice with Zero is harmless.
                if (hlocal.Equals(IntPtr.Zero)) return;

                // Returns null on success (platformspecific)
                if (!IntPtr.Zero.Equals(LocalFree(hlocal)))
                {
                    log.Error("Memory Error: " + Marshal.GetLastWin32Error());
                }

                hlocal = IntPtr.Zero;
            }

            // WinBase.h
            public static IntPtr ReAllocHLocal(IntPtr pv, int cb)
            {
                // The block may move, so use the returned pointer. On failure zero is returned and
                // pv is left as it was.
                IntPtr retVal = LocalReAlloc(pv, cb, LMEM_MOVEABLE);

                if (retVal.Equals(IntPtr.Zero))
                {
                    log.Error("Memory: OutOfMemoryException");
                }

                return retVal;
            }


            ///////////////////////////////////////////////////////////////////////////////

            // Usefull Functions
            public static IntPtr StringToHLocalUni(string s)
            {
                if (!s.Equals(string.Empty))
                {
                    int len = s.Length;
                    // This includes room for a terminator. For example, "abc" gets 2 × (1 + 3) = 8
                    // bytes.
                    int AllocatedBytes = 2 * (1 + len);
                    IntPtr pNativeData = AllocHLocal(AllocatedBytes);

                    if (pNativeData.Equals(IntPtr.Zero))
                    {
                        log.Error("Memory: OutOfMemoryException");
                    }
                    else
                    {
                        // Only the characters are copied. The final two bytes stay zero from LPTR
                        // and end the string.
                        System.Runtime.InteropServices.Marshal.Copy(s.ToCharArray(), 0, pNativeData, s.Length);
                        return pNativeData;
                    }
                }

                return IntPtr.Zero;
            }
        }
    }
}
