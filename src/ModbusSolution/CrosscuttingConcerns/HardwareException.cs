/*
 * The error of the hardware layer: no reply, a wrong or exception reply, a bad checksum or a
 * failed serial port (then Data[true] = true). The model layer wraps it into a ModelException.
 */
using System;

namespace ModbusSolution.CrosscuttingConcerns
{
    public class HardwareException : Exception
    {
        public HardwareException(string message)
            : base(message)
        {
        }
    }
}
