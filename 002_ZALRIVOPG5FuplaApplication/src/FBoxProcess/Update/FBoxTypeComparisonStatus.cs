using System;

namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Update
{
  /// <summary>
  /// The actions that should be done to bring the old F-Box to the same level as the new one.
  /// </summary>
  [Flags]
  public enum FBoxTypeComparisonStatus
  {
    /// <summary>
    /// The F-Box has no significant differences.
    /// </summary>
    None = 0,
    /// <summary>
    /// The F-Box need to be resized.
    /// </summary>
    Width = 0x0001,
    /// <summary>
    /// The texts on the face need to be updated.
    /// </summary>
    FaceText = 0x0002,
    /// <summary>
    /// The texts on the face need to be moved.
    /// </summary>
    FacePos = 0x0004,
    /// <summary>
    /// The F-Box need to be stretched.
    /// </summary>
    Stretch = 0x0008,
    /// <summary>
    /// The FBox name is wrong and need to be accepted again.
    /// </summary>
    AcceptName = 0x0010,
    /// <summary>
    /// The FBox references are wrong and need to be accepted again.
    /// </summary>
    AcceptRef = 0x0020,
    /// <summary>
    /// The old F-Box is compatible for run-time download.
    /// </summary>
    DownloadInRunCompatible = 0x0040,

    /// <summary>
    /// One or more labels are no longer compatible and must be adjusted.
    /// </summary>
    AdjustLabel = 0x0080,
    /// <summary>
    /// One or more variable types are no longer compatible and must be adjusted.
    /// </summary>
    AdjustType = 0x0100,
    /// <summary>
    /// One or more formats are no longer compatible and must be adjusted.
    /// </summary>
    AdjustFormat = 0x0200,
    /// <summary>
    /// One or more ranges are no longer compatible and must be adjusted.
    /// </summary>
    AdjustRange = 0x0400,
    
    /// <summary>
    /// Inputs has been removed, causing the following inputs to move up.
    /// </summary>
    InputRemoved = 0x0800,
    /// <summary>
    /// Input connection order has changed.
    /// </summary>
    InputOrder = 0x1000,
    /// <summary>
    /// The type of inputs has changed.
    /// </summary>
    InputType = 0x2000,
    /// <summary>
    /// New inputs has been added.
    /// </summary>
    InputNew = 0x4000,

    /// <summary>
    /// Outputs has been removed, causing the following inputs to move up.
    /// </summary>
    OutputRemoved = 0x8000,
    /// <summary>
    /// Outputs connection order has changed.
    /// </summary>
    OutputOrder = 0x10000,
    /// <summary>
    /// The type of outputs has changed.
    /// </summary>
    OutputType = 0x20000,
    /// <summary>
    /// New outputs has been added.
    /// </summary>
    OutputNew = 0x40000,

    /// <summary>
    /// Statics has been removed, causing the following statics to move up.
    /// </summary>
    StaticRemoved = 0x80000,
    /// <summary>
    /// Statics connection order has changed.
    /// </summary>
    StaticOrder = 0x100000,
    /// <summary>
    /// The type of statics has changed.
    /// </summary>
    StaticType = 0x200000,
    /// <summary>
    /// New statics has been added.
    /// </summary>
    StaticNew = 0x400000,

    /// <summary>
    /// Constants has been removed, causing the following constants to move up.
    /// </summary>
    ConstantRemoved = 0x800000,
    /// <summary>
    /// Constants connection order has changed.
    /// </summary>
    ConstantOrder = 0x1000000,
    /// <summary>
    /// The type of constants has changed.
    /// </summary>
    ConstantType = 0x2000000,
    /// <summary>
    /// New constants has been added.
    /// </summary>
    ConstantNew = 0x4000000,
  }
}
