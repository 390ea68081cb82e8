/*
 * Drives an editor panel where the user picks a map, a tileset or an asset bundle from generated
 * lists, edits that item's properties, and creates, moves and labels the rectangular events on a
 * map. The selection is held as four private fields. Each public selection setter clears the other
 * kinds and resets the event index, so at most one kind of ID is set at a time. The UI reads and
 * writes through string-keyed GetValue, SetValue, GetRectangle, SetRectangle and DoAction
 * overrides, which lowercase the key and pass unknown keys to the base class. Most edits set the
 * container's IsDirty flag and finish with RefreshUI.
 */
using SFB;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Scorpion.Entities;
using Scorpion.XML;
using System.Linq;
using Object = Scorpion.XML.Object;

public class MapManager : Assets.Scripts.ZoomableManager<MapManager>
{
	/// <summary>
	/// Parent transforms for the generated list rows. ResetView empties and refills the map,
	/// tileset and asset bundle lists, and RefreshEventList does the same for the event list.
	/// </summary>
	public Transform MapListRoot;
	public Transform TileListRoot;
	public Transform EventListRoot;
	public Transform AssetBundleListRoot;
	/// <summary>
	/// The displayed map image. ClickedOnMapImage turns the mouse position into a point inside this
	/// rect and divides its sizeDelta.x by 16 to get the number of tile columns.
	/// </summary>
	public RectTransform MapImageRect;
	/// <summary>
	/// Highlight rect that ClickedOnMapImage moves onto the clicked 16-pixel cell.
	/// </summary>
	public RectTransform SelectedTile;
	/// <summary>
	/// Normalised 0..1 view position across the map's pixel width. The SelectedEventID setter
	/// writes it, and the newevent action reads it to place a new event.
	/// </summary>
	public Scrollbar XScrollbar;
	/// <summary>
	/// Same as XScrollbar but inverted: 1 is the top row of the map and 0 the bottom.
	/// </summary>
	public Scrollbar YScrollbar;

	/// <summary>
	/// Index into SelectedMap.Data.events, with -1 for no event. The selection setters reset it to
	/// -1, and SelectedEvent treats any out-of-range value as no selection.
	/// </summary>
	int _selectedEventID;
	string _selectedMapID;
	string _selectedTilesetID;
	string _selectedAssetBundleID;




	/// <summary>
	/// Row-major tile index of the last clicked cell, computed as x + y * columns in
	/// ClickedOnMapImage.
	/// </summary>
	int SelectedTileIndex;

	/// <summary>
	/// Arrow keys cycle through the map list when a map is selected, otherwise through the tileset
	/// list; asset bundles are not cycled. The result goes back through the ID property, so that
	/// setter's clearing and refresh still run.
	/// </summary>
	public override void Update()
    {
        base.Update();

		if(SelectedMapID != null)
        {
			if(Input.GetKeyDown(KeyCode.UpArrow))
            {
				// Passes the current container, the dictionary it comes from and a step of -1 for
				// Up or +1 for Down, and stores the returned ID.
				SelectedMapID = WrapSelection(SelectedMap, Manager.Instance.MapDictionary, -1);
            }
			if (Input.GetKeyDown(KeyCode.DownArrow))
			{
				SelectedMapID = WrapSelection(SelectedMap, Manager.Instance.MapDictionary, 1);
			}
		}
		else if(SelectedTilesetID != null)
        {
			if (Input.GetKeyDown(KeyCode.UpArrow))
			{
				SelectedTilesetID = WrapSelection(SelectedTileset, Manager.Instance.TilesetDictionary, -1);
			}
			if (Input.GetKeyDown(KeyCode.DownArrow))
			{
				SelectedTilesetID = WrapSelection(SelectedTileset, Manager.Instance.TilesetDictionary, 1);
			}
		}
	}

	/// <summary>
	/// Index of the selected event. Setting it also scrolls the view to that event and refreshes
	/// the UI, which is why the selectedeventid case in SetValue returns before its own RefreshUI.
	/// </summary>
	public int SelectedEventID
    {
		get { return _selectedEventID; }
        set
        {
			// Assigning the current index again acts as a toggle: with event 3 selected, setting 3
			// gives -1. Deleting event 0 hits this too: the new value Max(0, -1) = 0 equals the
			// old one, so nothing ends up selected.
			if(value == _selectedEventID) // deselect event
            {
				_selectedEventID = -1;
            }
            else
            {
				_selectedEventID = value;
            }
			

			if(SelectedEvent != null) // keep scrollbars synchronised to position of event
            {
				// Converts the event's pixel position into the scrollbar range. With a 40-tile map
				// (640 px), an event at x = 320 gives 0.5.
				XScrollbar.value = (float)(SelectedEvent.x / (SelectedMap.Data.width * 16));
				// Inverted because map y grows downward while the scrollbar value grows upward. On
				// a 20-tile map (320 px), y = 80 gives 1 - 0.25 = 0.75.
				YScrollbar.value = 1 - (float)(SelectedEvent.y / (SelectedMap.Data.height * 16));
			}
			RefreshUI();
        }
    }

