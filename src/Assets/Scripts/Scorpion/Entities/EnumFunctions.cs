/*
 * Extension methods turning enum values into names and numbers: a player into its control-variable
 * name, and a Mega Drive plane mode into its pattern count, its size in cells and pixels, and
 * three name-table addresses. Pixel sizes build on the cell sizes, and all three address methods
 * switch on Patterns, so the large plane modes move the tables together.
 */
using Assets.Scripts;
using Assets.Scripts.Compiler;

namespace Scorpion.Entities
{
    public static class EnumFunction
    {
        public static bool IsMDPanel(this PanelSlot panelSlot)
        {
            return panelSlot == PanelSlot.Parallax_MD || panelSlot == PanelSlot.MARS;
        }

        /// <summary>
        /// Only the eight listed players have a control variable; any other value throws
        /// SimpleException.
        /// </summary>
        public static string ToControlVariable(this Players player)
        {
            switch (player)
            {
                case Players.Player1:
                    return "Control1";
                case Players.Player2:
                    return "Control2";
                case Players.Player3:
                    return "Control3";
                case Players.Player4:
                    return "Control4";
                case Players.Player:
                    return "Player_Control";
                case Players.Actor:
                    return "Actor_Control";
                case Players.New:
                    return "New_Control";
                case Players.Projectile:
                    return "Projectile_Control";
                default:
                    throw new SimpleException("Cannot convert to control variable " + player);
            }
        }

        public static int Patterns(this MegaDrivePlaneModes mode)
        {
            // The three listed large modes leave 1280 patterns; every other mode gives 96 * 16 =
            // 1536.
            switch (mode)
            {
                case MegaDrivePlaneModes.Width_1024_Height_256:
                case MegaDrivePlaneModes.Width_256_Height_1024:
                case MegaDrivePlaneModes.Width_512_Height_512:
                    return 1280;
                default:
                    return 96 * 16;
            }
        }

        public static int CellWidth(this MegaDrivePlaneModes mode)
        {
            // The low two bits of the mode's integer pick the width: 0 gives 32 cells, 1 gives 64,
            // 2 or 3 give 128.
            switch ((int)mode & 3)
            {
                case 0:
                    return 32;
                case 1:
                    return 64;
                default:
                    return 128;
            }
        }

        public static int CellHeight(this MegaDrivePlaneModes mode)
        {
            // The bits from 4 upward pick the height in the same way, so a mode whose integer is
            // 0x11 is 64 by 64 cells, or 512 by 512 pixels.
            switch ((int)mode >> 4)
            {
                case 0:
                    return 32;
                case 1:
                    return 64;
                default:
                    return 128;
            }
        }

        public static int PixelWidth(this MegaDrivePlaneModes mode)
        {
            return mode.CellWidth() * 8;
        }

        public static int PixelHeight(this MegaDrivePlaneModes mode)
        {
            return mode.CellHeight() * 8;
        }

        public static int BackgroundNameTable(this MegaDrivePlaneModes mode)
        {
            // 1280 is below 1536, so large modes get 0xC000 here while other modes get 0xE000.
            if (mode.Patterns() < 1536)
                return 0xC000;
            return 0xE000;
        }

        public static int ForegroundNameTable(this MegaDrivePlaneModes mode)
        {
            if (mode.Patterns() < 1536)
                return 0xA000;
            return 0xC000;
        }

        public static int FixWindowNameTable(this MegaDrivePlaneModes mode)
        {
            if (mode.Patterns() < 1536)
                return 0xE000;
            return 0xD000;
        }
    }
}
