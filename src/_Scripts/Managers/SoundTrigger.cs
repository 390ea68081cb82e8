/*
 * Plays its note through the sound test manager, reusing that manager's last sound and view model.
 */
using UnityEngine;

public class SoundTrigger : MonoBehaviour {
    public string NoteName;
    public int Period;

    public void Play() {
        var soundTest = Singleton<SoundTestManager>.Instance;
        soundTest.PlaySound(NoteName, soundTest.LastSound, soundTest.ViewModel, NoteName);
    }
}
