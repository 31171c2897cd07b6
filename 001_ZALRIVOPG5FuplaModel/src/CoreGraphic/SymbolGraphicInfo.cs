/*
 * Derives display strings for a symbol from a SymbolInfo. Resource is the address text, SymbolName
 * falls back to it when the symbol has no name, and Description joins name, type, address
 * expression and any comment.
 */
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using System.Text;

namespace ZALRIVO.PG5.Fupla.Model.CoreGraphic
{
    /// <summary>
    /// Generic/default informations on a symbol to display
    /// </summary>
    internal class SymbolGraphicInfo
    {
        public string SymbolName { get; private set; }
        public string Resource { get; private set; }
        public string Description { get; private set; }

        public SymbolGraphicInfo( SymbolInfo info )
        {
            string address;
            // An empty address means the name is used; Unknown and Constant media types show the
            // bare address; any other type shows the type, a space and the address.
            if ( string.IsNullOrEmpty( info.Address ) ) {
                // Special case of intrinsic block
                address = info.Name;
            } else if ( info.MediaType == SymbolMediaType.Unknown || info.MediaType == SymbolMediaType.Constant ) {
                address = info.Address;
            } else {
                address = string.Format( "{0} {1}", info.Type, info.Address );
            }
            this.Resource = address;
            // A symbol without a name is shown by its resource text instead.
            this.SymbolName = string.IsNullOrEmpty( info.Name ) ? this.Resource : info.Name;
            StringBuilder sbDesc = new StringBuilder();
            sbDesc.AppendFormat( "{0} {1} {2}", info.Name, info.Type, info.AddressExpression );
            // The comment is appended after a semicolon only when present.
            if ( !string.IsNullOrEmpty( info.Comment ) ) {
                sbDesc.AppendFormat( ";{0}", info.Comment );
            }
            // Trimming removes the leading or trailing spaces left by the format when name or
            // address expression is empty.
            this.Description = sbDesc.ToString().Trim();
        }
    }
}
