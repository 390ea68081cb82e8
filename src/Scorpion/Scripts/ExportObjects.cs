using CaldaZa;
using NAudio.Wave;
using PicoAdp;
using Scorpion.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Compiler;
using Assets.Scripts.Containers.ContainerInterfaces;
using Assets.Scripts.Entities;
using Assets.Scripts.VM;
using UnityEngine;

namespace Scorpion.Export
{
    public class GameAnimation
    {
        public string ID;
        public List<GameAnimationFrame> Frames = new List<GameAnimationFrame>();
        public short NumericID;
        public IAnimationStripContainer Container;

        public GameAnimation()
        {
        }

        public GameAnimation(IAnimationStripContainer container, DebugDatabase debug)
        {
            ID = Functions.TrimToLowerInvariant(container.ID);
            Container = container;
            if (container.FrameCount == 0)
            {
                throw new SimpleException($"Animation {container.ID} has no frames. At least one frame is required, considering adding a [blank] frame if no visuals are wanted.");
            }
            // Checked before Add, so a duplicate reports a SimpleException instead of Dictionary
            // throwing, and before the debug entry and constant are created.
            if (Compiler_Base.Instance.Animations.ContainsKey(ID))
            {
                if (Functions.CanAutoFlip(ID))
                {
                    throw new SimpleException($"Multiple instances of animation {ID}. Consider disabling autoflip if enabled.");
                }
                throw new SimpleException($"Multiple instances of animation {ID}");
            }
            // IDs come from the registry size before adding, so they run 0, 1, 2 in registration
            // order.
            NumericID = (short)Compiler_Base.Instance.Animations.Count();
            debug.Animations[NumericID] = ID;
            Compiler_Base.Instance.Animations.Add(ID, this);
            new VM_Constant(ID, NumericID, "animation");
        }

        internal static CartridgeBank ExportAll(Compiler_Base compiler, List<byte> projectOutput = null)
        {
            var output = new List<byte>();
            // Exported in NumericID order so each record's position matches the ID the constructor
            // gave out. This also fills AnimationFrames, so it must run before
            // GameAnimationFrame.ExportAll.
            foreach (var gameAnimation in compiler.Animations.Values.OrderBy(p => p.NumericID))
            {
                output.AddRange(gameAnimation.Export());
            }
            compiler.Log.AppendLine("Animations Count: " + compiler.Animations.Count);
            compiler.Log.AppendLine("Animations Data Size: " + output.Count);
            // With projectOutput the bytes are appended there and no bank is created; callers then
            // get null.
            if(projectOutput != null)
            {
                projectOutput.AddRange(output);
                return null;
            }
            return compiler.Cartridge.AddBank("PN", 0, output.ToArray(), CrunchMode.NoCrunch, "Animations");
        }

        internal static int GetAnimationNumericID(string anim, string actor)
        {
            if (string.IsNullOrWhiteSpace(anim))
            {
                // A blank name exports as 0.
                return 0;
            }
            // The lookup uses anim as passed, with no trimming or lowercasing, so it must already
            // match the normalized key.
            if (!Compiler_Base.Instance.Animations.ContainsKey(anim))
            {
                throw new SimpleException($"Unknown anim {anim} on actor {actor}");
            }
            Compiler_Base.Instance.UsedReferences.Add(anim);
            return Compiler_Base.Instance.Animations[anim].NumericID;
        }

