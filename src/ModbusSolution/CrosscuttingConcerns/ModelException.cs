/*
 * The error that the model layer raises to its callers: a failed exchange, a wrong specification
 * or setting. Data[true] = true marks a failure of the serial port itself.
 */
using System;

namespace ModbusSolution.CrosscuttingConcerns
{
    public class ModelException : Exception
    {
        public ModelException(string message)
            : base(message)
        {
        }

        public ModelException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
