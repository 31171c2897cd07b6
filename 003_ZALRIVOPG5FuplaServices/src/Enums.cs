namespace ZALRIVO.PG5.Fupla.Services
{
    /// <summary>
    /// Visibility of a symbol. The numeric value is the scope id stored in the symbol database. A
    /// symbol defined outside the diagram is External under all its spellings.
    /// </summary>
    public enum SymbolScope
    {
        None = 0,
        Local,
        Global,
        Public,
        External,
        EXTERN = External,
        System = External,
        Fupla = 6,
        Application,
        Device,
        Block,
        Page,
        Network,
        Function,
        Binary,
        Const,
        GROUPED
    }

    /// <summary>
    /// Media type of a symbol. The tables and texts that hold contents have one value under the
    /// names of the symbol database, the template writer and the contents reader: B media keep one
    /// item (with its comment) a row, D media keep their items in the init value.
    /// </summary>
    public enum SymbolMediaType
    {
        None = 0,
        BSymbol,
        IntTableDb = BSymbol,
        TextDbAnalog = BSymbol,
        BConst,
        FloatTableDb = BConst,
        TextDbDigital = BConst,
        DSymbol,
        TextDb = DSymbol,
        BufferNumeric = DSymbol,
        DConst,
        BitTableDb = DConst,
        BufferBoolean = DConst,
        Unknown,
        Ukn,
        NotDefined,
        INVALID,
        BitInput,
        BitOutput,
        BitMarker,
        WordInput,
        WordOutput,
        WordMarker,
        Register,
        Number,
        Constant,
        BOOL,
        BBit,
        BNetwork,
        BNumber,
        BError,
        BEndianness,
        FConst,
        FSymbol,
        LImm,
        LSymbol,
        Analog,
        Channel,
        Address,
        Index,
        Load,
        LoopControl,
        Label,
        Jump,
        Symbol,
        SymbolPage,
        Var,
        MB,
        TE,
        NumInterface,
        DynamicMemory,
        MnemonicList,
        MnemonicString,
        Comment,
        CommentBox
    }

    /// <summary>
    /// Media type of a network: what its wires carry.
    /// </summary>
    public enum NetworkMediaType
    {
        /// <summary>
        /// No media of its own (connectors, anchor and construction points, a network without
        /// one): matches every media type, and the network's media decides. One value under the
        /// names the callers test.
        /// </summary>
        None = 0,
        Normal = None,
        UNKNOWN = None,
        Undefined = None,
        Binary,
        Analog,
        Channel,
        Address,
        Radio,
        TwistedPair,
        /// <summary>A media type that could not be read.</summary>
        UNDEFINED,
        /// <summary>Takes the media type of the owner's dynamic type.</summary>
        any
    }

    /// <summary>
    /// Direction of a connection point or of a network with respect to the data flow, seen from
    /// the point: an output drives its network, an input is driven. A connector's point has the
    /// kind of its connector (symbol or network label) under several names; a connector that
    /// brings a signal in from the page side drives its network.
    /// </summary>
    public enum NetworkIoType
    {
        None = 0,
        Input,
        PhysicalInput = Input,
        OutputToRight = Input,
        Output,
        PhysicalOutput = Output,
        InputFromLeft = Output,
        Label,
        NetworkLabelInput = Label,
        InputNetworkLabel = Label,
        OutputToLeft = Label,
        Internal = Label,
        Node,
        NetworkLabelOutput = Node,
        OutputNetworkLabel = Node,
        InputFromRight = Node,
        Shared = Node,
        OutputOutput,
        InputActive,
        InputPassive,
        OuputActive,
        OuputPassive,
        Source,
        Destination,
        DiIn,
        DoOut,
        Continuation,
        UNKNOWN,
        UNDEFINED,
        /// <summary>No kind of its own (anchor and construction points): the network's decides.</summary>
        Undefined = None
    }

    /// <summary>
    /// Kind of a program block.
    /// </summary>
    public enum BlockType
    {
        Normal = 0,
        COB,
        FB,
        PB,
        XOB,
        Interrupt,
        Page,
        Staircase,
        Subroutine3X,
        TimeSwitch
    }

    /// <summary>
    /// Kind of a page. Several names stand for one kind: an ordinary page, the title page of a
    /// group, and a page inside a group.
    /// </summary>
    public enum PageType
    {
        General = 0,
        Visible = General,
        Normal = General,
        Classic = General,
        Program = General,
        BasicPage = General,
        FirstPageInBlock = General,
        Group = 1,
        GroupTitle = Group,
        Manex_Grouped = Group,
        MacroContainer = 2,
        GroupFirstPage = MacroContainer,
        Popup = MacroContainer,
        GroupSubtitle = 3,
        RingAlarm,
        Invisible,
        MacroContent,
        MacroContentContainer,
        NCC,
        NCCChange
    }

    /// <summary>
    /// Direction of a line segment. Each direction has several spellings of one value.
    /// </summary>
    public enum Direction
    {
        None = 0,
        UNKNOWN = None,
        Horizontal = 1,
        HORIZONTAL = Horizontal,
        East = Horizontal,
        Vertical = 2,
        VERTICAL = Vertical,
        South = Vertical
    }

    /// <summary>
    /// Way a line segment runs, on a grid whose Y grows downwards.
    /// </summary>
    public enum Way
    {
        Up = 0,
        UP = Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// Condition under which a block or page is disabled.
    /// </summary>
    public enum ConditionCode
    {
        None = 0
    }

    /// <summary>
    /// Element connected at a point of a network definition.
    /// </summary>
    public enum NetworkConnectedElement
    {
        UNDEFINED = 0,
        Feedback
    }

    /// <summary>
    /// Attribute of a connection in a network definition.
    /// </summary>
    public enum NetworkConnectionAttribute
    {
        UNDEFINED = 0,
        Inverted
    }
}
