namespace ZALRIVO.PG5.Fupla.Model.Core
{
	/// <summary>
	/// Sorted by display/collision priority
	/// </summary>
	public enum CollisionLayer
	{
		Layer0 = 0,
		Layer1
	}
}