        internal IEnumerable<byte> Export()
        {
            // The frame limit is checked before anything is added to the global frame table.
            if (Frames.Count > 127)
            {
                throw new SimpleException("Animations cannot have more than 127 frames, check animation " + ID);
            }
            var exportAnim = new Scorpion_Animation()
            {
                FirstFrame = (BlitzLong)Compiler_Base.Instance.AnimationFrames.Count(),
                LoopFrame = (BlitzLong)Compiler_Base.Instance.AnimationFrames.Count(),
                TotalFrameCount = (BlitzByte)Frames.Sum(p => p.Delay)
            };
            if (Container != null)
            {
                exportAnim.Tag = Compiler_Base.ParseTag(Container.SuggestedTag);
                exportAnim.EndTrigger = VM_Label.TryGetOffsetSafe(Container.OnFinish, $"Animation on finish for {ID}");
                // Flag bits: 1 movement, 2 collision, 4 hide children, 8 attack, 0x40 jump, and
                // 0x10 and 0x20 for auto-flip left and right.
                exportAnim.Flags = 0;
                if (Container.PreventMovement) exportAnim.Flags += 1;
                if (Container.PreventCollision) exportAnim.Flags += 2;
                if (Container.HideChildren) exportAnim.Flags += 4;
                if (Container.PreventAttack) exportAnim.Flags += 8;
                if (Container.PreventJump) exportAnim.Flags += 0x40;
                if (ID.IsAutoFlipLeft()) exportAnim.Flags += 0x10;
                if (ID.IsAutoFlipRight()) exportAnim.Flags += 0x20;
            }
            else
            {
                // Without a container the animation blocks movement, collision and attack.
                exportAnim.Flags = 1 + 2 + 8;
            }
            if (Frames.Count > 0)
            {
                if (Container != null)
                {
                    // The loop index is clamped to the last frame. Example: first frame 40, 5
                    // frames and LoopFrame 9 give 44.
                    exportAnim.LoopFrame += (BlitzLong)Math.Min(Frames.Count - 1, Container.LoopFrame);
                }
                // Marks the end of this animation within the shared frame table.
                Frames.Last().LastFrame = true;
            }
            Compiler_Base.Instance.AnimationFrames.AddRange(Frames);
            return Functions.GetBytes(exportAnim, Scorpion_Animation.SizeOf);
        }
    }

    public class GameAnimationFrame
    {
        public int Image;
        public int Delay;
        internal bool LastFrame;
        internal string OnFrame;
        internal List<FrameEvent> HurtBoxes;
        private string _id;
        private int _frameId;

        public GameAnimationFrame(string id, int frameId)
        {
            _id = id;
            _frameId = frameId;
        }

        internal static CartridgeBank ExportAll(Compiler_Base compiler, List<byte> projectOutput = null)
        {
            var output = new List<byte>();
            foreach (var gameAnimationFrame in compiler.AnimationFrames)
            {
                output.AddRange(gameAnimationFrame.Export());
            }
            compiler.Log.AppendLine("AnimationFrame Count: " + compiler.AnimationFrames.Count);
            compiler.Log.AppendLine("AnimationFrame Data Size: " + output.Count);
            if (projectOutput != null)
            {
                projectOutput.AddRange(output);
                return null;
            }
            return compiler.Cartridge.AddBank("PF", 0, output.ToArray(), CrunchMode.NoCrunch, "Animation Frames");
        }

