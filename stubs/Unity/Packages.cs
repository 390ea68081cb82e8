// Stand-in for the Unity packages the editor's scene uses: TextMesh Pro (TMPro), the Michsky Modern UI Pack
// (ModalWindowManager, CustomDropdown, ToggleAnim, ButtonManagerIcon) and UnityEngine.Networking's
// audio download, which decodes WAV (NAudio), Ogg Vorbis (NVorbis) and MP3 (NLayer) files into an AudioClip.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }
    public enum TextAlignmentOptions { TopLeft = 257, Top = 258, Left = 513, Center = 514, Right = 516 }

    public class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public FontStyles fontStyle;
        public float fontSize = 14;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping = true;
        /// <summary>
        /// The preferred size is estimated as half a font size of width per character and one font
        /// size of height, where TextMesh Pro measures the laid-out glyphs; for example, 10
        /// characters at size 14 give 70 by 14.
        /// </summary>
        public Vector2 GetPreferredValues() => new Vector2((text ?? "").Length * fontSize / 2, fontSize);
        /// <summary>
        /// Empty in this stub, whereas TextMesh Pro rebuilds the text mesh at once.
        /// </summary>
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        public LineType lineType = LineType.SingleLine;
        public ContentType contentType;
        public int characterLimit;
        public int caretPosition;
        public TMP_Text textComponent;
        public Graphic placeholder;
        public bool readOnly;
        string _text = "";
        public string text { get => _text; set => Set(value, true); }
        public void SetTextWithoutNotify(string value) => Set(value, false);
        void Set(string value, bool notify)
        {
            value = value ?? "";
            if (_text == value) return;
            _text = value;
            if (notify) onValueChanged.Invoke(value);
        }
        public bool isFocused => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
        public void ActivateInputField() => Select();
        public void DeactivateInputField() { if (isFocused) EventSystem.current.SetSelectedGameObject(null); }
        public void ReleaseSelection() { }
        /// <summary>
        /// The shift argument is ignored and no selection is made, unlike TMP_InputField, where
        /// shift extends the selection to the end.
        /// </summary>
        public void MoveTextEnd(bool shift) { caretPosition = _text.Length; }
        /// <summary>Typed text: the field takes it, then editing ends as when Enter is pressed.</summary>
        public void Type(string value)
        {
            text = value;
            onEndEdit.Invoke(_text);
            onSubmit.Invoke(_text);
        }
    }
}

namespace Michsky.UI.ModernUIPack
{
    using TMPro;

    public class ModalWindowManager : MonoBehaviour
    {
        /// <summary>Raised with the title and text each time a window opens.</summary>
        public static event Action<ModalWindowManager> WindowOpened;
        public TextMeshProUGUI windowTitle;
        public TextMeshProUGUI windowDescription;
        public Image windowIcon;
        public Button confirmButton;
        public Button cancelButton;
        public Sprite icon;
        public string titleText = "Title";
        [TextArea] public string descriptionText = "Description";
        public UnityEvent onConfirm = new UnityEvent();
        public UnityEvent onCancel = new UnityEvent();
        public bool sharpAnimations;
        public bool isOn;

        public void UpdateUI()
        {
            if (windowTitle) windowTitle.text = titleText;
            if (windowDescription) windowDescription.text = descriptionText;
        }

        public void OpenWindow()
        {
            isOn = true;
            WindowOpened?.Invoke(this);
        }

        public void CloseWindow() { isOn = false; }
        public void AnimateWindow() { if (isOn) CloseWindow(); else OpenWindow(); }

        /// <summary>The confirm button, pressed.</summary>
        public void Confirm() { if (isOn) onConfirm.Invoke(); }
        /// <summary>The cancel button, pressed.</summary>
        public void Cancel() { if (isOn) onCancel.Invoke(); }
    }

    public class CustomDropdown : MonoBehaviour
    {
        [Serializable]
        public class Item
        {
            public string itemName = "Dropdown Item";
            public Sprite itemIcon;
            public UnityEvent OnItemSelection = new UnityEvent();
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        public TextMeshProUGUI selectedText;
        public Image selectedImage;
        public List<Item> dropdownItems = new List<Item>();
        public DropdownEvent dropdownEvent = new DropdownEvent();
        public int selectedItemIndex;
        public bool isOn;

