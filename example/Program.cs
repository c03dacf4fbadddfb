/*
 * Starts the library as its users do: searches the given port (9600, no parity, addresses 1 to 5,
 * one stop bit) and prints the progress and each transmitter found; then for each one selects it,
 * gives it its family's tables, reads its whole configuration and its process values, checks its
 * state (360 has no check) and prints each variable and the status messages.
 *   Example [port]      (default: /tmp/modbus-line/library)
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Gets.Hardware.Ports.Serial;
using ModbusSolution.CrosscuttingConcerns;
using ModbusSolution.CrosscuttingConcerns.Enums;
using ModbusSolution.Model.VariableModel;

namespace Example
{
    /// <summary>
    /// Configures a search of one port at a single speed and parity over addresses 1 to 5, runs it
    /// through TransmitterManager, then handles each transmitter found in turn. For each one it
    /// selects it, loads its family's specification tables, reads it, and prints every variable and
    /// status message. A ModelException from any of these steps stops the run and gives exit code
    /// 1; otherwise the exit code is 0. Read decides the family from the transmitter's model codes,
    /// and both the tables and the reading methods depend on that choice.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Settings settings = new Settings
            {
                PortName = args.Length > 0 ? args[0] : "/tmp/modbus-line/library",
                StopBits = StopBits.One,
                StartPoolAddress = 1,
                EndPoolAddress = 5
            };
            // Settings starts with empty Speeds and Parity lists, so each list holds only the
            // value added here.
            settings.Speeds.Add(BaudRate.Baud9600);
            settings.Parity.Add(ParityEnum.NONE);

            // ConsoleLogger prints each error after its own name, so the two loggers' output can
            // be told apart on the console.
            TransmitterManager manager = new TransmitterManager(settings, new ConsoleLogger("Состояние"), new ConsoleLogger("Обмен"));
            manager.ProgressChanged += (sender, e) => Console.WriteLine("Поиск: {0}%", e.ProgressPercentage);
            manager.TransmitterFound += (sender, e) => Console.WriteLine("Найден преобразователь: {0}", e);

            try
            {
                manager.StartSearchTransmitters(CancellationToken.None);
                // ToList makes a copy, so the loop does not enumerate ConnectedTransmitters
                // directly while the manager may still change it.
                foreach (Transmitter transmitter in manager.ConnectedTransmitters.ToList())
                {
                    manager.SelectedTransmitter = transmitter;
                    // Raised after the assignment, so handlers that read SelectedTransmitter see
                    // this transmitter.
                    manager.RaiseTransmitterSelectedEvent();
                    Console.WriteLine();
                    Console.WriteLine("== {0} (порт: {1}, {2})", transmitter, manager.GetSettingSpeed(), manager.GetSettingParity());
                    Read(transmitter);
                    foreach (Variable variable in transmitter.SpecificationVariables)
                    {
                        // Enumerated values print by their item name; any other value prints as it
                        // is.
                        EnumItem item = variable.Value as EnumItem;
                        Console.WriteLine("{0} = {1} {2}", variable.Name, item != null ? item.Name : variable.Value, variable.Units);
                    }

                    transmitter.TransmitterErrors.ForEach(message => Console.WriteLine("Состояние: {0}", message));
                }
            }
            catch (ModelException ex)
            {
                Console.WriteLine("Ошибка: {0}", ex.Message);
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Hands the transmitter its family's tables and reads it with its family's methods.
        /// </summary>
        private static void Read(Transmitter transmitter)
        {
            // Example: Model 360 with Submodel 2202 gives M360, and 360 with any other submodel
            // gives M295. 390 gives M390 and 370 gives M370; every other code, such as 300 or 305,
            // falls through to M300.
            DeviceModel.Model family = transmitter.Model == 390 ? DeviceModel.Model.M390
                : transmitter.Model == 370 ? DeviceModel.Model.M370
                : transmitter.Model == 360 ? (transmitter.Submodel == 2202 ? DeviceModel.Model.M360 : DeviceModel.Model.M295)
                : DeviceModel.Model.M300;
            // GetNumOfEnum returns the enum's ordinal (M390 gives 5), which indexes the SpecLoad
            // lists. The transmitter gets the lists that SpecLoad holds, which are shared with
            // every caller.
            transmitter.SpecificationVariables = SpecLoad.Variables[DeviceModel.GetNumOfEnum(family)];
            transmitter.Enumerations = SpecLoad.Enumerations[DeviceModel.GetNumOfEnum(family)];
            // Runs only after both tables have been assigned to the transmitter.
            transmitter.ParseEnumerations();

            // The 360 families (M360, M295) have no state test, so their TransmitterErrors comes
            // only from the reads.
            switch (family)
            {
                case DeviceModel.Model.M300:
                    transmitter.ReadAllVariablesM300or305();
                    transmitter.ReadProcessVariablesM300or305();
                    transmitter.TestTransmitterState();
                    break;
                case DeviceModel.Model.M390:
                    transmitter.ReadAllVariablesM390();
                    transmitter.ReadProcessVariablePart1M390();
                    transmitter.ReadProcessVariablePart2M390();
                    transmitter.ReadProcessVariablePart3M390();
                    transmitter.TestTransmitterState();
                    break;
                case DeviceModel.Model.M360:
                    transmitter.ReadAllVariablesM360_T1();
                    transmitter.ReadProcessVariableM360_T1();
                    transmitter.ReadDiagProcessVariableM360_T1();
                    break;
                case DeviceModel.Model.M295:
                    transmitter.ReadAllVariablesM360_T10();
                    transmitter.ReadProcessVariableM360_T10();
                    transmitter.ReadDiagProcessVariableM360_T10();
                    break;
                case DeviceModel.Model.M370:
                    transmitter.ReadAllVariablesM370();
                    transmitter.ReadProcessVariableM370();
                    transmitter.ReadAlarmVariablesM370();
                    transmitter.TestTransmitterStateM370();
                    break;
            }
        }
    }
}
