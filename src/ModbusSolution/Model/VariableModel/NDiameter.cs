/*
 * Scales a flow reading between the whole number kept in a meter register and its decimal value.
 * The power-of-ten factor is picked by the exact pair of a nominal-diameter string and a flow-unit
 * string. Both public entry points call one private lookup with a direction flag. The lookup sets
 * a factor and a flag saying whether to multiply or divide, then applies it once at the end.
 * Reading a register normally divides and writing normally multiplies, but some pairs reverse this
 * so the register holds a coarser number. Any pair with no case, null included, comes back
 * unchanged, and nothing is kept between calls.
 */
namespace ModbusSolution.Model.VariableModel
{
    /// <summary>
    /// Static class with no fields, so every result depends only on the arguments of the call. The
    /// two public methods can be called in any order, any number of times, with no setup step
    /// first.
    /// </summary>
    public static class NDiameter
    {
        /// <summary>
        /// Finds the factor with two nested switches: the outer one on nominalDiameter, the inner
        /// one on flowUnits. Both match by exact, case-sensitive string equality, so a trailing
        /// space, a Latin look-alike letter or a different case reaches a default and passes the
        /// value through. needConvertToFloat is true when a register number is turned into a
        /// decimal value. The returned double is neither rounded nor range-checked. Every factor in
        /// the table is a positive power of ten and never zero, so the division at the end is
        /// always defined.
        /// </summary>
        private static double ConversionFactor(string nominalDiameter, string flowUnits, double paramVal, bool needConvertToFloat)
        {
           // Every branch of the outer switch, its default included, assigns result again, so this
           // starting 1 is never the value actually used.
           double result = 1;
           // Sets the baseline direction. On a read (needConvertToFloat true) this is false and
           // the value is divided by the factor. On a write it is true and the value is
           // multiplied. Cases that assign mulToConvertFactor = needConvertToFloat flip this.
           // Every default forces true with factor 1, so the value returns unchanged whichever way
           // the call goes.
           bool mulToConvertFactor = !needConvertToFloat;
            // The outer cases run from ДУ03 to ДУ1000. Factors mostly shrink as the diameter
            // string grows. For example, м³/ч takes 100000 under ДУ03, 1000 under ДУ20, 100 under
            // ДУ50 and 10 under ДУ200, and from ДУ500 up it has no case at all. A null
            // nominalDiameter matches no case in a C# string switch and goes to the outer default.
            switch (nominalDiameter)
            {
                // All 18 unit strings (six prefixes by three suffixes) have a case here, and every
                // one runs in the baseline direction. Example: reading 12345 as м³/ч divides by
                // 100000 to give 0.12345, and writing 0.12345 multiplies back to about 12345. The
                // largest factor in the whole table, 1000000000 for м³/с and т/с, makes a register
                // number of 1 read as 0.000000001.
                case "ДУ03":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 100000;
                            break;
                        case "т/ч":
                            result = 100000;
                            break;
                        case "кг/ч":
                            result = 100;
                            break;
                        case "л/ч":
                            result = 100;
                            break;
                        case "UK/ч":
                            result = 1000;
                            break;
                        case "US/ч":
                            result = 100;
                            break;
                        case "UK/м":
                            result = 10000;
                            break;
                        case "US/м":
                            result = 10000;
                            break;
                        case "т/м":
                            result = 1000000;
                            break;
                        case "кг/м":
                            result = 10000;
                            break;
                        case "л/м":
                            result = 10000;
                            break;
                        case "м³/м":
                            result = 1000000;
                            break;
                        case "м³/с":
                            result = 1000000000;
                            break;
                        case "т/с":
                            result = 1000000000;
                            break;
                        case "кг/с":
                            result = 100000;
                            break;
                        case "л/с":
                            result = 100000;
                            break;
                        case "UK/с":
                            result = 1000000;
                            break;
                        case "US/с":
                            result = 1000000;
                            break;
                        // An unlisted unit string, null included, sets factor 1 and forces
                        // multiplication, so both directions return paramVal as given. Every inner
                        // switch below ends with this same default, which is what "no case" means
                        // in the notes on each diameter.
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // All 18 units are listed, all in the baseline direction. Unlike ДУ03, кг/ч and
                // л/ч use 10 here rather than 100. US/с uses 100000 while UK/с uses 1000000, so a
                // read of 500 gives 0.005 in US/с but 0.0005 in UK/с.
                case "ДУ06":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 10000;
                            break;
                        case "кг/ч":
                            result = 10;
                            break;
                        case "т/ч":
                            result = 10000;
                            break;
                        case "UK/м":
                            result = 10000;
                            break;
                        case "UK/ч":
                            result = 100;
                            break;
                        case "US/ч":
                            result = 100;
                            break;
                        case "US/м":
                            result = 10000;
                            break;
                        case "т/м":
                            result = 1000000;
                            break;
                        case "кг/м":
                            result = 1000;
                            break;
                        case "л/м":
                            result = 1000;
                            break;
                        case "м³/м":
                            result = 1000000;
                            break;
                        case "м³/с":
                            result = 100000000;
                            break;
                        case "UK/с":
                            result = 1000000;
                            break;
                        case "US/с":
                            result = 100000;
                            break;
                        case "т/с":
                            result = 100000000;
                            break;
                        case "кг/с":
                            result = 100000;
                            break;
                        case "л/с":
                            result = 100000;
                            break;
                        case "л/ч":
                            result = 10;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // All 18 units, baseline direction. Compared with ДУ06, м³/с and т/с drop one
                // power of ten to 10000000, кг/с and л/с drop to 10000, and US/ч drops to 10 while
                // UK/ч stays at 100. Example: reading 4321 in л/с gives 4321 / 10000 = 0.4321.
                case "ДУ10":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 10000;
                            break;
                        case "кг/ч":
                            result = 10;
                            break;
                        case "т/ч":
                            result = 10000;
                            break;
                        case "UK/м":
                            result = 1000;
                            break;
                        case "UK/ч":
                            result = 100;
                            break;
                        case "US/ч":
                            result = 10;
                            break;
                        case "US/м":
                            result = 1000;
                            break;
                        case "т/м":
                            result = 1000000;
                            break;
                        case "кг/м":
                            result = 1000;
                            break;
                        case "л/м":
                            result = 1000;
                            break;
                        case "м³/м":
                            result = 1000000;
                            break;
                        case "м³/с":
                            result = 10000000;
                            break;
                        case "UK/с":
                            result = 100000;
                            break;
                        case "US/с":
                            result = 100000;
                            break;
                        case "т/с":
                            result = 10000000;
                            break;
                        case "кг/с":
                            result = 10000;
                            break;
                        case "л/с":
                            result = 10000;
                            break;
                        case "л/ч":
                            result = 10;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // All 18 units, baseline direction. Compared with ДУ10, т/м and м³/м fall to
                // 100000, кг/м and л/м fall to 100, and UK/ч now matches US/ч at 10. Example:
                // writing 0.25 in т/м multiplies by 100000 to give 25000, and reading 25000
                // divides back to 0.25.
                case "ДУ15":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 10000;
                            break;
                        case "т/ч":
                            result = 10000;
                            break;
                        case "кг/ч":
                            result = 10;
                            break;
                        case "UK/м":
                            result = 1000;
                            break;
                        case "US/м":
                            result = 1000;
                            break;
                        case "UK/ч":
                            result = 10;
                            break;
                        case "US/ч":
                            result = 10;
                            break;
                        case "т/м":
                            result = 100000;
                            break;
                        case "кг/м":
                            result = 100;
                            break;
                        case "л/м":
                            result = 100;
                            break;
                        case "м³/м":
                            result = 100000;
                            break;
                        case "м³/с":
                            result = 10000000;
                            break;
                        case "US/с":
                            result = 100000;
                            break;
                        case "UK/с":
                            result = 100000;
                            break;
                        case "т/с":
                            result = 10000000;
                            break;
                        case "кг/с":
                            result = 10000;
                            break;
                        case "л/с":
                            result = 10000;
                            break;
                        case "л/ч":
                            result = 10;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Sixteen units, all baseline. кг/ч and л/ч have no case, so for this diameter
                // they reach the inner default and pass through unchanged both ways. Example:
                // reading 750 in м³/ч divides by 1000 to give 0.75, while reading 750 in кг/ч
                // returns 750.
                case "ДУ20":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 1000;
                            break;
                        case "т/ч":
                            result = 1000;
                            break;
                        case "US/ч":
                            result = 10;
                            break;
                        case "US/м":
                            result = 1000;
                            break;
                        case "UK/м":
                            result = 1000;
                            break;
                        case "UK/с":
                            result = 10000;
                            break;
                        case "US/с":
                            result = 10000;
                            break;
                        case "т/м":
                            result = 100000;
                            break;
                        case "кг/м":
                            result = 100;
                            break;
                        case "м³/м":
                            result = 100000;
                            break;
                        case "м³/с":
                            result = 10000000;
                            break;
                        case "кг/с":
                            result = 10000;
                            break;
                        case "л/м":
                            result = 100;
                            break;
                        case "т/с":
                            result = 10000000;
                            break;
                        case "л/с":
                            result = 10000;
                            break;
                        case "UK/ч":
                            result = 10;
                            break;
                        default:
                           mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Same sixteen units and the same factors as ДУ20, except that UK/м and US/м use
                // 100 instead of 1000. кг/ч and л/ч again fall to the default. Example: reading
                // 830 in US/м gives 8.3 here, but 0.83 under ДУ20.
                case "ДУ25":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 1000;
                            break;
                        case "т/ч":
                            result = 1000;
                            break;
                        case "UK/м":
                            result = 100;
                            break;
                        case "UK/ч":
                            result = 10;
                            break;
                        case "л/с":
                            result = 10000;
                            break;
                        case "US/м":
                            result = 100;
                            break;
                        case "US/ч":
                            result = 10;
                            break;
                        case "л/м":
                            result = 100;
                            break;
                        case "кг/с":
                            result = 10000;
                            break;
                        case "UK/с":
                            result = 10000;
                            break;
                        case "US/с":
                            result = 10000;
                            break;
                        case "т/с":
                            result = 10000000;
                            break;
                        case "т/м":
                            result = 100000;
                            break;
                        case "м³/м":
                            result = 100000;
                            break;
                        case "м³/с":
                            result = 10000000;
                            break;
                        case "кг/м":
                            result = 100;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Fifteen units, all baseline, and кг/ч, л/ч and US/ч have no case. UK/ч has a
                // case with factor 10 while US/ч does not, so a reading of 40 gives 4 in UK/ч but
                // stays 40 in US/ч. Compared with ДУ25, м³/с and т/с drop to 1000000, and кг/с and
                // л/с drop to 1000.
                case "ДУ32":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 1000;
                            break;
                        case "UK/м":
                            result = 100;
                            break;
                        case "US/м":
                            result = 100;
                            break;
                        case "UK/с":
                            result = 10000;
                            break;
                        case "US/с":
                            result = 10000;
                            break;
                        case "т/м":
                            result = 100000;
                            break;
                        case "кг/м":
                            result = 100;
                            break;
                        case "м³/м":
                            result = 100000;
                            break;
                        case "м³/с":
                            result = 1000000;
                            break;
                        case "кг/с":
                            result = 1000;
                            break;
                        case "л/м":
                            result = 100;
                            break;
                        case "л/с":
                            result = 1000;
                            break;
                        case "UK/ч":
                            result = 10;
                            break;
                        case "т/ч":
                            result = 1000;
                            break;
                        case "т/с":
                            result = 1000000;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Same fifteen units as ДУ32, with the same three units missing, all baseline. т/м
                // and м³/м drop to 10000, and кг/м and л/м drop to 10. Example: reading 56 in л/м
                // gives 5.6, and writing 5.6 gives about 56.
                case "ДУ40":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 1000;
                            break;
                        case "US/м":
                            result = 100;
                            break;
                        case "UK/м":
                            result = 100;
                            break;
                        case "US/с":
                            result = 10000;
                            break;
                        case "UK/с":
                            result = 10000;
                            break;
                        case "м³/м":
                            result = 10000;
                            break;
                        case "кг/м":
                            result = 10;
                            break;
                        case "т/ч":
                            result = 1000;
                            break;
                        case "м³/с":
                            result = 1000000;
                            break;
                        case "кг/с":
                            result = 1000;
                            break;
                        case "т/м":
                            result = 10000;
                            break;
                        case "т/с":
                            result = 1000000;
                            break;
                        case "л/м":
                            result = 10;
                            break;
                        case "л/с":
                            result = 1000;
                            break;
                        case "UK/ч":
                            result = 10;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // The first diameter with reversed cases: кг/ч and л/ч use factor 10 in the
                // flipped direction. UK/ч and US/ч have no case, which leaves sixteen units.
                // Example: reading 250 in кг/ч multiplies to 2500, and writing 2500 divides to
                // 250. Reading 250 in м³/ч follows the baseline and divides by 100 to give 2.5.
                case "ДУ50":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 100;
                            break;
                        case "кг/ч":
                            // Assigning needConvertToFloat reverses the baseline for this pair: a
                            // read multiplies by 10 and a write divides by 10. The register
                            // therefore holds one tenth of the decimal value. Every later case
                            // written this way behaves alike with its own factor.
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/ч":
                            result = 100;
                            break;
                        case "UK/м":
                            result = 100;
                            break;
                        case "US/м":
                            result = 100;
                            break;
                        case "UK/с":
                            result = 10000;
                            break;
                        case "US/с":
                            result = 10000;
                            break;
                        case "т/м":
                            result = 10000;
                            break;
                        case "кг/м":
                            result = 10;
                            break;
                        case "м³/м":
                            result = 10000;
                            break;
                        case "м³/с":
                            result = 1000000;
                            break;
                        case "кг/с":
                            result = 1000;
                            break;
                        case "л/м":
                            result = 10;
                            break;
                        case "л/с":
                            result = 1000;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/с":
                            result = 1000000;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Same sixteen units and the same reversed кг/ч and л/ч as ДУ50. The only
                // difference is that UK/с and US/с use 1000 instead of 10000. Example: reading
                // 1200 in UK/с gives 1.2 here, but 0.12 under ДУ50.
                case "ДУ65":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 100;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/ч":
                            result = 100;
                            break;
                        case "UK/м":
                            result = 100;
                            break;
                        case "US/м":
                            result = 100;
                            break;
                        case "UK/с":
                            result = 1000;
                            break;
                        case "US/с":
                            result = 1000;
                            break;
                        case "т/м":
                            result = 10000;
                            break;
                        case "кг/м":
                            result = 10;
                            break;
                        case "м³/м":
                            result = 10000;
                            break;
                        case "м³/с":
                            result = 1000000;
                            break;
                        case "кг/с":
                            result = 1000;
                            break;
                        case "л/м":
                            result = 10;
                            break;
                        case "л/с":
                            result = 1000;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/с":
                            result = 1000000;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Matches ДУ65 except that UK/м and US/м use 10 instead of 100. кг/ч and л/ч stay
                // reversed with factor 10, and UK/ч and US/ч still have no case. Example: reading
                // 47 in US/м gives 4.7, and reading 47 in л/ч gives 470.
                case "ДУ80":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 100;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/ч":
                            result = 100;
                            break;
                        case "UK/м":
                            result = 10;
                            break;
                        case "US/м":
                            result = 10;
                            break;
                        case "UK/с":
                            result = 1000;
                            break;
                        case "US/с":
                            result = 1000;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/м":
                            result = 10000;
                            break;
                        case "кг/м":
                            result = 10;
                            break;
                        case "м³/м":
                            result = 10000;
                            break;
                        case "м³/с":
                            result = 1000000;
                            break;
                        case "кг/с":
                            result = 1000;
                            break;
                        case "л/м":
                            result = 10;
                            break;
                        case "л/с":
                            result = 1000;
                            break;
                        case "т/с":
                            result = 1000000;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Seventeen units, and only UK/ч has no case. US/ч, л/ч and кг/ч are reversed with
                // factor 10. The с-suffix factors drop here to 100000 for м³/с and т/с, and to 100
                // for кг/с and л/с. Example: writing 0.5 in л/с multiplies by 100 to give 50.
                // Reading 33 in US/ч multiplies to 330, but reading 33 in UK/ч returns 33.
                case "ДУ100":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 100;
                            break;
                        case "US/м":
                            result = 10;
                            break;
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "UK/м":
                            result = 10;
                            break;
                        case "UK/с":
                            result = 1000;
                            break;
                        case "US/с":
                            result = 1000;
                            break;
                        case "т/м":
                            result = 10000;
                            break;
                        case "кг/м":
                            result = 10;
                            break;
                        case "м³/м":
                            result = 10000;
                            break;
                        case "м³/с":
                            result = 100000;
                            break;
                        case "кг/с":
                            result = 100;
                            break;
                        case "л/м":
                            result = 10;
                            break;
                        case "л/с":
                            result = 100;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/ч":
                            result = 100;
                            break;
                        case "т/с":
                            result = 100000;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Sixteen units, and кг/м and л/м have no case. кг/ч, UK/ч, US/ч and л/ч are all
                // reversed with factor 10, while т/м and м³/м drop to 1000. Example: reading 7 in
                // UK/ч gives 70, and reading 7 in т/м gives 0.007.
                case "ДУ125":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 100;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/ч":
                            result = 100;
                            break;
                        case "UK/м":
                            result = 10;
                            break;
                        case "US/м":
                            result = 10;
                            break;
                        case "UK/с":
                            result = 1000;
                            break;
                        case "US/с":
                            result = 1000;
                            break;
                        case "т/м":
                            result = 1000;
                            break;
                        case "м³/м":
                            result = 1000;
                            break;
                        case "м³/с":
                            result = 100000;
                            break;
                        case "кг/с":
                            result = 100;
                            break;
                        case "л/с":
                            result = 100;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/с":
                            result = 100000;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Returns the same result as ДУ125 for every unit string. That covers the four
                // reversed units with factor 10, the same baseline factors, and the default for
                // кг/м and л/м.
                case "ДУ150":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 100;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/ч":
                            result = 100;
                            break;
                        case "UK/м":
                            result = 10;
                            break;
                        case "US/м":
                            result = 10;
                            break;
                        case "UK/с":
                            result = 1000;
                            break;
                        case "US/с":
                            result = 1000;
                            break;
                        case "т/м":
                            result = 1000;
                            break;
                        case "м³/м":
                            result = 1000;
                            break;
                        case "м³/с":
                            result = 100000;
                            break;
                        case "кг/с":
                            result = 100;
                            break;
                        case "л/с":
                            result = 100;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/с":
                            result = 100000;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Sixteen units, and кг/м and л/м have no case. кг/ч and л/ч are reversed with
                // factor 100, and US/ч and UK/ч are reversed with factor 10. м³/ч and т/ч drop to
                // 10, and UK/с and US/с drop to 100. Example: reading 12 gives 1200 in кг/ч but
                // 120 in US/ч, and writing 1200 in кг/ч gives 12.
                case "ДУ200":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 10;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "UK/м":
                            result = 10;
                            break;
                        case "US/м":
                            result = 10;
                            break;
                        case "UK/с":
                            result = 100;
                            break;
                        case "US/с":
                            result = 100;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/ч":
                            result = 10;
                            break;
                        case "т/м":
                            result = 1000;
                            break;
                        case "м³/м":
                            result = 1000;
                            break;
                        case "м³/с":
                            result = 100000;
                            break;
                        case "кг/с":
                            result = 100;
                            break;
                        case "л/с":
                            result = 100;
                            break;
                        case "т/с":
                            result = 100000;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Same factors and directions as ДУ200, except that US/м has no case, which leaves
                // fifteen units. Example: reading 40 in UK/м divides by 10 to give 4, while
                // reading 40 in US/м returns 40.
                case "ДУ250":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 10;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "т/ч":
                            result = 10;
                            break;
                        case "UK/м":
                            result = 10;
                            break;
                        case "US/с":
                            result = 100;
                            break;
                        case "UK/с":
                            result = 100;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/м":
                            result = 1000;
                            break;
                        case "м³/м":
                            result = 1000;
                            break;
                        case "м³/с":
                            result = 100000;
                            break;
                        case "кг/с":
                            result = 100;
                            break;
                        case "л/с":
                            result = 100;
                            break;
                        case "т/с":
                            result = 100000;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Fourteen units, and UK/м, US/м, кг/м and л/м have no case. кг/ч, л/ч and US/ч
                // are reversed with factor 100, and UK/ч is reversed with factor 10. м³/с and т/с
                // drop to 10000, and кг/с and л/с drop to 10. Example: reading 9 gives 900 in US/ч
                // but 90 in UK/ч.
                case "ДУ300":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 10;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "т/ч":
                            result = 10;
                            break;
                        case "US/с":
                            result = 100;
                            break;
                        case "UK/с":
                            result = 100;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/м":
                            result = 1000;
                            break;
                        case "м³/м":
                            result = 1000;
                            break;
                        case "м³/с":
                            result = 10000;
                            break;
                        case "кг/с":
                            result = 10;
                            break;
                        case "л/с":
                            result = 10;
                            break;
                        case "т/с":
                            result = 10000;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Same fourteen units and factors as ДУ300, except that UK/ч is reversed with
                // factor 100 rather than 10. UK/ч and US/ч therefore now agree: reading 9 gives
                // 900 in both.
                case "ДУ350":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 10;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "т/ч":
                            result = 10;
                            break;
                        case "US/с":
                            result = 100;
                            break;
                        case "UK/с":
                            result = 100;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "т/м":
                            result = 1000;
                            break;
                        case "м³/м":
                            result = 1000;
                            break;
                        case "м³/с":
                            result = 10000;
                            break;
                        case "кг/с":
                            result = 10;
                            break;
                        case "л/с":
                            result = 10;
                            break;
                        case "т/с":
                            result = 10000;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Sixteen units, and UK/м and US/м have no case. кг/ч, UK/ч, US/ч and л/ч are
                // reversed with factor 100, and кг/м and л/м are now reversed with factor 10. т/м
                // and м³/м drop to 100 in the baseline. Example: reading 15 in л/м gives 150 and
                // writing 150 gives 15, while reading 15 in т/м gives 0.15.
                case "ДУ400":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 10;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "т/ч":
                            result = 10;
                            break;
                        case "US/с":
                            result = 100;
                            break;
                        case "UK/с":
                            result = 100;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "т/м":
                            result = 100;
                            break;
                        case "кг/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "м³/м":
                            result = 100;
                            break;
                        case "м³/с":
                            result = 10000;
                            break;
                        case "кг/с":
                            result = 10;
                            break;
                        case "л/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "л/с":
                            result = 10;
                            break;
                        case "т/с":
                            result = 10000;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Gives exactly the same results as ДУ400 for every unit string. The same six
                // reversed units, the same baseline factors and the same two units with no case
                // all carry over.
                case "ДУ450":
                    switch (flowUnits)
                    {
                        case "м³/ч":
                            result = 10;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "т/ч":
                            result = 10;
                            break;
                        case "US/с":
                            result = 100;
                            break;
                        case "UK/с":
                            result = 100;
                            break;
                        case "кг/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "м³/м":
                            result = 100;
                            break;
                        case "м³/с":
                            result = 10000;
                            break;
                        case "кг/с":
                            result = 10;
                            break;
                        case "л/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "л/с":
                            result = 10;
                            break;
                        case "т/с":
                            result = 10000;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "т/м":
                            result = 100;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Fourteen units. м³/ч, т/ч, UK/м and US/м have no case. кг/ч and л/ч are reversed
                // with factor 1000, US/ч and UK/ч with 100, and кг/м and л/м with 10. Example:
                // reading 3 in кг/ч gives 3000, while reading 3 in м³/ч returns 3.
                case "ДУ500":
                    switch (flowUnits)
                    {
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "US/с":
                            result = 100;
                            break;
                        case "кг/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "м³/м":
                            result = 100;
                            break;
                        case "м³/с":
                            result = 10000;
                            break;
                        case "кг/с":
                            result = 10;
                            break;
                        case "л/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "л/с":
                            result = 10;
                            break;
                        case "т/с":
                            result = 10000;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 1000;
                            break;
                        case "UK/с":
                            result = 100;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 1000;
                            break;
                        case "т/м":
                            result = 100;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Same fourteen units and directions as ДУ500. The only difference is that US/с
                // uses 10 rather than 100, while UK/с keeps 100. Example: reading 250 in US/с
                // gives 25 here, but 2.5 under ДУ500.
                case "ДУ600":
                    switch (flowUnits)
                    {
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "UK/с":
                            result = 100;
                            break;
                        case "т/м":
                            result = 100;
                            break;
                        case "кг/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "м³/м":
                            result = 100;
                            break;
                        case "м³/с":
                            result = 10000;
                            break;
                        case "кг/с":
                            result = 10;
                            break;
                        case "л/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "л/с":
                            result = 10;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 1000;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 1000;
                            break;
                        case "т/с":
                            result = 10000;
                            break;
                        case "US/с":
                            result = 10;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Matches ДУ600 except that UK/с also drops to 10, so UK/с and US/с agree again.
                // Example: reading 250 in UK/с gives 25, and writing 25 gives 250.
                case "ДУ700":
                    switch (flowUnits)
                    {
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "UK/с":
                            result = 10;
                            break;
                        case "кг/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "м³/м":
                            result = 100;
                            break;
                        case "м³/с":
                            result = 10000;
                            break;
                        case "кг/с":
                            result = 10;
                            break;
                        case "л/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "л/с":
                            result = 10;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 1000;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 1000;
                            break;
                        case "т/с":
                            result = 10000;
                            break;
                        case "US/с":
                            result = 10;
                            break;
                        case "т/м":
                            result = 100;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Sixteen units, and only м³/ч and т/ч have no case. UK/м and US/м return, now
                // reversed with factor 10, alongside кг/м and л/м. кг/ч and л/ч stay reversed at
                // 1000, and US/ч and UK/ч at 100. Example: reading 6 in US/м gives 60, and reading
                // 6 in м³/с gives 0.0006.
                case "ДУ800":
                    switch (flowUnits)
                    {
                        case "UK/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "US/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "US/с":
                            result = 10;
                            break;
                        case "UK/с":
                            result = 10;
                            break;
                        case "кг/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "м³/м":
                            result = 100;
                            break;
                        case "кг/с":
                            result = 10;
                            break;
                        case "л/с":
                            result = 10;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 1000;
                            break;
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 1000;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "т/с":
                            result = 10000;
                            break;
                        case "м³/с":
                            result = 10000;
                            break;
                        case "л/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/м":
                            result = 100;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Gives the same result as ДУ800 for every unit string, including the default
                // pass-through for м³/ч and т/ч.
                case "ДУ900":
                    switch (flowUnits)
                    {
                        case "US/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "UK/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "US/с":
                            result = 10;
                            break;
                        case "UK/с":
                            result = 10;
                            break;
                        case "кг/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "м³/м":
                            result = 100;
                            break;
                        case "кг/с":
                            result = 10;
                            break;
                        case "л/с":
                            result = 10;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 1000;
                            break;
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 1000;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "т/с":
                            result = 10000;
                            break;
                        case "м³/с":
                            result = 10000;
                            break;
                        case "л/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/м":
                            result = 100;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Fourteen units. м³/ч, т/ч, кг/с and л/с have no case. т/с and м³/с drop to 1000.
                // US/ч is reversed with factor 1000 while UK/ч stays at 100. Example: reading 2
                // gives 2000 in US/ч and 200 in UK/ч, while reading 2 in кг/с returns 2.
                case "ДУ1000":
                    switch (flowUnits)
                    {
                        case "US/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "UK/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "US/с":
                            result = 10;
                            break;
                        case "UK/с":
                            result = 10;
                            break;
                        case "кг/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "м³/м":
                            result = 100;
                            break;
                        case "л/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 1000;
                            break;
                        case "кг/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 1000;
                            break;
                        case "UK/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 100;
                            break;
                        case "т/с":
                            result = 1000;
                            break;
                        case "м³/с":
                            result = 1000;
                            break;
                        case "US/ч":
                            mulToConvertFactor = needConvertToFloat;
                            result = 1000;
                            break;
                        case "л/м":
                            mulToConvertFactor = needConvertToFloat;
                            result = 10;
                            break;
                        case "т/м":
                            result = 100;
                            break;
                        default:
                            mulToConvertFactor = true;
                            result = 1;
                            break;
                    }
                    break;
                // Any diameter string outside the list, null included, forces a multiply by 1.
                // paramVal then comes back as given for every unit, and flowUnits is never
                // examined.
                default:
                    mulToConvertFactor = true;
                    result = 1;
                    break;
            }
            // Applies the chosen direction exactly once. Example for ДУ03 with м³/ч (factor
            // 100000): a read of 42 gives 42 / 100000 = 0.00042, and a write of 0.00042 gives
            // 0.00042 * 100000, close to 42 but not rounded. Decimal fractions such as 0.1 have no
            // exact double form, so a round trip can end a tiny distance from a whole number.
            if (mulToConvertFactor == false)
                return paramVal/result;
            else
                return paramVal * result;
        }

        /// <summary>
        /// Turns a register number into its decimal value by calling the lookup with
        /// needConvertToFloat true. In the baseline that divides by the factor, and reversed pairs
        /// multiply instead. Unlisted pairs return the input unchanged. Example: ДУ15 with л/с and
        /// 5000 gives 5000 / 10000 = 0.5.
        /// </summary>
        public static double ConversionFactorUshortToFloat(string nominalDiameter, string flowUnits, double paramVal)
        {
            // The factor never depends on the direction flag. Calling this and then
            // ConversionFactorFloatToUshort with the same two strings therefore applies opposite
            // operations with the same factor and returns the first value, up to double rounding.
            return ConversionFactor(nominalDiameter, flowUnits, paramVal, true);
        }

        /// <summary>
        /// Reverses ConversionFactorUshortToFloat for the same two strings: with needConvertToFloat
        /// false, the baseline multiplies and reversed pairs divide. Despite the name it returns a
        /// double with no rounding or clamping, so any conversion to a whole register value happens
        /// outside this method. Example: ДУ15 with л/с and 0.5 gives 5000.
        /// </summary>
        public static double ConversionFactorFloatToUshort(string nominalDiameter, string flowUnits, double paramVal)
        {
            // For a reversed pair such as ДУ50 with кг/ч, this divides: writing 2500 gives 250,
            // the same number a read of 250 turned into 2500.
            return ConversionFactor(nominalDiameter, flowUnits, paramVal, false);
        }
    }
}
