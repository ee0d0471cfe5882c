using System;

namespace KaraokeShell
{
    /// <summary>
    /// Conversions that never throw: bad input gives the default value.
    /// </summary>
    public class Converter
    {
        /// <summary>
        /// Empty or non-numeric text gives 0.
        /// </summary>
        public static int ConvertToInt(string intVal)
        {
            int val = 0;
            try
            {
                val = Convert.ToInt32(intVal);
            }
            catch (Exception)
            {
                val = 0;
            }

            return val;
        }

        public static double ToDouble(string doubleVal, double defVal)
        {
            double val = 0;
            try
            {
                val = Convert.ToDouble(doubleVal);
            }
            catch (Exception)
            {
                val = defVal;
            }

            return val;
        }

        /// <summary>
        /// A value that does not convert to T, such as a player name asked for as a key, gives
        /// default(T).
        /// </summary>
        public static T To<T>(object value)
        {
            T val = default(T);
            try
            {
                val = (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception)
            {
                val = default(T);
            }

            return val;
        }
    }
}
