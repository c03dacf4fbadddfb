/*
 * Defines ModbusType, which names how a register's value is typed; Variable compares it with == to
 * pick address and tooltip formats. Also declares the contract for a transmitter manager. It
 * starts a cancellable search for connected transmitters, announces progress, found and finished
 * events, and tracks a selected transmitter. It also exposes COM-port settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using ModbusSolution.CrosscuttingConcerns;


namespace ModbusSolution.Model.VariableModel
{
	/// <summary>
	/// Each member has its own sequential value, and Variable checks for exact equality, not single
	/// bits.
	/// </summary>
	[Flags]
	public enum ModbusType
	{
		String					= 0,
		Float					= 1,
		UInt					= 2,
		SameAsUInt				= 3,
		UShort					= 4,
		UShortToFloat			= 5,
		UShortToFloatBasedOnNomDiameter = 6,
		UShortWithSign			= 7,
		ByteToFloat				= 8,
		Byte					= 9,
		Enum					= 10,
		FloatToByte				= 11,
		FloatToUint				= 12,
	}

	public interface ITransmitterManager
	{
		// events
		event ProgressChangedEventHandler ProgressChanged;
		event EventHandler SearchingFinished;
		event EventHandler SearchingTransmittersStarted;
		event EventHandler TransmitterSelected;
		event EventHandler TransmitterUnSelected;
		event EventHandler UnfreezeControls;
		event EventHandler TransmitterFound;

		// properties
		IEnumerable<Transmitter> ConnectedTransmitters { get; }
		Transmitter SelectedTransmitter { get; set; }
		Settings Settings { get; }

		// methods
		void StartSearchTransmitters(CancellationToken token);
		void RaiseTransmitterSelectedEvent();
		void RaiseTransmitterUnSelectedEvent();
		void UnlockNumericControlsEvent();
		void ConfigureComPortSpeed();
		void ConfigureComPortParity();
		string GetSettingAdress();
		string GetSettingSpeed();
		string GetSettingParity();
		string GetSettingStopBits();
	}
}
