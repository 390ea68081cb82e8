/*
 * Builds the shared parts of a Mega Drive ROM: it gathers joystick commands, tile name-table
 * entries and data banks into the cartridge, then patches the finished byte list in place. The
 * constructor splits the project's commands per joystick port and records their counts in the
 * header. Bank-relative indices and offsets are later rewritten to virtual addresses by PostFixROM
 * and PatchRedirects. PatchCartridgeToROM appends the command banks before serializing the
 * cartridge, so it must run after every other bank has been added. Byte patterns are replaced
 * through PatchRom_FindAndReplace.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using BigGustave;
using CaldaZa;
using Scorpion.Entities;


namespace Assets.Scripts.Compiler
{
    public abstract class Compiler_MegaNeo : Compiler_Base
    {
        /// <summary>
        /// Size in bytes of one name-table entry; entries are deduplicated at this size and
        /// referenced by index.
        /// </summary>
        internal abstract int NameTableLookupSizeBytes { get; }

        protected List<Assets.Scripts.Entities.ProjectCommand> JoyCommands1;
        protected List<Assets.Scripts.Entities.ProjectCommand> JoyCommands2;    

        /// <summary>
        /// Decodes the embedded PNG anew on every read, so callers should keep the result rather
        /// than read it repeatedly.
        /// </summary>
        public Png ErrorFont => PngOpener.Open(new MemoryStream(ResourceManager.Instance.errorFont.bytes));

        /// <summary>
        /// Flat buffer of fixed-size tile entries, filled by AddToNameTable and written out as one
        /// bank by ExportProjectNameTable.
        /// </summary>
        public List<byte> NameTable = new List<byte>();

        public Compiler_MegaNeo(bool debugMode) : base(debugMode)
        {
            // Commands are filtered by port and by this compiler, then ordered by descending
            // buttonState; the list order becomes the serialized order in PatchCartridgeToROM.
            JoyCommands1 = Project.Commands.Where(p => p.JoystickPort == 0 && p.Compiler == Compiler).OrderByDescending(p => p.buttonState).ToList();
            JoyCommands2 = Project.Commands.Where(p => p.JoystickPort == 1 && p.Compiler == Compiler).OrderByDescending(p => p.buttonState).ToList();

            // Counts are stored in the header before VerifyCommandCounts runs, and the BlitzByte
            // cast keeps only what that type can hold.
            Header_MegaDrive.Base.CommandCount1 = (BlitzByte)JoyCommands1.Count;
            Header_MegaDrive.Base.CommandCount2 = (BlitzByte)JoyCommands2.Count;

            VerifyCommandCounts(JoyCommands1, JoyCommands2);
        }

        internal static void SetFakeAllocmem(List<byte> programBytes, int newAddress)
        {
            // Splits the address into bytes, with b1 the lowest; they are placed b4 to b1, giving
            // big-endian order.
            byte b1 = (byte)((newAddress >> 0x00) & 0xFF);
            byte b2 = (byte)((newAddress >> 0x08) & 0xFF);
            byte b3 = (byte)((newAddress >> 0x10) & 0xFF);
            byte b4 = (byte)((newAddress >> 0x18) & 0xFF);

            List<byte> originalBytes = new List<byte>()
            {
                0x2C, 0x79, 0x00, 0x00, 0x00, 0x04, 0x4E, 0xAE, 0xFF, 0x3A
            };

            // Only bytes 2 to 5 (the address) and the last two bytes differ from the searched
            // pattern; every match in the program is rewritten.
            List<byte> newBytes = new List<byte>()
            {
                0x2C, 0x79, b4   , b3  , b2  , b1  , 0x4E, 0xAE, 0x00, 0x00
            };

            // Zero matches means the pattern is absent, which aborts compilation rather than
            // leaving the program unpatched.
            if(PatchRom_FindAndReplace(programBytes, originalBytes, newBytes) == 0)
            {
                throw new SimpleException("Could not patch ALLOC!");
            }
        }

        /// <summary>
        /// Adds the variable, attack and teleporter banks in that order. Only the first two are
        /// returned, since their virtual offsets are needed later when offsets are fixed up.
        /// </summary>
        protected (CartridgeBank, CartridgeBank) AddMiscData()
        {
            var miscBank   = Cartridge.AddBank("PV", 0, MiscBytes.ToArray()   , CrunchMode.NoCrunch, "Var Data");
            var attackBank = Cartridge.AddBank("AT", 0, AttackBytes.ToArray() , CrunchMode.NoCrunch, "Attack Data");
                Cartridge.AddBank("PE", 0, TeleporterBytes()                  , CrunchMode.NoCrunch, "Teleporters");

            return (miscBank, attackBank);
        }

        /// <summary>
        /// Rewrites records already serialized in the ROM, turning bank-relative values into
        /// absolute virtual addresses. Bank offsets must therefore be final before this runs.
        /// </summary>
        protected static void PostFixROM(List<byte> rom, CartridgeBank imageBank, CartridgeBank streamedPatternsBank, CartridgeBank frameBank, CartridgeBank actorBank, CartridgeBank animationBank, CartridgeBank varBank, CartridgeBank attackBank)
        {
            for(int i = 0; i < frameBank.OutBytes.Count() / Scorpion_AnimationFrame.SizeOf; i++)
            {
                var f = frameBank.RealOffset + i * Scorpion_AnimationFrame.SizeOf;
                var frame = new Scorpion_AnimationFrame();
                frame.FromByteArray(rom, f);
                // Frame image pointers are byte offsets into the image bank, so only the bank's
                // base is added.
                frame.ImageData = frame.ImageData + imageBank.VirtualOffset; 
                frame.ToByteArray(rom, f);
            }

            if(streamedPatternsBank != null)
            {
                var byteOffset = 0;
                while (byteOffset < imageBank.OutBytes.Count())
                {
                    var imageData = new Scorpion_ImageData_MD();
                    imageData.FromByteArray(rom, byteOffset + imageBank.RealOffset);
                    byteOffset += Scorpion_ImageData_MD.SizeOf;

                    for (int i = 0; i < imageData.SubframeCount; i++)
                    {
                        var imageSubData = new Scorpion_ImageData_Subframe_MD();
                        imageSubData.FromByteArray(rom, byteOffset + imageBank.RealOffset);

                        imageSubData.PatternOffset = imageSubData.PatternOffset + streamedPatternsBank.VirtualOffset;

                        imageSubData.ToByteArray(rom, byteOffset + imageBank.RealOffset);
                        byteOffset += Scorpion_ImageData_Subframe_MD.SizeOf;
                    }
                }
            }


            for(int i = 0; i < animationBank.OutBytes.Count() / Scorpion_Animation.SizeOf; i++)
            {
                var f = animationBank.RealOffset + i * Scorpion_Animation.SizeOf;
                var anim = new Scorpion_Animation();
                anim.FromByteArray(rom, f);
                // Animation frame fields are indices, not offsets. For example, with a
                // hypothetical 8-byte frame record and a frame bank at 0x10000, index 3 becomes
                // 3*8+0x10000 = 0x10018.
                anim.FirstFrame = anim.FirstFrame * Scorpion_AnimationFrame.SizeOf + frameBank.VirtualOffset;
                anim.LoopFrame  = anim.LoopFrame * Scorpion_AnimationFrame.SizeOf + frameBank.VirtualOffset;
                anim.ToByteArray(rom, f);
            }

            for(int i = 0; i < attackBank.OutBytes.Count() / Scorpion_AttackData.SizeOf; i++)
            {
                var fromIndex = attackBank.RealOffset + i * Scorpion_AttackData.SizeOf;
                var attack = new Scorpion_AttackData();

                // Fills all nine O slots with fresh vectors, so each slot holds an object before
                // FromByteArray runs.
                for(int o = 0; o < 9; o++)
                {
                    attack.O[o] = new Scorpion_VectorInt();
                }

                attack.FromByteArray(rom, fromIndex);

                for(int q = 0; q < 9; q++)
                {
                    // A zero index is left as zero and is not turned into an address; other
                    // indices become animation record addresses.
                    if(attack.Anims[q] > 0)
                        attack.Anims[q] = attack.Anims[q] * Scorpion_Animation.SizeOf + animationBank.VirtualOffset;
                }

                attack.ToByteArray(rom, fromIndex);
            }

            // Starts at 1, so the first actor record is never relocated.
            for(int i = 1; i < actorBank.OutBytes.Count() / Scorpion_ActorData.SizeOf; i++)
            {
                var f = actorBank.RealOffset + i * Scorpion_ActorData.SizeOf;
                var act = new Scorpion_ActorData();
                act.FromByteArray(rom, f);

                // Attack and VarData are byte offsets, so the bank base is added without scaling
                // by a record size.
                act.Attack = act.Attack + attackBank.VirtualOffset;
                act.VarData = act.VarData + varBank.VirtualOffset;

                for(int q = 0; q < 9; q++)
                {
                    if(act.Anims_Idle[q] > 0)
                        act.Anims_Idle[q] = act.Anims_Idle[q] * Scorpion_Animation.SizeOf + animationBank.VirtualOffset;

                    if(act.Anims_Walk[q] > 0)
                        act.Anims_Walk[q] = act.Anims_Walk[q] * Scorpion_Animation.SizeOf + animationBank.VirtualOffset;
                }

                act.ToByteArray(rom, f);
            }
        }

        /// <summary>
        /// Scans for originalBytes and overwrites each match in place with the first
        /// originalBytes.Count bytes of newBytes, returning how many matches were found. Later
        /// positions are compared against bytes that may already have been replaced.
        /// </summary>
        public static int PatchRom_FindAndReplace(List<byte> rom, List<byte> originalBytes, List<byte> newBytes)
        {
            var occurences = 0;
            for (var index = 0; index < rom.Count - newBytes.Count; index++)
            {
                var found = true;
                for(var innerIndex = 0; innerIndex < originalBytes.Count; innerIndex++)
                {
                    if(rom[index + innerIndex] != originalBytes[innerIndex])
                    {
                        found = false;
                        break;
                    }
                }

                if(found)
                {
                    occurences++;
                    for(var replaceIndex = 0; replaceIndex < originalBytes.Count; replaceIndex++)
                    {
                        rom[index + replaceIndex] = newBytes[replaceIndex];
                    }
                }
            }

            return occurences;
        }

        

        /// <summary>
        /// Serializes both command lists as banks, appends the whole cartridge to the end of the
        /// ROM, then calls PatchRom_L with the cartridge's virtual start address.
        /// </summary>
        public void PatchCartridgeToROM(List<byte> rom, int virtualOffset, int headerAddress)
        {
            var xBytes = new List<byte>();
            foreach(var p in JoyCommands1)
            {
                xBytes.AddRange(p.ConvertToBytes());
            }    
            Cartridge.AddBank("CM", 0, xBytes.ToArray(), CrunchMode.NoCrunch, "Commands for Joystick 1");

            xBytes = new List<byte>();
            foreach(var p in JoyCommands2)
            {
                xBytes.AddRange(p.ConvertToBytes());
            }
            Cartridge.AddBank("CM", 1, xBytes.ToArray(), CrunchMode.NoCrunch, "Commands for Joystick 2");

            // The ROM length before appending is the cartridge's real start, which GetBytes needs
            // in order to compute bank offsets.
            int cartridgeBase = rom.Count;

            // Banks added after this call would not be included, so the command banks must be
            // added above.
            var cartridgeBytes = Cartridge.GetBytes(cartridgeBase, virtualOffset);
            UnityEngine.MonoBehaviour.print("Cartridge base size: " + cartridgeBytes.Count);
            rom.AddRange(cartridgeBytes);

            PatchRom_L(rom, cartridgeBase + virtualOffset, headerAddress);
        }
        
        
        public void PatchRedirects(List<byte> megaDriveRom)
        {
            var bytes = new List<byte>();

            foreach (var redirect in VM_Redirects)
            {
                // Each redirect is an offset inside the codeblock bank; adding the bank's real
                // offset and PC_Start locates the 4-byte address operand in the ROM.
                var codeblockIndex = VirtualMachineCodeblocks.RealOffset + redirect + PC_Start;
                // The two preceding bytes are checked against an expected prefix; throwing here
                // stops compilation instead of overwriting an unrelated location.
                if (megaDriveRom[codeblockIndex - 1] != 0xF9 && megaDriveRom[codeblockIndex - 2] != 0x4E)
                {
                    throw new SimpleException("Unknown mega drive compilation error");
                }

                // The operand bytes are reversed before BitConverter, so on a little-endian host
                // they are read as a big-endian value.
                var originalAddress = BitConverter.ToInt32(new Byte[]
                {
                    megaDriveRom[codeblockIndex + 3],
                    megaDriveRom[codeblockIndex + 2],
                    megaDriveRom[codeblockIndex + 1],
                    megaDriveRom[codeblockIndex + 0]
                },0);

                bytes.Clear();
                // Relocates the stored address by the bank's virtual offset and PC_Start, then
                // writes it back big-endian through AddLong over the same four bytes.
                Functions_ByteSerialization.AddLong(bytes, originalAddress + VirtualMachineCodeblocks.VirtualOffset + PC_Start);
                for (var i = 0; i < bytes.Count; i++)
                {
                    megaDriveRom[codeblockIndex + i] = bytes[i];
                }
            }
        }
        internal override void LogMemoryUsage()
        {
            // Adds map memory and actor memory into one running total, then appends that total to
            // the log.
            int ramUsed = 0;

            AccountForMemory($"RAM reserved for level tiles: (largest level: {LargestLevel})", Header_MegaDrive.Base.MapMemorySize.value, ref ramUsed);
            
            AccountForActorMemory(ref ramUsed);

            Log.AppendLine("");
            Log.AppendLine("Total: " + ramUsed + " bytes");
        }

        internal void AddToNameTable(List<byte> mapBytes, List<byte> tileBytes)
        {
            // FindOrAddRange returns the byte position of a matching or newly appended entry;
            // dividing by the entry size turns it into the index stored in the map. For example,
            // position 48 with 16-byte entries gives index 3.
            var nameTableId = NameTable.FindOrAddRange(tileBytes , NameTableLookupSizeBytes);
            mapBytes.AddWord(nameTableId / NameTableLookupSizeBytes);
        }

        internal override void ExportProjectNameTable()
        {
            // At most 32768 entries are allowed, so every stored index stays below 32768.
            if(NameTable.Count > 32768 * NameTableLookupSizeBytes)
            {
                throw new SimpleException("Project name table is too big - please report issue to Veltedex");
            }
            Cartridge.AddBank("NT", 0, NameTable.ToArray(), CrunchMode.NoCrunch, "Project name table");
        }
    }
}
