using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.PG5.Fupla.Services.Helpers
{
    /// <summary>
    /// The one-character codes of network media types in diagram files.
    /// </summary>
    public static class NetworkMediaTypeConverter
    {
        private static readonly Dictionary<NetworkMediaType, char> _codes = new Dictionary<NetworkMediaType, char> {
            { NetworkMediaType.None, 'N' }, { NetworkMediaType.Binary, 'B' }, { NetworkMediaType.Analog, 'A' },
            { NetworkMediaType.Channel, 'C' }, { NetworkMediaType.Address, 'D' }, { NetworkMediaType.Radio, 'R' },
            { NetworkMediaType.TwistedPair, 'T' } };

        public static bool GetTypeFromCode( char code, ref NetworkMediaType type )
        {
            foreach ( KeyValuePair<NetworkMediaType, char> pair in _codes.Where( p => p.Value == code ) ) {
                type = pair.Key;
                return true;
            }
            return false;
        }

        public static bool GetCodeFromType( NetworkMediaType type, out char code )
        {
            return _codes.TryGetValue( type, out code );
        }
    }

    /// <summary>
    /// Input/output kinds of connection points and networks.
    /// </summary>
    public static class NetworkIoTypeHelper
    {
        private static readonly NetworkIoType[] _inputs = {
            NetworkIoType.Input, NetworkIoType.Label, NetworkIoType.InputActive, NetworkIoType.InputPassive,
            NetworkIoType.Destination, NetworkIoType.DiIn };

        private static readonly NetworkIoType[] _outputs = {
            NetworkIoType.Output, NetworkIoType.Node, NetworkIoType.OuputActive, NetworkIoType.OuputPassive,
            NetworkIoType.Source, NetworkIoType.DoOut };

        /// <summary>
        /// The kind at the other end of a connection: an input kind for an output kind and back
        /// (a label for a node and back); other kinds (OutputOutput, Continuation...) stay as they are.
        /// </summary>
        public static NetworkIoType InvertedIoType( NetworkIoType ioType )
        {
            int index = System.Array.IndexOf( _inputs, ioType );
            if ( index >= 0 ) {
                return _outputs[index];
            }
            index = System.Array.IndexOf( _outputs, ioType );
            return index >= 0 ? _inputs[index] : ioType;
        }

        /// <summary>
        /// DiIn for every input kind, DoOut for every output kind, None for the others.
        /// </summary>
        public static NetworkIoType NormalizedIoType( this NetworkIoType ioType )
        {
            if ( _inputs.Contains( ioType ) ) {
                return NetworkIoType.DiIn;
            }
            return _outputs.Contains( ioType ) ? NetworkIoType.DoOut : NetworkIoType.None;
        }
    }
}
