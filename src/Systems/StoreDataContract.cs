/*
 * Two enums list the store's themes and tile sets; neither sets explicit values, so each member's
 * value follows its declaration order from zero.
 */
using Utils;
using cyteria.bellevo.framework;

namespace Systems
{
	public enum StoreTheme
	{
		classicStoreTheme,
		luxuryStoreTheme,
		modernStoreTheme,
		legacyStoreTheme,
		mothersDayStoreTheme,
		autumnEventTheme,
		winterEventTheme,
	}

	public enum StoreTileSet
	{
		classicStoreTileSet,
		luxuryStoreTileSet,
		modernStoreTileSet,
		legacyStoreTileSet,
		winterCandyCaneTileSet,
		winterIceTileSet,
		winterSnowTileSet,
	}
}
