/*
 * Per-tileset data that MapTexture uses to find tile pixels by gid.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;
using UnityEngine;

public class MapContainer_Tileset {
	public int firstGid;
	public System.Drawing.Bitmap bitmap;
	public int columns;
	internal Texture2D texture;
}
