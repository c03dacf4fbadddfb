/*
 * Scans a serial port for Modbus transmitters by trying every configured speed and parity against
 * every address in the configured range. It reports progress and raises an event for each device
 * it recognises. For each address it first reads a model code, with a fallback register if the
 * first read throws. Depending on the model, it then reads identification registers or a serial
 * number, decoded with a probed byte order. Identification values travel through Variable objects
 * shared with the loaded specification. Selecting or unselecting a device reconfigures the one
 * shared SerialPort, which the getters then report.
 */
using Gets.CrosscuttingConcerns;
using Gets.Hardware.Ports.Serial;
using ModbusSolution.CrosscuttingConcerns;
using ModbusSolution.CrosscuttingConcerns.Enums;
using ModbusSolution.HardwareAccess.Modbus;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace ModbusSolution.Model.VariableModel
{
    /// <summary>
    /// Owns the single SerialPort and the Modbus sender built on it; a search replaces both, and
    /// every Transmitter it creates is handed that same port.
    /// </summary>
    public class TransmitterManager : ITransmitterManager
    {
        /// <summary>
        /// Upper end of the progress scale; the per-address step is derived from it, and it is sent
        /// once more when a search ends.
        /// </summary>
        private const float maxPercentageValue = 100.0f;
        private readonly Settings settings;
        private readonly ILogger statusLogger;
        private readonly ILogger responseLogger;
        /// <summary>
        /// Specification variables of the M290 model; getVariable searches this list, so values
        /// written into these objects are visible to every later lookup.
        /// </summary>
        private readonly List<Variable> variables;
        /// <summary>
        /// Scratch buffer reused for each address, holding the 24 response bytes of the
        /// identification read.
        /// </summary>
        private readonly byte[] valuesForIdentVariables;
        /// <summary>
        /// Holds references to the same Variable instances found in variables, not copies, so
        /// decoding into them also sets what getVariable later returns.
        /// </summary>
        private readonly List<Variable> identifyVariables;
        private readonly List<Enumeration> enumerations;
        private SerialPort serialPort;
        private IFrameTransmitterModbus frameTransmitterModbus;
        private ICommandSenderModbus commandSenderModbus;
        private IEnumerable<Transmitter> connectedTransmitters;
        /// <summary>
        /// Address of the most recently found device during a search; GetSettingAdress reports it.
        /// </summary>
        private byte currentAddress;

        /// <summary>
        /// Needs settings and both loggers non-null. It loads the M290 variable and enumeration
        /// tables and picks the identification variables by name, so missing names leave null
        /// entries in identifyVariables.
        /// </summary>
        public TransmitterManager(Settings settings, ILogger statusLogger, ILogger responseLogger)
        {
            Contract.Requires<ArgumentNullException>(settings != null, "settings");
            Contract.Requires<ArgumentNullException>(statusLogger != null, "logger");
            Contract.Requires<ArgumentNullException>(responseLogger != null, "logger");
            this.settings = settings;
            this.statusLogger = statusLogger;
            this.responseLogger = responseLogger;
            SelectedTransmitter = null;
            variables = SpecLoad.Variables[DeviceModel.GetNumOfEnum(DeviceModel.Model.M290)];
            enumerations = SpecLoad.Enumerations[DeviceModel.GetNumOfEnum(DeviceModel.Model.M290)];
            valuesForIdentVariables = new byte[24];
            connectedTransmitters = new ObservableCollection<Transmitter>();
            this.PollingPeriod = settings.PollingPeriod;

            identifyVariables = new List<Variable>
            {
                getVariable("Идентификатор"),
                getVariable("Серийный номер"),
                getVariable("Адрес устройства"),
                getVariable("Скорость обмена")
            };

            // Keeps PollingPeriod in step with later changes to the settings, not only the value
            // copied at construction.
            this.settings.PollingPeriodUpdated += (s, e) => { PollingPeriod = settings.PollingPeriod; };
        }

        public event ProgressChangedEventHandler ProgressChanged;
        public event EventHandler SearchingFinished;
        public event EventHandler SearchingTransmittersStarted;
        public event EventHandler TransmitterSelected;
        public event EventHandler TransmitterUnSelected;
        public event EventHandler TransmitterFound;
        public event EventHandler UnfreezeControls;

        public IEnumerable<Transmitter> ConnectedTransmitters
        {
            get { return connectedTransmitters; }
        }

        public Transmitter SelectedTransmitter { get; set; }

        public Settings Settings
        {
            get { return settings; }
        }

        public uint PollingPeriod
        {
            get;
            set;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. createHardwareServices either returns true or
        /// throws, so the body runs whenever the port opens. Cancellation ends the search quietly,
        /// even with no device found; a full pass that finds nothing throws ModelException.
        /// </summary>
        public void StartSearchTransmitters(CancellationToken token)
        {
            if (createHardwareServices())
            {
                // Raised before anything else, so handlers drop the previous selection while the
                // port is being reconfigured for scanning.
                raiseTransmitterUnSelectedEvent();
                connectedTransmitters = new List<Transmitter>();

                if (SearchingTransmittersStarted != null)
                {
                    SearchingTransmittersStarted(this, EventArgs.Empty);
                }

                bool transmitterIsFound = searchTransmitters(token);
                // Forces the bar to 100, because truncating the accumulated float steps to int can
                // stop at 99, and a cancelled search stops early.
                onProgressChanged(maxPercentageValue, null);
                SearchingFinished.OnEvent(this);

                if (!transmitterIsFound && !token.IsCancellationRequested)
                {
                    throw new ModelException(Localization.strNoTransmittersFound);
                }
            }
        }

        /// <summary>
        /// Either builds a new port or closes the existing one before configuring it again, since a
        /// SerialPort rejects a new PortName while open. Any SystemException while configuring or
        /// opening becomes a ModelException naming the port. A fresh frame transmitter and command
        /// sender are created on each call.
        /// </summary>
        private bool createHardwareServices()
        {
            try
            {
                if (serialPort == null)
                {
                    serialPort = new SerialPort();
                    ComPortConfiguration();
                }
                else
                {
                    if (serialPort.IsOpen)
                    {
                        serialPort.Close();
                    }

                    ComPortConfiguration();
                }

                serialPort.Open();

                frameTransmitterModbus =
                    new FrameTransmitterModbus(serialPort, true, new LoggerMock());

                commandSenderModbus =
                    new CommandSenderModbus(frameTransmitterModbus, new ThreadResource());

                return true;
            }
            catch (SystemException)
            {
                throw new ModelException(string.Format(Localization.strFailedToOpenComPort, settings.PortName))
                            {
                                Data = {{true, true}}
                            };
            }
        }

        /// <summary>
        /// Baseline settings for opening the port. Only the port name and stop bits come from
        /// settings; the search then overrides speed and parity for each combination, and 500 ms
        /// timeouts bound each read and write.
        /// </summary>
        private void ComPortConfiguration()
        {
            serialPort.PortName = settings.PortName;
            serialPort.BaudRate = 9600;
            serialPort.Parity = System.IO.Ports.Parity.None;
            serialPort.StopBits = settings.StopBits;
            serialPort.DataBits = 8;
            serialPort.DtrEnable = true;
            serialPort.Handshake = System.IO.Ports.Handshake.None;
            serialPort.ReadTimeout = 500;
            serialPort.WriteTimeout = 500;
        }

        /// <summary>
        /// Nested loops go speed, then parity, then address, so the port is reconfigured only once
        /// per speed-parity pair. Cancellation is checked at every level; a break in an inner loop
        /// is followed by the same check in the outer loops. Returns true if at least one device
        /// was accepted.
        /// </summary>
        private bool searchTransmitters(CancellationToken token)
        {
            bool transmitterIsFound = false;
            List<BaudRate> speeds = new List<BaudRate>();
            List<ParityEnum> parities = new List<ParityEnum>();
            speeds.AddRange(settings.Speeds);
            parities.AddRange(settings.Parity);
            List<byte> addresses = getSearchAddressRange();
            // Each address probe is one step. Example: 2 speeds × 3 parities × 10 addresses = 60
            // probes, step 100/60 ≈ 1.67. If any list is empty, the step is infinite but is never
            // added, because no loop body runs.
            float stepValue = maxPercentageValue / (speeds.Count * parities.Count * addresses.Count);
            float percentage = 0;

            foreach (var speed in speeds)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }

                int intSpeed = transformSpeed(speed);

                foreach (var parity in parities)
                {
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    int intParity = transformParity(parity);
                    configureComPort(intSpeed, intParity);
                    // Set again after each port reconfiguration, before the addresses for this
                    // combination are probed.
                    frameTransmitterModbus.TotalDelay = 132;

                    foreach (var address in addresses)
                    {
                        // Reset for every address, so a result from the previous address cannot
                        // leak into this one.
                        int intModel = -1;
                        UInt16 subModel = 0xFFFF;
                        bool transmitterIsAccepted = false;

                        if (token.IsCancellationRequested)
                        {
                            break;
                        }

                        (intModel, subModel) = tryToGetModelAndSubModel(address);

                        // Models 300, 305 and 390 are accepted only if the identification
                        // registers also decode. Models 360 and 370 are accepted on the model read
                        // alone. -1, meaning no reply or an unknown reply, leaves the address
                        // rejected.
                        switch (intModel)
                        {
                            case 300:
                            case 305:
                            case 390:
                                {
                                    transmitterIsAccepted = tryToGetIdentVariables(address);
                                    break;
                                }
                            case 360:
                            case 370:
                                {
                                    transmitterIsAccepted = true;
                                    break;
                                }
                        }

                        if (transmitterIsAccepted)
                        {
                            ushort id;
                            uint serialNumber;
                            // Byte order handed to the Transmitter; it stays "0,1,2,3" unless the
                            // 360 probe below finds another.
                            string floatFmt = "0,1,2,3";

                            switch (intModel)
                            {
                                case 300:
                                case 305:
                                case 390:
                                    {
                                        // Reads the values tryToGetIdentVariables just decoded
                                        // into the shared Variable objects, so it must follow that
                                        // call for the same address.
                                        id = Convert.ToUInt16(getVariable("Идентификатор").Value);
                                        serialNumber = Convert.ToUInt32(getVariable("Серийный номер").Value);
                                        break;
                                    }
                                case 370:
                                    {
                                        id = 370;
                                        serialNumber = 0;
                                        break;
                                    }
                                case 360:
                                    {
                                        id = 360;
                                        serialNumber = 0;

                                        // 0xFFFF means no sub-model was recognised, and the
                                        // serial-number read is skipped. Only sub-models 10, 20
                                        // and 30 probe the float byte order; 2202 keeps the
                                        // default.
                                        if (subModel != 0xFFFF)
                                        {
                                            if (subModel <= 30)
                                            {
                                                var (formatIsFound, formatFloat) = GetFloatFormatInFloatValue(address);

                                                if (formatIsFound)
                                                {
                                                    floatFmt = formatFloat;
                                                }
                                            }

                                            int intSerialNumber = tryToGetSerialNumM360(address, subModel, floatFmt);
                                            // A failed read (-1) is stored as serial number 0, the
                                            // same as for model 370.
                                            serialNumber = intSerialNumber == -1 ? 0 : Convert.ToUInt32(intSerialNumber);
                                        }
                                        break;
                                    }
                                default:
                                    continue;
                            }

                            // The Transmitter receives the shared serialPort plus the speed and
                            // parity codes in force when it answered, so selecting it later can
                            // restore them.
                            var currentTransmitter = new Transmitter(serialPort, address, intSpeed, intParity, id, serialNumber, floatFmt,
                                                        statusLogger, responseLogger, subModel);

                            ((ICollection<Transmitter>)connectedTransmitters).Add(currentTransmitter);

                            if (TransmitterFound != null)
                            {
                                TransmitterFound(this, currentTransmitter);
                            }

                            currentAddress = address;
                            transmitterIsFound = true;
                        }

                        // Advanced for every probed address, found or not. A cancellation break
                        // skips it, so the final 100 comes from StartSearchTransmitters.
                        percentage += stepValue;
                        onProgressChanged(percentage, null);
                    }
                }
            }

            return transmitterIsFound;
        }

        /// <summary>
        /// Applies one speed-parity combination to the open port. The parity code goes through
        /// intToParityType; an invalid value or a port failure ends the whole search with a
        /// ModelException.
        /// </summary>
        private void configureComPort(int speed, int parity)
        {
            try
            {
                serialPort.StopBits = settings.StopBits;
                serialPort.BaudRate = speed;
                serialPort.Parity = intToParityType(parity);
            }
            catch (SystemException)
            {
                throw new ModelException(string.Format(Localization.strFailedToConfigureComPort, settings.PortName))
                        {
                            Data = { { true, true } }
                        };
            }
        }

        /// <summary>
        /// Restores the speed and parity stored on SelectedTransmitter before notifying listeners,
        /// so handlers can talk to the device at once. If SelectedTransmitter or the port is null,
        /// the NullReferenceException is a SystemException and also comes out as the configure-port
        /// ModelException.
        /// </summary>
        public void RaiseTransmitterSelectedEvent()
        {
            configureComPortSpeed();
            configureComPortParity();

            if (TransmitterSelected != null)
            {
                TransmitterSelected(this, EventArgs.Empty);
            }
        }

        public void UnlockNumericControlsEvent()
        {
            if (UnfreezeControls != null)
            {
                UnfreezeControls(this, EventArgs.Empty);
            }
        }

        public void ConfigureComPortSpeed()
        {
            configureComPortSpeed();
        }

        /// <summary>
        /// Shared by the public wrapper and RaiseTransmitterSelectedEvent; any SystemException,
        /// including a null selection, becomes a ModelException naming the port.
        /// </summary>
        private void configureComPortSpeed()
        {
            try
            {
                serialPort.BaudRate = SelectedTransmitter.Speed;
            }
            catch (SystemException)
            {
                throw new ModelException(string.Format(Localization.strFailedToConfigureComPort,
                settings.PortName))
                {
                    Data = { { true, true } }
                };
            }
        }

        public void ConfigureComPortParity()
        {
            configureComPortParity();
        }

        /// <summary>
        /// Same pattern as configureComPortSpeed, applied to the selected device's stored parity
        /// code.
        /// </summary>
        private void configureComPortParity()
        {
            try
            {
                serialPort.Parity = intToParityType(SelectedTransmitter.Parity);
            }
            catch (SystemException)
            {
                throw new ModelException(string.Format(Localization.strFailedToConfigureComPort,
                         settings.PortName))
                         {
                             Data = { { true, true } }
                         };
            }
        }

        public void RaiseTransmitterUnSelectedEvent()
        {
            raiseTransmitterUnSelectedEvent();
        }

        /// <summary>
        /// The event fires before the selection is cleared, so handlers can still read the
        /// transmitter being dropped.
        /// </summary>
        private void raiseTransmitterUnSelectedEvent()
        {
            if (TransmitterUnSelected != null)
            {
                TransmitterUnSelected(this, EventArgs.Empty);
            }

            SelectedTransmitter = null;
        }

        /// <summary>
        /// Builds the inclusive range from StartPoolAddress to EndPoolAddress. Example: 1 to 3
        /// gives [1, 2, 3]; equal bounds give a single address; a reversed range throws before any
        /// probing.
        /// </summary>
        private List<byte> getSearchAddressRange()
        {
            if (settings.EndPoolAddress < settings.StartPoolAddress)
            {
                throw new ModelException(Localization.strWrongAddressRange);
            }

            List<byte> addresses = new List<byte>();

            for (int addr = settings.StartPoolAddress; addr <= settings.EndPoolAddress; addr++)
            {
                addresses.Add((byte)addr);
            }

            return addresses;
        }

        /// <summary>
        /// Reads 12 registers from 0x0010 and accepts only a reply of exactly 24 bytes. A thrown
        /// send aborts the whole search as a ModelException, unlike the model probe, which swallows
        /// failures. Returns true if at least one identification variable's type parsed and its
        /// value was stored.
        /// </summary>
        private bool tryToGetIdentVariables(byte address)
        {
            bool result = false;
            IModbusCommand modbusCmd = new ModbusCommand(3, CommandSendingMode.Easy, 0x0010, 12, address);

            try
            {
                commandSenderModbus.Send(modbusCmd);

                // The fixed pause after sending comes before the response length is checked.
                Thread.Sleep(80);
            }
            catch (Exception exc)
            {
                throw new ModelException(string.Format(Localization.strErrorDuringSearchingDevices, exc.Message), exc);
            }

            if (modbusCmd.ResponseData.Count == 24)
            {
                for (byte index = 0; index < 24; index++)
                {
                    valuesForIdentVariables[index] = modbusCmd.ResponseData[index];
                }

                foreach (var identVar in identifyVariables)
                {
                    // Cuts this variable's bytes out of the 24-byte buffer using the variable's
                    // own specification.
                    byte[] identVal = VariableHelper.FindVariableValue(identVar, valuesForIdentVariables.ToArray());
                    ModbusType modbusType;

                    if (identVar.EnumType != null)
                    {
                        Enumeration tempEnumTypeInfo = null;

                        if (VariableHelper.TryParseEnumType(identVar.EnumType, enumerations, out tempEnumTypeInfo))
                        {
                            identVar.EnumTypeInfo = tempEnumTypeInfo;
                        }
                    }

                    if (VariableHelper.TryParseModbusType(identVar.Type, out modbusType))
                    {
                        identVar.TypeInfo = modbusType;
                        // Decoded with the fixed "0,1,2,3" order. Enum and FloatToByte types are
                        // then mapped to an EnumItem through the enumeration resolved just above;
                        // other types keep the raw decoded value.
                        object identVal_Dec = VariableHelper.BytesToValue(identVal, identVar, "0,1,2,3");

                        if (identVar.TypeInfo == ModbusType.Enum || identVar.TypeInfo == ModbusType.FloatToByte)
                        {
                            identVar.Value = getEnumItem(identVar.EnumTypeInfo, Convert.ToByte(identVal_Dec));
                        }
                        else
                        {
                            identVar.Value = identVal_Dec;
                        }

                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns (model, sub-model), or (-1, 0xFFFF) when nothing is recognised. It first reads
        /// one register at 0 with the M290 identifier variable. If that send throws, it retries two
        /// registers at 0x05CA with the M360 model variable, so identVar and modbusCmd always
        /// describe whichever read produced the response.
        /// </summary>
        private (int intModel, UInt16 subModel) tryToGetModelAndSubModel(byte address)
        {
            var identVar = getVariable("Идентификатор");
            byte function = 3;
            CommandSendingMode commandSendingMode = CommandSendingMode.Reverse;
            IModbusCommand modbusCmd = new ModbusCommand(function, commandSendingMode, 0x0000, 1, address);

            try
            {
                commandSenderModbus.Send(modbusCmd);

                Thread.Sleep(100);
            }
            catch (System.Exception)
            {
                identVar = SpecLoad.Variables[DeviceModel.GetNumOfEnum(DeviceModel.Model.M360)].Find(x => x.Name == "Модель преобразователя");
                modbusCmd = new ModbusCommand(function, commandSendingMode, 0x05CA, 2, address);

                try
                {
                    commandSenderModbus.Send(modbusCmd);

                    Thread.Sleep(100);
                }
                catch (System.Exception)
                {
                    return (-1, 0xFFFF);
                }

            }

            // A 2-byte reply is a 16-bit model code from the first read. A 4-byte reply takes the
            // 32-bit path. Any other length, such as an empty reply, yields -1.
            if (modbusCmd.ResponseData.Count == 2 || modbusCmd.ResponseData.Count == 4)
            {
                byte[] bytesDataValue = new byte[modbusCmd.ResponseData.Count];

                for (byte index = 0; index < modbusCmd.ResponseData.Count; index++)
                {
                    bytesDataValue[index] = modbusCmd.ResponseData[index];
                }

                ModbusType modbusType;

                if (VariableHelper.TryParseModbusType(identVar.Type, out modbusType))
                {
                    identVar.TypeInfo = modbusType;

                    int model = -1;

                    if (modbusCmd.ResponseData.Count == 4)
                    {
                        Array.Reverse(bytesDataValue); //Кролик умеет передавать 32-битное число "задом на перед"
                        string[] arr_format = { "0,1,2,3", "2,3,0,1", "1,0,3,2", "3,2,1,0" };
                        foreach (var format in arr_format)
                        {
                            // For each byte order, only the four lowest decimal digits are kept.
                            // Example: 3000020 / 10000 = 300.002; the fraction times 10000 gives
                            // about 19.9999, which Convert rounds to 20, matching sub-model 20.
                            // The first order that hits 10, 20, 30 or 2202 wins.
                            uint val = BitConverter.ToUInt32(VariableHelper.SwapBytes(bytesDataValue, format), 0);
                            double val_10000 = Convert.ToDouble(val) / 10000;
                            val = Convert.ToUInt32((val_10000 - Math.Truncate(val_10000)) * 10000);

                            if (val == 0xA) { return (360, 10); }
                            if (val == 0x14) { return (360, 20); }
                            if (val == 0x1E) { return (360, 30); }
                            if (val == 0x89A) { return (360, 2202); }
                        }

                        return (-1, 0xFFFF);
                    }
                    else
                    {

                        // The 16-bit reply is decoded through the identifier variable's type. 300,
                        // 305 and 390 pass through unchanged, values 1 to 3 are reported as model
                        // 370, and everything else is rejected.
                        model = Convert.ToInt32(VariableHelper.BytesToValue(bytesDataValue, identVar, "0,1,2,3"));

                        switch (model)
                        {
                            case 300:
                            case 305:
                            case 390:
                                {
                                    return (model, 0xFFFF);
                                }
                            default:
                                {
                                    if (model > 0 && model <= 3)
                                    {
                                        return (370, 0xFFFF);
                                    }

                                    break;
                                }
                        }
                        return (-1, 0xFFFF);
                    }
                }
            }


            return (-1, 0xFFFF);
        }

        /// <summary>
        /// Reads two registers at 0x044C and reports the byte order by the position of the first
        /// byte equal to 0x41. Position 0 gives "0,1,2,3", 1 gives "1,0,3,2", 2 gives "2,3,0,1" and
        /// 3 gives "3,2,1,0". A failed send, a reply that is not 4 bytes, or no such byte returns
        /// (false, "").
        /// </summary>
        private (bool, string) GetFloatFormatInFloatValue(byte address)
        {
            var identVar = SpecLoad.Variables[DeviceModel.GetNumOfEnum(DeviceModel.Model.M295)].Find(x => x.Name == "Калиброванное значение токового выхода при 20 мА");
            byte function = 3;
            CommandSendingMode commandSendingMode = CommandSendingMode.Reverse;
            IModbusCommand modbusCmd = new ModbusCommand(function, commandSendingMode, 0x044C, 2, address);

            try
            {
                commandSenderModbus.Send(modbusCmd);
            }
            catch (System.Exception)
            {
                return (false, "");
            }

            if (modbusCmd.ResponseData.Count == 4)
            {
                byte[] bytesDataValue = new byte[modbusCmd.ResponseData.Count];

                for (byte index = 0; index < modbusCmd.ResponseData.Count; index++)
                {
                    bytesDataValue[index] = modbusCmd.ResponseData[index];
                }

                for (int i = 0; i < bytesDataValue.Length; i++)
                {
                    if (bytesDataValue[i] == 0x41)
                    {
                        if (i == 0)
                            return (true, "0,1,2,3");
                        else if (i == 1)
                            return (true, "1,0,3,2");
                        else if (i == 2)
                            return (true, "2,3,0,1");
                        else if (i == 3)
                            return (true, "3,2,1,0");
                    }
                }
            }

            return (false, "");
        }

        /// <summary>
        /// Sub-model 2202 decodes with the M360 serial-number variable; others use the M295 one.
        /// Both read two registers at 0x04D8 and decode them with the byte order found by the
        /// probe. -1 means the send failed, the reply was not 4 bytes, or the type did not parse.
        /// </summary>
        private int tryToGetSerialNumM360(byte address, int submodel, string floatFormat)
        {
            Variable identVar = null;
            IModbusCommand modbusCmd;
            byte function = 3;
            CommandSendingMode commandSendingMode = CommandSendingMode.Reverse;

            identVar = submodel == 2202 ? SpecLoad.Variables[DeviceModel.GetNumOfEnum(DeviceModel.Model.M360)].Find(x => x.Name == "Серийный номер преобразователя") :
                                          SpecLoad.Variables[DeviceModel.GetNumOfEnum(DeviceModel.Model.M295)].Find(x => x.Name == "Серийный номер ЭП");

            try
            {
                modbusCmd = new ModbusCommand(function, commandSendingMode, 0x04D8, 2, address);
                commandSenderModbus.Send(modbusCmd);
            }
            catch (System.Exception)
            {
                return -1;
            }

            if (modbusCmd.ResponseData.Count == 4)
            {
                byte[] bytesDataValue = new byte[modbusCmd.ResponseData.Count];

                for (byte index = 0; index < modbusCmd.ResponseData.Count; index++)
                {
                    bytesDataValue[index] = modbusCmd.ResponseData[index];
                }

                ModbusType modbusType;

                if (VariableHelper.TryParseModbusType(identVar.Type, out modbusType))
                {
                    identVar.TypeInfo = modbusType;

                    return Convert.ToInt32(VariableHelper.BytesToValue(bytesDataValue, identVar, floatFormat));
                }
            }

            return -1;
        }

        /// <summary>
        /// Truncates to int for ProgressChangedEventArgs, so 99.9 reports 99.
        /// </summary>
        private void onProgressChanged(float value, string message)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs((int)value, message));
            }
        }

        /// <summary>
        /// Returns null when no specification variable has that exact name.
        /// </summary>
        private Variable getVariable(string variableName)
        {
            Contract.Requires<ArgumentNullException>(variableName != null, Localization.strVariableNameIsNull);

            return variables.Find(x => x.Name == variableName);
        }

        /// <summary>
        /// Finds the enumeration with the same name in the loaded table, then the item whose
        /// EnumValue matches. With no matching item, Find returns null.
        /// </summary>
        private EnumItem getEnumItem(Enumeration enumeration, byte value)
        {
            return enumerations.Find(x => enumeration.Name == x.Name).EnumItems.ToList().Find(x => x.EnumValue == value);
        }

        /// <summary>
        /// Maps the enum to its numeric rate for SerialPort.BaudRate; a value not listed throws
        /// HardwareException.
        /// </summary>
        private static int transformSpeed(BaudRate speed)
        {
            switch (speed)
            {
                case BaudRate.Baud300:
                    return 300;
                case BaudRate.Baud600:
                    return 600;
                case BaudRate.Baud1200:
                    return 1200;
                case BaudRate.Baud2400:
                    return 2400;
                case BaudRate.Baud4800:
                    return 4800;
                case BaudRate.Baud9600:
                    return 9600;
                case BaudRate.Baud14400:
                    return 14400;
                case BaudRate.Baud19200:
                    return 19200;
                case BaudRate.Baud38400:
                    return 38400;
                case BaudRate.Baud57600:
                    return 57600;
                case BaudRate.Baud115200:
                    return 115200;
            }

            throw new HardwareException("Wrong BaudRate of serialPort");
        }

        /// <summary>
        /// Produces the integer code used by configureComPort and stored on each Transmitter; an
        /// unlisted enum value throws HardwareException.
        /// </summary>
        private static int transformParity(ParityEnum parity)
        {
            switch (parity)
            {
                case ParityEnum.ODD:
                    return 1;
                case ParityEnum.NONE:
                    return 0;
                case ParityEnum.EVEN:
                    return 2;
            }

            throw new HardwareException("Wrong Parity of serialPort");
        }

        /// <summary>
        /// Public and static, so code outside the class can turn a stored parity code back into a
        /// System.IO.Ports.Parity; codes outside 0–2 throw HardwareException.
        /// </summary>
        public static Parity intToParityType(int intParity)
        {
            Parity parity = Parity.None;

            switch (intParity)
            {
                case 0:
                    {
                        parity = Parity.None;
                        break;
                    }
                case 1:
                    {
                        parity = Parity.Odd;
                        break;
                    }
                case 2:
                    {
                        parity = Parity.Even;
                        break;
                    }
                default:
                    {
                        throw new HardwareException("Wrong parity number");
                    }
            }

            return parity;
        }

        /// <summary>
        /// Numeric form used only for display: None gives 0, and OnePointFive gives 1.5.
        /// </summary>
        private static float transformStopBits(StopBits stopBits)
        {
            switch (stopBits)
            {
                case StopBits.None:
                    return 0;
                case StopBits.One:
                    return 1;
                case StopBits.Two:
                    return 2;
                case StopBits.OnePointFive:
                    return 1.5f;
            }

            throw new HardwareException("Wrong number of StopBits of serialPort");
        }

        /// <summary>
        /// Reads the live port, so it shows the selected device's parity after selection and the
        /// last tried parity just after a search.
        /// </summary>
        public string GetSettingParity()
        {
            return serialPort.Parity.ToString();
        }

        public string GetSettingStopBits()
        {
            // Reads the configured stop bits, not the port. The float is formatted with the
            // current culture, so 1.5 may come out as "1,5"; ReplacingCommaOnDot can normalise it.
            return transformStopBits(settings.StopBits).ToString();
        }

        public string GetSettingSpeed()
        {
            // Reads the live port speed, which follows the last search combination or the last
            // selection.
            return serialPort.BaudRate.ToString();
        }

        public string GetSettingAdress()
        {
            // Gives the address of the last device found by a search, not necessarily that of
            // SelectedTransmitter.
            return currentAddress.ToString();
        }

        /// <summary>
        /// Replaces every comma with a dot, for example "1,5" becomes "1.5"; a string with no comma
        /// comes back as is.
        /// </summary>
        public static string ReplacingCommaOnDot(string inputString)
        {
            return inputString.Contains(',') ? inputString.Replace(',', '.') : inputString;
        }
    }
}
