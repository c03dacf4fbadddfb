/*
 * Stand-in for one transmitter: its holding and input registers, read from a plain text image, and
 * its answers to Modbus functions 3, 4, 6 and 16. The image has one statement a line ('#' starts
 * a comment; addresses are hex):
 *   slave 1                 the statements below belong to slave address 1
 *   holding 0000-0049       holding registers 0x0000 to 0x0049 exist, all 0
 *   input 03FE-0429         input registers likewise
 *   h 0014 f32 12.5         holding register value: u16 (one register), u32 or f32 (two
 *   i 1018 u32 123          registers, high word first); u16 and u32 take 0x for hex
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TransmitterDevice
{
    public class Slave
    {
        private readonly Dictionary<ushort, ushort> holding = new Dictionary<ushort, ushort>();
        private readonly Dictionary<ushort, ushort> input = new Dictionary<ushort, ushort>();

        public static Dictionary<byte, Slave> Load(string imagePath)
        {
            Dictionary<byte, Slave> slaves = new Dictionary<byte, Slave>();
            Slave slave = null;
            foreach (string line in File.ReadLines(imagePath))
            {
                string[] words = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                if (words[0] == "slave")
                {
                    slave = new Slave();
                    slaves.Add(byte.Parse(words[1]), slave);
                }
                else if (words[0] == "holding" || words[0] == "input")
                {
                    string[] bounds = words[1].Split('-');
                    for (int register = Hex(bounds[0]); register <= Hex(bounds[1]); register++)
                    {
                        slave.registers(words[0][0])[(ushort)register] = 0;
                    }
                }
                else
                {
                    Dictionary<ushort, ushort> registers = slave.registers(words[0][0]);
                    ushort address = Hex(words[1]);
                    ushort[] values = Words(words[2], words[3]);
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (!registers.ContainsKey((ushort)(address + i)))
                        {
                            throw new FormatException("Регистр вне диапазонов устройства: " + line);
                        }

                        registers[(ushort)(address + i)] = values[i];
                    }
                }
            }

            return slaves;
        }

        /// <summary>
        /// Gives the reply's function code and data for a request's function and data; a register
        /// that the slave lacks gets exception 2, an unknown function exception 1.
        /// </summary>
        public byte[] Handle(byte function, byte[] data)
        {
            if (function != 3 && function != 4 && function != 6 && function != 16)
            {
                return new byte[] { (byte)(function | 0x80), 1 };
            }

            ushort start = (ushort)((data[0] << 8) | data[1]);
            ushort count = function == 6 ? (ushort)1 : (ushort)((data[2] << 8) | data[3]);
            Dictionary<ushort, ushort> registers = function == 4 ? this.input : this.holding;

            if (Enumerable.Range(start, count).Any(register => !registers.ContainsKey((ushort)register)))
            {
                return new byte[] { (byte)(function | 0x80), 2 };
            }

            if (function == 3 || function == 4)
            {
                List<byte> reply = new List<byte> { function, (byte)(count * 2) };
                for (int i = 0; i < count; i++)
                {
                    ushort value = registers[(ushort)(start + i)];
                    reply.Add((byte)(value >> 8));
                    reply.Add((byte)value);
                }

                return reply.ToArray();
            }

            // Function 6 carries its value at data[2..3], function 16 its values from data[5] on.
            int first = function == 6 ? 2 : 5;
            for (int i = 0; i < count; i++)
            {
                registers[(ushort)(start + i)] = (ushort)((data[first + (2 * i)] << 8) | data[first + (2 * i) + 1]);
            }

            return new byte[] { function, data[0], data[1], data[2], data[3] };
        }

        private Dictionary<ushort, ushort> registers(char kind)
        {
            return kind == 'i' ? this.input : this.holding;
        }

        private static ushort Hex(string text)
        {
            return ushort.Parse(text, NumberStyles.HexNumber);
        }

        private static ushort[] Words(string type, string text)
        {
            if (type == "f32")
            {
                uint bits = BitConverter.SingleToUInt32Bits(float.Parse(text, CultureInfo.InvariantCulture));
                return new ushort[] { (ushort)(bits >> 16), (ushort)bits };
            }

            uint value = text.StartsWith("0x") ? uint.Parse(text.Substring(2), NumberStyles.HexNumber) : uint.Parse(text);
            return type == "u32" ? new ushort[] { (ushort)(value >> 16), (ushort)value } : new ushort[] { checked((ushort)value) };
        }
    }
}
