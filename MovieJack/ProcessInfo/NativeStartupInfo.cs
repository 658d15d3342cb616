/*
 * Reads the process's native startup information once, in a static constructor, and turns its
 * show-window request into a ProcessWindowStyle. The structure is copied into unmanaged memory,
 * filled by GetStartupInfoW and copied back into the same managed object, which Info then exposes.
 */
using System;
using System.Runtime.InteropServices;

namespace ProcessInfo
{
    internal static class NativeStartupInfo
    {
        public static class StartupInfoHelper
        {
            static StartupInfoHelper()
            {
                Info = new StartupInfoData();
                // The native call fills memory the caller supplies, so the class is copied into a
                // buffer sized from its managed layout.
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(StartupInfoData)));
                Marshal.StructureToPtr(Info, ptr, false);

                GetStartupInfo(ptr);

                // Reading back into an existing instance works because StartupInfoData is a class;
                // the buffer is freed only after this copy.
                Marshal.PtrToStructure(ptr, Info);
                Marshal.FreeHGlobal(ptr);
            }
            public static System.Diagnostics.ProcessWindowStyle GetWindowStyle()
            {
                // When flag bit 0x1 is clear, ShowWindow is ignored and Normal is returned.
                if ((Info.Flags & 0x00000001) == 0)
                {
                    return System.Diagnostics.ProcessWindowStyle.Normal;
                }
                // Any value not listed, such as 4 or 5, falls to Normal.
                switch (Info.ShowWindow)
                {
                    case 0: // SW_HIDE
                        return System.Diagnostics.ProcessWindowStyle.Hidden;
                    case 1: // SW_NORMAL
                        return System.Diagnostics.ProcessWindowStyle.Normal;
                    case 2: // SW_SHOWMINIMIZED
                    case 6: // SW_MINIMIZE
                    case 7: // SW_SHOWMINNOACTIVE
                    case 11: // SW_FORCEMINIMIZE
                        return System.Diagnostics.ProcessWindowStyle.Minimized;
                    case 3: // SW_MAXIMIZE
                        return System.Diagnostics.ProcessWindowStyle.Maximized;
                    default:
                        return System.Diagnostics.ProcessWindowStyle.Normal;
                }
            }

            /// <summary>
            /// Assigned only by the static constructor, so the first use of any member of this
            /// class makes the native call.
            /// </summary>
            public static readonly StartupInfoData Info;

            [DllImport("kernel32.dll", EntryPoint = "GetStartupInfoW", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern void GetStartupInfo(IntPtr startupInfo);

            /// <summary>
            /// Sequential layout keeps the fields in native order; the unnamed reserved fields must
            /// stay, or every later field would be read from the wrong offset.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class StartupInfoData
            {
                public readonly uint StructSize;
                IntPtr   reserved;

                [MarshalAs(UnmanagedType.LPWStr)]
                public readonly string Desktop;
                [MarshalAs(UnmanagedType.LPWStr)]
                public readonly string Title;
                public readonly uint X;
                public readonly uint Y;
                public readonly uint XSize;
                public readonly uint YSize;
                public readonly uint XCountChars;
                public readonly uint YCountChars;
                public readonly uint FillAttribute;
                public readonly uint Flags;
                /// <summary>
                /// Marshalled as two-byte values to match the native structure's 16-bit members.
                /// </summary>
                [MarshalAs(UnmanagedType.U2)]
                public readonly ushort ShowWindow;
                [MarshalAs(UnmanagedType.U2)]
                public readonly ushort Reserved2Size;
                IntPtr   reserved2;
                public readonly IntPtr StdInput;
                public readonly IntPtr StdOutput;
                public readonly IntPtr StdError;
            }
        }
    }
}
