/*
 * Keys for element properties read and written through IFuplaDataAccessor and named in
 * property-update events; values count up from zero in declaration order.
 */
namespace ZALRIVO.PG5.Fupla.Model.Core
{
	public enum CorePropertyTag
	{
		BlockType = 0,
		BlockValue,
		CobTimeout,
		Description,
		ReferencedFBoxName,
		UserComment,
		AdjustParams,
		Inverted,
		IoType,
		DisplayFormat,
		Decimals,
		ConditionCode,
		ConditionFunction,
		ConditionSymbol,
		ConditionValue,
		Author,
		Version,
		CodePage,
		LogChanges,
		Text,
		Expanded,
		NetworkLabel,
		Name,
		Comment,
		FontColor,
		BackgroundColor,
		Width,
		Height,
		Symbol
	}
}