        internal IEnumerable<byte> Export()
        {
            var exportFrame = new Scorpion_AnimationFrame
            {
                Delay = (BlitzWord)Delay,
                IsLastFrame = (BlitzWord)LastFrame,
                FrameTrigger = VM_Label.TryGetOffsetSafe(OnFrame, $"frame trigger for {_id}:{_frameId}")
            };
            if (HurtBoxes != null && HurtBoxes.Count > 0)
            {
                var bytes = new List<byte>();
                // Hurtbox block: a word count followed by one Scorpion_HurtBox per entry.
                // Identical blocks are found in DataBucket and reused.
                Functions_ByteSerialization.AddWord(bytes, HurtBoxes.Count);
                foreach (var hurtbox in HurtBoxes)
                {
                    var scorpionHurtbox = new Scorpion_HurtBox
                    {
                        Coll = new Scorpion_Box
                        {
                            X = (BlitzByte)hurtbox.Box.X,
                            Y = (BlitzByte)hurtbox.Box.Y,
                            Width = (BlitzByte)hurtbox.Box.Width,
                            Height = (BlitzByte)hurtbox.Box.Height
                        }
                    };
                    VM_Constant.TryParse(hurtbox.Tag, out double tag);
                    scorpionHurtbox.Tag = (BlitzWord)(int)tag;
                    bytes.AddRange(Functions.GetBytes(scorpionHurtbox, Scorpion_HurtBox.SizeOf));
                }
                exportFrame.HurtBoxes = (BlitzLong)Functions_ByteSerialization.FindOrAddRange(Compiler_Base.Instance.DataBucket, bytes, 2);
            }

            // A frame with no positive delay is given -1 and ends the animation, even if frames
            // follow it.
            if (exportFrame.Delay <= 0)
            {
                //Hard coded for anims only.
                exportFrame.Delay = -1;
                exportFrame.IsLastFrame = 1;
            }
            // Unregistered or negative images leave ImageData at its default.
            if (Image >= 0 && Compiler_Base.Instance.ImgByteMemoryDict.ContainsKey(Image))
            {
                exportFrame.ImageData = (BlitzLong)Compiler_Base.Instance.ImgByteMemoryDict[Image];
            }
            return Functions.GetBytes(exportFrame, Scorpion_AnimationFrame.SizeOf);
        }
    }

    public class GameMusic
    {
        public string ID;
        public string SourceSong;
        public short NumericID;

        public GameMusic()
        {
        }

        public GameMusic(string id, string path, DebugDatabase debug)
        {
            ID = Functions.TrimToLowerInvariant(id);
            SourceSong = path;
            NumericID = (short)Compiler_Base.Instance.Music.Count();
            // The debug entry and the constant use id as passed, while ID is trimmed and
            // lowercased.
            debug.Music[NumericID] = id;
            Compiler_Base.Instance.Music.Add(this);
            new VM_Constant(id, NumericID, "music");
        }
        internal byte[] GetBytes()
        {
            // No source gives null; a source path that is not on disk throws.
            if (!string.IsNullOrWhiteSpace(SourceSong))
            {
                if (!File.Exists(SourceSong))
                {
                    throw new SimpleException("Song does not exist: " + SourceSong);
                }
                return File.ReadAllBytes(SourceSong);
            }
            return null;
        }
    }

    public class GamePath
    {
        public List<GamePath_Node> Nodes = new List<GamePath_Node>();
    }

    public class GamePath_Node
    {
        public int X;
        public int Y;
    }

    public class GameSound
    {
        public string ID;
        public short NumericID;
        public int Frames;
        public int AssetBundle;
        public int Channel;
        public int Priority;
        public string Source;
        public AudioClip Clip;

        public GameSound()
        {
        }

        public GameSound(string id, string source, AudioClip clip, int soundFrames, int assetBundle, int channel, int priority, bool isMusic, DebugDatabase debugInfo)
        {
            ID = Functions.TrimToLowerInvariant(id);
            AssetBundle = assetBundle;
            Channel = channel;
            Priority = priority;
            NumericID = (short)Compiler_Base.Instance.Sound.Count();
            SoundFrames = soundFrames;
            IsMusic = isMusic;
            debugInfo.Sounds[NumericID] = ID;
            Source = source;
            Clip = clip;
            Compiler_Base.Instance.Sound.Add(this);
            new VM_Constant(id, NumericID, "sound");
        }

        private int SoundFrames;
        public bool IsMusic;

