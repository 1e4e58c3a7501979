namespace MTX
{
	/// <summary>
	/// Defines the different products grouping categories.
	/// Game items will be placed in one of this categories. 
	/// </summary>
	public enum ProductCategory
	{
		INVALID 			= -1,
		MONEYPACK			= 0,
		MECONSUMABLE		= 1,
		/// <summary>
		/// Alias of MECONSUMABLE (1): the two compare equal and cannot both be case labels in one
		/// switch.
		/// </summary>
		MEPOWERUPS			= MECONSUMABLE,
		MEBUNDLE			= 2,
		MELIVES				= 3,
		TIMERMODE			= 4,
		ADREMOVAL			= 5,
		GRANT_CATEGORY		= 6,   //for non paid goods
	};
	
	/// <summary>
	/// This should be kept in sync with DJ SKU types.
	/// Original values below:
	/// mint - disposable
	/// mix - disposable, but can be put back in rotation for reuse
	/// con - consumable
	/// never - access does not expire
	/// expiring - access with expiration time
	/// LiveOps - should not be used anymore
	/// </summary>
	public enum ItemCode
	{
		// Invalid, all following should be >= 0
		INVALID_CODE			= -1,

		// MEConsumable, keep in sync with Dejavu, LIVEOPS_TYPES_DEJAVU[2] + j

		/// <summary>
		/// First 3 items are consumable in game
		/// </summary>
		HEATMAP_CODE		= 0,			//mint
		/// <summary>
		/// Codes are explicit and contiguous from 0 to 9; the trailing tags give each item's type
		/// from the list above.
		/// </summary>
		SPY_CODE			= 1,			//mint
		UNDOTURN_CODE		= 2,			//mint

		/// <summary>
		/// MELives
		/// </summary>
		
		EXTRATIME_CODE		= 3,			//con
		EXTRATURN_CODE		= 4,			//con
		EXTRALIFE_CODE		= 5,			//con

		TIMERMODE_GAME		= 6,	//con
		TIMERMODE_GAME_REFUND = 7,	//con

		FREETILEEXCHANGE_CODE = 8,  //mint

        GRANT_TYPE            = 9 //mint - for non paid goods (liveops, mints, etc)
    }
}
