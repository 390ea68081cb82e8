/*
 * Maps eight animation names, one per direction, onto indices 0–8 of a 3×3 grid read row by row.
 * The centre index 4 has no field. ToArray reads the indexer at every index, so callers get a
 * nine-slot array laid out like the grid.
 */
namespace Assets.Scripts.Entities
{
    public class Actor_AnimationSet
    {
        public string UpLeft;
        public string Up;
        public string UpRight;
        public string Left;
        public string Right;
        public string DownLeft;
        public string Down;
        public string DownRight;

        /// <summary>
        /// Index 4 and any index outside 0–8 fall to the default case: get returns an empty string
        /// and set stores nothing. For example, index 7 is the bottom-middle cell and maps to Down.
        /// </summary>
        public string this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return UpLeft;
                    case 1:
                        return Up;
                    case 2:
                        return UpRight;
                    case 3:
                        return Left;
                    case 5:
                        return Right;
                    case 6:
                        return DownLeft;
                    case 7:
                        return Down;
                    case 8:
                        return DownRight;
                    default:
                        return "";
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        UpLeft = value;
                        break;
                    case 1:
                        Up = value;
                        break;
                    case 2:
                        UpRight = value;
                        break;
                    case 3:
                        Left = value;
                        break;
                    case 5:
                        Right = value;
                        break;
                    case 6:
                        DownLeft = value;
                        break;
                    case 7:
                        Down = value;
                        break;
                    case 8:
                        DownRight = value;
                        break;
                }
            }
        }

        /// <summary>
        /// The result always has nine entries, and slot 4 holds "" because the indexer has no field
        /// there, so each array position still matches its grid index.
        /// </summary>
        internal string[] ToArray()
        {
            var ret = new string[9];

            for (int i = 0; i < 9; ++i)
                ret[i] = this[i];

            return ret;
        }
    }
}
