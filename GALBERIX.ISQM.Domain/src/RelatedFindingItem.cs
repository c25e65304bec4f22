namespace GALBERIX.ISQM.Domain
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Related Item + Associated User IDs
	/// </summary>
	public class RelatedFindingItem : RelatedItem
    {
		/// <summary>
		/// IDs of users associated with the related item.
		/// </summary>
		public IEnumerable<Guid> UserIDs { get; set; }
	}
}