        internal IEnumerable<byte> ConvertToBytes(List<byte> GFXBundle, Compilers compiler, MDSoundDrivers soundDriver)
        {
            var output = new Scorpion_Project_Sound
            {
                SoundFrames = (BlitzWord)Singleton<Manager>.Instance.ProjectBase.FixFrames(SoundFrames),
                AssetBundle = (BlitzWord)AssetBundle,
                sfx_cha = (BlitzByte)Channel,
                sfx_pri = (BlitzByte)Priority
            };
            if (Clip != null)
            {
                if (compiler == Compilers.amiga)
                {
                    // Two leading zero bytes; the length is stored in 2-byte words.
                    var output8Bit = Get8BitData(2);
                    output.sfx_ptr = (BlitzLong)Functions_ByteSerialization.FindOrAddRange(GFXBundle, output8Bit.ToList(), 2);
                    output.sfx_len = (BlitzWord)(output8Bit.Length / 2);
                    // Integer division: a 22050 Hz clip gives 160 here and 162 below.
                    output.PeriodPal = 3546895 / Clip.frequency;
                    output.PeriodNTSC = 3579545 / Clip.frequency;
                }
                else if (compiler == Compilers.neogeo)
                {
                    byte[] wavBytes;
                    if(IsMusic)
                    {
                        // Music keeps the clip's rate and effects are resampled to 18500 Hz. The
                        // whole WAV file, header included, is appended.
                        wavBytes = ConvertAudioStream(Get16BitData(), 16, Clip.frequency);
                    }
                    else
                    {
                        wavBytes = ConvertAudioStream(Get16BitData(), 16, 18500);
                    }
                    GFXBundle.AddRange(wavBytes);
                }
                else if (compiler == Compilers.megadrive && soundDriver == MDSoundDrivers.Pico)
                {
                    PicoAdpManager.PicoDiv div = PicoAdpManager.GetBestDiv(Clip.frequency);
                    var wavBytes = ConvertAudioStream(Get16BitData(), 16, div.Frequency);
                    // Skips the 44-byte WAV header and rebuilds the little-endian 16-bit samples.
                    var wavShorts = new short[(wavBytes.Length - 44) / 2];
                    for (int i = 0; i < wavShorts.Length; i++)
                    {
                        wavShorts[i] = (short)((wavBytes[44 + i * 2 + 1] << 8) | wavBytes[44 + i * 2]);
                    }
                    (byte[] picoBytes, int realLength) = PicoAdpManager.Encode(wavShorts, div.Value);
                    GFXBundle.AddRange(picoBytes);
                    output.sfx_len = (BlitzWord)(realLength / 2);
                }
                else if (compiler == Compilers.megadrive && soundDriver == MDSoundDrivers.XGM)
                {
                    // Get8BitData yields signed bytes; flipping the top bit gives the unsigned
                    // samples that NAudio's 8-bit format expects.
                    var wavBytes = ConvertAudioStream(Get8BitData(0).Select(b => (byte)(b ^ 0x80)).ToArray(), 8, 14000);
                    // the resampler reads and writes unsigned 8-bit samples: back to signed after the 46-byte header NAudio writes
                    for (int i = 46; i < wavBytes.Length; i++) wavBytes[i] ^= 0x80;
                    GFXBundle.AddRange(wavBytes.Skip(44));
                    // Pads to a 256-byte boundary. sfx_len then counts 256-byte blocks of the
                    // whole bundle, including data added before this sound.
                    while (GFXBundle.Count % 256 != 0)
                    {
                        Functions_ByteSerialization.AddByte(GFXBundle, 0);
                    }
                    output.sfx_len = (BlitzWord)((GFXBundle.Count + 256 - 1) / 256);
                }
            }
            return Functions.GetBytes(output, Scorpion_Project_Sound.SizeOf);
        }

        private byte[] ConvertAudioStream(byte[] sampleData, int bits, int toFrequency)
        {
            // Input is raw mono PCM at the clip's rate. The result is a complete WAV file, so
            // callers strip its header.
            using (var ms = new MemoryStream(sampleData))
            {
                using (var rs = new RawSourceWaveStream(ms, new WaveFormat(Clip.frequency, bits, 1)))
                {
                    var convStream = new NAudio.Wave.SampleProviders.WdlResamplingSampleProvider(rs.ToSampleProvider(), toFrequency);
                    {
                        using (var ms2 = new MemoryStream())
                        {
                            WaveFileWriter.WriteWavFileToStream(ms2, bits == 8 ? new SampleToWaveProvider8(convStream) : convStream.ToWaveProvider16());
                            return ms2.ToArray();
                        }
                    }
                }
            }
        }