	/// <summary>
	/// Resolves the index against the current map's event list. It returns null instead of throwing
	/// when there is no map, the index is -1, or the index is past the end (for example after the
	/// list shrinks).
	/// </summary>
	public Object SelectedEvent
    {
        get
        {
			if (SelectedMap == null)
				return null;
			if (SelectedEventID < 0)
				return null;
			if (SelectedEventID >= SelectedMap.Data.events.Count)
				return null;

			return SelectedMap.Data.events[SelectedEventID];
        }
    }

	/// <summary>
	/// Selecting a tileset clears the map, event and asset bundle selection. Unlike SelectedMapID,
	/// it does not rebuild the event list.
	/// </summary>
	public string SelectedTilesetID
    {
		get { return _selectedTilesetID; }
        set
        {
			_selectedMapID = null;
			_selectedTilesetID = value;

			_selectedEventID = -1;
			_selectedAssetBundleID = null;

			RefreshUI();
		}
    }

	/// <summary>
	/// Selecting a map clears the other selections and rebuilds the event list, because the rows
	/// belong to this map. RefreshEventList must run before RefreshUI so the UI sees the new rows.
	/// </summary>
	public string SelectedMapID
	{
		get { return _selectedMapID; }
		set
		{
			_selectedMapID = value;
			_selectedTilesetID = null;

			_selectedEventID = -1;
			_selectedAssetBundleID = null;

			RefreshEventList();
			RefreshUI();
		}
	}

	/// <summary>
	/// Same exclusive-selection pattern as the other setters, for asset bundles.
	/// </summary>
	public string SelectedAssetBundleId
    {
        get
        {
			return _selectedAssetBundleID;
        }
        set
        {
			_selectedMapID = null;
			_selectedTilesetID = null;
			_selectedEventID = -1;
			_selectedAssetBundleID = value;
			RefreshUI();
		}
    }

	/// <summary>
	/// Rebuilds one list row per event of the selected map. Each row's ID is the SelectedEventID
	/// key and its Value is the event's position, so choosing a row selects that index. With no
	/// map, the list is simply left empty.
	/// </summary>
	void RefreshEventList()
    {
		// remove old events
		Functions.DestroyChildren(EventListRoot);

		if(SelectedMap != null)
        {
			int eventIndex = 0;
			// The counter advances once per event in list order, so each row's Value matches the
			// index that SelectedEvent reads.
			foreach(var evt in SelectedMap.Data.events)
            {
				var instEvnt = Instantiate(Manager.Instance.GenericListTemplate);
				instEvnt.transform.SetParent(EventListRoot, false);
				instEvnt.ID = "SelectedEventID";
				instEvnt.Value = eventIndex.ToString();

				instEvnt.OverrideLabel = "Event " + eventIndex.ToString();
				
				// The label comes from the first field that is set, in this order: teleport,
				// OnInteract, OnEnter, OnStay, OnExit, a non-zero Pushout, camera zone, and
				// otherwise "Unassigned event".
				if(!string.IsNullOrWhiteSpace(evt.TeleportName))
                {
					instEvnt.OverrideLabel = "Teleport: " + evt.TeleportName;
                }
				else if (!string.IsNullOrWhiteSpace(evt.OnInteract))
				{
					instEvnt.OverrideLabel = "OnInteract: " + evt.OnInteract;
				}
				else if (!string.IsNullOrWhiteSpace(evt.OnEnter))
				{
					instEvnt.OverrideLabel = "OnEnter: " + evt.OnEnter;
				}
				else if (!string.IsNullOrWhiteSpace(evt.OnStay))
				{
					instEvnt.OverrideLabel = "OnStay: " + evt.OnStay;
				}
				else if (!string.IsNullOrWhiteSpace(evt.OnExit))
				{
					instEvnt.OverrideLabel = "OnExit: " + evt.OnExit;
				}
				else if (evt.Pushout != 0)
				{
					instEvnt.OverrideLabel = "Pushout: " + evt.Pushout.ToString();
				}
				else if (evt.IsCameraBoundsZone)
				{

					// Shows the zone's left, top, right and bottom edges. An event at x 32, y 16
					// with size 64 by 48 shows "Camera Zone 32:16:96:64".
					instEvnt.OverrideLabel = string.Format("Camera Zone {0}:{1}:{2}:{3}", evt.x, evt.y, evt.x + evt.width, evt.y + evt.height);
				}
				else
				{
					instEvnt.OverrideLabel = "Unassigned event";
				}

				// A non-blank tag is appended to whatever label was chosen. An OnEnter of "door"
				// with tag "A" gives "OnEnter: door (A)".
				if (!string.IsNullOrWhiteSpace(evt.EventTag))
				{
					instEvnt.OverrideLabel += " (" + evt.EventTag + ")";
				}
					
				

				



				eventIndex++;
			}
		}
    }

