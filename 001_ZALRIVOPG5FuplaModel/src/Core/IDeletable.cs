using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Symbols;
using List = System.Collections.Generic.List<object>;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	public interface IDeletable
	{
		#region Delete implementations

		/// <summary>
		/// Implementation should remember the provided value in property 'IsDeleted'.
		/// For elements that have symbols attached, it should update symbols reference counts for managed scopes only
		/// </summary>
		/// <param name="deletedScopes">Scopes for which symbols uses count has to be decremented</param>
		void Delete(bool delete, IEnumerable<SymbolScope> deletedScopes);	// implementation should remember the provided value in property 'IsDeleted'. For elements that have symbols attached, it should update symbols reference counts

		/// <summary>
		/// Reflects the value last passed to Delete, so a deletion can be undone by calling Delete
		/// with false.
		/// </summary>
		bool IsDeleted { get; }

		#endregion
	}
}
