using System;

namespace Agilent.Physics.BasicMath
{
    /// <summary>
    /// Collections of easy/fast math functions needed for quick calculations
    /// </summary>
    public static class MathFunctions
    {
        //=============================================================
        //=====================  S T A T I C  =========================
        //=============================================================
        // Used to find the nearest multiple of a value
        public static uint RoundToNearestMultiple(uint num, uint multiple)
        {
            //if negative num then throw exception
            if (multiple < 0)
                throw new Exception("MathFunctions.RoundToNearestMultiple() - Multiplier parameter cannot be negative");

            //if multiple is ZERO then cannot do calculation(div by 0)
            if (multiple == 0)
                return 0;

            //Do not alter this formula
            var nearest = (multiple + num - 1);
            // Adding multiple-1 before removing the remainder rounds up rather than to the
            // nearest. For example, num 10 and multiple 4 gives 13 - 1 = 12.
            var rem = nearest % multiple;

            //return result
            return (nearest - rem);
		}

        /// <summary>
        /// Exponentiation by squaring, taking O(log pow) multiplications. A pow of zero or below
        /// returns 1.
        /// </summary>
        public static double FastPow(double num, int pow)
        {
            var value = 1D;

            while (pow > 0)
            {
                // Each set bit of pow multiplies in num raised to that bit's weight. For example,
                // pow 5 (binary 101) gives num^1 * num^4.
                if ((pow & 1) > 0)
                    value *= num;

                pow >>= 1;
                num *= num;
            }

            return value;
        }

        /// <summary> 
        /// Custom log2 based on .Net's Math Function.  Note this uses Math.Log(number)/Math.Log(2), which may not be how
        /// the standard Log2 function works.
        /// </summary>
        public static double logTwo(double value)
        {
            // Zero gives negative infinity and negative values give NaN, as Math.Log does.
            return Math.Log(value) / Math.Log(2);
        }

        // If the value "x" is between "low" and "high", it is returned unchanged.
        // If the value "x" is less than "low", then "low" is returned.
        // If the value "x" is greater than "high", then "high" is returned.
        public static T Bound<T>(T x, T low, T high) where T : IComparable
        {
            // Low is tested first, so if low > high, values below low return low.
            if (x.CompareTo(low) < 0)
                return low;
            if (x.CompareTo(high) > 0)
                return high;
            return x;
        }

        // Find the greatest common divisor of two numbers
        public static long GCD(long a, long b)
        {
            while (b != 0)
            {
                    long temp = b;
                    // DivRem puts a % b into b, and the old b becomes a. This is the Euclidean
                    // step. For example, (12, 18) gives (18, 12), then (12, 6), then (6, 0), so
                    // the result is 6.
                    Math.DivRem(a, b, out b);
                    a = temp;
            }
            return a;
        }

        /// <summary>
        /// The normalised sinc, sin(pi x)/(pi x). At 0 it returns the limit value 1 instead of
        /// dividing 0 by 0.
        /// </summary>
        public static double Sinc(double x)
        {
            if (x == 0)
                return 1;

            x *= Math.PI;
            return Math.Sin(x) / x;
        }

        public static double LinearInterpolate(double xa, double ya, double xb, double yb, double xn)
        {
            // When the two x values are equal, nudging xa gives a finite slope that depends on the
            // 0.01 offset rather than on the data.
            if (xa == xb) xa = xa + 0.01; // Prevent divide by zero in next line of code
            return ya + (yb-ya) * (xn - xa) / (xb - xa);
        }
    }
}