	/// <summary>
	/// Looks up the selected asset bundle ID in the shared dictionary. It returns null when the ID
	/// is blank or not present, because TryGetValue leaves the default value on a miss.
	/// </summary>
	public Assets.Scripts.Containers.AssetBundleContainer SelectedAssetBundle
    {
        get
        {
			if (string.IsNullOrWhiteSpace(SelectedAssetBundleId))
				return null;

			Assets.Scripts.Containers.AssetBundleContainer result;
			Manager.Instance.AssetBundleDictionary.TryGetValue(SelectedAssetBundleId, out result);
			return result;
        }
    }

	/// <summary>
	/// Tileset lookup with the same null-on-blank-or-missing rule as SelectedAssetBundle.
	/// </summary>
	public TilesetContainer SelectedTileset
	{
		get
		{
			if (string.IsNullOrWhiteSpace(SelectedTilesetID))
				return null;

			TilesetContainer result;
			Manager.Instance.TilesetDictionary.TryGetValue(SelectedTilesetID, out result);
			return result;
		}
	}

	/// <summary>
	/// Map lookup with the same rule. Nearly every map-related key in this class reads through this
	/// property, so a stale ID behaves like no selection.
	/// </summary>
	public MapContainer SelectedMap
	{
		get
		{
			if (string.IsNullOrWhiteSpace(SelectedMapID))
				return null;

			MapContainer result;
			Manager.Instance.MapDictionary.TryGetValue(SelectedMapID, out result);
			return result;
		}
	}



	/// <summary>
	/// Rebuilds the three selection lists from the shared dictionaries, each sorted by key. Each
	/// row's ID names the SetValue key that the row selects, and its Value is the dictionary key.
	/// </summary>
	public override void ResetView()
    {
        base.ResetView();

		Functions.DestroyChildren(MapListRoot);
		foreach (var mapname in Manager.Instance.MapDictionary.Keys.OrderBy(p => p))
		{
			var inst = Instantiate(Manager.Instance.GenericListTemplate);
			inst.transform.SetParent(MapListRoot, false);
			inst.ID = "SelectedMapID";
			inst.Value = mapname;
		}

		Functions.DestroyChildren(TileListRoot);
		foreach (var tilesetname in Manager.Instance.TilesetDictionary.Keys.OrderBy(p => p))
		{
			var inst = Instantiate(Manager.Instance.GenericListTemplate);
			inst.transform.SetParent(TileListRoot, false);
			inst.ID = "SelectedTilesetID";
			inst.Value = tilesetname;
		}
		

		// list asset bundles
		Functions.DestroyChildren(AssetBundleListRoot);
		foreach (var assetBundleName in Manager.Instance.AssetBundleDictionary.Keys.OrderBy(p => p))
		{
			var inst = Instantiate(Manager.Instance.GenericListTemplate);
			inst.transform.SetParent(AssetBundleListRoot, false);
			inst.ID = "SelectedAssetBundleId";
			inst.Value = assetBundleName;
		}
		

		RefreshUI();
	}

	/// <summary>
	/// The selectedevent key returns the event bounds in map pixels, or an empty Rect when no event
	/// is selected. Any other key goes to the base class.
	/// </summary>
	public override Rect GetRectangle(string parameter)
	{
		switch(parameter.ToLowerInvariant())
		{
			case "selectedevent":
				var selectedEvent = SelectedEvent;
				if (selectedEvent == null)
					return new Rect();

				return new Rect((float)selectedEvent.x, (float)selectedEvent.y, (float)selectedEvent.width, (float)selectedEvent.height);
		}

		return base.GetRectangle(parameter);
	}

	/// <summary>
	/// Writes a dragged or resized rectangle back into the selected event, clamped to the map's
	/// pixel area. The event list is rebuilt because camera-zone labels show these coordinates.
	/// </summary>
	public override void SetRectangle(string parameter, Rect value)
	{
		switch (parameter.ToLowerInvariant())
		{
			case "selectedevent":
				var selectedEvent = SelectedEvent;
				if (selectedEvent == null)
					return;

				// The chained assignment also writes the clamped value back into value.x, so the
				// width limit below is measured from the clamped position, not from a negative
				// one.
				selectedEvent.x = value.x = Mathf.Max(0, value.x);
				selectedEvent.y = value.y = Mathf.Max(0, value.y);
				// Width is kept at least 1 and at most the space left to the right edge. On a
				// 20-tile map (320 px), x = 300 with width 50 gives 20.
				selectedEvent.width = Mathf.Clamp(value.width, 1, (SelectedMap.Data.width * 16) - value.x);
				selectedEvent.height = Mathf.Clamp(value.height, 1, (SelectedMap.Data.height * 16) - value.y);

				SelectedMap.IsDirty = true;

				RefreshEventList();
				RefreshUI();
				return;
        }

		base.SetRectangle(parameter, value);
	}

