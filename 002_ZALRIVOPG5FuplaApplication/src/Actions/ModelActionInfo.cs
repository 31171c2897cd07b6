/*
 * Describes a single model edit: the base class holds an element id and an action type, and each
 * subclass fixes that type in its constructor and adds the data its edit needs. Those are the old
 * and new network ids for a move, a point offset for a position shift, a map of replaced
 * connection points, or a stretch amount. Every field is readonly and set only in a constructor.
 */
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZALRIVO.PG5.Fupla.Application.Actions
{
    /// <summary>
    /// The debugger shows the action type followed by the element id, for example "Move 7".
    /// </summary>
    [DebuggerDisplay("{_actionType} {_elementId}")]
    public class ModelActionInfo
    {
        private readonly int _elementId;
        private readonly ModelActionType _actionType;

        public ModelActionInfo(int elementId, ModelActionType actionType)
        {
            _elementId = elementId;
            _actionType = actionType;
        }

        public int GetElementId()
        {
            return _elementId;
        }

        public ModelActionType GetActionType()
        {
            return _actionType;
        }
    }

    public class MoveActionInfo : ModelActionInfo
    {
        private readonly int _oldNetworkId;
        private readonly int _newNetworkId;

        /// <summary>
        /// The argument order differs from the base: the two network ids come first and the element
        /// id comes last.
        /// </summary>
        public MoveActionInfo(int oldNetworkId, int newNetworkId, int elementId) : base(elementId, ModelActionType.Move)
        {
            _oldNetworkId = oldNetworkId;
            _newNetworkId = newNetworkId;
        }

        public int GetOldNetworkId()
        {
            return _oldNetworkId;
        }

        public int GetNewNetworkId()
        {
            return _newNetworkId;
        }
    }

    public class ShiftPositionActionInfo : ModelActionInfo
    {
        private readonly Point offset;

        public ShiftPositionActionInfo(Point offset, int elementId)
            : base(elementId, ModelActionType.ShiftPosition)
        {
            this.offset = offset;
        }

        public Point GetOffset()
        {
            return offset;
        }
    }

    public class MigrateConnectionPointActionInfo : ModelActionInfo
    {
        private readonly Dictionary<ConnectionPoint, ConnectionPoint> migrationDictionary;

        /// <summary>
        /// The element id is always 0 for this action. The dictionary reference is stored as
        /// passed, so later changes the caller makes to it also show through
        /// GetConnectionPointsMigration.
        /// </summary>
        public MigrateConnectionPointActionInfo(Dictionary<ConnectionPoint, ConnectionPoint> connPointsMigration)
            : base(0, ModelActionType.MigrateConnectionPoint)
        {
            this.migrationDictionary = connPointsMigration;
        }

        public Dictionary<ConnectionPoint, ConnectionPoint> GetConnectionPointsMigration()
        {
            return migrationDictionary;
        }
    }

    public class StretchFBoxActionInfo : ModelActionInfo
    {
        private readonly int stretchOffset;

        public StretchFBoxActionInfo(FuplaId fboxId, int stretchOffset)
            : base((int)fboxId, ModelActionType.StretchFBox)
        {
            this.stretchOffset = stretchOffset;
        }

        public int GetStretchOffset()
        {
            return stretchOffset;
        }
    }
}
