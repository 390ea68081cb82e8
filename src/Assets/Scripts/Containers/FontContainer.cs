/*
 * Stores .font.png images as raw bytes and creates each one's font metadata entry in project data,
 * keyed by ID, on first access.
 */
using System.Collections.Generic;
using Assets.Scripts.Entities;

public class FontContainer : ContainerBaseBinary {
	public override string Extension {
		get {
			return "font.png";
		}
	}

	public Project_FontMetaData MetaData {
		get {
			Dictionary<string, Project_FontMetaData> md = Singleton<Manager>.Instance.ProjectBase.Data.FontMetaData;
			if (!md.ContainsKey (ID)) {
				md [ID] = new Project_FontMetaData ();
			}

			return md [ID];
		}
	}
}
