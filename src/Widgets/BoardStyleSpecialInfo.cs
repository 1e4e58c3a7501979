/*
 * Holds the board's special tile positions and answers, for a cell, which special tile index sits
 * there, or -1 for none, using a 15x15 grid built on the first lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Elements;
// ReSharper disable once CheckNamespace
namespace Widgets
{
    [Serializable]
    public class BoardStyleSpecialInfo : ScriptableObject
    {
        [SerializeField]
        public List<BoardSpecialTilePosition> SpecialTilePositions
            = new List<BoardSpecialTilePosition>();

        /// <summary>
        /// Indexed [column, row]; null until the first lookup and not rebuilt afterwards.
        /// </summary>
        private int[,] _tilesPositionCache;

        private void FillTilesPositionCache() 
        {
            if (SpecialTilePositions != null)
		    {
                _tilesPositionCache = new int[15, 15];
                for (var j = 0; j < 15; j++)
                {
                    for (var i = 0; i < 15; i++)
                    {
                        // Find keeps the first entry for a cell; entries outside 0..14 never reach
                        // the grid.
                        var pos = SpecialTilePositions.Find((e) => e.Row == j && e.Column == i);
                        _tilesPositionCache[i, j] = pos != null ? pos.Index : -1;
                    }
                }
		    }
		}

        public int GetSpecialTileIndexAt(Point position)
        {
            if (_tilesPositionCache == null)
            {
                FillTilesPositionCache();
            }

            if (_tilesPositionCache != null)
            {
                // X is the column and Y the row; coordinates outside 0..14 throw
                // IndexOutOfRangeException.
                return _tilesPositionCache[position.X, position.Y];
            }

            return -1;
        }
    }
}