	/// <summary>
	/// Returns each property as a string: numbers and enums through ToString, booleans as "True" or
	/// "False". Map keys return null when no map is selected, and most event keys return "" when no
	/// event is selected.
	/// </summary>
	public override string GetValue(string parameter)
    {
        switch (parameter.ToLowerInvariant())
        {
			case "parent":
				if (SelectedMap == null)
					return null;
				return SelectedMap.Parent;
			case "label_setparallax":
				if (SelectedMap == null || string.IsNullOrWhiteSpace(SelectedMap.SpriteParallaxPath))
					return "Set Parallax";
				// Takes only the part of the file name before its first dot. For "sky.layer.png",
				// GetFileNameWithoutExtension gives "sky.layer" and the split gives "sky".
				return "Set Parallax (" + System.IO.Path.GetFileNameWithoutExtension(SelectedMap.SpriteParallaxPath).Split('.')[0] + ")";
			case "label_editparallax":
				if (SelectedMap == null || string.IsNullOrWhiteSpace(SelectedMap.SpriteParallaxPath))
					return "Edit Parallax";
				return "Edit Parallax (" + System.IO.Path.GetFileNameWithoutExtension(SelectedMap.SpriteParallaxPath).Split('.')[0] + ")";
			case "overridestart":
				if (SelectedMap == null)
					return null;
				return SelectedMap.OverrideColorStart.ToString();
			case "overridecolors":
				if (SelectedMap == null)
					return null;
				return SelectedMap.OverrideColorCount.ToString();
			case  "diverttimer":
				if (SelectedMap == null)
					return null;
				return SelectedMap.DivertTimer;
			case "md_parallax":
				if (SelectedMap == null)
					return null;
				return SelectedMap.MD_Parallax;
			case "amiga_background":
				if (SelectedMap == null)
					return null;
				return SelectedMap.Amiga_Background;
			case "top_padding":
				if (SelectedMap == null)
					return null;
				return SelectedMap.Data.TopPadding.ToString();
			case "bottom_padding":
				if (SelectedMap == null)
					return null;
				return SelectedMap.Data.BottomPadding.ToString();
			case "left_padding":
				if (SelectedMap == null)
					return null;
				return SelectedMap.Data.LeftPadding.ToString();
			case "right_padding":
				if (SelectedMap == null)
					return null;
				return SelectedMap.Data.RightPadding.ToString();
			case "startup":
				if (SelectedMap == null)
					return null;
				return SelectedMap.StartUp;
			case "diverttimerframes":
				if (SelectedMap == null)
					return null;
				return SelectedMap.DivertTimerFrames.ToString();
			case "startupdelay":
				if (SelectedMap == null)
					return null;
				return SelectedMap.StartUp_Delay.ToString();
			case "maprestrictions":
				if (SelectedMap == null)
					return null;
				return SelectedMap.MapRestrictions.ToString();
			case "maprestrictionsmd":
				if (SelectedMap == null)
					return null;
				return SelectedMap.MapRestrictionsMD.ToString();
			case "eventisselected":
				return (SelectedEvent != null).ToString();
			case "selectedeventid":
				return SelectedEventID.ToString();
			case "eventcamerazone":
				return SelectedEvent != null ? SelectedEvent.IsCameraBoundsZone.ToString() : "";
			case "eventonenter":
				return SelectedEvent != null ? SelectedEvent.OnEnter : "";
			case "eventonexit":
				return SelectedEvent != null ? SelectedEvent.OnExit : "";
			case "eventonstay":
				return SelectedEvent != null ? SelectedEvent.OnStay : "";
			case "eventoninteract":
				return SelectedEvent != null ? SelectedEvent.OnInteract : "";
			case "teleport":
				return SelectedEvent != null ? SelectedEvent.TeleportName : "";
			case "eventtag":
				return SelectedEvent != null ? SelectedEvent.EventTag : "";
			case "enablevariable":
				return SelectedEvent != null ? SelectedEvent.EnableVariable : "";
			case "pushout":
				return SelectedEvent != null ? SelectedEvent.Pushout.ToString() : "";
			case "onceonly":
				return SelectedEvent != null ? SelectedEvent.OnceOnly.ToString() : "false";
			case "selectedmapid":
				return SelectedMapID;
			case "selectedtilesetid":
				return SelectedTilesetID;
			case "selectedassetbundleid":
				return SelectedAssetBundleId;
			case "alwaysinclude":
				return SelectedMap == null ? false.ToString() : SelectedMap.AlwaysInclude.ToString();
			case "tilemodesmd":
				return SelectedMap == null ? false.ToString() : SelectedMap.SuggestedTileMode.ToString();
			// What the parallax preview shows depends on the target compiler. For amiga it is the
			// bound texture, or "False" when no sprite path is set. For megadrive it is the image
			// path of the panel named by MD_Parallax, when that panel exists. In every other case
			// it is "".
			case "parallax":
				if (SelectedMap == null)
					return "";
				switch (Manager.Compiler)
				{
					case Assets.Scripts.Compiler.Compilers.amiga:
						if (string.IsNullOrWhiteSpace(SelectedMap.SpriteParallaxPath))
							return false.ToString();
						return Binder_Image.SetTexture2D(SelectedMap.ParallaxTexture);
					case Assets.Scripts.Compiler.Compilers.megadrive:
						if (!string.IsNullOrWhiteSpace(SelectedMap.MD_Parallax) && Manager.Instance.PanelDictionary.ContainsKey(SelectedMap.MD_Parallax))
						{
							return Manager.Instance.PanelDictionary[SelectedMap.MD_Parallax].ImagePath;
						}
						break;
				}
				return "";
			case "skiptransparent":
				return SelectedMap == null ? false.ToString() : SelectedMap.ZeroIsTransparent.ToString();
			case "overridepalette":
				// A selected map takes precedence over a selected asset bundle; the result is null
				// when neither is selected.
				return SelectedMap != null ?
					SelectedMap.GetProjectRelativePath(SelectedMap.PaletteImagePath) :
					(SelectedAssetBundle != null ?
							SelectedAssetBundle.GetProjectRelativePath(SelectedAssetBundle.PaletteImagePath) : null);
			case "hasoverridepalette":
				return SelectedMap != null ?
					(!string.IsNullOrWhiteSpace(SelectedMap.PaletteImagePath)).ToString() :
					(SelectedAssetBundle != null ?
							(!string.IsNullOrWhiteSpace(SelectedAssetBundle.PaletteImagePath)).ToString() : null);
			case "baseimage":
				// A selected tileset shows its image path relative to the project; otherwise a
				// selected map shows its rendered texture.
				return SelectedTileset != null ?
					SelectedTileset.Image_RelativeToProject :
					(SelectedMap != null ?
							Binder_Image.SetTexture2D(SelectedMap.MapTexture(true)) : null);
		}

        return base.GetValue(parameter);
    }

