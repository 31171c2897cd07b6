// Stand-in for the native helper library wrapper (ElveRo.PG5.LanverexLib): the
// applications folder is the folder the assemblies run from.
using System;
using System.Text;

namespace ElveRo.PG5
{
    /// <summary>
    /// Access to the installation folders.
    /// </summary>
    public static class LanverexLib
    {
        /// <summary>Appends the applications folder to <paramref name="buffer"/>.</summary>
        public static void SPGGetAppsDir(StringBuilder buffer)
        {
            buffer.Append(AppContext.BaseDirectory);
        }
    }
}
