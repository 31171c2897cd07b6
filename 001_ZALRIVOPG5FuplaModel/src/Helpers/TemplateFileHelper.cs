/*
 * Builds the symbol names used for absolute addresses by joining a fixed prefix, the media type
 * and the address.
 */
using System;

using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Model.Core.Reports;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
    internal static class TemplateFileHelper
    {
        const string ABSOLUTE_SYMBOL_ROOT_NAME = "__abs__";

        public static string GetAbsoluteSymbolName(string mediaType, string address)
        {
            // Example: media type R and address 100 give __abs__R_100.
            return String.Format("{0}{1}_{2}", ABSOLUTE_SYMBOL_ROOT_NAME, mediaType, address);
        }
    }
}
