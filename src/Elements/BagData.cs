/*
 * Holds the bag's tile list; Bag reads and mutates it directly.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Elements
{
	public class BagData
	{
		public List<Tile> BagTiles = new List<Tile>();
	}
}
