/*
 * Stand-in for the RS-485 line: a pair of pseudo-terminals joined by socat, one end for the
 * library's SerialPort, the other for the stand-in transmitters. A pty carries neither speed nor
 * parity; stubs/serial lets a SerialPort open it and set them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TransmitterDevice
{
    public sealed class VirtualLine : IDisposable
    {
        private readonly Process socat;

        /// <summary>
        /// Makes the two ends as links named "library" and "device" in folder.
        /// </summary>
        public VirtualLine(string folder)
        {
            Directory.CreateDirectory(folder);
            this.LibraryPort = Path.Combine(folder, "library");
            this.DevicePort = Path.Combine(folder, "device");
            this.socat = Process.Start(new ProcessStartInfo("socat")
            {
                ArgumentList = { "pty,raw,echo=0,link=" + this.LibraryPort, "pty,raw,echo=0,link=" + this.DevicePort },
                UseShellExecute = false
            });

            for (int wait = 0; !(File.Exists(this.LibraryPort) && File.Exists(this.DevicePort)); wait++)
            {
                if (wait == 100 || this.socat.HasExited)
                {
                    throw new IOException("socat не создал линию в " + folder);
                }

                Thread.Sleep(50);
            }
        }

        public string LibraryPort { get; private set; }

        public string DevicePort { get; private set; }

        public void Dispose()
        {
            if (!this.socat.HasExited)
            {
                this.socat.Kill();
                this.socat.WaitForExit();
            }
        }
    }
}
