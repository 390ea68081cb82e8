/*
 * Provides a base for entities that carry a tileset ID; subclasses supply the IDs already taken,
 * and BumpTilesetID assigns the lowest free one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaZa;
using Scorpion.Entities;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Assets.Scripts.Entities
{
    public abstract class TilesetEntity
    {
        public int TileID;

        public abstract HashSet<int> AlreadyUsedIds { get; }

        /// <summary>
        /// Scans IDs 0 to 254 and sets TileID to -1 if every one is already taken.
        /// </summary>
        public void BumpTilesetID()
        {
            var alreadyUsedIds = AlreadyUsedIds;
            for (var i = 0; i < 255; i++)
                if (!alreadyUsedIds.Contains(i))
                {
                    this.TileID = i;
                    return;
                }

            this.TileID = -1;
        }
    }
}
