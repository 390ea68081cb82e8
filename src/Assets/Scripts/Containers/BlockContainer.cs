/*
 * Backs a tileset block stored as JSON: its tile id, source image and 16x16 icon, its palette
 * lines, and the codeblock names used for player and actor collision. GenerateCollisionCodeblock
 * picks each collision name from an override setting and a divert event. The Special flags only
 * test whether that name is non-blank.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers;
using Assets.Scripts.Containers.ContainerInterfaces;
using Scorpion.Entities;
using UnityEngine;

public class BlockContainer : ContainerBaseJSON<Block>, ITilesetObject, IHasPaletteLines {
	public override string Extension {
		get {
			return "block";
		}
	}

	public string Name {
		get {
			return ID;
		}
	}

	public int TileID {
		get {
			return Data.TileID;
		}
	}

	public string ImagePath {
		get {
			return Data.ImagePath;
		}
	}

	public string SuggestedTag {
		get {
			return Data.BlockTag.SuggestedTag (ID);
		}
	}

	/// <summary>
	/// Returns null when the image file is missing. Otherwise it cuts the 16x16 square at Data.X,
	/// Data.Y as 32-bit ARGB, and any failure of that cut, such as a rectangle outside the image,
	/// becomes a SimpleException naming the block.
	/// </summary>
	public Bitmap IconImage {
		get {
			if (!File.Exists (ImagePath)) {
				return null;
			}

			Bitmap bitmap = BitmapHandler.LoadBitmap (ImagePath);
			try {
				return bitmap.Clone (new Rectangle (Data.X, Data.Y, 16, 16), PixelFormat.Format32bppArgb);
			} catch {
				throw new SimpleException ("Could not generate block icon for " + Name);
			}
		}
	}

	public bool SpecialPlayerCollision {
		get {
			return !PlayerCollisionCodeblock.IsNullOrWhiteSpace ();
		}
	}

	public bool SpecialActorCollision {
		get {
			return !ActorCollisionCodeblock.IsNullOrWhiteSpace ();
		}
	}

	public string PlayerCollisionCodeblock {
		get {
			return GenerateCollisionCodeblock ("autogen_block_playercoll_", Data.PlayerCollisionOverride, Data.Divert_PlayerCollision);
		}
	}

	public string ActorCollisionCodeblock {
		get {
			return GenerateCollisionCodeblock ("autogen_block_actorcoll_", Data.ProjectileCollisionOverride, Data.Divert_ProjectileCollision);
		}
	}

	public static bool RequiresAutogenCodeblock(BlockCollisionOverRide collisionOverride, string collisionEvent) {
		return collisionOverride != BlockCollisionOverRide.Default && !collisionEvent.IsNullOrWhiteSpace ();
	}

	/// <summary>
	/// Priority: an override and an event together give a generated name, e.g. prefix
	/// autogen_block_playercoll_ with ID lava gives autogen_block_playercoll_lava. An override
	/// alone gives its fixed codeblock, an event alone is returned as is, and neither gives an
	/// empty string.
	/// </summary>
	string GenerateCollisionCodeblock(string autoGenName, BlockCollisionOverRide collisionOverride, string collisionEvent) {
		if (RequiresAutogenCodeblock (collisionOverride, collisionEvent)) {
			return autoGenName + ID;
		}

		if (collisionOverride != BlockCollisionOverRide.Default) {
			return GetBlockOverrideCodeblock (collisionOverride);
		}

		if (!collisionEvent.IsNullOrWhiteSpace ()) {
			return collisionEvent;
		}

		return "";
	}

	/// <summary>
	/// Only Blocked and PassThrough have codeblocks; Default or any other value throws, so callers
	/// rule out Default first, as GenerateCollisionCodeblock does.
	/// </summary>
	public static string GetBlockOverrideCodeblock(BlockCollisionOverRide overrider) {
		switch (overrider) {
		case BlockCollisionOverRide.Blocked:
			return "block_coll_force";
		case BlockCollisionOverRide.PassThrough:
			return "block_coll_passthru";
		default:
			throw new Exception ("Unhandled: " + overrider.ToString ());
		}
	}

	internal int MatchWord(string word) {
		int total = 0;
		Functions.Match (Data.Divert_PlayerCollision, word, ref total);
		Functions.Match (Data.Divert_PlayerHit, word, ref total);
		Functions.Match (Data.Divert_PlayerOverlap, word, ref total);
		Functions.Match (Data.Divert_ProjectileCollision, word, ref total);
		Functions.Match (Data.OnAnimationFrame, word, ref total);
		return total;
	}

	internal void Select() {
		Singleton<BlockManager>.Instance.Open (ID);
	}

	/// <summary>
	/// For neogeo, one palette line covers the whole block and the tile coordinates are ignored.
	/// Other compilers index PaletteLines by tile column and row, defaulting to the first tile.
	/// </summary>
	public int? GetPaletteLine(Compilers compiler, int tilex = 0, int tiley = 0) {
		if (compiler == Compilers.neogeo) {
			return Data.PaletteLineNeo;
		}

		return Data.PaletteLines [tilex, tiley];
	}
}
