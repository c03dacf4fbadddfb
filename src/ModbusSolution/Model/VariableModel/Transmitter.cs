/*
 * Models one flow transmitter reached over Modbus on a serial line. It keeps byte-for-byte shadow
 * images of the device's registers, reads register blocks or single variables into them, decodes
 * each catalogue variable into a typed value, enumeration item and limits, and writes groups of
 * values back. Every bus exchange builds a ModbusCommand, sends it through the command sender,
 * sets IsCommunicating around the call and rewraps HardwareException as ModelException. Reads take
 * one path: a block from fragmentOfData or a variable's own address goes through SendReadCommand,
 * then ParceBytes or ParceProcessBytes copy the response into an image and decode the listed
 * variables, and an update event fires. The variable and enumeration lists are assigned from
 * outside and must be set before any read, write or status check. Status checks read the error and
 * warning variables and turn them into the messages kept in TransmitterErrors.
 */
namespace ModbusSolution.Model.VariableModel
{
    #region usings

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.Contracts;
    using System.Globalization;
    using System.IO.Ports;
    using System.Linq;
    using System.Threading;
    using CrosscuttingConcerns;
    using CrosscuttingConcerns.Enums;
    using Gets.CrosscuttingConcerns;
    using HardwareAccess.Modbus;

    #endregion

    /// <summary>
    /// Holds the connection objects, the register images and the last decoded display values for
    /// one device. Every request goes to the current Address through a frame transmitter built on
    /// the serial port passed to the constructor.
    /// </summary>
    public class Transmitter : EventArgs
    {
        #region Поля

        /// <summary>
        /// Built once in the constructor and returned by ToString, so later changes to Speed,
        /// Parity or Address don't alter it.
        /// </summary>
        private readonly string identificationString;
        private readonly ILogger statusLogger;
        private readonly ILogger responseLogger;
        /// <summary>
        /// Created in the constructor over the caller's port. Its TotalDelay is copied from Delay
        /// before every read, and writes run with the value the last read left there.
        /// </summary>
        private readonly IFrameTransmitterModbus frameTransmitterModbus;
        /// <summary>
        /// Sends every command. Callers take the reply from the command's ResponseData once Send
        /// returns.
        /// </summary>
        private readonly ICommandSenderModbus commandSenderModbus;

        /// <summary>
        /// Maps each block-read mode to its register window and function code. FillDictionary fills
        /// it once. ReadAllVariables and ReadSomeProcessVariables index it directly, so a mode that
        /// was never added throws KeyNotFoundException.
        /// </summary>
        private Dictionary<CommandSendingMode, BlockOfData> fragmentOfData = new Dictionary<CommandSendingMode, BlockOfData>();

        /// <summary>
        /// The status checks replace this list instead of refilling it. A reference taken before a
        /// check keeps pointing at the old list, which those checks clear first.
        /// </summary>
        private List<string> transmitterErrors;

        /// <summary>
        /// Used only in the identification label and through the Speed property. Changing it
        /// doesn't reconfigure the serial port.
        /// </summary>
        private int speed;
        private int parity;

        /// <summary>
        /// Last decoded unit and configuration strings shown to the user. flowUnits and
        /// nominalDiameter also feed the decoding of UShortToFloatBasedOnNomDiameter variables.
        /// </summary>
        private string flowUnits;
        private string totalizerUnits;
        private string liquidDensityUnits;
        private string pulseCostUnits;

        private string nominalDiameter;
        private string massFlowRangeUnits;
        private string volumeFlowRangeUnits;
        private string volumeFlowUnits;
        private string tempUnits;
        private string volumeTotalUnits;

        /// <summary>
        /// Output and format settings. Each one except floatFormat raises its own event from the
        /// property setter when it changes.
        /// </summary>
        private string currentOutput1Variable;
        private string currentOutput2Variable;
        private string frequencyOutputVariable;
        private string processVariable;
        private string floatFormat;

        /// <summary>
        /// Password state is stored for callers. No method here reads it or sends it to the device.
        /// </summary>
        private ushort passwordM370;
        private uint passwordM360;
        private bool enteredPasswordM360;

        /// <summary>
        /// Measurement settings mirrored for display. The float ones raise their events on any
        /// inequality, including NaN.
        /// </summary>
        private string measEnvironment;
        private float lowerSensorRange;
        private float upperSensorRange;
        private float minSignalAmplitude;
        private float levelLimitA0;
        private float levelHiLimitA0;
        private float levelLowLimitA0;

        /// <summary>
        /// Shadow images of the device registers, two bytes per register, indexed by register
        /// address times two. Their length is fixed, so any read writes bytes in place and never
        /// resizes the list.
        /// </summary>
        private List<byte> specificationVariablesValues;
        /// <summary>
        /// Receives process-block and input-register reads. Mode0007 (function 3) and Mode0015
        /// (function 4) both start at register 1022, and this separate image keeps the second read
        /// from overwriting the first.
        /// </summary>
        private List<byte> processValues;
        /// <summary>
        /// Updated only by factory writes in _WriteSomeVariables. Factory reads decode straight
        /// from the reply and never look here.
        /// </summary>
        private List<byte> factoryVariablesValues;

        /// <summary>
        /// Catalogues searched by exact name. Callers must assign them before GetVariable or any
        /// read or write, because those dereference the lists without a null check.
        /// </summary>
        private List<Variable> specificationVariables;
        private List<Variable> factoryVariables;

        /// <summary>
        /// Enumeration dictionaries: the first serves specification and process variables, the
        /// second serves factory variables in getEnumItem.
        /// </summary>
        private List<Enumeration> enumerations;
        private List<Enumeration> factoryEnumerations;

        /// <summary>
        /// Backing field for IsCommunicating. It is true only while a Send is in progress.
        /// </summary>
        private bool isCommunicating;
        #endregion

        #region Конструкторы

        /// <summary>
        /// Stores the settings, builds the label returned by ToString, creates the frame
        /// transmitter and command sender over the given port, zero-fills the three images and
        /// loads the block table. The variable and enumeration lists stay null until callers assign
        /// them.
        /// </summary>
        public Transmitter(SerialPort serialPort, byte address, int speed, int parity, ushort model, uint serialNumber, string floatFormat, ILogger statusLogger, ILogger responseLogger, ushort submodel)
        {
            this.Address = address;
            this.speed = speed;
            this.Model = model;
            this.Parity = parity;
            this.SerialNumber = serialNumber;
            this.FloatFormat = floatFormat;
            this.statusLogger = statusLogger;
            this.responseLogger = responseLogger;
            this.Submodel = submodel;
            // Starts empty, so TransmitterErrors is never null before the first status check.
            this.transmitterErrors = new List<string>();
            string modelName;
            // Looks up the model's display name. For a model missing from
            // DeviceModel.TransmitterModel the out value is null, and string.Format prints it as
            // empty.
            DeviceModel.TransmitterModel.TryGetValue(model, out modelName);

            // Models 300, 305, 390 and 360 add the serial number to the label. For example, speed
            // 9600, address 1 and serial 1234 give the speed, address, parity name and model name
            // joined by " - ", followed by " - №1234". Other models end after the model name.
            if (model == 300 || model == 305 || model == 390 || model == 360)
            {
                this.identificationString = string.Format("{0} - {1} - {2} - {3} - №{4}", speed.ToString(), address, TransmitterManager.intToParityType(parity).ToString(), modelName, serialNumber);
            }
            else
            {
                this.identificationString = string.Format("{0} - {1} - {2} - {3}", speed.ToString(), address, TransmitterManager.intToParityType(parity).ToString(), modelName);
            }
            // Starts false. Only callers change it through the property.
            EnteredPasswordM360 = false;
            // The frame transmitter gets the response logger, so its diagnostics go to the same
            // log as this class's read and write messages.
            this.frameTransmitterModbus = new FrameTransmitterModbus(serialPort, false, this.responseLogger);
            this.commandSenderModbus = new CommandSenderModbus(this.frameTransmitterModbus, new Resource(new LoggerMock()));

            // Создание и заполнение массива int значений переменных из специф пространства
            specificationVariablesValues = new List<byte>(9000);
            // Со значением по умолчанию
            // 9000 bytes cover registers 0 to 4499. The highest table block, Mode001D at 0x1022
            // (register 4130) with 4 registers, fills bytes 8260 to 8267, so every table read
            // lands inside. A single read above register 4499 makes the indexer throw.
            specificationVariablesValues.AddRange(Enumerable.Repeat<byte>(0, 9000));

            processValues = new List<byte>(9000);
            // Same size as the specification image, because the function-4 blocks use addresses
            // just as high.
            processValues.AddRange(Enumerable.Repeat<byte>(0, 9000));

            factoryVariablesValues = new List<byte>(2000);
            // 2000 bytes cover registers 0 to 999. A factory write beyond that reaches the device
            // first, and then the list indexer throws ArgumentOutOfRangeException while mirroring
            // it.
            factoryVariablesValues.AddRange(Enumerable.Repeat<byte>(0, 2000));

            FillDictionary();
        }
        /// <summary>
        /// Each BlockOfData holds a start register, a register count and a Modbus function code: 3
        /// reads holding registers and 4 reads input registers. Blocks for different model families
        /// overlap, for example Mode0007 and Mode000B both start at register 1022, and each
        /// ReadAllVariables method uses only one family's set. Entries go in with Add, so a second
        /// call on the same instance throws ArgumentException for the existing keys.
        /// </summary>
        private void FillDictionary()
        {
            // Mode0000 to Mode0006 are the seven holding blocks that ReadAllVariablesM390 reads in
            // this order. Mode0000 covers registers 0 to 74 and Mode0001 covers registers 79 to
            // 89.
            fragmentOfData.Add(CommandSendingMode.Mode0000, new BlockOfData(0, 75, 3)); // 6
            fragmentOfData.Add(CommandSendingMode.Mode0001, new BlockOfData(79, 11, 3)); // 7
            fragmentOfData.Add(CommandSendingMode.Mode0002, new BlockOfData(100, 20, 3)); // 8
            fragmentOfData.Add(CommandSendingMode.Mode0003, new BlockOfData(178, 2, 3)); // 9

            fragmentOfData.Add(CommandSendingMode.Mode0004, new BlockOfData(1024, 76, 3)); // 10
            fragmentOfData.Add(CommandSendingMode.Mode0005, new BlockOfData(1104, 4, 3)); // 11
            fragmentOfData.Add(CommandSendingMode.Mode0006, new BlockOfData(1119, 35, 3)); // 12 
            // ModePress is the single register 15. ReadDynamicStatusM390 reads it for the error
            // and warning variables.
            fragmentOfData.Add(CommandSendingMode.ModePress, new BlockOfData(15, 1, 3)); // 33 

            // Mode0007 to Mode000A form the sequence of ReadAllVariablesM360_T10. Three
            // 124-register windows placed back to back cover registers 1022 to 1393.
            fragmentOfData.Add(CommandSendingMode.Mode0007, new BlockOfData(1022, 124, 3)); // 13
            fragmentOfData.Add(CommandSendingMode.Mode0008, new BlockOfData(1146, 124, 3)); // 14
            fragmentOfData.Add(CommandSendingMode.Mode0009, new BlockOfData(1270, 124, 3)); // 15
            fragmentOfData.Add(CommandSendingMode.Mode000A, new BlockOfData(1464, 18, 3)); // 16

            // Mode000B to Mode0012 form the sequence of ReadAllVariablesM360_T1. The first two
            // windows, 1022 to 1123 and 1240 to 1341, have a gap between them that is never read.
            fragmentOfData.Add(CommandSendingMode.Mode000B, new BlockOfData(1022, 102, 3)); // 17
            fragmentOfData.Add(CommandSendingMode.Mode000C, new BlockOfData(1240, 102, 3)); // 18
            fragmentOfData.Add(CommandSendingMode.Mode000D, new BlockOfData(1464, 20, 3)); // 19
            fragmentOfData.Add(CommandSendingMode.Mode000E, new BlockOfData(1600, 62, 3)); // 20
            fragmentOfData.Add(CommandSendingMode.Mode000F, new BlockOfData(1842, 2, 3)); // 21
            fragmentOfData.Add(CommandSendingMode.Mode0010, new BlockOfData(1934, 8, 3)); // 22
            fragmentOfData.Add(CommandSendingMode.Mode0011, new BlockOfData(2200, 104, 3)); // 23
            fragmentOfData.Add(CommandSendingMode.Mode0012, new BlockOfData(3002, 2, 3)); // 24

            // Mode0013 reads registers 0 to 73 for models 300 and 305. Mode0014 reads registers 16
            // to 31 into the process image for their process values.
            fragmentOfData.Add(CommandSendingMode.Mode0013, new BlockOfData(0x0, 74, 3)); // 5
            fragmentOfData.Add(CommandSendingMode.Mode0014, new BlockOfData(0x10, 16, 3)); // 25
            // These function-4 blocks hold the M360 process and diagnostic values. Mode0015 and
            // Mode0017 start at 1022 (0x03FE) with 30 registers, and Mode0016 and Mode0018 start
            // at 1052 (0x041C) with 14. The T1 methods use the first pair and the T10 methods the
            // second.
            fragmentOfData.Add(CommandSendingMode.Mode0015, new BlockOfData(1022, 30, 4)); // 26
            fragmentOfData.Add(CommandSendingMode.Mode0016, new BlockOfData(1052, 14, 4)); // 27
            fragmentOfData.Add(CommandSendingMode.Mode0017, new BlockOfData(0x03FE, 30, 4)); // 28
            fragmentOfData.Add(CommandSendingMode.Mode0018, new BlockOfData(0x041C, 14, 4)); // 29
            // Mode0019, Mode001A and Mode001B are the three M390 process blocks. All are
            // function-3 reads; the last one starts at 0x047A (register 1146).
            fragmentOfData.Add(CommandSendingMode.Mode0019, new BlockOfData(16, 20, 3)); // 30
            fragmentOfData.Add(CommandSendingMode.Mode001A, new BlockOfData(100, 10, 3)); // 31
            fragmentOfData.Add(CommandSendingMode.Mode001B, new BlockOfData(0x047A, 4, 3)); // 32
            // Mode001C and Mode001D read the M370 process values and alarms as input registers,
            // starting at 0x1010 (4112) and 0x1022 (4130).
            fragmentOfData.Add(CommandSendingMode.Mode001C, new BlockOfData(0x1010, 18, 4)); // 34
            fragmentOfData.Add(CommandSendingMode.Mode001D, new BlockOfData(0x1022, 4, 4)); // 35
        }
        #endregion

