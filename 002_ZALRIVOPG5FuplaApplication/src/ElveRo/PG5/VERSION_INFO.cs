/*
 * Holds version strings as compile-time constants, with the V-prefixed and dotted forms built from
 * shorter ones: "2.2" plus ".140" gives "2.2.140", then "V2.2.140".
 */
namespace ElveRo.PG5
{
    internal class VERSION_INFO
    {
        public const bool PG5_DOLLAR_VERSION = false;

        /// <summary>
        /// This literal and PG5_MAJOR_DOT_MINOR are separate, so they must be changed together.
        /// </summary>
        public const string PG5_MAJOR_MINOR = "22";
        public const string PG5_V_MAJOR_MINOR = "V" + PG5_MAJOR_MINOR;
        public const string PG5_MAJOR_DOT_MINOR = "2.2"; 
        public const string PG5_V_MAJOR_DOT_MINOR = "V" + PG5_MAJOR_DOT_MINOR;
        public const string PG5_MAJOR_DOT_MINOR_DOT_BUILD = PG5_MAJOR_DOT_MINOR + ".140";
        public const string PG5_V_MAJOR_DOT_MINOR_DOT_BUILD = "V" + PG5_MAJOR_DOT_MINOR_DOT_BUILD;
    }
}
