using System;
using System.Runtime.InteropServices;
using Xunit;

// The settings change for the whole process, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LANDARA.Tests
{
    /// <summary>
    /// Plugs adapters and a chip in: FTDI_DEVICES and TARGET_SIGNATURE, set for .NET and, through
    /// setenv, for the native stand-ins.
    /// </summary>
    static class Plug
    {
        [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
        [DllImport("libc")] static extern int unsetenv(string name);

        public static void Set(string name, string value)
        {
            Environment.SetEnvironmentVariable(name, value);
            if (value == null) unsetenv(name); else setenv(name, value, 1);
        }

        /// <summary>An FT2232 adapter with the chip of this signature (null: none) on it.</summary>
        public static void Chip(string signature)
        {
            Set("FTDI_DEVICES", "Dual RS232 A;Dual RS232 B");
            Set("TARGET_SIGNATURE", signature);
        }
    }
}
