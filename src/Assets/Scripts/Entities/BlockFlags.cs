/*
 * Bit flags for blocks, each at a bit position taken from a BlitzConstants value, so the flags
 * combine.
 */
using System;
using CaldaZa;

namespace Scorpion.Entities
{
    [Flags]
    public enum BlockFlags
    {
        IgnoreAttributes = 1 << BlitzConstants.BlockFlag_ReplaceTileProperties,
        FastBlit = 1 << BlitzConstants.BlockFlag_FastBlit
    }
}
