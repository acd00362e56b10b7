using System.Globalization;

namespace Agilent.Physics
{
    /// <summary>
    /// Container for the default CultureInfo instance to use within SA.NET on the machine. 
    /// By default it uses en-US culture.
    /// </summary>
    public static class PhysicsCulture
    {
        /// <summary>
        /// The culture is fixed whatever the machine locale is, so number and date text is
        /// formatted the same way everywhere.
        /// </summary>
        private static CultureInfo m_Culture = new CultureInfo("en-US");

        /// <summary>
        /// Current SA Culture (language) setting. Always returns default U.S. CultureInfo for the time being. 
        /// </summary>
        public static CultureInfo DefaultCulture
        {
            get
            {
                return m_Culture;
            }
        }
    }
}
