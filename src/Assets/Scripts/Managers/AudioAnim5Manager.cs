using System;
using System.IO;
using System.Linq;
using System.Text;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers;
using Assets.Scripts.Containers.ContainerInterfaces;
using Scorpion.Entities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class AudioAnim5Manager : ManagerBase<AudioAnim5Manager>
{
    public Transform SoundListRoot, MusicListRoot, Anim5ListRoot, MMLListRoot;

    string _selectedSoundId, _selectedMMLId, _selectedMusicId, _selectedAnim5Id;
    public string SelectedSoundID
    {
        get { return _selectedSoundId; }
        set
        {
            _selectedSoundId = value;
            _selectedMusicId = null;
            _selectedAnim5Id = null;
            RefreshUI();
        }
    }
    public string SelectedMMLID
    {
        get { return _selectedMMLId; }
        set
        {
            _selectedMMLId = value;
            RefreshUI();
        }
    }
    public MMLContainer SelectedMML
    {
        get
        {
            if (_selectedMMLId == null || !Manager.Instance.MMLDictionary.ContainsKey(_selectedMMLId))
            {
                return null;
            }

            return Manager.Instance.MMLDictionary[_selectedMMLId];
        }
    }
    public ISoundContainer SelectedSound
    {
        get
        {
            if (_selectedSoundId == null || !Manager.Instance.SoundDictionary.ContainsKey(_selectedSoundId))
            {
                return null;
            }

            return Manager.Instance.SoundDictionary[_selectedSoundId];
        }
    }

    public string SelectedMusicID
    {
        get { return _selectedMusicId; }
        set
        {
            _selectedMusicId = value;
            _selectedSoundId = null;
            _selectedAnim5Id = null;
            RefreshUI();
        }
    }

    public IMusicContainer SelectedMusic
    {
        get
        {
            if (_selectedMusicId == null || !Manager.Instance.MusicDictionary.ContainsKey(_selectedMusicId))
            {
                return null;
            }

            return Manager.Instance.MusicDictionary[_selectedMusicId];
        }
    }

    public string SelectedAnim5ID
    {
        get { return _selectedAnim5Id; }
        set
        {
            _selectedAnim5Id = value;
            _selectedMusicId = null;
            _selectedSoundId = null;
            RefreshUI();
        }
    }

    internal void OpenSound(string id)
    {
        SelectedSoundID = id;
        Open();
    }

    public Anim5Container SelectedAnim5
    {
        get
        {
            if (_selectedAnim5Id == null || !Manager.Instance.Anim5Dictionary.ContainsKey(_selectedAnim5Id))
            {
                return null;
            }

            return Manager.Instance.Anim5Dictionary[_selectedAnim5Id];
        }
    }

    public bool IsMML
    {
        get
        {
            return Manager.Compiler == Compilers.megadrive && Manager.Instance.ProjectBase.Data.MDSoundDriver == MDSoundDrivers.MDSDRV;
        }
    }
    public bool HasSound
    {
        get { return !IsMML; }
    }
    public bool HasMusic
    {
        get
        {
            if (Manager.Compiler == Compilers.neogeo)
                return false;

            return !IsMML;
        }
    }

    void Update()
    {
        if (Manager.Compiler == Compilers.megadrive)
        {
            if (SelectedAnim5ID != null)
                SelectedAnim5ID = null;
        }
        else if (SelectedAnim5 != null)
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                SelectedAnim5ID = this.WrapSelection(SelectedAnim5, Manager.Instance.Anim5Dictionary, -1);
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                SelectedAnim5ID = this.WrapSelection(SelectedAnim5, Manager.Instance.Anim5Dictionary, 1);
            }
        }

        if (IsMML)
        {
            if (SelectedMusicID != null)
                SelectedMusicID = null;
            if (SelectedSoundID != null)
                SelectedSoundID = null;

            if (SelectedMML != null)
            {
                if (Input.GetKeyDown(KeyCode.UpArrow))
                {
                    SelectedMMLID = this.WrapSelection(SelectedMML, Manager.Instance.MMLDictionary, -1);
                }
                if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    SelectedMMLID = this.WrapSelection(SelectedMML, Manager.Instance.MMLDictionary, 1);
                }
            }
        }
        else
        {
            if (SelectedMMLID != null)
                SelectedMMLID = null;

            if (SelectedMusic != null)
            {
                if (Input.GetKeyDown(KeyCode.UpArrow))
                {
                    SelectedMusicID = this.WrapSelection(SelectedMusic, Manager.Instance.MusicDictionary, -1);
                }
                if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    SelectedMusicID = this.WrapSelection(SelectedMusic, Manager.Instance.MusicDictionary, 1);
                }
            }
            else if (SelectedSound != null)
            {
                if (Input.GetKeyDown(KeyCode.UpArrow))
                {
                    SelectedSoundID = this.WrapSelection(SelectedSound, Manager.Instance.SoundDictionary, -1);
                }
                if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    SelectedSoundID = this.WrapSelection(SelectedSound, Manager.Instance.SoundDictionary, 1);
                }
            }
        }
    }

    public override void ResetView()
    {
        Functions.DestroyChildren(SoundListRoot);
        Functions.DestroyChildren(MusicListRoot);
        Functions.DestroyChildren(Anim5ListRoot);
        Functions.DestroyChildren(MMLListRoot);

        if (IsMML)
        {
            foreach (string key in Manager.Instance.MMLDictionary.Keys.OrderBy(p => p))
            {
                var b = Instantiate(Manager.Instance.GenericListTemplate);
                b.transform.SetParent(MMLListRoot, false);
                b.ID = "SelectedMMLID";
                b.Value = key;
            }
        }
        else
        {

            foreach (string key in Manager.Instance.SoundDictionary.Keys.OrderBy(p => p))
            {
                var b = Instantiate(Manager.Instance.GenericListTemplate);
                b.transform.SetParent(SoundListRoot, false);
                b.ID = "SelectedSoundID";
                b.Value = key;
            }
            foreach (string key in Manager.Instance.MusicDictionary.Keys.OrderBy(p => p))
            {
                var b = Instantiate(Manager.Instance.GenericListTemplate);
                b.transform.SetParent(MusicListRoot, false);
                b.ID = "SelectedMusicID";
                b.Value = key;
            }
            foreach (string key in Manager.Instance.Anim5Dictionary.Keys.OrderBy(p => p))
            {
                var b = Instantiate(Manager.Instance.GenericListTemplate);
                b.transform.SetParent(Anim5ListRoot, false);
                b.ID = "SelectedAnim5ID";
                b.Value = key;
            }
        }

        RefreshUI();
    }

    public override string GetValue(string parameter)
    {
        parameter = parameter.ToLowerInvariant();
        switch (parameter)
        {
            case "ismml":
                return IsMML.ToString();
            case "hassound":
                return HasSound.ToString();
            case "hasmusic":
                return HasMusic.ToString();
            case "musiclabel":
                if (Manager.Compiler == Compilers.megadrive)
                    return "Music (VGM)";
                else
                    return "Music (MOD)";
            case "selectedmmlid":
                return SelectedMMLID;
            case "selectedsoundid":
                return SelectedSoundID;
            case "selectedmusicid":
                return SelectedMusicID;
            case "selectedanim5id":
                return SelectedAnim5ID;
            case "anim5frameskip":
                if (SelectedAnim5 != null)
                {
                    return SelectedAnim5.MetaData.FrameSkip.ToString();
                }
                return "0";
            case "linkedmap":
                if (SelectedSound != null)
                {
                    return SelectedSound.MetaData().LinkedMap;
                }
                return "";
            case "repeatdelay":
                if (!IsMML && SelectedSound != null)
                {
                    return SelectedSound.MetaData().RepeatDelay.ToString();
                }

                if (IsMML && SelectedMML != null)
                {
                    return SelectedMML.MetaData.RepeatDelay.ToString();
                }

                return null;
            case "ismusic":
                if (SelectedMML != null)
                {
                    return SelectedMML.MetaData.IsMusic.ToString();
                }
                return null;
            case "priority":
                if (SelectedMML != null)
                {
                    return SelectedMML.MetaData.Priority.ToString();
                }

                if (SelectedSound != null)
                {
                    return SelectedSound.MetaData().Priority.ToString();
                }

                return null;
            case "channel":
                if (SelectedSound != null)
                {
                    return SelectedSound.MetaData().Channel.ToString();
                }
                return null;
            case "canbecdmusic":
                if (SelectedSound == null)
                    return false.ToString();
                return SelectedSound.CanBeCDMusic.ToString();
            case "iscdmusic":
                if (SelectedSound == null)
                    return false.ToString();
                return SelectedSound.MetaData().IsMusic.ToString();
            case "cdmusiclabel":
                if (Manager.Instance.ProjectBase.ADPCMB)
                    return "Is ADPCM-B";
                else
                    return "Is CD Music";
        }
        return base.GetValue(parameter);
    }

    public override void SetValue(string parameter, string value)
    {
        parameter = parameter.ToLowerInvariant();
        switch (parameter)
        {
            case "selectedmmlid":
                SelectedMMLID = value;
                return;
            case "selectedsoundid":
                SelectedSoundID = value;
                return;
            case "selectedmusicid":
                SelectedMusicID = value;
                return;
            case "selectedanim5id":
                SelectedAnim5ID = value;
                return;
            case "anim5frameskip":
                if (SelectedAnim5 != null)
                {
                    SelectedAnim5.MetaData.FrameSkip = Functions.ToInt(value);
                    SelectedAnim5.IsDirty = true;
                    RefreshUI();
                }
                return;
            case "linkedmap":
                if (SelectedSound != null)
                {
                    SelectedSound.MetaData().LinkedMap = value;
                    SelectedSound.IsDirty = true;
                    RefreshUI();
                }
                return;
            case "repeatdelay":

                if (!IsMML && SelectedSound != null)
                {
                    SelectedSound.MetaData().RepeatDelay = Functions.ToInt(value);
                    SelectedSound.IsDirty = true;
                    return;
                }

                if (IsMML && SelectedMML != null)
                {
                    SelectedMML.MetaData.RepeatDelay = Functions.ToInt(value);
                    SelectedMML.IsDirty = true;
                    return;
                }
                return;
            case "ismusic":
                if (SelectedMML != null)
                {
                    SelectedMML.MetaData.IsMusic = Functions.ToBool(value, false);
                    SelectedMML.IsDirty = true;
                    RefreshUI();
                }
                return;
            case "priority":
                if (SelectedMML != null)
                {
                    SelectedMML.MetaData.Priority = Functions.ToInt(value);
                    SelectedMML.IsDirty = true;
                    return;
                }
                if (SelectedSound != null)
                {
                    SelectedSound.MetaData().Priority = Functions.ToInt(value);
                    SelectedSound.IsDirty = true;
                    return;
                }
                return;
            case "channel":
                if (SelectedSound != null)
                {
                    SelectedSound.MetaData().Channel = Functions.ToNullInt(value);
                    SelectedSound.IsDirty = true;
                    return;
                }
                return;
            case "iscdmusic":
                if (SelectedSound != null)
                {
                    SelectedSound.MetaData().IsMusic = Functions.ToBool(value, false);
                    SelectedSound.IsDirty = true;
                    RefreshUI();
                }
                return;
        }
    }

    public override void DoAction(string parameter)
    {
        parameter = parameter.ToLowerInvariant();
        switch (parameter)
        {
            case "findreferencesanim5":
                if (SelectedAnim5 == null)
                    return;
                Manager.ReferencesPopUp(SelectedAnim5.ID);
                break;
            case "findreferencessound":
                if (SelectedSound == null)
                    return;
                Manager.ReferencesPopUp(SelectedSound.ID);
                break;
            case "findreferencesmusic":
                if (SelectedMusic == null)
                    return;
                Manager.ReferencesPopUp(SelectedMusic.ID);
                break;
            case "testsound":
                if (IsMML)
                {
                    SoundTestManager.Instance.Open(SelectedMMLID);
                    return;
                }
                else
                {
                    SoundTestManager.Instance.Open(SelectedSoundID);
                    return;
                }

            case "testmod":
                UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(SelectedMusic.FilePath, AudioType.MOD);
                www.SendWebRequest();
                while (!www.isDone)
                {
                }
                SoundTestManager.Instance.AudioSource.PlayOneShot(DownloadHandlerAudioClip.GetContent(www));
                OverlayManager.Instance.Confirm("Warning", "Playback of MOD files in the editor is not guaranteed to be accurate.", () => { SoundTestManager.Instance.AudioSource.Stop(); });
                return;

            case "copyanim5":
                SelectedAnim5.Copy(delegate (string newid) { SelectedAnim5ID = newid; });
                return;

            case "renameanim5":
                SelectedAnim5.Rename(delegate (string newid) { SelectedAnim5ID = newid; });
                return;

            case "deleteanim5":
                SelectedAnim5.Delete();
                SelectedAnim5ID = null;
                return;

            case "copymusic":
                SelectedMusic.Copy(delegate (string newid) { SelectedMusicID = newid; });
                return;

            case "renamemusic":
                SelectedMusic.Rename(delegate (string newid) { SelectedMusicID = newid; });
                return;

            case "deletemusic":
                SelectedMusic.Delete();
                SelectedMusicID = null;
                return;

            case "copysound":
                if (IsMML)
                {
                    SelectedMML.Copy(delegate (string newid) { SelectedMMLID = newid; });
                }
                else
                {
                    SelectedSound.Copy(delegate (string newid) { SelectedSoundID = newid; });
                }
                return;

            case "renamesound":
                if (IsMML)
                {
                    SelectedMML.Rename(delegate (string newid) { SelectedMMLID = newid; });
                }
                else
                {
                    SelectedSound.Rename(delegate (string newid) { SelectedSoundID = newid; });
                }
                return;

            case "deletesound":
                if (IsMML)
                {
                    SelectedMML.Delete();
                    SelectedMMLID = null;
                }
                else
                {
                    SelectedSound.Delete();
                    SelectedSoundID = null;
                }
                return;

            case "editmml":
                SelectedMML.EditWithExternalTool();
                break;

            case "importwav":
                OverlayManager.Instance.Confirm(
                    "Note",
                    "This will attempt to create MML wrappers for all WAV files in project folder. You may need to tweak the MML file manually. WAV files over 32KB are not supported.",
                    delegate
                    {

                        var wavs = Functions.FindFiles("*.wav");
                        foreach (string wav in wavs)
                        {
                            string mml = Path.GetDirectoryName(wav) + "/" + Path.GetFileNameWithoutExtension(wav) + ".mml";
                            if (File.Exists(mml)) continue;

                            StringBuilder mmlFile = new StringBuilder();
                            mmlFile.AppendLine(";AUTOGENERATED MML FILE FOR WAV");
                            mmlFile.AppendLine("#platform mdsdrv");
                            mmlFile.AppendLine("#group se");
                            mmlFile.AppendLine("@1 pcm \"" + Path.GetFileName(wav) + "\"");
                            mmlFile.AppendLine("; F Plays on PCM1 and will interrupt existing track on PCM1");
                            mmlFile.AppendLine("; Change F to K or L to play on PCM2 or PCM3 (which will mix with PCM 1)");
                            int frameLength = (int)(new NAudio.Wave.WaveFileReader(wav).TotalTime.TotalSeconds * Functions.Frames(Manager.Instance.ProjectBase.PlatformData.OutputSpeed));
                            mmlFile.AppendLine("F t150 @1 v15 o5 c:" + frameLength);
                            File.WriteAllText(mml, mmlFile.ToString());
                        }

                        Manager.Instance.RefreshData();
                        ResetView();
                    });
                break;
            default:
                base.DoAction(parameter); return;
        }
    }
}
