/*
 * Stores a file as its raw bytes, reading a missing file as an empty array, and uses the project's
 * dirty flag instead of keeping its own.
 */
using Newtonsoft.Json;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public abstract class ContainerBaseBinary : ContainerBase<byte[]> {
	public override byte[] Deserialize () {
		if (!File.Exists (FilePath)) {
			return new byte[] { };
		}

		return File.ReadAllBytes (FilePath);
	}

	public BigGustave.Png AsPNG {
		get {
			return BigGustave.PngOpener.Open (FilePath);
		}
	}

	public override byte[] Serialize () {
		return Data;
	}

	public override bool IsDirty {
		get {
			return Singleton<Manager>.Instance.ProjectBase.IsDirty;
		}
		set {
			Singleton<Manager>.Instance.ProjectBase.IsDirty = value;
		}
	}
}
