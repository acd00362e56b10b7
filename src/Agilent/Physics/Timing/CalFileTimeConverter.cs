using System;

namespace Agilent.Physics.Timing
{
    public static class CalFileTimeConverter
    {
        #region Methods for Calibration Files
        /// <summary>
        /// Date and time in MATLab (for historical reasons!) cal files are stored as a double,
        /// Where the integer part is the date in form YYYYMMDD and the fractional part is the time in format  HH.MMSS
        /// </summary>
        public static double FormatDateTimeForCalFiles(DateTime dateTime)
        {
            // The time fraction is hour*0.01 + minute*0.0001 + second*0.000001. For example,
            // 14:05:07 gives .140507 after the YYYYMMDD integer part.
            return dateTime.Year * 10000 + dateTime.Month * 100 + dateTime.Day +
                dateTime.Hour * 0.01 + dateTime.Minute * 0.0001 + dateTime.Second * 0.000001;
        }

        public static DateTime CalFileEntryToDateTime(double value)
        {
            int year,
               month,
               day,
               hours,
               minutes,
               seconds;

            // Zero means no entry and decodes to the same fallback fields used below for invalid
            // values.
            if (value == 0)
            {
                year = 2000;
                month = 1;
                day = 1;
                hours = 0;
                minutes = 0;
                seconds = 0;
            }
            else
            {
                year = (int)(value / 10000);
                value -= (year * 10000);
                month = (int)(value / 100);
                value -= (month * 100);
                day = (int)(value);
                value -= day;
                // The time is read in whole millionths, rounded, so that floating-point error in
                // the fraction cannot take a unit off a field.
                int time = (int)Math.Round(value / 0.000001);
                hours = time / 10000;
                minutes = time / 100 % 100;
                seconds = time % 100;
            }

            // Handle cal files that do not contain a valid year, month, day.
            if (year < 2005 || year > 2100)
            {
                year = 2000;
            }

            if (month < 1 || month > 12)
            {
                month = 1;
            }

            if (day < 1 || day > 31)
            {
                day = 1;
            }

            // Hour 24 or minute and second 60 pass these checks but are rejected by DateTime,
            // ending in the fallback below.
            if ((hours < 0) || (hours>24))
            {
                hours = 0;
            }

            if ((minutes < 0) || (minutes > 60))
            {
                minutes = 0;
            }

            if ((seconds < 0) || (seconds > 60))
            {
                seconds = 0;
            }

            // Making sure that the function won't blow due to invalid year, month, day
            try
            {
                // A day that does not exist in its month, such as day 31 in a 30-day month, also
                // throws and takes the fallback.
                return new DateTime(year, month, day, hours, minutes, seconds);
            }
            catch (Exception)
            {
                // If exceptions then create something and hope for the best. We need to populate if no valid line cal exists.
                return new DateTime(2000, 1, 1, 12, 1, 0);
            }
        }
        #endregion
    }
}
