/*
 * Deduplicates fix tiles, each a list of ints, into a shared tile list and returns where they sit.
 * A single tile is either matched or appended. A run of tiles is matched as a consecutive block,
 * and a partial match at the list's end is completed by appending.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Functions_NeoGeo
{
    /// <summary>
    /// Tries each start index in turn. For tiles [A, B, C] and new [C, D], start 2 matches C, runs
    /// off the end, appends D and returns 2. An empty newTiles returns 0.
    /// </summary>
    public static int FindOrAddFixTileRange(this List<List<int>> tiles, List<List<int>> newTiles)
    {
        var baseIndex = 0;
        while (true)
        {
            var match = true;
            for (var i = 0; i < newTiles.Count; i++)
            {
                if (baseIndex + i >= tiles.Count)
                {
                    tiles.AddRange(newTiles.Skip(i));
                    return baseIndex;
                }
                if (!TilesMatch(tiles[baseIndex + i], newTiles[i]))
                {
                    match = false; break;
                }
            }
            if (match)
                return baseIndex;

            baseIndex += 1;
        }
    }

    public static int FindOrAddFixTile(this List<List<int>> tiles, List<int> tile)
    {
        for (var i = 0; i < tiles.Count; i++)
        {
            if (TilesMatch(tile, tiles[i]))
                return i;
        }

        tiles.Add(tile);
        return tiles.Count - 1;
    }

    /// <summary>
    /// Compares over tile's length, so otherTile must be at least as long.
    /// </summary>
    private static bool TilesMatch(List<int> tile, List<int> otherTile)
    {
        for (var i = 0; i < tile.Count; i++)
        {
            if (otherTile[i] != tile[i])
                return false;
        }

        return true;
    }
}