        private byte[] Get16BitData()
        {
            float[] data = GetFloatData();
            byte[] samples = new byte[Clip.samples * 2];
            for (int i = 0; i < Clip.samples; i++)
            {
                // Example: sample 0.5 gives 16384 (Math.Round rounds 16383.5 to even), stored low
                // byte first.
                int value = (int)Math.Round(data[i] * 0x7fff);
                samples[i * 2] = (byte)value;
                samples[i * 2 + 1] = (byte)(value >> 8);
            }
            return samples;
        }

        private float[] GetFloatData()
        {
            float[] data = new float[Clip.samples * Clip.channels];
            float[] output = new float[Clip.samples];

            Clip.GetData(data, 0);

            for (int i = 0; i < Clip.samples; i++)
            {
                float sum = 0;

                for (int c = 0; c < Clip.channels; c++)
                {
                    sum += data[i * Clip.channels + c];
                }

                // Channels are averaged to mono: stereo 0.2 and 0.6 give 0.4.
                output[i] = sum / Clip.channels;
            }
            return output;
        }

        private byte[] Get8BitData(int prePadding)
        {
            float[] data = new float[Clip.samples * Clip.channels];
            float[] output = new float[Clip.samples];
            byte[] samples = new byte[Clip.samples + prePadding];
            // A clip with no samples returns only the zero padding, and GetData is not called.
            if (data.Length == 0)
            {
                return samples;
            }
            Clip.GetData(data, 0);
            for (int i = 0; i < Clip.samples; i++)
            {
                float sum = 0;
                for (int c = 0; c < Clip.channels; c++)
                {
                    sum += data[i * Clip.channels + c];
                }
                output[i] = sum / Clip.channels;
            }
            for (int i = 0; i < Clip.samples; i++)
            {
                // Maps 1.0 to 127 and -1.0 to -128, which is stored as 0x80, so the bytes are
                // signed two's complement.
                samples[i + prePadding] = (byte)(int)Math.Round(output[i] * 127.5f - 0.5f);
            }
            return samples;
        }

        internal static short Get(string ID)
        {
            try
            {
                // Single throws both for a missing and for a duplicated ID, so either case returns
                // 0.
                return Compiler_Base.Instance.Sound.Single(p => p.ID == ID).NumericID;
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }

    public class GameTeleportSource
    {
        public int X;
        public int Y;
        public short ID;

        public string LevelID;
        public string TeleporterName;

        public GameTeleportSource()
        {
        }

        public GameTeleportSource(string levelID, string name, int x, int y)
        {
            // Teleport IDs come from the registry size before adding, so they run 0, 1, 2.
            ID = (short)Compiler_Base.Instance.TeleportSources.Count();
            LevelID = levelID;
            TeleporterName = name;
            X = x;
            Y = y;
            Compiler_Base.Instance.TeleportSources.Add(ID, this);
            new VM_Constant(TeleporterName, ID, "Teleport destination");
        }

        internal IEnumerable<byte> ConvertToBytes()
        {
            var output = new Scorpion_Project_Teleporter();
            // An unknown or blank level leaves LevelID at its default.
            if (!LevelID.IsNullOrWhiteSpace() && Compiler_Base.Instance.MapsAndAssetBundles.ContainsKey(LevelID))
            {
                output.LevelID = (BlitzWord)Compiler_Base.Instance.MapsAndAssetBundles[LevelID].NumericID;
            }
            output.X = (BlitzWord)X;
            output.Y = (BlitzWord)Y;
            return Functions.GetBytes(output, Scorpion_Project_Teleporter.SizeOf);
        }
    }
}
