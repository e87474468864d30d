/*
 * Works out the smallest IEC data type class that can hold every value recorded for a trace
 * signal, for use only when the signal's variable cannot be found. DetermineBestFittingType first
 * runs the supplied type determination with an existence-checking error handler and returns None
 * if the variable exists. Otherwise it scans the sample buffer for minimum, maximum, sign and
 * whether all values are whole numbers. It then picks the narrowest signed or unsigned integer
 * class whose range holds both bounds, or LReal when any sample has a fractional part.
 */
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Trace.Configuration.Common;

namespace PELTELOR.ElreVia.Trace
{
    internal static class BestFittingTypeDetermination
    {
        /// <summary>
        /// Returns None for an existing variable, an integer class for all-whole samples, and LReal
        /// otherwise.
        /// </summary>
        internal static TypeClass DetermineBestFittingType(TraceSignal ts, DetermineTypeT detType)
        {
            var variableExistenceTypeDeterminationErrorHandler = new VariableExistenceTypeDeterminationErrorHandler();
            detType(ts.VariableName, variableExistenceTypeDeterminationErrorHandler);

            if(variableExistenceTypeDeterminationErrorHandler.VariableExists)
            {
                return TypeClass.None;
            }

            double dMinValue;
            double dMaxValue;
            bool bIsSigned;

            if(DetermineValueRange(ts, out dMinValue, out dMaxValue, out bIsSigned))
            {
                // The casts to long drop no fraction here, because every sample was found to be
                // whole.
                return DetermineBestFittingType((long)dMinValue, (long)dMaxValue, bIsSigned);
            }

            return TypeClass.LReal;
        }

        /// <summary>
        /// Only the two bounds are tested, because every sample lies between them. For example,
        /// unsigned bounds 0 and 300 fail the byte range (300 &gt; 255) and give UInt, while signed
        /// bounds -5 and 100 give SInt.
        /// </summary>
        static TypeClass DetermineBestFittingType(long lMinValue, long lMaxValue, bool bIsSigned)
        {
            if (bIsSigned)
            {
                if(IsSIntValue(lMinValue) && IsSIntValue(lMaxValue))
                {
                    return TypeClass.SInt;
                }

                if (IsIntValue(lMinValue) && IsIntValue(lMaxValue))
                {
                    return TypeClass.Int;
                }

                if(IsDIntValue(lMinValue) && IsDIntValue(lMaxValue))
                {
                    return TypeClass.DInt;
                }

                // Any signed range wider than int falls through to the 64-bit class.
                return TypeClass.LInt;
            }

            if(IsUSIntValue(lMinValue) && IsUSIntValue(lMaxValue))
            {
                return TypeClass.USInt;
            }

            if (IsUIntValue(lMinValue) && IsUIntValue(lMaxValue))
            {
                return TypeClass.UInt;
            }

            if (IsUDIntValue(lMinValue) && IsUDIntValue(lMaxValue))
            {
                return TypeClass.UDInt;
            }

            // Any unsigned range wider than uint falls through to the 64-bit class.
            return TypeClass.ULInt;
        }

        static bool IsSIntValue(long lValue)
        {
            return sbyte.MinValue <= lValue && lValue <= sbyte.MaxValue;
        }

        static bool IsIntValue(long lValue)
        {
            return short.MinValue <= lValue && lValue <= short.MaxValue;
        }

        static bool IsDIntValue(long lValue)
        {
            return int.MinValue <= lValue && lValue <= int.MaxValue;
        }

        static bool IsUSIntValue(long lValue)
        {
            return byte.MinValue <= lValue && lValue <= byte.MaxValue;
        }

        static bool IsUIntValue(long lValue)
        {
            return ushort.MinValue <= lValue && lValue <= ushort.MaxValue;
        }

        static bool IsUDIntValue(long lValue)
        {
            return uint.MinValue <= lValue && lValue <= uint.MaxValue;
        }

        /// <summary>
        /// Returns true only when every sample is a whole number. The bounds start inverted (min at
        /// double.MaxValue, max at double.MinValue), so the first sample replaces both.
        /// </summary>
        static bool DetermineValueRange(TraceSignal ts, out double dMinValue, out double dMaxValue, out bool bIsSigned)
        {
            dMinValue = double.MaxValue;
            dMaxValue = double.MinValue;
            bIsSigned = false;

            bool bEverySampleIsAnInteger = true;
            foreach (TraceSample sample in ts.Buffer.Samples)
            {
                double dSampleValue = sample.Value;

                if (dSampleValue < dMinValue)
                {
                    dMinValue = dSampleValue;
                }

                if (dMaxValue < dSampleValue)
                {
                    dMaxValue = dSampleValue;
                }

                // Once one sample fails, the parse is skipped for the rest and the result stays
                // false.
                if (bEverySampleIsAnInteger)
                {
                    long lDummy;
                    // A whole value such as 3.0 formats as "3" and parses as a long, while 2.5
                    // formats as "2.5" and fails.
                    bEverySampleIsAnInteger = long.TryParse(dSampleValue.ToString(), out lDummy);
                }

                // One negative sample is enough to mark the whole signal as signed, and later
                // samples cannot undo this.
                if (!bIsSigned)
                {
                    bIsSigned = dSampleValue < 0;
                }
            }

            return bEverySampleIsAnInteger;
        }
    }
}