    /// <summary>
    /// Opens the view and then selects the given map. Going through SelectedMapID also rebuilds
    /// that map's event list.
    /// </summary>
    internal void Open(string id)
    {
		Open();
		SelectedTilesetID = null;
		SelectedMapID = id;
	}



    /// <summary>
    /// Applies a UI edit to the selected map or event and marks the map dirty. Event fields that
    /// appear in row labels also rebuild the event list; EnableVariable and OnceOnly do not, since
    /// labels never show them. Every case that breaks out of the switch ends with RefreshUI.
    /// </summary>
    public override void SetValue(string parameter, string value)
    {
        switch (parameter.ToLowerInvariant())
        {
			case "parent":
				SelectedMap.Parent = value;
				break;
			case "selectedeventid":
				SelectedEventID = Functions.ToInt(value);
				return; // important!
			case "selectedmapid":
				SelectedMapID = value;
				break;
			case "selectedtilesetid":
				SelectedTilesetID = value;
				break;
			case "selectedassetbundleid":
				SelectedAssetBundleId = value;
				break;
			case "top_padding":
				SelectedMap.Data.TopPadding = Functions.ToInt(value);
				SelectedMap.IsDirty = true;
				break;
			case "bottom_padding":
				SelectedMap.Data.BottomPadding = Functions.ToInt(value);
				SelectedMap.IsDirty = true;
				break;
			case "left_padding":
				SelectedMap.Data.LeftPadding = Functions.ToInt(value);
				SelectedMap.IsDirty = true;
				break;
			case "right_padding":
				SelectedMap.Data.RightPadding = Functions.ToInt(value);
				SelectedMap.IsDirty = true;
				break;
			case "md_parallax":
				SelectedMap.MD_Parallax = value;
				SelectedMap.IsDirty = true;
				break;
			case "amiga_background":
				SelectedMap.Amiga_Background = value;
				SelectedMap.IsDirty = true;
				break;
			/** EVENTS */
			case "eventonenter":
				SelectedEvent.OnEnter = value;
				SelectedMap.IsDirty = true;
				RefreshEventList();
				break;
			case "eventcamerazone":
				SelectedEvent.IsCameraBoundsZone = Functions.ToBool(value);
				SelectedMap.IsDirty = true;
				RefreshEventList();
				break;
			case "tilemodesmd":
				SelectedMap.TileModesMD = Functions.ToEnum<TileModesMD>(value);
				SelectedMap.IsDirty = true; // reload in map editor
				break;
			case "alwaysinclude":
				SelectedMap.AlwaysInclude = Functions.ToBool(value);
				SelectedMap.IsDirty = true; // reload in map editor
				break;
			case "eventonexit":
				SelectedEvent.OnExit = value;
				SelectedMap.IsDirty = true;
				RefreshEventList();
				break;
			case "eventoninteract":
				SelectedEvent.OnInteract = value;
				SelectedMap.IsDirty = true;
				RefreshEventList();
				break;
			case "eventonstay":
				SelectedEvent.OnStay = value;
				SelectedMap.IsDirty = true;
				RefreshEventList();
				break;
			case "enablevariable":
				SelectedEvent.EnableVariable = value;
				SelectedMap.IsDirty = true;
				break;
			case "eventtag":
				SelectedEvent.EventTag = value;
				SelectedMap.IsDirty = true;
				RefreshEventList();
				break;
			case "teleport":
				SelectedEvent.TeleportName = value;
				SelectedMap.IsDirty = true;
				RefreshEventList();
				break;
			case "pushout":
				Object.Pushouts pushout;
				// If the text is not a Pushouts name, TryParse leaves pushout at the enum's zero
				// value, so the event's pushout is reset. Its label then falls through to the
				// later label rules.
				System.Enum.TryParse<Object.Pushouts>(value, out pushout);
				SelectedEvent.Pushout = pushout;
				SelectedMap.IsDirty = true;
				RefreshEventList();
				break;
			case "onceonly":
				SelectedEvent.OnceOnly = Functions.ToBool(value);
				SelectedMap.IsDirty = true;
				break;
			case "skiptransparent":
				if (SelectedMap == null)
					break;
				SelectedMap.ZeroIsTransparent = Functions.ToBool(value);
				SelectedMap.IsDirty = true;
				break;
			case "diverttimer":
				if (SelectedMap == null)
					break;
				SelectedMap.DivertTimer = value;
				SelectedMap.IsDirty = true;
				break;
			case "overridestart":
				if (SelectedMap == null)
					break;
				SelectedMap.OverrideColorStart = Functions.ToInt(value);
				SelectedMap.IsDirty = true;
				break;
			case "overridecolors":
				if (SelectedMap == null)
					break;
				SelectedMap.OverrideColorCount = Functions.ToInt(value);
				SelectedMap.IsDirty = true;
				break;
			case "startup":
				if (SelectedMap == null)
					break;
				SelectedMap.StartUp = value;
				SelectedMap.IsDirty = true;
				break;
			case "diverttimerframes":
				if (SelectedMap == null)
					break;
				SelectedMap.DivertTimerFrames = Functions.ToInt(value);
				SelectedMap.IsDirty = true;
				break;
			case "startupdelay":
				if (SelectedMap == null)
					break;
				SelectedMap.StartUp_Delay = Functions.ToInt(value);
				SelectedMap.IsDirty = true;
				break;
			case "maprestrictions":
				if (SelectedMap == null)
					break;
				SelectedMap.MapRestrictions = Functions.ToEnum<Scorpion.Entities.MapRestrictions>(value);
				break;
			case "maprestrictionsmd":
				if (SelectedMap == null)
					break;
				SelectedMap.MapRestrictionsMD = Functions.ToEnum<Scorpion.Entities.MapRestrictionsMD>(value);
				break;
		}

        RefreshUI();
    }



