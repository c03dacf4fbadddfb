/*
 * A logger that prints each line to the console after its name.
 */
using System;
using Gets.CrosscuttingConcerns;

namespace Example
{
    public class ConsoleLogger : ILogger
    {
        private readonly string name;

        public ConsoleLogger(string name)
        {
            this.name = name;
        }

        public void Error(string message)
        {
            Console.WriteLine("[{0}] {1}", this.name, message);
        }
    }
}
