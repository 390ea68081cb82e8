/*
 * Shared base for every project file wrapper: it keeps the file path, the parsed Data and a dirty
 * flag tied to the manager's DirtyObjects list. Assigning FilePath immediately reloads Data
 * through the subclass Deserialize, and Save writes the Serialize output back. Child file paths
 * are converted between container-folder-relative and project-relative forms. Copy, Rename and
 * Delete work through a file dialog or a confirmation and finish with Manager.RefreshData.
 */
using Newtonsoft.Json;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class ContainerBase<T> : IContainerBase {
	[JsonIgnore] public bool IsStandardLibrary;
	string _filePath;
	public string OverrideID;

	public T Data;

	/// <summary>
	/// A non-empty OverrideID replaces the ID derived from the file path; FlippedAnimation uses it
	/// for copies that share a path.
	/// </summary>
	public string ID {
		get {
			if (!string.IsNullOrEmpty (OverrideID)) {
				return OverrideID;
			}

			return Functions.ContainerID(_filePath);
		}
	}

	public string FixOldChildPath(string value) {
		if (File.Exists(Functions.OldChildPath(value))) {
			return Functions.GetRelativePath(FolderPath, Functions.OldChildPath(value));
		}

		return value;
	}

	/// <summary>
	/// A blank value gives null. Otherwise the value is appended to the container folder's
	/// project-relative path and resolved by Manager.FindPath.
	/// </summary>
	public string GetChildPath(string value) {
		if (value.IsNullOrWhiteSpace ()) {
			return null;
		}
		
		string path = Functions.GetRelativePath(SaveData.ProjectPath, FolderPath) + value;
		return Singleton<Manager>.Instance.FindPath (path);
	}

	/// <summary>
	/// Works the other way: turns a project-relative value into a path relative to this container's
	/// folder.
	/// </summary>
	public string SetChildPath(string value) {
		return Functions.GetRelativePath(FolderPath, SaveData.ProjectPath + value);
	}

	[JsonIgnore] public int StandardLibrarySortLast {
		get {
			if (!IsStandardLibrary) {
				return 0;
			}

			return 1;
		}
	}

	[JsonIgnore] public int StandardLibrarySortFirst {
		get {
			if (!IsStandardLibrary) {
				return 1;
			}

			return 0;
		}
	}

	[JsonIgnore] public string FilePath {
		get {
			return _filePath;
		}
		// Assigning the path always reloads Data from disk, so any Data set before this assignment
		// is replaced.
		set {
			_filePath = value;
			Data = Deserialize ();
		}
	}

	public string FolderPath {
		get {
			return (Path.GetDirectoryName(FilePath) + "\\").FixPath ();
		}
	}

	public string GetProjectRelativePath() {
		return Functions.GetRelativePath (SaveData.ProjectPath, FilePath).FixPath ();
	}

	public string ProjectRelativeFolderPath { 
		get {
			return Functions.GetRelativePath (SaveData.ProjectPath, FolderPath).FixPath ();
		}
	}

	public string GetEntityRelativePath(string path) {
		return Functions.GetRelativePath (FolderPath, path).FixPath ();
	}

	public string GetFullPath(string path) {
		return (FolderPath + ".\\" + path).FixPath ();
	}

	public ContainerBase() {

	}

	public ContainerBase(string filePath) {
		FilePath = filePath;
	}

	public void SaveIfDirty() {
		if (IsDirty) {
			Save ();
		}
	}

	public virtual byte[] SerializeCopy() {
		return Serialize ();
	}

	public abstract string Extension { get; }
	public abstract byte[] Serialize();
	public abstract T Deserialize();

	/// <summary>
	/// A blank path makes this a no-op. On success the container leaves DirtyObjects. On failure
	/// the error is logged and IsDirty is set again, which also pushes an undo snapshot and
	/// restarts DirtyDelay.
	/// </summary>
	public void Save() {
		if (FilePath.IsNullOrWhiteSpace ()) {
			return;
		}

		try {
			File.WriteAllBytes (FilePath, Serialize ());
			IsDirty = false;
			Singleton<Manager>.Instance.DirtyObjects.Remove (this);
		} catch (System.Exception e) {
			Debug.LogWarning (e);
			IsDirty = true;
		}
	}

	/// <summary>
	/// The name passed to onDone is the chosen file name up to its first dot, trimmed and
	/// lowercased, e.g. CopyOf_Hero.font.png gives copyof_hero.
	/// </summary>
	public void Copy(UnityEngine.Events.UnityAction<string> onDone) {
		SFB.StandaloneFileBrowser.SaveFilePanelAsync ("Select " + Extension + " Path", FolderPath, "CopyOf_" + ID + "." + Extension, Extension, new System.Action<string>((string path) => {
			if (path.IsNullOrWhiteSpace ()) {
				return;
			}

			byte[] bytes = SerializeCopy ();
			File.WriteAllBytes (path, bytes);
			Singleton<Manager>.Instance.RefreshData ();
			onDone.Invoke (Path.GetFileNameWithoutExtension (path).Split('.') [0].TrimToLowerInvariant ());
		}));
	}

	/// <summary>
	/// Writes the current Data to the chosen path, then deletes the old file unless the two paths
	/// match ignoring case; this object keeps its old FilePath.
	/// </summary>
	public void Rename(UnityEngine.Events.UnityAction<string> onDone) {
		if (FilePath.IsNullOrWhiteSpace ()) {
			return;
		}

		SFB.StandaloneFileBrowser.SaveFilePanelAsync ("Select " + Extension + " Path", FolderPath, ID + "." + Extension, Extension, new System.Action<string>((string path) => {
			if (path.IsNullOrWhiteSpace ()) {
				return;
			}

			byte[] bytes = Serialize ();
			File.WriteAllBytes (path, bytes);
			if (path.TrimToLowerInvariant () != FilePath.TrimToLowerInvariant ()) {
				File.Delete (FilePath);
			}
			Singleton<Manager>.Instance.DirtyObjects.Remove (this);
			Singleton<Manager>.Instance.RefreshData ();
			onDone.Invoke (Path.GetFileNameWithoutExtension (path).Split ('.') [0].TrimToLowerInvariant ());
		}));
	}

	public void Delete() {
		if (FilePath.IsNullOrWhiteSpace ()) {
			return;
		}

		Singleton<OverlayManager>.Instance.Confirm ("Warning", "Are you sure you wish to delete " + ID, () => {
			File.Delete (FilePath);
			Singleton<Manager>.Instance.DirtyObjects.Remove (this);
			Singleton<Manager>.Instance.RefreshData ();

		}, true, true);
	}

	bool _isDirty;
	public virtual bool IsDirty {
		get {
			return _isDirty;
		}
		set {
			SetDirty (value, true);
		}
	}

	/// <summary>
	/// Only setting true has effects: an optional undo push, DirtyDelay reset to 3, and a single
	/// entry in DirtyObjects. Setting false leaves that list alone, and Save is what removes the
	/// entry.
	/// </summary>
	internal void SetDirty(bool value, bool pushToUndoBuffer) {
		_isDirty = value;
		if (IsDirty) {
			if (pushToUndoBuffer) {
				PushToUndoBuffer ();
			}

			DirtyDelay = 3f;
			if (Singleton<Manager>.Instance != null && !Singleton<Manager>.Instance.DirtyObjects.Contains (this)) {
				Singleton<Manager>.Instance.DirtyObjects.Add (this);
			}
		}
	}

	public virtual void PushToUndoBuffer() {
	}

	public float DirtyDelay {
		get; set;
	}

	/// <summary>
	/// Tileset generation must succeed first; if it throws, the exception is shown in an overlay
	/// and Verify and the external tool are skipped.
	/// </summary>
	internal void EditWithExternalTool() {
		try {
			Singleton<Manager>.Instance.GenerateTilesets ();
		} catch (System.Exception e) {
			Singleton<OverlayManager>.Instance.Confirm ("Error", e.ToString (), () => {}, true, false);
			return;
		}

		Verify ();
		Functions.EditWithExternalTool (FilePath);
	}

	public virtual void Verify() {}

	public virtual void Repair() {
		Save ();
	}

	public string FindPath(string path) {
		return Singleton<Manager>.Instance.FindPath(GetProjectRelativePath (path));
	}

	/// <summary>
	/// Resolves the path against this container's folder, then re-expresses it relative to the
	/// project.
	/// </summary>
	public string GetProjectRelativePath(string path) {
		return Functions.GetRelativePath (SaveData.ProjectPath, (FolderPath + path).FixPath()).FixPath ();
	}
}