    /// <summary>
    /// Runs buttons and menu commands for the current selection. Several actions wait on
    /// asynchronous file or list pickers, and their callbacks update the selection once the user
    /// has chosen.
    /// </summary>
    public override void DoAction(string parameter)
	{
		switch (parameter.ToLowerInvariant())
		{
			/* internal functions */
			case "findreferences":
				if (SelectedMap == null)
					return;

				Manager.ReferencesPopUp(SelectedMap.ID);
				return;
			case "findreferencestileset":
				if (SelectedTileset == null)
					return;

				Manager.ReferencesPopUp(SelectedTileset.ID);
				return;
			case "findreferencesassetbundle":
				if (SelectedAssetBundle == null)
					return;

				Manager.ReferencesPopUp(SelectedAssetBundle.ID);
				return;
			case "deleteevent":
				if (SelectedEvent != null)
				{
					// After removal, the event list is rebuilt before the index is stepped back by
					// one, so the selection stays on a row that exists.
					SelectedMap.Data.DeleteEvent(SelectedEvent);
					SelectedMap.IsDirty = true;

					RefreshEventList();
					SelectedEventID = Mathf.Max(0, SelectedEventID - 1);
				}
				return;
			case "generatefrompng":
				// get the file to import
				StandaloneFileBrowser.OpenFilePanelAsync("Level Source Image", SaveData.ProjectPath, "png", false, GenerateFromPNG);
				return;
			case "editmap":
				SelectedMap.EditWithExternalTool();
				return;
			case "editoverridepalette":
				if(SelectedMap != null)
					Functions.EditWithExternalTool(SelectedMap.FindPath(SelectedMap.PaletteImagePath));
				else if(SelectedAssetBundle != null)
					Functions.EditWithExternalTool(SelectedAssetBundle.FindPath(SelectedAssetBundle.PaletteImagePath));
				return;
			case "setoverridepalette":
				if (SelectedMap != null)
				{
					Functions.OpenImage("Set Override Palette Path", (path) =>
					{
						SelectedMap.PaletteImagePath = path;
						SelectedMap.IsDirty = true;
						RefreshUI();
					}, SelectedMap.FolderPath);
				}
				else if (SelectedAssetBundle != null)
				{
					Functions.OpenImage("Set Override Palette Path", (path) =>
					{
						SelectedAssetBundle.PaletteImagePath = path;
						SelectedAssetBundle.IsDirty = true;
						RefreshUI();
					}, SelectedAssetBundle.FolderPath);
				}
				return;
			case "copymap":
				SelectedMap.Copy((string newid) =>
				{
					SelectedMapID = newid;
					RefreshUI();
				});
				return;
			case "copyassetbundle":
				SelectedAssetBundle.Copy((string newid) =>
				{
					SelectedAssetBundleId = newid;
					RefreshUI();
				});
				return;
			case "renamemap":
				SelectedMap.Rename((string newid) =>
				{
					SelectedMapID = newid;
					RefreshUI();
				});
				return;
			case "renameassetbundle":
				SelectedAssetBundle.Rename((string newid) =>
				{
					SelectedAssetBundleId = newid;
					RefreshUI();
				});
				return;
			case "deletemap":
				SelectedMap.Delete();
				return;
			case "deleteassetbundle":
				SelectedAssetBundle.Delete();
				return;
			case "copytileset":
				// The full image path is taken before the copy. Inside the callback it is turned
				// back into a path relative to the new tileset, so the copy still points at the
				// same image file.
				string tilesetPath = SelectedTileset.GetFullPath(SelectedTileset.Data.image.source);

				// when we copy, keep the image reference
				SelectedTileset.Copy((string newID) =>
				{
					SelectedTilesetID = newID;
					SelectedTileset.Data.image.source = SelectedTileset.GetEntityRelativePath(tilesetPath);
					SelectedTileset.IsDirty = true;
					RefreshUI();
				});
				return;
			case "renametileset":
				// Rename uses the same capture-then-rebase steps as copytileset for the tileset's
				// image reference.
				string tilesetpath2 = SelectedTileset.GetFullPath(SelectedTileset.Data.image.source);
				SelectedTileset.Rename((string newID) =>
				{
					SelectedTilesetID = newID;
					SelectedTileset.Data.image.source = SelectedTileset.GetEntityRelativePath(tilesetpath2);
					SelectedTileset.IsDirty = true;
					RefreshUI();
				});
				return;
			case "deletetileset":
				SelectedTileset.Delete();
				return;
			case "edittileset":
				SelectedTileset.EditWithExternalTool();
				return;
			case "edittilesetimage":
				Functions.EditWithExternalTool(SaveData.ProjectPath + "\\" + SelectedTileset.Image_RelativeToProject);
				return;

			case "newevent":
				// bail if no map selected
				if (SelectedMap == null)
					return;
				// Creates an "Events" object group when the map has none, because new events are
				// always added to the first group.
				if (SelectedMap.Data.objectgroups.Count == 0)
				{
					SelectedMap.Data.objectgroups.Add(new Scorpion.XML.ObjectGroup() { name = "Events" });
				}

				// A new 16 by 16 event is placed at the current scroll position and kept inside
				// the right and bottom edges. On a 40-tile map (640 px), an X scrollbar value of 1
				// gives x = 624.
				var newEvent = new Object()
				{
					width = 16,
					height = 16,
					x = Mathf.Min(XScrollbar.value * SelectedMap.Data.width * 16, (SelectedMap.Data.width * 16) - 16),
					y = Mathf.Min((1f - YScrollbar.value) * SelectedMap.Data.height * 16, (SelectedMap.Data.height * 16) - 16)
				};
				SelectedMap.Data.objectgroups[0].objects.Add(newEvent);
				SelectedMap.IsDirty = true;


				RefreshEventList();
				// The event list is rebuilt first so that the row for the new last index exists
				// when it is selected.
				SelectedEventID = SelectedMap.Data.events.Count - 1;
				RefreshUI();
				return;
			case "newmap":
				// bail if no tilesets
				if (Manager.Instance.TilesetDictionary.Count == 0)
				{
					OverlayManager.Instance.Confirm("No tilesets!", "Please create a tileset before you create a map", () => { }, true);
					return;
				}

				// select one of the tilesets
				LookupManager.Instance.PopUp(Manager.Instance.GetDropdownValues("tilesets"), null, delegate (string selection)
				{
					// A cancelled or empty tileset choice ends the action before any save dialog
					// opens.
					if (Functions.IsNullOrWhiteSpace(selection))
						return;

					// store tileset path
					string tilesetpath = Manager.Instance.TilesetDictionary[selection].FilePath;

					// select path to save the new map to
					StandaloneFileBrowser.SaveFilePanelAsync("Save new map to", SaveData.ProjectPath, "new_map", "tmx", (path) =>
					{
						if (string.IsNullOrWhiteSpace(path))
							return;

						var mapContainer = new MapContainer() { FilePath = path, Data = new Scorpion.XML.Map(path, tilesetpath, null)

						};

						// save the new data
						mapContainer.Save();
						// The new map file is saved and the shared data reloaded before its ID is
						// selected, because SelectedMap resolves the ID through the dictionary.
						Manager.Instance.RefreshData();

						SelectedMapID = mapContainer.ID;

						RefreshUI();
					});

				}, "Select a tileset", true);

				return;

			case "newassetbundle":
				// Writes a default asset bundle as JSON, reloads the shared data, then selects the
				// bundle by its file name without extension. A cancelled dialog returns before
				// anything is written.
				StandaloneFileBrowser.SaveFilePanelAsync("Save new asset bundle to", SaveData.ProjectPath, "new_assetbundle", "assetbundle", (path) =>
				{
					Assets.Scripts.Entities.AssetBundle assetBundle = new Assets.Scripts.Entities.AssetBundle();

					if (string.IsNullOrWhiteSpace(path))
						return;

					// save the new data
					File.WriteAllText(path, Functions.ToJSON<Assets.Scripts.Entities.AssetBundle>(assetBundle));

					Manager.Instance.RefreshData();

					SelectedAssetBundleId = System.IO.Path.GetFileNameWithoutExtension(path);
					SelectedAssetBundle.IsDirty = true;

					RefreshUI();
				});

				return;

			case "newtileset":
				Functions.OpenFileFullPath("Select image for tileset", (string imgpath)=>
				{
					// bail if no path selected
					if (!string.IsNullOrWhiteSpace(imgpath))
					{
						// get the new path to save the file to
						StandaloneFileBrowser.SaveFilePanelAsync("Save new tileset to", SaveData.ProjectPath, "new_tileset", "tileset.tsx", (path) =>
						{
							if (string.IsNullOrWhiteSpace(path))
								return;

							var tilesetContainer = new TilesetContainer() { FilePath = path };
							// The image source is stored relative to the new tileset file's
							// location, so the new FilePath must be set before this line.
							tilesetContainer.Data.image = new Scorpion.XML.TileSetImage() { source = tilesetContainer.GetEntityRelativePath(imgpath) };
							tilesetContainer.Repair();

							Manager.Instance.RefreshData();

							SelectedTilesetID = tilesetContainer.ID;

							RefreshUI();
						});
					}
				}, "png");

				return;
		}

		base.DoAction(parameter);
	}

