/*
 * Stores anim5 files as raw bytes and looks up each one's metadata entry in project data by ID,
 * creating it on first access.
 */
using System.Collections.Generic;
using Scorpion.Entities;

public class Anim5Container : ContainerBaseBinary {
	public override string Extension {
		get {
			return "anim5";
		}
	}

	public Project_Anim5MetaData MetaData {
		get {
			Dictionary<string, Project_Anim5MetaData> md = Singleton<Manager>.Instance.ProjectBase.Data.Anim5MetaData;
			if (!md.ContainsKey (ID)) {
				md [ID] = new Project_Anim5MetaData ();
			}

			return md [ID];
		}
	}
}