        #region События

        /// <summary>
        /// Raised after every block read by ReadAllVariables and once at the end of
        /// ReadAllVariablesM370. A full M390 read therefore raises it seven times.
        /// </summary>
        public event EventHandler AllVariablesUpdated;

        /// <summary>
        /// Raised once per ReadSomeProcessVariables call, after the listed variables are decoded
        /// and the log line is written.
        /// </summary>
        public event EventHandler ProcessVariablesUpdated;

        /// <summary>
        /// This event and the unit and setting events after it are raised only by their property
        /// setters, and only when the stored value actually changes.
        /// </summary>
        public event EventHandler FlowUnitsUpdated;

        public event EventHandler LiquidDensityUnitsUpdated;

        public event EventHandler TotalizerUnitsUpdated;

        public event EventHandler PulseCostUnitsUpdated;

        public event EventHandler NominalDiameterUpdated;

        public event EventHandler MassFlowRangeUnitsUpdated;

        public event EventHandler VolumeFlowRangeUnitsUpdated;

        public event EventHandler VolumeFlowUnitsUpdated;

        public event EventHandler TempUnitsUpdated;

        public event EventHandler VolumeTotalUnitsUpdated;

        public event EventHandler CurrentOutput1VariableUpdated;

        public event EventHandler CurrentOutput2VariableUpdated;

        public event EventHandler FrequencyOutputVariableUpdated;

        public event EventHandler ProcessVariableUpdated;

        public event EventHandler MeasEnvironmentUpdated;

        public event EventHandler LowerSensorRangeUpdated;

        public event EventHandler UpperSensorRangeUpdated;

        public event EventHandler MinSignalAmplitudeUpdated;

        public event EventHandler LevelLimitA0Updated;

        public event EventHandler LevelHiLimitA0Updated;

        public event EventHandler LevelLowLimitA0Updated;

        /// <summary>
        /// Fires, when communication settings (speed, sleep time and address) are about to change
        /// </summary>
        public event EventHandler CommunicationParametersWillChange;

        /// <summary>
        /// Fires, when communication settings (speed, sleep time and address) have changed
        /// </summary>
        public event EventHandler CommunicationParametersChanged;

        /// <summary>
        /// Fires, when communication is controlled by the transmitter
        /// </summary>
        public event EventHandler IsCommunicatingPropertyUpdated;

        #endregion

