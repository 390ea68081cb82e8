/*
 * A block of palette lines starting at Start and Total lines long, with four role lines meant to
 * fall inside it; Max is derived, so it is left out of JSON.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Scorpion.Entities
{
    public class PaletteLineCollection
    {
        public int Start;
        public int Talkpad;
        public int FireIndicator;
        public int ChoiceIndicator;
        public int NumberFont;
        public int Total = 1;

        public PaletteLineCollection(int defaultStart)
        {
            Start = defaultStart;
        }

        [JsonIgnore]
        public int Max => Start + Total - 1;

        public void Fix(int maximum)
        {
            // Order matters: Total is clamped first, Start is pulled back so the block fits, then
            // the roles clamp to the new range; with maximum 4, Total 6 and Start 3 this gives
            // Total 4, Start 0 and Max 3.
            Total = Mathf.Clamp(Total, 1, maximum);
            Start = System.Math.Min(Start, maximum - Total);
            Talkpad = Mathf.Clamp(Talkpad, Start, Max);
            FireIndicator = Mathf.Clamp(FireIndicator, Start, Max);
            ChoiceIndicator = Mathf.Clamp(ChoiceIndicator, Start, Max);
            NumberFont = Mathf.Clamp(NumberFont, Start, Max);
        }
    }
}
