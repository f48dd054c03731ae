/*
 * Offers three ways to shut Windows down: enabling the shutdown privilege on the process token and
 * calling ExitWindowsEx, starting rest.exe from the application folder, or calling Shutdown
 * through WMI. The first two read no results, so a failure shows only as the machine staying on;
 * the WMI path logs any exception.
 */
using AbLog;
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;

namespace JetDrive.Helper {
    class ShutdownTool {
        /// <summary>
        /// Matches TOKEN_PRIVILEGES with a single LUID and attribute pair; Pack = 1 keeps the
        /// 8-byte LUID right after Count with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid {
            public int Count;
            public long Luid;
            public int Attr;
        }
        /// <summary>
        /// Win32 values for token access rights, the privilege attribute and ExitWindowsEx flags;
        /// shutdown passes EWX_SHUTDOWN alone.
        /// </summary>
        internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
        internal const int TOKEN_QUERY = 0x00000008;
        internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        internal const int EWX_LOGOFF = 0x00000000;
        internal const int EWX_SHUTDOWN = 0x00000001;
        internal const int EWX_REBOOT = 0x00000002;
        internal const int EWX_FORCE = 0x00000004;
        internal const int EWX_POWEROFF = 0x00000008;
        internal const int EWX_FORCEIFHUNG = 0x00000010;


        [DllImport("kernel32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, ExactSpelling = true, SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, ExactSpelling = true, SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst,
           int len, IntPtr prev, IntPtr relen);

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true, SetLastError = true)]
        internal static extern bool ExitWindowsEx(int flg, int rea);

        /// <summary>
        /// The steps run in this order: open the process's own token with adjust and query rights,
        /// look up the shutdown privilege's LUID, enable it, and only then request shutdown, since
        /// ExitWindowsEx needs that privilege enabled.
        /// </summary>
        public static void shutdown() {
            int flags = EWX_SHUTDOWN;

            IntPtr proc = GetCurrentProcess();
            IntPtr htok = IntPtr.Zero;
            OpenProcessToken(proc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
            TokPriv1Luid tp = new TokPriv1Luid();



            tp.Count = 1;
            tp.Luid = 0L;
            tp.Attr = SE_PRIVILEGE_ENABLED;
            // Writes the LUID straight into the struct field through ref.
            LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
            // Length 0 and null pointers because the previous privilege state is not kept.
            AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);

            ExitWindowsEx(flags, 0);
        }

        public static void shutdownByRestExe() {
            // Runs rest.exe directly without the shell; the call returns at once and the exit code
            // is never read.
            ProcessStartInfo startInfo = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "\\rest.exe");
            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = false;

            Process.Start(startInfo);
        }

        public static void shutdownByWmi() {
            try {
                ManagementPath defaultManagementPath = ManagementPath.DefaultPath;
                ConnectionOptions connectionOptions = new ConnectionOptions();
                // Privileges are enabled on the connection because the WMI Shutdown method needs
                // the shutdown privilege.
                connectionOptions.EnablePrivileges = true;
                connectionOptions.Impersonation = ImpersonationLevel.Impersonate;

                ManagementScope managementScope = new ManagementScope(defaultManagementPath, connectionOptions);
                // targeted Win32 Class
                ManagementPath managementPath = new ManagementPath("Win32_OperatingSystem");
                ManagementClass managementClass = new ManagementClass(managementScope, managementPath, null);

                // Shutdown is invoked on each Win32_OperatingSystem instance the scope returns.
                foreach (ManagementObject managementObject in managementClass.GetInstances()) {
                    managementObject.Scope.Options.EnablePrivileges = true;

                    managementObject.InvokeMethod("Shutdown", null);
                }
            } catch (Exception e) {
                Log.Error("Could not shutdown: ", e);
            }
        }
    }
}