        #region Свойства
        /// <summary>
        /// Its setter raises IsCommunicatingPropertyUpdated on every assignment, even an unchanged
        /// one. Each bus exchange therefore raises it twice: once with true before Send, and once
        /// with false from the finally block.
        /// </summary>
        public bool IsCommunicating
        {
            get
            {
                return this.isCommunicating;
            }

            private set
            {
                this.isCommunicating = value;
                if (this.IsCommunicatingPropertyUpdated != null)
                {
                    this.IsCommunicatingPropertyUpdated.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// The current status messages. The three status checks replace this list, and callers may
        /// also assign their own.
        /// </summary>
        public List<string> TransmitterErrors
        {
            get
            {
                return this.transmitterErrors;
            }

            set
            {
                this.transmitterErrors = value;
            }
        }
        /// <summary>
        /// Gets or sets the specification variables.
        /// </summary>
        /// <value>
        /// The specification variables.
        /// </value>
        public List<Variable> SpecificationVariables
        {
            get
            {
                return this.specificationVariables;
            }

            set
            {
                this.specificationVariables = value;
            }
        }

        /// <summary>
        /// Gets or sets the factory variables.
        /// </summary>
        /// <value>
        /// The factory variables.
        /// </value>
        public List<Variable> FactoryVariables
        {
            get
            {
                return this.factoryVariables;
            }

            set
            {
                this.factoryVariables = value;
            }
        }

        /// <summary>
        /// Gets or sets the enumerations.
        /// </summary>
        /// <value>
        /// The enumerations.
        /// </value>
        public List<Enumeration> Enumerations
        {
            get
            {
                return this.enumerations;
            }

            set
            {
                this.enumerations = value;
            }
        }

        /// <summary>
        /// Gets or sets the factory enumerations.
        /// </summary>
        /// <value>
        /// The factory enumerations.
        /// </value>
        public List<Enumeration> FactoryEnumerations
        {
            get
            {
                return this.factoryEnumerations;
            }

            set
            {
                this.factoryEnumerations = value;
            }
        }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        public byte Address { get; set; }

        /// <summary>
        /// Gets or sets the delay.
        /// </summary>
        /// <value>
        /// The delay.
        /// </value>
        public uint Delay { get; set; }

        /// <summary>
        /// Gets or sets the flow units.
        /// </summary>
        /// <value>
        /// The flow units.
        /// </value>
        public string FlowUnits
        {
            get
            {
                return this.flowUnits;
            }

            // Strings compare by value here. parseVariableTypeAndValue reads this field for
            // UShortToFloatBasedOnNomDiameter variables, so set it before those variables are
            // decoded if their limits should be converted.
            set
            {
                if (this.flowUnits != value)
                {
                    this.flowUnits = value;
                    if (this.FlowUnitsUpdated != null)
                    {
                        this.FlowUnitsUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        public string TotalizerUnits
        {
            get
            {
                return this.totalizerUnits;
            }

            set
            {
                if (this.totalizerUnits != value)
                {
                    this.totalizerUnits = value;
                    if (this.TotalizerUnitsUpdated != null)
                    {
                        this.TotalizerUnitsUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        public string LiquidDensityUnits
        {
            get
            {
                return this.liquidDensityUnits;
            }

            set
            {
                if (this.liquidDensityUnits != value)
                {
                    this.liquidDensityUnits = value;
                    if (this.LiquidDensityUnitsUpdated != null)
                    {
                        this.LiquidDensityUnitsUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public string PulseCostUnits
        {
            get
            {
                return this.pulseCostUnits;
            }

            set
            {
                if (this.pulseCostUnits != value)
                {
                    this.pulseCostUnits = value;
                    if (this.PulseCostUnitsUpdated != null)
                    {
                        this.PulseCostUnitsUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public string NominalDiameter
        {
            get
            {
                return this.nominalDiameter;
            }

            // Works together with FlowUnits. Both must be non-null before a nominal-diameter
            // variable is decoded, or its limits fall back to the full float range.
            set
            {
                if (this.nominalDiameter != value)
                {
                    this.nominalDiameter = value;
                    if (this.NominalDiameterUpdated != null)
                    {
                        this.NominalDiameterUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public string MassFlowRangeUnits
        {
            get
            {
                return this.massFlowRangeUnits;
            }

            set
            {
                if (this.massFlowRangeUnits != value)
                {
                    this.massFlowRangeUnits = value;
                    if (this.MassFlowRangeUnitsUpdated != null)
                    {
                        this.MassFlowRangeUnitsUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public string VolumeFlowRangeUnits
        {
            get
            {
                return this.volumeFlowRangeUnits;
            }

            set
            {
                if (this.volumeFlowRangeUnits != value)
                {
                    this.volumeFlowRangeUnits = value;
                    if (this.VolumeFlowRangeUnitsUpdated != null)
                    {
                        this.VolumeFlowRangeUnitsUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public string VolumeFlowUnits
        {
            get
            {
                return this.volumeFlowUnits;
            }

            set
            {
                if (this.volumeFlowUnits != value)
                {
                    this.volumeFlowUnits = value;
                    if (this.VolumeFlowUnitsUpdated != null)
                    {
                        this.VolumeFlowUnitsUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public string TempUnits
        {
            get
            {
                return this.tempUnits;
            }

            set
            {
                if (this.tempUnits != value)
                {
                    this.tempUnits = value;
                    if (this.TempUnitsUpdated != null)
                    {
                        this.TempUnitsUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public string VolumeTotalUnits
        {
            get
            {
                return this.volumeTotalUnits;
            }

            set
            {
                if (this.volumeTotalUnits != value)
                {
                    this.volumeTotalUnits = value;
                    if (this.VolumeTotalUnitsUpdated != null)
                    {
                        this.VolumeTotalUnitsUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public string CurrentOutput1Variable
        {
            get
            {
                return this.currentOutput1Variable;
            }

            set
            {
                if (this.currentOutput1Variable != value)
                {
                    this.currentOutput1Variable = value;
                    if (this.CurrentOutput1VariableUpdated != null)
                    {
                        this.CurrentOutput1VariableUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public string CurrentOutput2Variable
        {
            get
            {
                return this.currentOutput2Variable;
            }

            set
            {
                if (this.currentOutput2Variable != value)
                {
                    this.currentOutput2Variable = value;
                    if (this.CurrentOutput2VariableUpdated != null)
                    {
                        this.CurrentOutput2VariableUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public string FrequencyOutputVariable
        {
            get
            {
                return this.frequencyOutputVariable;
            }

            set
            {
                if (this.frequencyOutputVariable != value)
                {
                    this.frequencyOutputVariable = value;
                    if (this.FrequencyOutputVariableUpdated != null)
                    {
                        this.FrequencyOutputVariableUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        public string ProcessVariable
        {
            get
            {
                return this.processVariable;
            }

            set
            {
                if (this.processVariable != value)
                {
                    this.processVariable = value;
                    if (this.ProcessVariableUpdated != null)
                    {
                        this.ProcessVariableUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public string MeasEnvironment
        {
            get
            {
                return this.measEnvironment;
            }

            set
            {
                if (this.measEnvironment != value)
                {
                    this.measEnvironment = value;
                    if (this.MeasEnvironmentUpdated != null)
                    {
                        this.MeasEnvironmentUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public float LowerSensorRange
        {
            get
            {
                return this.lowerSensorRange;
            }

            // Float != is true when either side is NaN, so assigning NaN raises the event on every
            // set.
            set
            {
                if (this.lowerSensorRange != value)
                {
                    this.lowerSensorRange = value;
                    if (this.LowerSensorRangeUpdated != null)
                    {
                        this.LowerSensorRangeUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public float UpperSensorRange
        {
            get
            {
                return this.upperSensorRange;
            }

            set
            {
                if (this.upperSensorRange != value)
                {
                    this.upperSensorRange = value;
                    if (this.UpperSensorRangeUpdated != null)
                    {
                        this.UpperSensorRangeUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public float MinSignalAmplitude
        {
            get
            {
                return this.minSignalAmplitude;
            }

            set
            {
                if (this.minSignalAmplitude != value)
                {
                    this.minSignalAmplitude = value;
                    if (this.MinSignalAmplitudeUpdated != null)
                    {
                        this.MinSignalAmplitudeUpdated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public float LevelLimitA0
        {
            get
            {
                return this.levelLimitA0;
            }

            set
            {
                if (this.levelLimitA0 != value)
                {
                    this.levelLimitA0 = value;
                    if (this.LevelLimitA0Updated != null)
                    {
                        this.LevelLimitA0Updated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public float LevelHiLimitA0
        {
            get
            {
                return this.levelHiLimitA0;
            }

            set
            {
                if (this.levelHiLimitA0 != value)
                {
                    this.levelHiLimitA0 = value;
                    if (this.LevelHiLimitA0Updated != null)
                    {
                        this.LevelHiLimitA0Updated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public float LevelLowLimitA0
        {
            get
            {
                return this.levelLowLimitA0;
            }

            set
            {
                if (this.levelLowLimitA0 != value)
                {
                    this.levelLowLimitA0 = value;
                    if (this.LevelLowLimitA0Updated != null)
                    {
                        this.LevelLowLimitA0Updated.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
        public ushort PasswordM370
        {
            get
            {
                return this.passwordM370;
            }

            // Plain storage with no event. Setting the password here doesn't send anything to the
            // device.
            set
            {
                this.passwordM370 = value;
            }
        }
        public uint PasswordM360
        {
            get
            {
                return this.passwordM360;
            }

            set
            {
                this.passwordM360 = value;
            }
        }
        public bool EnteredPasswordM360
        {
            get
            {
                return this.enteredPasswordM360;
            }

            set
            {
                this.enteredPasswordM360 = value;
            }
        }
        /// <summary>
        /// Gets or sets the float format
        /// </summary>
        /// <value>
        /// The float format.
        /// </value> 
        public string FloatFormat
        {
            get
            {
                return this.floatFormat;
            }

            // Reads pass this to VariableHelper as it is. Before any write, prepareVariableToSend
            // requires it to be one of "0,1,2,3", "2,3,0,1", "1,0,3,2" or "3,2,1,0".
            set
            {
                this.floatFormat = value;
            }
        }

        /// <summary>
        /// Gets or sets the speed.
        /// </summary>
        /// <value>
        /// The speed.
        /// </value>
        public int Speed
        {
            get
            {
                return this.speed;
            }

            // Only stores the number. Neither the serial port nor the ToString label changes.
            set
            {
                this.speed = value;
            }
        }

        /// <summary>
        /// Gets or sets the parity.
        /// </summary>
        /// <value>
        /// The parity.
        /// </value>
        public int Parity
        {
            get
            {
                return this.parity;
            }

            set
            {
                this.parity = value;
            }
        }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>
        /// The model.
        /// </value>
        public ushort Model { get; set; }

        /// <summary>
        /// Gets or sets the submodel.
        /// </summary>
        /// <value>
        /// The submodel.
        /// </value>
        public ushort Submodel { get; set; }

        /// <summary>
        /// Gets or sets serial number of the transmitter
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        public uint SerialNumber { get; set; }

        #endregion

        #region Методы

        /// <summary>
        /// Gets the variable.
        /// </summary>
        /// <param name="variableName">Name of the variable.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">Can't get variable cause required variable name is null.</exception>
        public Variable GetVariable(string variableName)
        {
            // Does a linear search and returns the first exact name match, or null when none
            // matches. The process lists built below pass such nulls on without checking.
            Contract.Requires<ArgumentNullException>(variableName != null, Localization.strVariableNameIsNull);

            return specificationVariables.Find(x => x.Name == variableName);
        }
        /// <summary>
        /// Resolves EnumTypeInfo for every catalogue variable that has an EnumType, against the
        /// regular enumerations. The first unknown type throws ModelException and leaves the later
        /// variables unresolved.
        /// </summary>
        public void ParseEnumerations()
        {
            foreach (Variable variable in specificationVariables.Where(x => x.EnumType != null))
            {
                this.parseVariableEnumerationType(variable, this.enumerations);
            }
        }


        /// <summary>
        /// Copies a reply into the specification image, then extracts and decodes each listed
        /// variable from a fresh array of the whole image. A variable therefore reflects every
        /// block read so far, not only this reply. Any exception during extraction, enum resolution
        /// or decoding ends the loop and reaches the caller, before any update event.
        /// </summary>
        private void ParceBytes(IModbusCommand command, List<Variable> variables)
        {
            // заполняем массив байт, полученных от датчика (с 0 по 0х1100-2)
            // (в specificationVariablesValues всегда длина постоянная, даже если мы читаем часть переменных и число регистров в этой части меньше)
            for (byte i = 0; i <= (command.CountOfRegisters * 2) - 1; i++)
            {
                // For example, Mode0001 starts at register 79 with 11 registers, so reply bytes 0
                // to 21 land in image bytes 158 to 179. The counter is a byte, which holds for
                // blocks of up to 127 registers; the largest block here is 124 registers, or 248
                // bytes.
                this.specificationVariablesValues[i + (command.RegisterStartAddress * 2)] = command.ResponseData[i];
            }

            foreach (Variable variable in variables)
            {
                // Enum types are resolved before decoding, because Enum and FloatToByte values are
                // looked up through EnumTypeInfo inside parseVariableTypeAndValue.
                byte[] valueArray = VariableHelper.FindVariableValue(variable, this.specificationVariablesValues.ToArray());
                if (variable.EnumType != null)
                {
                    this.parseVariableEnumerationType(variable, this.enumerations);
                }

                // false makes getEnumItem search the regular enumerations and return null for an
                // unknown code instead of adding a placeholder.
                this.parseVariableTypeAndValue(variable, valueArray, false);
            }
        }

        /// <summary>
        /// Follows the same steps as ParceBytes against the process image. Enum items also come
        /// from the regular list, and the first failing variable likewise ends the loop and reaches
        /// the caller.
        /// </summary>
        private void ParceProcessBytes(IModbusCommand command, List<Variable> variables)
        {
            // заполняем массив байт, полученных от датчика (с 0 по 0х1100-2)
            // (в processValues всегда длина постоянная, даже если мы читаем часть переменных и число регистров в этой части меньше)
            for (byte i = 0; i <= (command.CountOfRegisters * 2) - 1; i++)
            {
                this.processValues[i + (command.RegisterStartAddress * 2)] = command.ResponseData[i];
            }

            foreach (Variable variable in variables)
            {
                byte[] valueArray = VariableHelper.FindVariableValue(variable, this.processValues.ToArray());
                if (variable.EnumType != null)
                {
                    this.parseVariableEnumerationType(variable, this.enumerations);
                }

                this.parseVariableTypeAndValue(variable, valueArray, false);
            }
        }
        /// <summary>
        /// One function-3 block, Mode0013, covers every variable for models 300 and 305. If the
        /// device fails to answer, ModelException surfaces before the success line is logged.
        /// </summary>
        public void ReadAllVariablesM300or305()
        {
            this.ReadAllVariables(CommandSendingMode.Mode0013);
            this.responseLogger.Error("Успешно прочитаны все переменные!");
        }

        public void ReadAllVariablesM390()
        {

            // currentBlock only numbers the log lines. If a block throws, the loop stops, and the
            // later blocks keep whatever bytes the image last held.
            int currentBlock = 1;
            foreach (var mode in new CommandSendingMode[] {
                CommandSendingMode.Mode0000,
                CommandSendingMode.Mode0001,
                CommandSendingMode.Mode0002,
                CommandSendingMode.Mode0003,
                CommandSendingMode.Mode0004,
                CommandSendingMode.Mode0005,
                CommandSendingMode.Mode0006
            })
            {
                this.ReadAllVariables(mode);
                this.responseLogger.Error(string.Format("Переменные блока {0} успешно прочитаны!", currentBlock));
                currentBlock++;

            }

            this.responseLogger.Error("Успешно прочитаны все переменные!");
        }

        /// <summary>
        /// Reads the eight M360_T1 holding blocks in table order and raises AllVariablesUpdated
        /// after each one.
        /// </summary>
        public void ReadAllVariablesM360_T1()
        {
            int currentBlock = 1;
            foreach (var mode in new CommandSendingMode[] {
                CommandSendingMode.Mode000B,
                CommandSendingMode.Mode000C,
                CommandSendingMode.Mode000D,
                CommandSendingMode.Mode000E,
                CommandSendingMode.Mode000F,
                CommandSendingMode.Mode0010,
                CommandSendingMode.Mode0011,
                CommandSendingMode.Mode0012
            })
            {
                this.ReadAllVariables(mode);
                this.responseLogger.Error(string.Format("Переменные блока {0} успешно прочитаны!", currentBlock));
                currentBlock++;

            }

            this.responseLogger.Error("Успешно прочитаны все переменные!");

        }

        /// <summary>
        /// Reads the four M360_T10 holding blocks, which cover registers 1022 to 1393 and then 1464
        /// to 1481.
        /// </summary>
        public void ReadAllVariablesM360_T10()
        {
            int currentBlock = 1;
            foreach (var mode in new CommandSendingMode[] {
                CommandSendingMode.Mode0007,
                CommandSendingMode.Mode0008,
                CommandSendingMode.Mode0009,
                CommandSendingMode.Mode000A
            })
            {
                this.ReadAllVariables(mode);
                this.responseLogger.Error(string.Format("Переменные блока {0} успешно прочитаны!", currentBlock));
                currentBlock++;

            }

            this.responseLogger.Error("Успешно прочитаны все переменные!");

        }
        /// <summary>
        /// Reads one table block, decodes the whole specification catalogue against the updated
        /// image (not just the variables inside the block), then raises AllVariablesUpdated. Block
        /// modes fall outside the pause in SendReadCommand, so block reads follow one
        /// another without waiting.
        /// </summary>
        private void ReadAllVariables(CommandSendingMode mode)
        {
            IModbusCommand command = SendReadCommand(mode, fragmentOfData[mode].Command, fragmentOfData[mode].StartAddr, fragmentOfData[mode].NumOfRegs);
            this.ParceBytes(command, this.specificationVariables);
            if (this.AllVariablesUpdated != null)
            {
                this.AllVariablesUpdated.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Decodes only the variables passed in, against the process image. The success line is
        /// logged before ProcessVariablesUpdated fires, and a failed exchange throws before either
        /// happens.
        /// </summary>
        private void ReadSomeProcessVariables(CommandSendingMode mode, List<Variable> processVariables)
        {
            IModbusCommand command = SendReadCommand(mode, fragmentOfData[mode].Command, fragmentOfData[mode].StartAddr, fragmentOfData[mode].NumOfRegs);
            this.ParceProcessBytes(command, processVariables);
            this.responseLogger.Error("Прочитаны переменные процесса");
            if (this.ProcessVariablesUpdated != null)
            {
                this.ProcessVariablesUpdated.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The names must match catalogue entries exactly. Mode0014 reads registers 16 to 31 with
        /// function 3 into the process image.
        /// </summary>
        public void ReadProcessVariablesM300or305()
        {
            List<Variable> processVariables = new List<Variable>
                                              {
                                                  this.GetVariable("Мгновенный расход"),
                                                  this.GetVariable("Накопленный объём"),
                                                  this.GetVariable("Время наработки"),
                                                  this.GetVariable("Мгновенный расход в процентах"),
                                                  this.GetVariable("Температура")
                                              };
            this.ReadSomeProcessVariables(CommandSendingMode.Mode0014, processVariables);
        }

        /// <summary>
        /// Reads register 15 into the process image and decodes the two status variables from it.
        /// TestTransmitterStateInDynamicM390 relies on this to refresh their values before parsing
        /// them.
        /// </summary>
        public void ReadDynamicStatusM390()
        {
            List<Variable> processVariables = new List<Variable>
                                              {
                                                  this.GetVariable("Ошибки"),
                                                  this.GetVariable("Предупреждения"),
                                              };
            this.ReadSomeProcessVariables(CommandSendingMode.ModePress, processVariables);
        }

        /// <summary>
        /// Mode001C reads 18 input registers from register 4112. These ten names are the same ones
        /// ReadAllVariablesM370 skips.
        /// </summary>
        public void ReadProcessVariableM370()
        {
            List<Variable> processVariables = new List<Variable>
                                              {
                                                  this.GetVariable("Мгновенный расход"),
                                                  this.GetVariable("Мгновенная скорость"),
                                                  this.GetVariable("Процент от диапазона расхода"),
                                                  this.GetVariable("Мгновенный коэффициент проводимости"),
                                                  this.GetVariable("Целая часть накопленного объема в прямом направлении"),
                                                  this.GetVariable("Дробная часть накопленного объема в прямом направлении"),
                                                  this.GetVariable("Целая часть накопленного объема в обратном направлении"),
                                                  this.GetVariable("Дробная часть накопленного объема в обратном направлении"),
                                                  this.GetVariable("Единицы измерения расхода (регистр ввода)"),
                                                  this.GetVariable("Единицы измерения сумматора (регистр ввода)")
                                              };
            this.ReadSomeProcessVariables(CommandSendingMode.Mode001C, processVariables); 
        }
        /// <summary>
        /// Mode0015 reads 30 input registers from register 1022 into the process image for the T1
        /// variant.
        /// </summary>
        public void ReadProcessVariableM360_T1()
        {
            List<Variable> processVariables = new List<Variable>
                                              {
                                                  this.GetVariable("Массовый расход"),
                                                  this.GetVariable("Плотность среды"),
                                                  this.GetVariable("Температура процесса"),
                                                  this.GetVariable("Суммарная масса L"),
                                                  this.GetVariable("Суммарная масса H"),
                                                  this.GetVariable("Объемный расход"),
                                                  this.GetVariable("Суммарный объем L"),
                                                  this.GetVariable("Суммарный объем H"),
                                                  this.GetVariable("Массовое отношение группы A"),
                                                  this.GetVariable("Объемное отношение группы A"),
                                                  this.GetVariable("Нулевая точка в реальном времени")
                                              };
            this.ReadSomeProcessVariables(CommandSendingMode.Mode0015, processVariables);
        }

        /// <summary>
        /// Mode0016 reads the 14 diagnostic input registers that follow Mode0015, from register
        /// 1052.
        /// </summary>
        public void ReadDiagProcessVariableM360_T1()
        {
            List<Variable> processVariables = new List<Variable>
                                              {
                                                  this.GetVariable("Частота колебаний трубки"),
                                                  this.GetVariable("Амплитуда левой катушки детектора"),
                                                  this.GetVariable("Амплитуда правой катушки детектора"),
                                                  this.GetVariable("Фаза левой катушки детектора"),
                                                  this.GetVariable("Фаза правой катушки детектора"),
                                                  this.GetVariable("Разница во времени")
                                              };
            this.ReadSomeProcessVariables(CommandSendingMode.Mode0016, processVariables);
        }
        /// <summary>
        /// Uses the T10 windows, Mode0017 and Mode0018, which cover the same addresses as the T1
        /// pair but list different variable names.
        /// </summary>
        public void ReadProcessVariableM360_T10()
        {
            List<Variable> processVariables = new List<Variable>
                                              {
                                                  this.GetVariable("Массовый расход"),
                                                  this.GetVariable("Плотность"),
                                                  this.GetVariable("Температура трубки"),
                                                  this.GetVariable("Второстепенная температура"),
                                                  this.GetVariable("Суммарная масса L"),
                                                  this.GetVariable("Суммарная масса H"),
                                                  this.GetVariable("Объемный расход"),
                                                  this.GetVariable("Суммарный объем L"),
                                                  this.GetVariable("Суммарный объем H"),
                                                  this.GetVariable("Внутренняя скорость ПП"),
                                                  this.GetVariable("Число Рейнольдса ПП"),
                                                  this.GetVariable("Концентрация 1 (по массе)"),
                                                  this.GetVariable("Концентрация 2 (по объему)"),
                                                  this.GetVariable("Продолжительность включения"),
                                                  this.GetVariable("Динамический ноль")
                                              };
            this.ReadSomeProcessVariables(CommandSendingMode.Mode0017, processVariables);
        }

        public void ReadDiagProcessVariableM360_T10()
        {
            List<Variable> processVariables = new List<Variable>
                                              {
                                                  this.GetVariable("Задающая частота"),
                                                  this.GetVariable("Амплитуда возбуждения"),
                                                  this.GetVariable("Амплитуда левой катушки детектора"),
                                                  this.GetVariable("Амплитуда правой катушки детектора"),
                                                  this.GetVariable("Фаза левой катушки детектора"),
                                                  this.GetVariable("Фаза правой катушки детектора"),
                                                  this.GetVariable("Разница во времени")
                                              };
            this.ReadSomeProcessVariables(CommandSendingMode.Mode0018, processVariables);
        }

        /// <summary>
        /// Reads the catalogue one variable at a time through ReadVariable instead of by blocks. It
        /// skips "Пароль" and the ten input-register values that ReadProcessVariableM370 reads.
        /// Each read pauses 100 ms on model 370, so 40 variables take at least 4 s. A failing read
        /// throws before AllVariablesUpdated is raised.
        /// </summary>
        public void ReadAllVariablesM370()
        {
            foreach (Variable variable in this.specificationVariables)
            {
                if (!(variable.Name == "Пароль" ||
                    variable.Name == "Мгновенный расход" ||
                    variable.Name == "Мгновенная скорость" ||
                    variable.Name == "Процент от диапазона расхода" ||
                    variable.Name == "Мгновенный коэффициент проводимости" ||
                    variable.Name == "Целая часть накопленного объема в прямом направлении" ||
                    variable.Name == "Дробная часть накопленного объема в прямом направлении" ||
                    variable.Name == "Целая часть накопленного объема в обратном направлении" ||
                    variable.Name == "Дробная часть накопленного объема в обратном направлении" ||
                    variable.Name == "Единицы измерения расхода (регистр ввода)" ||
                    variable.Name == "Единицы измерения сумматора (регистр ввода)"))
                {
                    this.ReadVariable(variable);
                }
            }

            if (this.AllVariablesUpdated != null)
            {
                this.AllVariablesUpdated.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Mode001D reads four input registers from register 4130. TestTransmitterStateM370 later
        /// evaluates the decoded alarm values.
        /// </summary>
        public void ReadAlarmVariablesM370()
        {
            List<Variable> processVariables = new List<Variable>
                                              {
                                                  this.GetVariable("Аварийный сигнал превышения верхней уставки"),
                                                  this.GetVariable("Аварийный сигнал выхода за нижнюю уставку"),
                                                  this.GetVariable("Аварийный сигнал незаполненного трубопровода"),
                                                  this.GetVariable("Аварийный сигнал обрыва катушек")
                                              };
            this.ReadSomeProcessVariables(CommandSendingMode.Mode001D, processVariables);
        }

        /// <summary>
        /// Mode0019 reads 20 holding registers from register 16 into the process image for the
        /// seven first-part M390 values.
        /// </summary>
        public void ReadProcessVariablePart1M390()
        {
            List<Variable> processVariables = new List<Variable>
            {
                this.GetVariable("Мгновенный расход"),
                this.GetVariable("Накопленный объём"),
                this.GetVariable("Время наработки"),
                this.GetVariable("Мгновенный расход в процентах"),
                this.GetVariable("Температура"),
                this.GetVariable("Накопленная масса"),
                this.GetVariable("Частота вихреобразования")
            };
            this.ReadSomeProcessVariables(CommandSendingMode.Mode0019, processVariables);
        }

        /// <summary>
        /// Mode001A reads 10 holding registers from register 100 for the mass, volume, density,
        /// temperature and pressure values.
        /// </summary>
        public void ReadProcessVariablePart2M390()
        {
            List<Variable> processVariables = new List<Variable>()
            {
                this.GetVariable("Расход массовый"),
                this.GetVariable("Расход объемный"),
                this.GetVariable("Плотность"),
                this.GetVariable("Температура измеряемой среды"),
                this.GetVariable("Давление измеряемой среды")
            };
            this.ReadSomeProcessVariables(CommandSendingMode.Mode001A, processVariables);
        }

        /// <summary>
        /// Mode001B reads 4 registers from 0x047A (register 1146) for the averaged flow and the
        /// vortex signal level.
        /// </summary>
        public void ReadProcessVariablePart3M390()
        {
            List<Variable> processVariables = new List<Variable>()
            {
                this.GetVariable("Усредненное значение текущего объемного расхода"),
                this.GetVariable("Уровень входного сигнала вихрей")
            };
            this.ReadSomeProcessVariables(CommandSendingMode.Mode001B, processVariables);
        }

        /// <summary>
        /// Builds and sends one read command and returns it with its reply filled in; every block
        /// read and single read goes through here. The pause after Send applies only to the
        /// single-variable modes None and ReadInputRegisters: 100 ms for models 370 and 360, 60 ms
        /// for 300, 305 and 390, and none for block modes or other models.
        /// </summary>
        private IModbusCommand SendReadCommand(CommandSendingMode mode, byte cmd, ushort startAddr, byte numOfRegs)
        {
            IModbusCommand command = new ModbusCommand(
                                     cmd,
                                     mode,
                                     startAddr,
                                     numOfRegs,
                                     this.Address);

            // Copying Delay here on every read means a change to Delay takes effect with the next
            // read.
            this.frameTransmitterModbus.TotalDelay = this.Delay;

            try
            {
                // Set inside the try, so the finally block resets it even when Send throws.
                this.IsCommunicating = true;

                this.commandSenderModbus.Send(command);
                // это можно делать в CommandSedner, вместе со всеми затратками на формирование посылки, но не совсем универсально precisiondelay тогда можно делать в message processor
                if (mode == CommandSendingMode.ReadInputRegisters || mode == CommandSendingMode.None)
                {
                    if (this.Model == 370 || this.Model == 360)
                    {
                        Thread.Sleep(100);
                    }

                    if (this.Model == 300 || this.Model == 305 || this.Model == 390)
                    {
                        Thread.Sleep(60);
                    }
                }
            }
            catch (HardwareException ex)
            {
                var modelEx = new ModelException(string.Format(Localization.strErrorDuringReadingDeviceVariables, ex.Message, ex), ex);

                // The entry stored under the key true in the hardware exception's Data is copied
                // to the new exception, so callers that test for it still find it after wrapping.
                if (ex.Data.Contains(true))
                {
                    modelEx.Data.Add(true, true);
                }

                throw modelEx;
            }
            finally
            {
                this.IsCommunicating = false;
            }

            // Reached only after a successful Send, so ResponseData holds the requested registers
            // for the parser.
            return command;
        }

        /// <summary>
        /// Reads just the registers of one variable and decodes that variable alone.
        /// RegisterAddress is parsed as hex and the register count is rounded up: address "0410"
        /// with 1.5 registers reads 2 registers starting at register 1040. Input-register mode
        /// decodes from the process image, and any other mode from the specification image.
        /// </summary>
        public void ReadRegister(Variable variable, CommandSendingMode mode, byte cmd)
        {
            Contract.Requires<ArgumentNullException>(variable != null, Localization.strVariableIsNull);
            // Используем для чтения не стандартную для контейнера ReadAllVariables функцию, а конкретно для читаемой переменной

            List<Variable> currentVariable = new List<Variable>();

            currentVariable.Add(variable);

            // Определяем с какого регистра ридиковать и сколько ридиковать (регистры в датчике начинаются с 0)
            ushort fromWhichReg = ushort.Parse(variable.RegisterAddress, NumberStyles.HexNumber);
            // Rounding up keeps a discrete variable of 0.25 or 0.5 reading its whole register,
            // giving 1.
            byte howManyRegs = byte.Parse(Math.Ceiling(variable.CountOfRegisters).ToString());

            // Чтение конкретных регистров (из специф пространства)
            IModbusCommand command = this.SendReadCommand(mode, cmd, fromWhichReg, howManyRegs);

            // The image follows mode, not cmd. A function-4 read through another mode would still
            // be written into the specification image.
            Action<IModbusCommand> action = mode == CommandSendingMode.ReadInputRegisters ? c => this.ParceProcessBytes(c, currentVariable) : c => this.ParceBytes(c, currentVariable);

            action(command);

            this.responseLogger.Error(string.Format("Прочитана переменная: {0}", variable.Name));
        }

        /// <summary>
        /// Function 4 with the process image, pausing 100 ms or 60 ms afterwards depending on the
        /// model.
        /// </summary>
        public void ReadInputRegisters(Variable variable)
        {
            this.ReadRegister(variable, CommandSendingMode.ReadInputRegisters, 4);
        }

        /// <summary>
        /// Function 3 with the specification image. Used by ReadAllVariablesM370 and
        /// TestTransmitterState.
        /// </summary>
        public void ReadVariable(Variable variable)
        {
            this.ReadRegister(variable, CommandSendingMode.None, 3);  
        }

        /// <summary>
        /// Reads one factory variable with function 3 and decodes it straight from the reply
        /// through FindFactoryVariableValue; factoryVariablesValues is never consulted. Enum items
        /// come from factoryEnumerations, where an unknown code becomes an added "Undefined (n)"
        /// item instead of null. The fixed 50 ms pause follows every successful send, whatever the
        /// model.
        /// </summary>
        public void ReadFactoryVariable(Variable variable)
        {
            Contract.Requires<ArgumentNullException>(variable != null, Localization.strVariableIsNull);
            // Определяем с какого регистра ридиковать и сколько ридиковать (регистры в датчике начинаются с 0)
            ushort fromWhichReg = ushort.Parse(variable.RegisterAddress, NumberStyles.HexNumber);
            byte howManyRegs = byte.Parse(Math.Ceiling(variable.CountOfRegisters).ToString());

            // Чтение конкретных регистров (из заводского пространства)
            IModbusCommand command = new ModbusCommand(
                                     0x03, 
                                     CommandSendingMode.None, 
                                     fromWhichReg, 
                                     howManyRegs, 
                                     this.Address);

            this.frameTransmitterModbus.TotalDelay = this.Delay;
            byte[] valueArray;

            try
            {
                this.IsCommunicating = true;

                this.commandSenderModbus.Send(command);
                // This fixed pause is used here instead of the model-dependent one in
                // SendReadCommand, because this read doesn't go through that method.
                Thread.Sleep(50);
            }
            catch (HardwareException ex)
            {
                var modelEx = new ModelException(
                    string.Format(Localization.strErrorDuringReadingFactoryVariable, variable.Name, ex.Message, ex), 
                    ex);

                if (ex.Data.Contains(true))
                {
                    modelEx.Data.Add(true, true);
                }

                throw modelEx;
            }
            finally
            {
                this.IsCommunicating = false;
            }

            // Вытаскивание из массива необходимой переменной
            valueArray = VariableHelper.FindFactoryVariableValue(variable, command.ResponseData.ToArray());

            if (variable.EnumType != null)
            {
                this.parseVariableEnumerationType(variable, this.factoryEnumerations);
            }

            // true selects the factory enumerations and allows placeholder items for unknown
            // codes.
            this.parseVariableTypeAndValue(variable, valueArray, true);  // парсим заводское пространство

            this.responseLogger.Error(string.Format("Прочитана заводская переменная: {0}", variable.Name));
        }

        /// <summary>
        /// Write the some variables
        /// </summary>
        /// <param name="variablesToChange">names of the variables to change</param>
        /// <param name="valuesToWrite">values of variables to write, written by the same 
        /// order as its names in variablesToChange</param>
        /// <param name="isFactoryWriting">if true, will write into inner M370 array and factory variables valueArray array;
        /// otherwise, will write into inner M370 array and specifications variables valueArray array</param>
        public void _WriteSomeVariables(List<string> variablesToChange, List<object> valuesToWrite, bool isFactoryWriting)
        {
            // Writes one related group of specification or factory variables in a single
            // function-16 (0x10) request. prepareVariableToSend works out the register span and
            // its bytes, and for models 300, 305 and 390 it first reads that span back. The count
            // sent is the byte length halved, so 8 bytes give 4 registers.
            Contract.Requires<ArgumentNullException>(variablesToChange != null, Localization.strVariablesIsNull);
            Contract.Requires<ArgumentNullException>(valuesToWrite != null, Localization.strCountOfNamesOfVariablesToChangeAndCounOfvaluesToWriteNotCoincide);
            // All three checks throw ArgumentNullException, including the count mismatch.
            Contract.Requires<ArgumentNullException>(variablesToChange.Count == valuesToWrite.Count, Localization.strCountOfNamesOfVariablesToChangeAndCounOfvaluesToWriteNotCoincide);

            List<Variable> variables = this.specificationVariables;
            if (isFactoryWriting)
            {
                variables = this.factoryVariables;
            }

            // firstRegAddrToSend comes back as the lowest register address in the group.
            byte[] preparedValueArray = this.prepareVariableToSend(variablesToChange, valuesToWrite, variables, this.floatFormat, out var firstRegAddrToSend);

            IModbusCommand command = new ModbusCommand(
                0x10,
                CommandSendingMode.Write,
                firstRegAddrToSend,
                (byte)(preparedValueArray.Length / 2),
                this.Address,
                preparedValueArray);

            try
            {
                this.IsCommunicating = true;

                this.commandSenderModbus.Send(command);
                // A 60 ms pause follows every successful write from this method, whatever the
                // model.
                Thread.Sleep(60);
            }
            catch (HardwareException ex)
            {
                var modelEx = new ModelException(
                    string.Format(Localization.strErrorDuringWritingDataToDevice, string.Join(", ", variablesToChange), ex.Message, ex),
                    ex);

                if (ex.Data.Contains(true))
                {
                    modelEx.Data.Add(true, true);
                }

                throw modelEx;
            }
            finally
            {
                this.IsCommunicating = false;
            }

            // Записывает переменную в память датчика и в динамический массив
            // valueArray таким образом. В этот массив пишут свои переменные 
            // все остальные потоки. У них, естественно, есть свои 
            // эксклюзивные блокировки этого массива
            if (isFactoryWriting)
            {
                // Only factory writes mirror the sent bytes, starting at register × 2: a write
                // from register 100 with 4 bytes updates bytes 200 to 203. The specification image
                // keeps its old bytes until the next read.
                for (int i = 0; i < preparedValueArray.Length; i++)
                {
                    this.factoryVariablesValues[(firstRegAddrToSend * 2) + i] = preparedValueArray[i];
                }
            }

            // Выводим сообщение об успешной записи
            variablesToChange.ForEach((string x) => 
            {
                // Null names are skipped. Success messages go through the response logger's Error
                // method, which every log line in this class uses.
                if (x != null)
                {
                    this.responseLogger.Error(string.Format("Записана переменная: {0}", x));
                }
            });
        }

        /// <summary>
        /// Writes Variable objects directly, without prepareVariableToSend. Values are converted in
        /// list order and joined end to end from the first variable's hex RegisterAddress, so the
        /// variables must be contiguous and in address order. There is no read-back and no pause,
        /// and neither image is updated.
        /// </summary>
        public void WriteSomeVariables(List<Variable> variablesToChange, List<object> valuesToWrite)
        {
            Contract.Requires<ArgumentNullException>(variablesToChange != null, Localization.strVariablesIsNull);
            Contract.Requires<ArgumentNullException>(valuesToWrite != null, Localization.strValuesIsNull);

            List<byte> preparedValueArray = new List<byte>();

            // Определяем с какого регистра ридиковать и сколько ридиковать (регистры в датчике начинаются с 0)
            ushort fromWhichReg = ushort.Parse(variablesToChange[0].RegisterAddress, NumberStyles.HexNumber);

            // Подготовка массива байт для посылки Modbus
            // Прокручиваем по всем переменным
            float howManyRegs = 0; // количество регистров
            // iter indexes valuesToWrite and advances only when bytes are added, so there are
            // fewer values than variables whenever discrete pairs occur.
            int iter = 0;
            bool isSecondOfPair = false;

            // Discrete variables (below half a register) are paired. The first of each pair only
            // flips isSecondOfPair; the second converts the next value using its own metadata. For
            // example, four variables of 0.25 give 1 register and consume two values, one for the
            // 2nd and one for the 4th; two variables of 2 registers give 4 registers and two values.
            foreach (Variable var in variablesToChange)
            {
                // The count is added to the register total before the discrete test.
                float countOfRegisters = var.CountOfRegisters;
                howManyRegs += countOfRegisters;

                // Когда регистры дискретные
                if (countOfRegisters < 0.5)
                {
                    // Два дискретных регистра опрашиваются одновременно (assumption: по четное кол-во дискретных регистров)
                    if (isSecondOfPair) // Если обработан элемент в четной ячейке
                    {
                        byte[] convertedBytes = VariableHelper.ValueToBytes(valuesToWrite[iter], var, this.FloatFormat);
                        preparedValueArray.AddRange(convertedBytes);
                        iter++;
                    }

                    isSecondOfPair = !isSecondOfPair; // прибавляем true, т.е. false переходит в true и наоборот.
                }
                else // Когда не дискретные регистры
                {
                    // Whole-register variables each consume one value and append every converted
                    // byte.
                    byte[] convertedBytes = VariableHelper.ValueToBytes(valuesToWrite[iter], var, this.FloatFormat);
                    preparedValueArray.AddRange(convertedBytes);
                    iter++;
                }
            }

            // Определяем сколько регистров опрашиваем исходя из того, сколько нам необходимо передать переменных
            byte howManyRegsConvert = System.Convert.ToByte(howManyRegs);

            // The register count comes from Convert.ToByte on the float sum, which rounds to the
            // nearest whole number with ties to even and throws OverflowException above 255.
            IModbusCommand command = new ModbusCommand(
                0x10,
                CommandSendingMode.Write,
                fromWhichReg,
                howManyRegsConvert,
                this.Address,
                preparedValueArray.ToArray());

            try
            {
                this.IsCommunicating = true;

                this.commandSenderModbus.Send(command);
            }
            catch (HardwareException ex)
            {
                var modelEx = new ModelException(
                    string.Format(Localization.strErrorDuringWritingDataToDevice, string.Join(",", variablesToChange.Select(b => b.Name)), ex.Message, ex),
                    ex);

                if (ex.Data.Contains(true))
                {
                    modelEx.Data.Add(true, true);
                }

                throw modelEx;
            }
            finally
            {
                this.IsCommunicating = false;
            }

            // Выводим сообщение об успешной записи
            variablesToChange.ForEach(x =>
            {
                if (x.Name != null)
                {
                    this.responseLogger.Error(string.Format("Записана переменная: {0}", x.Name));
                }
            });
        }

        /// <summary>
        /// Write the some variables
        /// </summary>
        /// <param name="variablesToChange">names of the variables to change (declared in txt file)</param>
        /// <param name="valuesToWrite">the values of variables to write, ordered as their names in variablesToChange</param>
        public void WriteVariableM370(List<string> variablesToChange, List<object> valuesToWrite)
        {
            // Uses the same group preparation as _WriteSomeVariables, always against the
            // specification catalogue. It sends with function 6 (0x06), the single-register write,
            // and then pauses 100 ms. The register count passed is still the byte length halved,
            // and neither image is updated.
            Contract.Requires<ArgumentNullException>(variablesToChange != null, Localization.strVariablesIsNull);
            Contract.Requires<ArgumentNullException>(valuesToWrite != null, Localization.strCountOfNamesOfVariablesToChangeAndCounOfvaluesToWriteNotCoincide);
            Contract.Requires<ArgumentNullException>(variablesToChange.Count == valuesToWrite.Count, Localization.strCountOfNamesOfVariablesToChangeAndCounOfvaluesToWriteNotCoincide);

            List<Variable> variables = this.specificationVariables;

            // Подготовка массива байт для посылки Modbus
            byte[] preparedValueArray = this.prepareVariableToSend(variablesToChange, valuesToWrite, variables, this.floatFormat, out var firstRegAddrToSend);

            IModbusCommand commandForWrite = new ModbusCommand(
                0x06,
                CommandSendingMode.Write,
                firstRegAddrToSend,
                (byte)(preparedValueArray.Length / 2),
                this.Address,
                preparedValueArray);

            try
            {
                this.IsCommunicating = true;

                this.commandSenderModbus.Send(commandForWrite);
                Thread.Sleep(100);
            }
            catch (HardwareException ex)
            {
                var modelEx = new ModelException(
                    string.Format(Localization.strErrorDuringWritingDataToDevice, string.Join(", ", variablesToChange), ex.Message, ex),
                    ex);

                if (ex.Data.Contains(true))
                {
                    modelEx.Data.Add(true, true);
                }

                throw modelEx;
            }
            finally
            {
                this.IsCommunicating = false;
            }

            // Выводим сообщение об успешной записи
            variablesToChange.ForEach(x =>
                                      {
                                          if (x != null)
                                          {
                                              this.responseLogger.Error(string.Format("Записана переменная: {0}", x));
                                          }
                                      });
        }
        /// <summary>
        /// Write the some variables
        /// </summary>
        /// <param name="variablesToChange">names of the variables to change (declared in txt file)</param>
        /// <param name="valuesToWrite">the values of variables to write, ordered as their names in variablesToChange</param>
        public void WriteVariableM360(List<string> variablesToChange, List<object> valuesToWrite)
        {
            // Identical to WriteVariableM370 except that it sends function 0x10, the
            // multi-register write, so a group spanning several registers goes out in one request.
            Contract.Requires<ArgumentNullException>(variablesToChange != null, Localization.strVariablesIsNull);
            Contract.Requires<ArgumentNullException>(valuesToWrite != null, Localization.strCountOfNamesOfVariablesToChangeAndCounOfvaluesToWriteNotCoincide);
            Contract.Requires<ArgumentNullException>(variablesToChange.Count == valuesToWrite.Count, Localization.strCountOfNamesOfVariablesToChangeAndCounOfvaluesToWriteNotCoincide);

            List<Variable> variables = this.specificationVariables;

            // Подготовка массива байт для посылки Modbus
            byte[] preparedValueArray = this.prepareVariableToSend(variablesToChange, valuesToWrite, variables, this.floatFormat, out var firstRegAddrToSend);

            IModbusCommand commandForWrite = new ModbusCommand(
                0x10,
                CommandSendingMode.Write,
                firstRegAddrToSend,
                (byte)(preparedValueArray.Length / 2),
                this.Address,
                preparedValueArray);

            try
            {
                this.IsCommunicating = true;

                this.commandSenderModbus.Send(commandForWrite);
                Thread.Sleep(100);
            }
            catch (HardwareException ex)
            {
                var modelEx = new ModelException(
                    string.Format(Localization.strErrorDuringWritingDataToDevice, string.Join(", ", variablesToChange), ex.Message, ex),
                    ex);

                if (ex.Data.Contains(true))
                {
                    modelEx.Data.Add(true, true);
                }

                throw modelEx;
            }
            finally
            {
                this.IsCommunicating = false;
            }

            // Выводим сообщение об успешной записи
            variablesToChange.ForEach(x =>
            {
                if (x != null)
                {
                    this.responseLogger.Error(string.Format("Записана переменная: {0}", x));
                }
            });
        }

        /// <summary>
        /// Reads the variables "Ошибки" and "Предупреждения" as single holding registers. Their
        /// byte values become messages through the model-390 parser or the general one, and a
        /// summary plus each message goes to the status logger. Both names must exist in the
        /// catalogue, because ReadVariable's contract rejects null.
        /// </summary>
        public void TestTransmitterState()
        {
            // Clearing first empties the list callers may be holding; the new list from the parser
            // then replaces it.
            this.transmitterErrors.Clear();

            Variable error = this.GetVariable("Ошибки");

            Variable warning = this.GetVariable("Предупреждения");
            this.ReadVariable(error);
            this.ReadVariable(warning);

            // Throws if either value isn't a number from 0 to 255. A null value converts to 0 and
            // produces no messages for that byte.
            this.transmitterErrors = this.Model == 390 ? this.refreshTransmitterErrorsM390() : this.refreshTransmitterErrors();

            this.statusLogger.Error(this.transmitterErrors.Count > 0 ? "В датчике обнаружены ошибки" : "В датчике ошибок не обнаружено");
            foreach (string message in this.transmitterErrors)
            {
                this.statusLogger.Error(message);
            }
        }

        /// <summary>
        /// Refreshes the same two variables through the ModePress block and replaces
        /// TransmitterErrors. Unlike TestTransmitterState, it logs nothing to the status logger.
        /// </summary>
        public void TestTransmitterStateInDynamicM390()
        {
            this.transmitterErrors.Clear();

            this.ReadDynamicStatusM390();

            this.transmitterErrors = this.refreshTransmitterErrorsM390();
        }

        /// <summary>
        /// Does no bus traffic. It tests the alarm values already decoded by
        /// ReadAlarmVariablesM370, each of which must hold an EnumItem. A nonzero EnumValue at
        /// position i adds ModbusNamesM370.Errors[i], so the order of names here must match that
        /// table; with only the third alarm set, the result holds Errors[2] alone.
        /// </summary>
        public void TestTransmitterStateM370()
        {
            List<string> errors = new List<string>(4);
            int index = 0;
            this.transmitterErrors.Clear();

            List<string> names = new List<string>
            {
                "Аварийный сигнал превышения верхней уставки",
                "Аварийный сигнал выхода за нижнюю уставку",
                "Аварийный сигнал незаполненного трубопровода",
                "Аварийный сигнал обрыва катушек"
            };
            foreach (string name in names)
            {
                var alarm = this.GetVariable(name);
                // Casts Value to EnumItem, so an alarm that was never decoded (null value) or
                // whose name is missing throws here.
                var b = Convert.ToByte(((EnumItem)alarm.Value).EnumValue);
                if (b != 0)
                {
                    errors.Add(ModbusNamesM370.Errors[index]);
                }

                index++;
            }

            this.transmitterErrors = errors;

            this.statusLogger.Error(this.transmitterErrors.Count > 0 ? "В датчике обнаружены ошибки" : "В датчике ошибок не обнаружено");
            foreach (string warning in this.transmitterErrors)
            {
                this.statusLogger.Error(warning);
            }
        }
        /// <summary>
        /// Builds the byte image of one write group. The group is the catalogue variable named
        /// first in the list plus every variable whose WriteOnlyWith equals that name, and the
        /// caller must list every member. dispirity counts the members and subtracts one for each
        /// listed name that matches a member. For example, group A plus B (WriteOnlyWith A) counts
        /// 2: names [A, B] bring it to 0, while names [A] leave 1 and throw ModelException.
        /// </summary>
        private byte[] prepareVariableToSend(List<string> namesOfVariablesToChange, List<object> valuesToWrite, List<Variable> variables, string floatFormat, out ushort registerStartAddressToSend)
        {
            Contract.Requires<ArgumentNullException>(namesOfVariablesToChange != null && namesOfVariablesToChange.Count != 0, Localization.strNamesOfVariablesToChangeIsNullOrEmpty);
            Contract.Requires<ArgumentNullException>(valuesToWrite != null && valuesToWrite.Count != 0, Localization.strValuesToWriteIsNullOrEmpty);
            Contract.Requires<ArgumentNullException>(namesOfVariablesToChange.Count == valuesToWrite.Count, Localization.strCountOfNamesOfVariablesToChangeAndCounOfvaluesToWriteNotCoincide);
            Contract.Requires<ArgumentNullException>(variables != null && variables.Count != 0, Localization.strVariablesIsNullOrEmpty);
            Contract.Requires<ArgumentNullException>(floatFormat != null, Localization.strFloatFormatIsNull);
            // The format is checked here, before any conversion, so an unknown byte order fails
            // before the device is touched.
            Contract.Requires<ArgumentException>(floatFormat == "0,1,2,3" || floatFormat == "2,3,0,1" || floatFormat == "1,0,3,2" || floatFormat == "3,2,1,0", "Invalid float format");

            // На всякий случай будем показывать о том, что мы ищем, поэтому произносим первую переменную, которая будет на входе
            string firstVariable = namesOfVariablesToChange[0];
            int dispirity = 0;
            int savedIterOfValues = 0;

            // Создаём динамический список для хранения всех сопутствующих для данной переменной
            // Причём первой мы добавляем переменную, которую будем изменять изначально
            List<Variable> allRelatedVariables = new List<Variable>();

            // Добавляем все сопутствующие переменные (только тут)
            foreach (Variable simpleVar in variables)
            {
                if (firstVariable == simpleVar.Name)
                {
                    allRelatedVariables.Add(simpleVar);
                    dispirity++; // кол-во таких переменных должно в итоге быть 0
                }
            }
            // Members are appended in catalogue order after the named variable. Values are
            // consumed later in that group order, not in the order of the names, so valuesToWrite
            // must follow it. A name outside the group leaves the count unchanged and receives no
            // value.
            foreach (Variable supVar in variables)
            {
                if (supVar.WriteOnlyWith == firstVariable)
                {
                    allRelatedVariables.Add(supVar);
                    dispirity++; // кол-во таких переменных должно в итоге быть 0
                }
            }

            // Удаляем из диспарити сумму
            foreach (string name in namesOfVariablesToChange)
            {
                foreach (Variable relatedVariable in allRelatedVariables)
                {
                    if (name == relatedVariable.Name)
                    {
                        // A name listed twice subtracts twice, so duplicates can offset a missing
                        // member.
                        dispirity--;
                    }
                }
            }

            if (dispirity != 0 || allRelatedVariables.Count == 0) // Получилось, что переменных больше, чем мы ищем, рвать шаблон, полетим за ошибкой
            {
                throw new ModelException(string.Format(Localization.strErrorDuringWritingRelatedVariables, firstVariable));
            }

            // Находим начальный адрес и кол-во регистров для массива
            ushort startRegAddr;
            ushort lastRegAddr;
            // For example, A at register 16 with 2 registers ends at 17. B at register 19 with
            // 0.25 gives Math.Ceiling(-0.75), which converts to 0, so B ends at 19. The span is
            // registers 16 to 19: 4 registers, 8 bytes, and the start returned is 16.
            startRegAddr = allRelatedVariables[0].RegisterAddressProperty; // вносим в минимум начальный регистр первой переменной в динамическом массиве, а потом сравнивает
            lastRegAddr = System.Convert.ToUInt16(allRelatedVariables[0].RegisterAddressProperty + System.Convert.ToByte(Math.Ceiling(allRelatedVariables[0].CountOfRegisters - 1))); // вносим в последний начальный регистр первой переменной в динамическом массиве

            foreach (Variable var in allRelatedVariables)
            {
                // Выбираем минимум и максимум
                if (var.RegisterAddressProperty < startRegAddr)
                {
                    startRegAddr = var.RegisterAddressProperty;
                }

                // The end of each member is its address plus the rounded-up count minus one; the
                // highest end across the group sets lastRegAddr.
                if (var.RegisterAddressProperty + (byte)Math.Ceiling(var.CountOfRegisters - 1) > lastRegAddr)
                {
                    lastRegAddr = System.Convert.ToUInt16(var.RegisterAddressProperty + System.Convert.ToByte(Math.Ceiling(var.CountOfRegisters - 1)));
                }
            }

            // Set before the optional read-back, so that read uses the same start as the later
            // write.
            registerStartAddressToSend = startRegAddr;

            // Высчитываем необходимое для присваивания количество элементов массива исходя из количества регистров полученных ранее(с одной по другую)
            int lengthOfValueArrayToSend = (lastRegAddr - startRegAddr + 1) * 2;

            // Инициализируем массив valueArray, который будем сформирован к отправке
            byte[] preparedValueArray = new byte[lengthOfValueArrayToSend];

            // Read the registers, if it is m300 гм
            if (this.Model == 300 || this.Model == 305 || this.Model == 390)
            {
                // For models 300, 305 and 390 the whole span is read first with function 3, so
                // registers and bits not covered below go back out with the device's current
                // contents; for other models they go out as zeros. This exchange neither refreshes
                // TotalDelay nor pauses.
                IModbusCommand command = new ModbusCommand(
                    0x03,
                    CommandSendingMode.None,
                    registerStartAddressToSend,
                    (byte)(lengthOfValueArrayToSend / 2),
                    this.Address);

                try
                {
                    this.IsCommunicating = true;

                    this.commandSenderModbus.Send(command);
                    byte[] valueArray = command.ResponseData.ToArray();

                    for (int i = 0; i < lengthOfValueArrayToSend; i++)
                    {
                        // Copies only the span length, so a longer reply is cut off; a shorter one
                        // makes the indexer throw IndexOutOfRangeException, which the catch below
                        // doesn't wrap.
                        preparedValueArray[i] = valueArray[i];
                    }
                }
                catch (HardwareException ex)
                {
                    var modelEx = new ModelException(string.Format(Localization.strErrorDuringWritingDataToDevice, string.Join(", ", namesOfVariablesToChange), ex.Message, ex), ex);

                    if (ex.Data.Contains(true))
                    {
                        modelEx.Data.Add(true, true);
                    }

                    throw modelEx;
                }
                finally
                {
                    this.IsCommunicating = false;
                }
            }

            // Преобразование значений в byte[] (или записи в массив valueArray, собранный выше)
            foreach (Variable variable in allRelatedVariables)
            {
                // Парсинг типа
                if (VariableHelper.TryParseModbusType(variable.Type, out var fromString))
                {
                    // A variable whose type string fails TryParseModbusType is skipped without
                    // consuming a value, so each later variable takes the value one position
                    // earlier.
                    variable.TypeInfo = fromString;

                    // Парсинг значения
                    // преобразование из String в byte[]
                    byte[] convertedBytes = VariableHelper.ValueToBytes(valuesToWrite[savedIterOfValues], variable, floatFormat);

                    // Заполнение valueArray
                    if (variable.CountOfRegisters >= 1)
                    {
                        // Заполнение valueArray байтами, когда больше одного регистра
                        if (variable.CountOfRegisters % 1f == 0 || variable.CountOfRegisters % 1f == 0.5)
                        {
                            // Whole or half counts copy CountOfRegisters × 2 converted bytes at
                            // (address − start) × 2, so a 1.5-register variable copies 3 bytes.
                            // Other fractions above 1, such as 1.25, write nothing and leave their
                            // value unconsumed.
                            for (int i = 0; i < variable.CountOfRegisters * 2; i++)
                            {
                                int j = ((variable.RegisterAddressProperty - startRegAddr) * 2) + i;
                                preparedValueArray[j] = convertedBytes[i];
                            }

                            savedIterOfValues++;
                        }
                    }
                    else
                    {
                        // Заполнение valueArray битами, когда регистр с дискретными данными
                        // Высчитываем номер байта valueArray в динамическом массиве
                        byte numByteValueArray = (byte)((variable.RegisterAddressProperty - startRegAddr) * 2);

                        // The fraction × 100 picks the write: 0.1 sets one bit, 0.25 four bits and
                        // 0.5 a whole byte, each at ValueOffSet inside the register that starts at
                        // numByteValueArray, merged into the bytes already there. Any other
                        // fraction writes nothing but still consumes its value.
                        switch ((int)((variable.CountOfRegisters % 1f) * 100))
                        {
                            case 10: // 1 из 8-ми битов
                                preparedValueArray = VariableHelper.writeOneBitInRegister(preparedValueArray, variable.ValueOffSet, convertedBytes[0], numByteValueArray);
                                break;

                            case 25: // Полубайт
                                preparedValueArray = VariableHelper.writeFourBitsInRegister(preparedValueArray, variable.ValueOffSet, convertedBytes[0], numByteValueArray);
                                break;

                            case 50: // Целый байт
                                preparedValueArray = VariableHelper.writeOneByteInRegister(preparedValueArray, variable.ValueOffSet, convertedBytes[0], numByteValueArray);
                                break;
                        }

                        savedIterOfValues++;
                    }
                }
            }

            // Its length is always the span in registers × 2, which is what the writers halve to
            // get the register count.
            return preparedValueArray;
        }
        #endregion
        /// <summary>
        /// One entry of the block table. StartAddr is a register number, NumOfRegs a count up to
        /// 255, and Command the Modbus function code. Chaining to this() zeroes the struct, which
        /// C# requires before a struct constructor can assign auto-properties.
        /// </summary>
        public struct BlockOfData
        {
            public BlockOfData(ushort startAddr, byte numOfRegs, byte command)
                : this()
            {
                this.StartAddr = startAddr;
                this.NumOfRegs = numOfRegs;
                this.Command = command;
            }
            public ushort StartAddr { get; set; }
            public byte NumOfRegs { get; set; }
            public byte Command { get; set; }
        }

        /// <summary>
        /// Both values must be numeric. Convert.ToByte gives 0 for null and throws for a value
        /// above 255 or of a type that can't be converted, such as an EnumItem.
        /// </summary>
        private List<string> refreshTransmitterErrors()
        {
            byte errorByte = System.Convert.ToByte(this.GetVariable("Ошибки").Value);
            byte warningByte = System.Convert.ToByte(this.GetVariable("Предупреждения").Value);

            return VariableHelper.ParseErrorWarningByte(errorByte, warningByte);
        }

        /// <summary>
        /// Same conversion as refreshTransmitterErrors, handed to the M390 parser for its own
        /// message set.
        /// </summary>
        private List<string> refreshTransmitterErrorsM390()
        {
            byte errorByte = System.Convert.ToByte(this.GetVariable("Ошибки").Value);
            byte warningByte = System.Convert.ToByte(this.GetVariable("Предупреждения").Value);

            return VariableHelper.ParseErrorWarningByteM390(errorByte, warningByte);
        }
        /// <summary>
        /// Raises the before-change notification on request. This class never raises either
        /// communication event itself.
        /// </summary>
        public void RaiseCommunicationParametersWillChangeEvent()
        {
            if (this.CommunicationParametersWillChange != null)
            {
                this.CommunicationParametersWillChange.Invoke(this, EventArgs.Empty);
            }
        }
        public void RaiseCommunicationParametersChangedEvent()
        {
            if (this.CommunicationParametersChanged != null)
            {
                this.CommunicationParametersChanged.Invoke(this, EventArgs.Empty);
            }
        }

        #region Методы Object

        /// <summary>
        /// Returns the label fixed at construction. The Ensures holds because string.Format never
        /// returns null.
        /// </summary>
        public override string ToString()
        {
            Contract.Ensures(Contract.Result<string>() != null);

            return this.identificationString;
        }
        #endregion

        #region Закрытые функции
        /// <summary>
        /// Finds the enumeration by name in the regular or factory list, then the item whose
        /// EnumValue equals value. The name must exist in the chosen list, otherwise Find returns
        /// null and reading EnumItems throws NullReferenceException. A missing regular item yields
        /// null. A missing factory item is created, so value 7 becomes a decimal item named
        /// "Undefined (7)", and it is appended to the passed enumeration so later lookups through
        /// that object find it.
        /// </summary>
        private EnumItem getEnumItem(Enumeration enumeration, uint value, bool isFactoryVariable)
        {
            List<Enumeration> enums;
            if (isFactoryVariable)
            {
                enums = this.factoryEnumerations;
            }
            else
            {
                enums = this.enumerations;
            }

            var enumItem = enums.Find(x => enumeration.Name == x.Name).EnumItems.ToList().Find(x => x.EnumValue == value);
            if (enumItem == null && isFactoryVariable)
            {
                enumItem = new EnumItem() { IsDecimal = true, EnumValue = value, Name = string.Format("Undefined ({0})", value) };
                enumeration.EnumItems.Add(enumItem);
            }

            return enumItem;
        }
        /// <summary>
        /// Устанавливает типы для переменных датчика
        /// </summary>
        /// <param name="variable"> Обнавляемая переменная </param>
        /// <param name="enums"> Словарь перечислений </param>
        private void parseVariableEnumerationType(Variable variable, List<Enumeration> enums)
        {
            // Any EnumType not found in the given list throws ModelException. ParceBytes,
            // ReadFactoryVariable and ParseEnumerations pass it on.
            Enumeration enumType = null;
            //// let's try to find variable in our list of types
            if (VariableHelper.TryParseEnumType(variable.EnumType, enums, out enumType))
            {
                variable.EnumTypeInfo = enumType;
            }
            else
            {
                throw new ModelException(string.Format(Localization.strErrorParsingEnumType, variable.EnumType, variable.Name));
            }
        }

        /// <summary>
        /// Parses the type and value.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="valueArray">The value array.</param>
        /// <param name="isFactoryVariable">Is variable readed from factory space</param>
        private void parseVariableTypeAndValue(Variable variable, byte[] valueArray, bool isFactoryVariable)
        {
            // Sets TypeInfo, copies the nominal-diameter context, decodes the value, then parses
            // limits. parseVariableLimits switches on TypeInfo and reads the copied unit and
            // diameter, so it must run last. An unparsable type string throws ModelException
            // without changing Value.
            ModbusType modbusType;
            if (VariableHelper.TryParseModbusType(variable.Type, out modbusType))
            {
                variable.TypeInfo = modbusType;

                // The unit and diameter are copied only when both are known. Otherwise the
                // variable keeps whatever it held before, and parseVariableLimits converts with
                // those values or, if they are null, opens the limits.
                if (variable.TypeInfo == ModbusType.UShortToFloatBasedOnNomDiameter && this.flowUnits != null &&
                    this.nominalDiameter != null)
                {
                    variable.FlowUnitsM370 = this.flowUnits;
                    variable.NominalDiameterM370 = this.nominalDiameter;
                }

                object value = VariableHelper.BytesToValue(valueArray, variable, this.FloatFormat);

                // Enum and FloatToByte values become EnumItems looked up by the decoded value as
                // uint; a decoded 3 selects the item with EnumValue 3. These types need
                // EnumTypeInfo set first, which the callers do whenever EnumType is present.
                if (variable.TypeInfo == ModbusType.Enum || variable.TypeInfo == ModbusType.FloatToByte)
                {
                    variable.Value = this.getEnumItem(variable.EnumTypeInfo, Convert.ToUInt32(value), isFactoryVariable);
                }
                else
                {
                    variable.Value = value;
                }

                // Limits are parsed only when both MinValue and MaxValue are non-blank. If either
                // bound is blank, MinValueInfo and MaxValueInfo stay as they were.
                if (!string.IsNullOrWhiteSpace(variable.MinValue) && !string.IsNullOrWhiteSpace(variable.MaxValue))
                {
                    this.parseVariableLimits(variable);
                }
            }
            else
            {
                throw new ModelException(
                    string.Format(
                        Localization.strErrorParsingVariableType,
                        variable.Type,
                        variable.Name));
            }
        }

        /// <summary>
        /// Parses the variable limits.
        /// </summary>
        /// <param name="variable">The variable.</param>
        private void parseVariableLimits(Variable variable)
        {
            // Each branch parses both bounds with that type's TryParse under the current culture.
            // A failed parse leaves 0 instead of raising, so max "abc" with min "5" compares 0 to
            // 5 and throws ModelException. In a culture whose decimal separator is a comma, the
            // float text "1.5" fails and becomes 0. Types not listed keep their previous limit
            // info.
            switch (variable.TypeInfo)
            {
                case ModbusType.Float:
                    {
                        float maxValue;
                        float.TryParse(variable.MaxValue, NumberStyles.Float, CultureInfo.CurrentCulture, out maxValue);
                        variable.MaxValueInfo = maxValue;
                        float minValue;
                        float.TryParse(variable.MinValue, NumberStyles.Float, CultureInfo.CurrentCulture, out minValue);
                        variable.MinValueInfo = minValue;

                        // Equal bounds pass; only a maximum below the minimum throws.
                        int comparingResult = maxValue.CompareTo(minValue);
                        if (comparingResult < 0)
                        {
                            throw new ModelException(string.Format(Localization.strErrorParsingVariableLimits, maxValue, variable.Name, minValue));
                        }
                            
                        break;
                    }

                case ModbusType.Byte:
                    {
                        byte maxValue;
                        byte.TryParse(variable.MaxValue, NumberStyles.Integer, CultureInfo.CurrentCulture, out maxValue);
                        variable.MaxValueInfo = maxValue;
                        byte minValue;
                        byte.TryParse(variable.MinValue, NumberStyles.Integer, CultureInfo.CurrentCulture, out minValue);
                        variable.MinValueInfo = minValue;

                        int comparingResult = maxValue.CompareTo(minValue);
                        if (comparingResult < 0)
                        {
                            throw new ModelException(string.Format(Localization.strErrorParsingVariableLimits, maxValue, variable.Name, minValue));
                        }

                        break;
                    }

                case ModbusType.UShort:
                    {
                        ushort maxValue;
                        ushort.TryParse(variable.MaxValue, NumberStyles.Integer, CultureInfo.CurrentCulture, out maxValue);
                        variable.MaxValueInfo = maxValue;
                        ushort minValue;
                        ushort.TryParse(variable.MinValue, NumberStyles.Integer, CultureInfo.CurrentCulture, out minValue);
                        variable.MinValueInfo = minValue;

                        int comparingResult = maxValue.CompareTo(minValue);
                        if (comparingResult < 0)
                        {
                            throw new ModelException(string.Format(Localization.strErrorParsingVariableLimits, maxValue, variable.Name, minValue));
                        }

                        break;
                    }

                // UInt and SameAsUInt share unsigned 32-bit parsing, so a negative bound fails and
                // becomes 0.
                case ModbusType.UInt:
                case ModbusType.SameAsUInt:
                    {
                        uint maxValue;
                        uint.TryParse(variable.MaxValue, NumberStyles.Integer, CultureInfo.CurrentCulture, out maxValue);
                        variable.MaxValueInfo = maxValue;
                        uint minValue;
                        uint.TryParse(variable.MinValue, NumberStyles.Integer, CultureInfo.CurrentCulture, out minValue);
                        variable.MinValueInfo = minValue;

                        int comparingResult = maxValue.CompareTo(minValue);
                        if (comparingResult < 0)
                        {
                            throw new ModelException(string.Format(Localization.strErrorParsingVariableLimits, maxValue, variable.Name, minValue));
                        }

                        break;
                    }

                case ModbusType.UShortToFloat:
                    {
                        float maxValue;
                        float.TryParse(variable.MaxValue, NumberStyles.Float, CultureInfo.CurrentCulture, out maxValue);
                        variable.MaxValueInfo = maxValue;
                        float minValue;
                        float.TryParse(variable.MinValue, NumberStyles.Float, CultureInfo.CurrentCulture, out minValue);
                        variable.MinValueInfo = minValue;

                        int comparingResult = maxValue.CompareTo(minValue);
                        if (comparingResult < 0)
                        {
                            throw new ModelException(string.Format(Localization.strErrorParsingVariableLimits, maxValue, variable.Name, minValue));
                        }

                        break;
                    }

                // Both bounds are parsed as bytes, so any bound outside 0 to 255 fails and becomes
                // 0.
                case ModbusType.FloatToByte:
                    {
                        byte maxValue;
                        byte.TryParse(variable.MaxValue, NumberStyles.Integer, CultureInfo.CurrentCulture, out maxValue);
                        variable.MaxValueInfo = maxValue;
                        byte minValue;
                        byte.TryParse(variable.MinValue, NumberStyles.Float, CultureInfo.CurrentCulture, out minValue);
                        variable.MinValueInfo = minValue;

                        int comparingResult = maxValue.CompareTo(minValue);
                        if (comparingResult < 0)
                        {
                            throw new ModelException(string.Format(Localization.strErrorParsingVariableLimits, maxValue, variable.Name, minValue));
                        }

                        break;
                    }

                // Parsed as short, giving a range from -32768 to 32767 for this signed register
                // type.
                case ModbusType.UShortWithSign:
                    {
                        short maxValue;
                        short.TryParse(variable.MaxValue, NumberStyles.Integer, CultureInfo.CurrentCulture, out maxValue);
                        variable.MaxValueInfo = maxValue;
                        short minValue;
                        short.TryParse(variable.MinValue, NumberStyles.Integer, CultureInfo.CurrentCulture, out minValue);
                        variable.MinValueInfo = minValue;

                        int comparingResult = maxValue.CompareTo(minValue);
                        if (comparingResult < 0)
                        {
                            throw new ModelException(string.Format(Localization.strErrorParsingVariableLimits, maxValue, variable.Name, minValue));
                        }

                        break;
                    }

                // Applies only when both unit and diameter were copied in. The raw bounds are
                // compared, and each is then stored after conversion by
                // NDiameter.ConversionFactorUshortToFloat. Without them the limits open to the
                // whole float range and the copied fields are reset to null.
                case ModbusType.UShortToFloatBasedOnNomDiameter:
                    {
                        if (variable.FlowUnitsM370 != null && variable.NominalDiameterM370 != null)
                        {
                            float maxValue;
                            float.TryParse(variable.MaxValue, NumberStyles.Float, CultureInfo.CurrentCulture, out maxValue);
                            variable.MaxValueInfo = NDiameter.ConversionFactorUshortToFloat(variable.NominalDiameterM370, variable.FlowUnitsM370, maxValue);
                            float minValue;
                            float.TryParse(variable.MinValue, NumberStyles.Float, CultureInfo.CurrentCulture, out minValue);
                            variable.MinValueInfo = NDiameter.ConversionFactorUshortToFloat(variable.NominalDiameterM370, variable.FlowUnitsM370, minValue);
                            if (maxValue < minValue)
                            {
                                throw new ModelException(string.Format(Localization.strErrorParsingVariableLimits, maxValue, variable.Name, minValue));
                            }
                        }
                        else
                        {
                            variable.MaxValueInfo = float.MaxValue;
                            variable.MinValueInfo = float.MinValue;
                            variable.FlowUnitsM370 = null;
                            variable.NominalDiameterM370 = null;
                        }

                        break;
                    }
            }
        }
        #endregion
        /// <summary>
        /// A regular-only lookup by a byte code, with no placeholder item. It returns null for an
        /// unknown code and needs the enumeration's name to exist in the list.
        /// </summary>
        private EnumItem getEnumItem(Enumeration enumeration, byte value)
        {
            return this.enumerations.Find(x => enumeration.Name == x.Name).EnumItems.ToList().Find(x => x.EnumValue == value);
        }
    }
}
