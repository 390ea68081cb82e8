/*
 * Loads and saves entities as indented JSON and keeps JSON snapshots for undo and redo, where the
 * last undo entry is the current state.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Assets.Scripts;
using Scorpion.Entities;
using UnityEngine;

public abstract class ContainerBaseJSON<T> : ContainerBase<T> where T : IRepairable, new() { 
	public List<string> UndoBuffer = new List<string>();
	public List<string> RedoBuffer = new List<string>();
	public const int MaxUndos = 64;

	/// <summary>
	/// Needs two entries because the last one is the current state. E.g. undo [A,B,C] becomes
	/// [A,B], with C moved to redo and Data restored from B; marking dirty here skips the undo
	/// push.
	/// </summary>
	public void PopFromUndoBuffer() {
		if (UndoBuffer.Count < 2) {
			return;
		}

		string item = UndoBuffer[UndoBuffer.Count - 1];
		RedoBuffer.Add(item);
		UndoBuffer.RemoveAt (UndoBuffer.Count - 1);

		Data = UndoBuffer [UndoBuffer.Count - 1].Deserialize<T> ();
		SetDirty (true, false);
	}

	public void PopFromRedoBuffer() {
		if (RedoBuffer.Count < 1) {
			return;
		}

		string item = RedoBuffer[RedoBuffer.Count - 1];
		RedoBuffer.RemoveAt (RedoBuffer.Count - 1);
		UndoBuffer.Add (item);

		Data = item.Deserialize<T> ();
		SetDirty (true, false);
	}

	/// <summary>
	/// A new edit discards the redo history, and the oldest snapshots are dropped once more than 64
	/// are held.
	/// </summary>
	public override void PushToUndoBuffer() {
		RedoBuffer.Clear ();
		UndoBuffer.Add (JsonConvert.SerializeObject (Data));

		while (UndoBuffer.Count > MaxUndos) {
			UndoBuffer.RemoveAt (0);
		}
	}

	/// <summary>
	/// Loading resets both buffers with the file text as the first snapshot. Unparseable text
	/// throws, and a Repair that changes the entity marks the container dirty.
	/// </summary>
	public override T Deserialize() {
		if (!File.Exists (FilePath)) {
			return new T (); 
		}

		string contents = File.ReadAllText(FilePath.FixPath());
		RedoBuffer.Clear ();
		UndoBuffer.Clear ();
		UndoBuffer.Add (contents);

		var entity = contents.Deserialize<T>();
		if (entity == null) {
			throw new SimpleException ("Cannot parse " + FilePath);
		}

		if (entity.Repair(this)) {
			IsDirty = true;
		}

		return entity;
	}

	public static byte[] JsonSerialize(object data) {
		return Encoding.UTF8.GetBytes (JsonConvert.SerializeObject (data, Newtonsoft.Json.Formatting.Indented));
	}
	
	public override byte[] Serialize() {
		return JsonSerialize (Data);
	}
}
