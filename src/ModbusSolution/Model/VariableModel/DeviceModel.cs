/*
 * Names the device families whose specification tables SpecLoad holds, gives each its index into
 * those tables, and maps the model codes that a search finds to the names that label a
 * transmitter.
 */
using System.Collections.Generic;

namespace ModbusSolution.Model.VariableModel
{
    public static class DeviceModel
    {
        /// <summary>
        /// M290 is the search's identification table; M295 serves transmitter 360 with sub-models
        /// 10, 20 and 30, M360 transmitter 360 with sub-model 2202, and M300 transmitters 300 and
        /// 305.
        /// </summary>
        public enum Model
        {
            M290,
            M295,
            M300,
            M360,
            M370,
            M390
        }

        public static readonly Dictionary<ushort, string> TransmitterModel = new Dictionary<ushort, string>
        {
            { 300, "М300" },
            { 305, "М305" },
            { 360, "М360" },
            { 370, "М370" },
            { 390, "М390" }
        };

        public static int GetNumOfEnum(Model model)
        {
            return (int)model;
        }
    }
}
