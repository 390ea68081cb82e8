/*
 * Serializes a Megadrive tile animation as its header record, then one word per tile address, then
 * one record per frame.
 */
using CaldaZa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Assets.Scripts.Export.GameMap
{
    public class MegadriveTileAnimation
    {
        public Scorpion_TileAnim_MD AnimationData = new();
        public List<int> TileAddresses = new();
        public List<Scorpion_TileAnimFrame_MD> Frames = new();
        public IEnumerable<byte> Serialize()
        {
            List<byte> bytes = new List<byte>();

            // Tiles is set from the address list at serialization, so the header count matches the
            // words written after it.
            AnimationData.Tiles = TileAddresses.Count();

            bytes.AddRange(Functions.GetBytes(AnimationData, Scorpion_TileAnim_MD.SizeOf));
            foreach (var ta in TileAddresses)
            {
                Functions_ByteSerialization.AddWord(bytes, ta);
            }
            foreach (var f in Frames)
            {
                bytes.AddRange(Functions.GetBytes(f, Scorpion_TileAnimFrame_MD.SizeOf));
            }

            return bytes;
        }
    }
}
