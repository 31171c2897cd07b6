/*
 * Converts connector definitions between a five-field, space-separated string and typed values,
 * mapping the type field through a fixed code table in both directions. ParseConnector stops at
 * the first bad field and returns false with a Report for that field. FormatConnector reverses the
 * parse, subtracting the one that parsing adds to the width.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Serialization
{
    class ConnectorParser
    {
        public static bool ParseConnector(string definition, out Point position, out int linkedElementId, out NetworkIoType ioType, out uint width, out Report report)
        {
            // Every output gets a default first so it is assigned on each failure path. On
            // failure, fields parsed before the bad one may already be filled, for example
            // position when the linked id is invalid. Parsing "10 20 7 34 0" gives position
            // (10,20), linked id 7, OutputToRight and width 1.
            position = new Point();
            linkedElementId = 0;
            ioType = default(NetworkIoType);
            width = 0;
            report = null;

            if (string.IsNullOrEmpty(definition))
                return false;

            // connector string format: "99 99 99 OO 9" (<xpos> <ypos> <LinkedElementId> <type> <width>)
            string[] parts = definition.Split(' '); // space separated values
            // Split(' ') does not merge repeated spaces, so a double, leading or trailing space
            // creates an empty part and fails this count check.
            if (parts.Length != 5)
            {
                report = new Reports.InvalidConnectorDefinition(definition);
                return false;
            }

            int xPos, yPos;
            if (!int.TryParse(parts[0], out xPos) || !int.TryParse(parts[1], out yPos))
            {
                report = new Reports.InvalidConnectorPosition(definition);
                return false;
            }
            position.X = xPos;
            position.Y = yPos;

            if(!int.TryParse(parts[2], out linkedElementId))
            {
                report = new Reports.InvalidConnectorLinkedElementlId(definition);
                return false;
            }

            // The type code must match a table entry exactly as a string; any other code is
            // rejected.
            var connectorType = _connectorTypes.Find(t => t.Item1 == parts[3]);
            if (connectorType == null)
            {
                report = new Reports.InvalidConnectorIoType(definition);
                return false;
            }
            ioType = connectorType.Item2;

            // uint.TryParse rejects negative or non-numeric widths, which are reported before the
            // increment.
            if(!uint.TryParse(parts[4], out width))
            {
                report = new Reports.InvalidConnectorWidth(definition);
                return false;
            }
            ++width; // add one as width serialized without value being incremented

            return true;

        }

        public static bool FormatConnector(Connector connector, out string formattedConnector, out Report report)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            formattedConnector = null;
            report = null;
            // The table is searched in the reverse direction; an io type with no entry gives a
            // report and leaves formattedConnector null.
            var connectorType = _connectorTypes.Find(t => t.Item2 == connector.ConnectionPoint.IoType);
            if (connectorType == null)
            {
                report = new Reports.InvalidModelData(string.Format("Invalid connector IO type {0}", connector.ConnectionPoint.IoType));
                return false;
            }
            // Reverses ParseConnector: a connector at (10,20) linked to 7, with OutputToRight and
            // width 1, formats as "10 20 7 34 0".
            builder.AppendFormat("{0} {1} {2} {3} {4}", 
                connector.Position.X, connector.Position.Y,
                connector.LinkedElementId,
                connectorType.Item1,
                connector.Width - 1 // -1 as width serialized without value being incremented
                );

            formattedConnector = builder.ToString();
            return true;
        }

        /// <summary>
        /// The table is searched in both directions and Find returns the first match, so each code
        /// and each io type should appear only once.
        /// </summary>
        private static List<Tuple<string, NetworkIoType>> _connectorTypes = new List<Tuple<string, NetworkIoType>>()
        {
            new Tuple<string, NetworkIoType>("33", NetworkIoType.InputFromLeft),
            new Tuple<string, NetworkIoType>("34", NetworkIoType.OutputToRight),
            new Tuple<string, NetworkIoType>("35", NetworkIoType.OutputToLeft),
            new Tuple<string, NetworkIoType>("36", NetworkIoType.InputFromRight)
        };
    }
}
