using Newtonsoft.Json;
using Scorpion.Entities;

namespace Assets.Scripts.Entities
{
    public class Project_NumberFontMetaData
    {
        public int Radix = 10;
    }

    /// <summary>
    /// Per-sound settings, kept in project data and keyed by container ID.
    /// </summary>
    public class Project_SoundMetaData
    {
        public string LinkedMap = "";
        public int RepeatDelay = 1;
        public bool IsMusic;
        public int Priority;        // Represents: Amiga Priority or Sound Effect Priority on MD
        public int? Channel;        // Represents: Amiga Audio Channel or Sound Effect Channel on MD
        /// <summary>
        /// This value cannot be in the Amiga compiler or Blitz symbol table/.
        /// So check before generating syntax.
        /// </summary>
        [JsonIgnore] public int SuggestedPriority
        {
            get
            {
                switch(Manager.Compiler)
                {
                    case global::Assets.Scripts.Compiler.Compilers.amiga:
                        // Amiga priority is clamped to 1..127, so 0 becomes 1.
                        return UnityEngine.Mathf.Clamp(Priority, 1, 127);
                    case global::Assets.Scripts.Compiler.Compilers.megadrive:
                        switch (Manager.Instance.ProjectBase.Data.MDSoundDriver)
                        {
                            case MDSoundDrivers.MDSDRV:
                                // MDSDRV accepts 0..3; e.g. 5 becomes 3.
                                return UnityEngine.Mathf.Clamp(Priority, 0, 3);
                            case MDSoundDrivers.XGM:
                                //XGM uses a weird priority system that can be -1 to 16
                                return UnityEngine.Mathf.Clamp(Priority, 0, 16);
                        }
                        // Any other Mega Drive driver falls through to priority 0.
                        break;
                }
                return 0;
            }
        }

        /// <summary>
        /// This value cannot be in the Amiga compiler or Blitz symbol table.
        /// So check before generating syntax.
        /// </summary>
        [JsonIgnore] public int SuggestedChannel
        {
            get
            {
                switch (Manager.Compiler)
                {
                    case global::Assets.Scripts.Compiler.Compilers.amiga:
                        // Null means no channel set and is reported as -1, outside the clamped
                        // range.
                        if (Channel == null) return -1;
                        return UnityEngine.Mathf.Clamp((int)Channel, 0, 3);
                    case global::Assets.Scripts.Compiler.Compilers.megadrive:
                        switch (Manager.Instance.ProjectBase.Data.MDSoundDriver)
                        {
                            case MDSoundDrivers.MDSDRV:
                                // MDSDRV doesn't support multiple Sound Effect Channels
                                return 0;
                            case MDSoundDrivers.XGM:
                                //XGM supports up to 3 SFX channels
                                if (Channel == null) return -1;
                                return UnityEngine.Mathf.Clamp((int)Channel, 0, 3);
                        }
                        break;
                }
                // Other compilers and drivers get channel 0.
                return 0;
            }
        }
    }
}