	/// <summary>
	/// Builds a map and its tileset from one PNG by splitting the image into 16-pixel cells. A null
	/// result or any number of files other than one is ignored.
	/// </summary>
	void GenerateFromPNG(string[] paths)
	{
		// bail if invalid
		if (paths == null || paths.Length != 1)
			return;

		string path = paths[0];


		using (System.Drawing.Bitmap sourceBM = BitmapHandler.LoadBitmap(path))
		{
			// Duplicate cells are removed into a separate bitmap, which later becomes the tileset
			// image. The unique tile patterns are then read back from that bitmap for matching.
			var uniqueTilesBitmap = Functions_Drawing.RemoveDuplicateTiles(sourceBM);

			var tiles = Functions_Drawing.GetUniqueTiles(uniqueTilesBitmap);

			// on with the original show
			using (System.Drawing.Bitmap originalBitmap = BitmapHandler.LoadBitmap(path))
			{

				// Integer division drops partial cells at the edges: a 100-pixel-wide image gives
				// 6 columns, and its last 4 pixels are not mapped.
				var width = originalBitmap.Width / 16;
				var height = originalBitmap.Height / 16;

				int[,] map = new int[width, height];

				for (int x = 0; x < width; x++)
					for (int y = 0; y < height; y++)
					{
						var pattern = Functions_Drawing.GetTile(originalBitmap, x, y);
						// Each cell's match position in the unique tiles is offset by 512 + 1, so
						// the first unique tile is stored as 513.
						int index = Functions_Drawing.FindTile(tiles, pattern) + 512 + 1;
						map[x, y] = index;
					}

				// select where to save the map

				StandaloneFileBrowser.SaveFilePanelAsync("Save map", SaveData.ProjectPath, "imported_map", "tmx", (string newPath) =>
				{
					if (string.IsNullOrWhiteSpace(newPath))
						return;

					var destinationDir = System.IO.Path.GetDirectoryName(newPath) + "/";

					var mapContainer = new MapContainer();
					mapContainer.FilePath = (newPath);

					// The tileset sits next to the map and takes the map's name: "level1.tmx" gets
					// "level1.tileset.tsx" in the same directory.
					var tilesetName = System.IO.Path.GetFileNameWithoutExtension(newPath) + ".tileset.tsx";

					/* create the map */
					// create the tileset

					var tilesetContainer = new TilesetContainer();
					tilesetContainer.FilePath = (destinationDir + tilesetName);

					tilesetContainer.ConfigureImage(uniqueTilesBitmap);


					// The map is created with the tileset path and the index grid filled above;
					// both files are saved and the shared data reloaded.
					mapContainer.Data = new Map(newPath, (destinationDir + tilesetName), map);

					// map is done

					// save data
					mapContainer.Save();
					tilesetContainer.Save();

					Manager.Instance.RefreshData();
				});
			}

		}
	}

	/// <summary>
	/// Converts a click on the map image into a tile cell, stores its index and moves the highlight
	/// onto it. The null camera passed to ScreenPointToLocalPointInRectangle is what a screen-space
	/// overlay canvas uses.
	/// </summary>
	public void ClickedOnMapImage()
    {
		
		Vector2 localpos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(MapImageRect, Input.mousePosition, null, out localpos);
		int x = Mathf.FloorToInt(localpos.x / 16);
		// Local y is negated so that rows count downward as the point moves down the rect.
		int y = Mathf.FloorToInt(-localpos.y / 16);

		// Example: a 256-pixel-wide image has 16 columns, and a click at local (40, -70) gives
		// cell (2, 4) and index 66.
		SelectedTileIndex = x + (y * ((int)MapImageRect.sizeDelta.x /16));

		// Aligns the highlight to the top-left corner of the cell; the cell above gives (32, -64).
		SelectedTile.anchoredPosition = new Vector2(x * 16, y * -16);
    }
}