        public void SetupDropdown()
        {
            if (selectedText && selectedItemIndex >= 0 && selectedItemIndex < dropdownItems.Count)
                selectedText.text = dropdownItems[selectedItemIndex].itemName;
        }

        public void ChangeDropdownInfo(int itemIndex)
        {
            selectedItemIndex = itemIndex;
            SetupDropdown();
            dropdownItems[itemIndex].OnItemSelection.Invoke();
            dropdownEvent.Invoke(itemIndex);
        }

        public void Animate() { isOn = !isOn; }
    }

    public class ToggleAnim : MonoBehaviour
    {
        public bool isOn;
        public Toggle toggleObject;
        public void TaskOnClick(bool value) { isOn = value; }
        public void UpdateState() { if (toggleObject) isOn = toggleObject.isOn; }
    }

    public class ButtonManagerIcon : MonoBehaviour
    {
        public Sprite buttonIcon;
        public UnityEvent clickEvent = new UnityEvent();
        public Button buttonVar;
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
        /// <summary>
        /// Always true in this stub, because the request has already finished by the time it
        /// returns.
        /// </summary>
        public bool isDone => true;
        public void Dispose() { }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        internal string path;
        internal AudioType type;
        AudioClip clip;
        /// <summary>
        /// The clip is decoded on first read from the file path that SendWebRequest stored, so data
        /// stays null for audio requests in this stub.
        /// </summary>
        public AudioClip audioClip => clip ?? (clip = Decode());
        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;

        AudioClip Decode()
        {
            var name = Path.GetFileNameWithoutExtension(path);
            switch (type)
            {
                case AudioType.WAV:
                    using (var reader = new NAudio.Wave.WaveFileReader(path))
                        return Read(name, NAudio.Wave.WaveExtensionMethods.ToSampleProvider(reader), reader.WaveFormat.Channels, reader.WaveFormat.SampleRate);
                case AudioType.OGGVORBIS:
                    using (var reader = new NVorbis.VorbisReader(path))
                    {
                        var samples = new List<float>();
                        var buffer = new float[4096 * reader.Channels];
                        int n;
                        while ((n = reader.ReadSamples(buffer, 0, buffer.Length)) > 0)
                            for (int i = 0; i < n; i++) samples.Add(buffer[i]);
                        return Make(name, samples.ToArray(), reader.Channels, reader.SampleRate);
                    }
                case AudioType.MPEG:
                    using (var reader = new NLayer.MpegFile(path))
                    {
                        var samples = new List<float>();
                        var buffer = new float[4096];
                        int n;
                        while ((n = reader.ReadSamples(buffer, 0, buffer.Length)) > 0)
                            for (int i = 0; i < n; i++) samples.Add(buffer[i]);
                        return Make(name, samples.ToArray(), reader.Channels, reader.SampleRate);
                    }
                default:
                    // Tracker modules are played by Unity's own module player: no samples are decoded here.
                    return AudioClip.Create(name, 0, 1, 44100, false);
            }
        }

        static AudioClip Read(string name, NAudio.Wave.ISampleProvider provider, int channels, int rate)
        {
            var samples = new List<float>();
            var buffer = new float[4096 * channels];
            int n;
            while ((n = provider.Read(buffer, 0, buffer.Length)) > 0)
                for (int i = 0; i < n; i++) samples.Add(buffer[i]);
            return Make(name, samples.ToArray(), channels, rate);
        }

        static AudioClip Make(string name, float[] data, int channels, int rate)
        {
            var clip = AudioClip.Create(name, data.Length / channels, channels, rate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public string url;
        public DownloadHandler downloadHandler;
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Completes synchronously in this stub and reads local files only, so any http URL, or
            // a path that does not exist, gives ConnectionError; UnityWebRequest runs
            // asynchronously and does use the network.
            var path = url.StartsWith("file://") ? url.Substring(7) : url;
            if (File.Exists(path))
            {
                if (downloadHandler is DownloadHandlerAudioClip a) a.path = path;
                else if (downloadHandler != null) downloadHandler.data = File.ReadAllBytes(path);
                result = Result.Success;
            }
            else
            {
                result = Result.ConnectionError;
                error = "Cannot connect to destination host";
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri, downloadHandler = new DownloadHandler() };
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
            => new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerAudioClip { type = audioType } };
    }
}
