/*
 * Stand-in for the transmitters on the line, as a console program: makes the line (socat), answers
 * on its device end as the slaves of a register image, and prints the port for the library.
 *   TransmitterDevice [folder of the line] [image]     (defaults: /tmp/modbus-line, bus.txt)
 * Runs until Ctrl+C or SIGTERM. Start it through stubs/serial/run.sh.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace TransmitterDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "modbus-line");
            string image = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "bus.txt");
            ManualResetEvent stop = new ManualResetEvent(false);
            Action<PosixSignalContext> onSignal = context =>
            {
                context.Cancel = true;
                stop.Set();
            };

            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal))
            using (VirtualLine line = new VirtualLine(folder))
            using (new TransmitterBus(line.DevicePort, image))
            {
                Console.WriteLine("Преобразователи отвечают. Порт для библиотеки: " + line.LibraryPort);
                Console.WriteLine("Остановка: Ctrl+C");
                stop.WaitOne();
            }
        }
    }
}
