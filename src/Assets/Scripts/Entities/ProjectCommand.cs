/*
 * Describes one project input binding: a keyboard key or a pad combination linked to press and
 * release labels. A JoystickPort of -1 marks a keyboard binding, and other values select a pad
 * port. The Compiler chosen in the constructor decides which button flags count, so buttonState
 * packs the directions plus that platform's buttons into one bit mask. Name builds a short display
 * label, and ConvertToBytes resolves the labels into a packed Scorpion_Project_JoyCommand for pad
 * bindings and returns nothing for keyboard ones.
 */
using CaldaZa;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Assets.Scripts.Entities
{
    public class ProjectCommand
    {
        public Assets.Scripts.Compiler.Compilers Compiler = Assets.Scripts.Compiler.Compilers.amiga;

        /// <summary>
        /// Non-Amiga targets start as pad bindings on port 0, while Amiga keeps -1, a keyboard
        /// binding.
        /// </summary>
        public ProjectCommand(Assets.Scripts.Compiler.Compilers compiler)
        {
            this.Compiler = compiler;
            if(this.Compiler != Assets.Scripts.Compiler.Compilers.amiga)
            {
                JoystickPort = 0;
            }
        }
        public Keys Key;

        /// <summary>
        /// True when any CD32-only button is used; the two fire buttons do not count.
        /// </summary>
        [JsonIgnore] public bool CD32Required => CD32Play || CD32Reverse || CD32Forward || CD32Green || CD32Yellow;
        /// <summary>
        /// True only for X, Y, Z or Mode; A, B, C and Start do not count.
        /// </summary>
        [JsonIgnore] public bool MD6ButtonsRequired => MegaDrive_X || MegaDrive_Y || MegaDrive_Z || MegaDrive_Mode;

        public int JoystickPort = -1; // -1 => disabled, 0=1, 1=2
        public int JoystickX, JoystickY;
        public bool JoystickFire1, JoystickFire2;
        public bool CD32Play, CD32Reverse, CD32Forward, CD32Green, CD32Yellow;
        public bool MegaDrive_B, MegaDrive_C, MegaDrive_A;
        public bool MegaDrive_Start, MegaDrive_X, MegaDrive_Y, MegaDrive_Z, MegaDrive_Mode;
        public bool Neo_A, Neo_B, Neo_C, Neo_D, Neo_Start, Neo_Select;
        public string OnPress;
        public string OnRelease;

        /// <summary>
        /// If there is an on-releiase we use that, else we default to a press label. 
        /// </summary>
        [JsonIgnore] public string DefaultCommand => string.IsNullOrWhiteSpace(OnRelease) ? OnPress : OnRelease;

        [JsonIgnore] public string Name
        {
            get
            {
                // Keyboard bindings show the key name, for example "Space > Jump".
                if (JoystickPort == -1)
                    return Key.ToString() + " > " + DefaultCommand;

                // Any port other than 1 is labelled J1. Directions and then buttons are appended
                // in a fixed order, so port 0 with JoystickX -1 and Fire1 gives "J1:L1 > Jump".
                // Letters repeat across platforms: B stands for both CD32Reverse and MegaDrive_B.
                var result = JoystickPort == 1 ? "J2:" : "J1:";
                if (JoystickX < 0) result += "L";
                if (JoystickX > 0) result += "R";
                if (JoystickY < 0) result += "U";
                if (JoystickY > 0) result += "D";
                if (JoystickFire1) result += "1";
                if (JoystickFire2) result += "2";
                if (CD32Play) result += "P";
                if (CD32Reverse) result += "B";
                if (CD32Forward) result += "F";
                if (CD32Green) result += "G";
                if (CD32Yellow) result += "Y";
                if (MegaDrive_C) result += "C";
                if (MegaDrive_B) result += "B";
                if (MegaDrive_A) result += "A";
                if (MegaDrive_Start) result += "S";
                if (MegaDrive_X) result += "X";
                if (MegaDrive_Y) result += "Y";
                if (MegaDrive_Z) result += "Z";
                if (MegaDrive_Mode) result += "M";
                if (Neo_A) result += "A";
                if (Neo_B) result += "B";
                if (Neo_C) result += "C";
                if (Neo_D) result += "D";
                if (Neo_Start) result += " Str";
                if (Neo_Select) result += " Sel";
                return result + " > " + DefaultCommand;
            }
        }

        public int buttonState
        {
            get
            {
                int resultState = 0;
                // Directions use bits 1, 2, 4 and 8 on every platform, and only the sign matters,
                // so JoystickY -1 and -5 both set bit 1.
                if (JoystickY < 0) resultState |= 1;
                if (JoystickY > 0) resultState |= 2;
                if (JoystickX < 0) resultState |= 4;
                if (JoystickX > 0) resultState |= 8;
                // Only the flags of the current Compiler are packed, and Amiga skips bit 64; up
                // plus Fire1 on Amiga gives 1 | 16 = 17. Other compilers get direction bits only,
                // and flags that belong to other platforms are ignored.
                switch (Compiler)
                {
                    case Assets.Scripts.Compiler.Compilers.amiga:
                        if (JoystickFire1) resultState |= 16;
                        if (JoystickFire2) resultState |= 32;
                        if (CD32Play) resultState |= 128;
                        if (CD32Reverse) resultState |= 256;
                        if (CD32Forward) resultState |= 512;
                        if (CD32Green) resultState |= 1024;
                        if (CD32Yellow) resultState |= 2048;
                        break;
                    case Assets.Scripts.Compiler.Compilers.megadrive:
                        if (MegaDrive_B) resultState |= 16;
                        if (MegaDrive_C) resultState |= 32;
                        if (MegaDrive_A) resultState |= 64;
                        if (MegaDrive_Start) resultState |= 128;
                        if (MegaDrive_Z) resultState |= 256;
                        if (MegaDrive_Y) resultState |= 512;
                        if (MegaDrive_X) resultState |= 1024;
                        if (MegaDrive_Mode) resultState |= 2048;
                        break;
                    case Assets.Scripts.Compiler.Compilers.neogeo:
                        if (Neo_A) resultState |= 16;
                        if (Neo_B) resultState |= 32;
                        if (Neo_C) resultState |= 64;
                        if (Neo_D) resultState |= 128;
                        if (Neo_Start) resultState |= 256;
                        if (Neo_Select) resultState |= 512;
                        break;
                }
                return resultState;
            }
        }
        /// <summary>
        /// StringEnumConverter writes names, not numbers, to JSON. Explicit values pin some members
        /// and leave gaps (14, 28, 43, 44, 48, 59, 71 to 73, 75 and 89 are unused), and a member
        /// inserted before an explicit value shifts the implicit ones after it.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum Keys
        {
            Tilde, 
            Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Alpha0, UnderScore, Plus, Pipe, 
            Keypad0 = 15,
            Q, W, E, R, T, Y, U, I, O, P, LeftBracket, RightBracket,
            Keypad1 = 29, Keypad2, Keypad3,
            A, S, D, F, G, H, J, K, L, Semicolon, SingleQuote,
            Keypad4 = 45, Keypad5, Keypad6,
            Z = 49, X, C, V, B, N, M, Comma, Period, ForwardSlash,
            KeypadPeriod = 60,
            Keypad7, Keypad8, Keypad9,
            Space, Backspace, Tab, Enter, Return, Escape, Del,
            KeypadMinus = 74,
            Up = 76, Down, Right, Left,
            F1, F2, F3, F4, F5, F6, F7, F8, F9,
            KeypadOpenBracket = 90, KeypadCloseBracket, KeypadForwardSlash, KeypadMultiply, KeypadPlus,
            Help, LeftShift, RightShift, CapsLock, Ctrl, LeftAlt, RightAlt, LeftAmiga, RightAmiga
        }

        internal System.Collections.Generic.IEnumerable<byte> ConvertToBytes()
        {
            // Keyboard bindings produce no bytes.
            if (JoystickPort == -1)
                return new System.Collections.Generic.List<byte>();

            // A pad binding with nothing set is rejected. Because buttonState drops other
            // platforms' flags, a Mega Drive binding whose only flag is CD32Play also throws here.
            if (JoystickX == 0 && JoystickY == 0 && buttonState == 0 && JoystickPort > -1)
                throw new SimpleException("Invalid command in project tab - command has no buttons or directions set");

            // Each label becomes an offset through VM_Label.TryGetOffsetSafe, along with a
            // description naming which field it came from.
            var newCommand = new Scorpion_Project_JoyCommand
            {
                OnPress = Assets.Scripts.VM.VM_Label.TryGetOffsetSafe(OnPress, "Joystick press command"),
                OnRelease = Assets.Scripts.VM.VM_Label.TryGetOffsetSafe(OnRelease, "Joystick release command"),
                ButtonState = this.buttonState
            };

            // Packs the record into Scorpion_Project_JoyCommand.SizeOf bytes.
            return Functions.GetBytes(newCommand, Scorpion_Project_JoyCommand.SizeOf);
        }
    }
}
