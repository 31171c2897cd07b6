/*
 * Hands out MacroId values: lookup by number, fresh creation, get-or-create with a macro type
 * name, reference updates and the highest id.
 */
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	public interface IMacroIdAllocator
	{
		MacroId GetMacroId(int macroIdValue);

		MacroId CreateMacroId();

		MacroId GetOrCreateMacroId(int macroIdValue, string macroTypeName);

		void UpdateReference(MacroId macroId, string macroTypeName, bool addRef);

		MacroId GetHighestAllocatedMacroId();
	}
}
