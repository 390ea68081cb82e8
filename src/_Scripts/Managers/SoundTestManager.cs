/*
 * Plays sounds looked up by id in Manager's SoundDictionary through an AudioSource. For non-Amiga
 * compilers Open plays the sound at once and keeps the panel hidden. For Amiga it shows the sound
 * test keyboard, remembers the view model and binding, and plays at the note stored there. Notes
 * become periods either as plain numbers or through child SoundTrigger components.
 */
using Assets.Scripts;
using Assets.Scripts.Containers.ContainerInterfaces;
using TMPro;
using UnityEngine;

public class SoundTestManager : Singleton<SoundTestManager> {
    public TextMeshProUGUI Title;
    public AudioSource AudioSource;
    internal ISoundContainer LastSound;
    internal IViewModel ViewModel;
    string Binding;

    public void Open(string id, IViewModel vm = null, string binding = null) {
        // Cleared first so early returns leave no stale view model; Binding keeps its previous
        // value.
        ViewModel = null;

        LastSound = GetSound(id);
        if (LastSound == null) {
            return;
        }
        // Non-Amiga sounds play with no note, so the period is 0.
        if (Manager.Compiler != Assets.Scripts.Compiler.Compilers.amiga) {
            PlaySound(null, LastSound);
            return;
        }

        ViewModel = vm;
        Binding = binding;
        Title.text = "Sound Test Keyboard - " + id;

        gameObject.SetActive(true);
        if (vm != null) {
            // The view model's value under the binding supplies the note.
            PlaySound(null, LastSound, null, vm.GetValue(binding));
        }
        else {
            PlaySound(null, LastSound);
        }
    }

    ISoundContainer GetSound(string id) {
        // Ids are normalized before lookup, so lookups do not depend on case; empty or
        // "none"-style ids give null.
        if (Functions.IsNoneOrEmpty(id)) return null;
        id = Functions.TrimToLowerInvariant(id);

        if (!Manager.Instance.SoundDictionary.TryGetValue(id, out ISoundContainer v)) {
            return null;
        }

        return Manager.Instance.SoundDictionary[id];
    }


    /// <summary>
    /// A numeric note is the period itself, e.g. "428" gives 428. Otherwise the first child
    /// SoundTrigger whose NoteName matches case-insensitively supplies it. An empty or unknown note
    /// gives 0.
    /// </summary>
    int GetPeriod(string note) {
        if (string.IsNullOrEmpty(note)) return 0;

        int v;

        if (int.TryParse(note, out v)) {
            return v;
        }

        foreach (var trigger in transform.GetComponentsInChildren<SoundTrigger>()) {
            if (Functions.TrimToLowerInvariant(trigger.NoteName) == Functions.TrimToLowerInvariant(note)) {
                return trigger.Period;
            }
        }
        return 0;
    }

    internal void PlaySound(string name, string sound, IViewModel viewModel = null, string note = null) {
        PlaySound(name, GetSound(sound), viewModel, note);
    }

    internal void PlaySound(string name, ISoundContainer sound, IViewModel viewModel = null, string note = null) {
        if (sound == null) return;
        int period = GetPeriod(note);

        if (viewModel != null) {
            // Writes the sound name into the binding stored by the last Open, not one passed to
            // this call.
            viewModel.SetValue(Binding, name);
        }
        
        // The resolved period is handed to ToClip to build the played clip.
        AudioSource.PlayOneShot(sound.ToClip(period));
    }
}
