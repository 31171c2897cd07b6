using System;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    /// <summary>
    /// An element where a connection can terminate. Used in [blogic], SmartSearch and ConnectionsHelper
    /// </summary>
    public enum LogicalElement
    {
        /// <summary>
        /// None of the above elements has been encountered.
        /// </summary>
        None = 0,
        /// <summary>
        /// Element used when the encountered element is a connected connection point, which signifies an endpoint coming from a connection on the graphic editor.
        /// </summary>
        ConnectedPoint,
        /// <summary>
        /// Element used when the encountered element is a free connection point, which signifies an endpoint containing a direct text reference and thus not connected.
        /// </summary>
        FreeConnectionPoint,
        /// <summary>
        /// Element used when the encountered element is a line, which signifies a connection between two points.
        /// </summary>
        Line
    }

    /// <summary>
    /// Indicate in which direction a neighbor should be found.
    /// </summary>
    [Flags]
    public enum MoveDirection
    {
        /// <summary>
        /// The item is not moving
        /// </summary>
        None       = 0x00,
        /// <summary>
        /// The item is moving horizontally
        /// </summary>
        Horizontal = 0x01,
        /// <summary>
        /// The item is moving vertically
        /// </summary>
        Vertical   = 0x02
    }

    /// <summary>
    /// The result of connecting connection points to lines, used in ConnectionsHelper
    /// </summary>
    public enum NetworkNeighborhood
    {
        /// <summary>
        /// Entering into a network shape
        /// </summary>
        EnterNetwork,
        /// <summary>
        /// Leaving a network shape
        /// </summary>
        LeaveNetwork,
        /// <summary>
        /// Both of the above, used when a connected point bridges two points of the network.
        /// </summary>
        EnterLeaveNetwork
    }

    /// <summary>
    /// Status of the search service
    /// </summary>
    public enum SearchError
    {
        /// <summary>
        /// OK!
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Empty search string. Search aborted
        /// </summary>
        SearchStringEmpty,
        /// <summary>
        /// Empty replace string. Replace aborted
        /// </summary>
        ReplaceStringEmpty,
        /// <summary>
        /// No search field is defined aborted
        /// </summary>
        NoFieldDefined,
        /// <summary>
        /// Wildcard characters do not match, error in search and replace string
        /// </summary>
        InvalidWildcards,
        /// <summary>
        /// List to search (blocks or program) is empty
        /// </summary>
        EmptyList,
        /// <summary>
        /// Element to be replaced is invalid
        /// </summary>
        InvalidElement,
        /// <summary>
        /// Search string is empty or contains wildcard chrs only
        /// </summary>
        InvalidSearchString
    }

    /// <summary>
    /// The result of the item validation service. 
    /// </summary>
    public enum ValidationError
    {
        /// <summary>
        /// No error, the element is valid.
        /// </summary>
        Ok = 0,
        /// <summary>
        /// reserved word
        /// </summary>
        ReservedWord,
        /// <summary>
        /// The name provided is too long.
        /// </summary>
        NameTooLong,
        /// <summary>
        /// The name provided is too short.
        /// </summary>
        NameShort,
        /// <summary>
        /// The name provided contains an invalid character.
        /// </summary>
        InvalidChar,
        /// <summary>
        /// The name provided is already in use.
        /// </summary>
        NameUsed,
        /// <summary>
        /// The value provided is out of range.
        /// </summary>
        ValueOutOfRange,
        /// <summary>
        /// The element could not be located.
        /// </summary>
        ElementNotFound,
        /// <summary>
        /// Passed invalid paratmers
        /// </summary>
        InvalidParameter,
        /// <summary>
        /// Something went wrong.
        /// </summary>
        InternalError,
        /// <summary>
        /// The property should be changed.
        /// </summary>
        CannotSetProperty,
        /// <summary>
        /// The value needs to be adjusted.
        /// </summary>
        InvalidAdjustValue,
        /// <summary>
        /// Field value has changed, force refresh.
        /// </summary>
        FieldValueChanged,
    }
}
