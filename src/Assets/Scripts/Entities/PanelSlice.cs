/*
 * Holds one editable parallax slice of a panel and converts it into a Scorpion_ParallaxSlice
 * record. The top line is snapped to the panel's line divisions. Scroll speeds come either from
 * the stored Left, Idle and Right values or from the pseudo-3D distance and speed, and those three
 * speeds are extrapolated into nine rates. Cloud animation rates are multiples of the cloud
 * speeds, and a Cloud slice whose rates are all zero is downgraded to the no-animation type.
 */
using CaldaZa;
using Newtonsoft.Json;
using Scorpion.Entities;
using System.Linq;

namespace Assets.Scripts.Entities
{
    public class PanelSlice
    {
        public int Top;
        public double Left = -0.5;
        public double Right = 0.5;
        public int Divisions = 10;
        public int MaxValue = 9;
        public bool IsForeground;
        public double InitialOffset;
        public double Idle;
        public AmigaParallaxSliceModes AmigaSliceMode;
        public bool IsCloud;
        public double InitialCloudOffset;
        public double CloudAnimLeft = -0.5;
        public double CloudAnimIdle;
        public double CloudAnimRight = 0.5;
        public double Pseudo3DDistance;
        public double Pseudo3DSpeed;
        public string Variable;

        /// <summary>
        /// Integer division rounds Top down to a multiple of panel.ParallaxLineDivisions, so Top 10
        /// with 4 divisions gives 8; a divisor of zero throws DivideByZeroException.
        /// </summary>
        public int GetTop(Panel panel) => (Top / panel.ParallaxLineDivisions) * panel.ParallaxLineDivisions;
        public void SetTop(int value, Panel panel) => Top = (value / panel.ParallaxLineDivisions) * panel.ParallaxLineDivisions;

        public PanelSlice()
        {
        }
        /// <summary>
        /// Copies the ParallaxSlice values, while AmigaSliceMode, Divisions, MaxValue, Variable and
        /// the pseudo-3D fields keep their field defaults.
        /// </summary>
        public PanelSlice(Panel panel, ParallaxSlice slice)
        {
            InitialOffset = slice.InitialOffset;
            Left = slice.ScrollLeftSpeed;
            Idle = slice.ScrollIdleSpeed;
            Right = slice.ScrollRightSpeed;
            SetTop(slice.SliceLine, panel);
            IsForeground = slice.IsForeground;
            IsCloud = slice.IsCloud;
            InitialCloudOffset = slice.InitialCloudOffset;
            CloudAnimLeft = slice.CloudAnimLeft;
            CloudAnimIdle = slice.CloudAnimIdle;
            CloudAnimRight = slice.CloudAnimRight;
        }

        public Scorpion_ParallaxSlice ToBlitzParallaxType(Panel panel)
        {
            // When no variable matches, Item1 is null and VariableAddress keeps the value the
            // record initialises it with.
            var searchVar = Assets.Scripts.VM.VM_Variable.TryGet(Variable);
            var showVar = searchVar.Item1;

            Scorpion_ParallaxSlice result = new Scorpion_ParallaxSlice
            {
                SliceLine = GetTop(panel),
                IsForeground = IsForeground,
                SliceType = (int)AmigaSliceMode,
                Offset = InitialOffset,
                MaxValue = MaxValue,
                Divisions = Divisions,
            };
            if (showVar != null)
                result.VariableAddress = showVar.EncodedMemoryOffset;

            FixParallaxScrollSpeeds(
                result.ScrollRate,
                CalculatedLeft,
                CalculatedIdle,
                CalculatedRight
            );

            result.CloudOffset = InitialCloudOffset;
            // Cloud rates are plain multiples of the edge speeds, unlike the gap-based scroll
            // rates, so CloudAnimLeft -0.5 gives -2, -1.5, -1 and -0.5 in slots 0 to 3.
            result.CloudAnimRate[0] = CloudAnimLeft * 4;
            result.CloudAnimRate[1] = CloudAnimLeft * 3;
            result.CloudAnimRate[2] = CloudAnimLeft * 2;
            result.CloudAnimRate[3] = CloudAnimLeft;
            result.CloudAnimRate[4] = CloudAnimIdle;
            result.CloudAnimRate[5] = CloudAnimRight;
            result.CloudAnimRate[6] = CloudAnimRight * 2;
            result.CloudAnimRate[7] = CloudAnimRight * 3;
            result.CloudAnimRate[8] = CloudAnimRight * 4;

            // The downgrade needs both conditions: all nine rates are zero and the mode is already
            // Cloud.
            if (result.CloudAnimRate.All(p => p == 0) && AmigaSliceMode == AmigaParallaxSliceModes.Cloud)
                result.SliceType = (int)AmigaParallaxSliceModes.CloudNoAnim; 

            return result;
        }

        /// <summary>
        /// Fills nine slots of the array passed in, which must hold at least nine. Slot 4 is idle,
        /// 3 and 5 are the left and right speeds, and the outer slots keep stepping by each side's
        /// distance from idle. For example, left -0.5, idle 0 and right 0.5 give -2, -1.5, -1,
        /// -0.5, 0, 0.5, 1, 1.5, 2.
        /// </summary>
        internal static void FixParallaxScrollSpeeds(BlitzQuick[] scrollRate, double scrollLeftSpeed, double scrollIdleSpeed, double scrollRightSpeed)
        {
            double leftGap = scrollLeftSpeed - scrollIdleSpeed;
            double rightGap = scrollRightSpeed - scrollIdleSpeed;

            scrollRate[0] = scrollLeftSpeed + leftGap * 3;
            scrollRate[1] = scrollLeftSpeed + leftGap * 2;
            scrollRate[2] = scrollLeftSpeed + leftGap * 1;
            scrollRate[3] = scrollLeftSpeed;
            scrollRate[4] = scrollIdleSpeed;
            scrollRate[5] = scrollRightSpeed;
            scrollRate[6] = scrollRightSpeed + rightGap * 1;
            scrollRate[7] = scrollRightSpeed + rightGap * 2;
            scrollRate[8] = scrollRightSpeed + rightGap * 3;
        }

        /// <summary>
        /// With a nonzero Pseudo3DDistance d and speed s, idle is s/d and left and right sit 1/d
        /// either side, so d 4 and s 2 give 0.25, 0.5 and 0.75. A zero distance falls back to the
        /// stored Left, Idle and Right.
        /// </summary>
        [JsonIgnore] public double CalculatedLeft => Pseudo3DDistance != 0 ? (Pseudo3DSpeed / Pseudo3DDistance) - (1d / Pseudo3DDistance) : Left;
        [JsonIgnore] public double CalculatedIdle => Pseudo3DDistance != 0 ? (Pseudo3DSpeed / Pseudo3DDistance) : Idle;
        [JsonIgnore] public double CalculatedRight => Pseudo3DDistance != 0 ? (Pseudo3DSpeed / Pseudo3DDistance) + (1d / Pseudo3DDistance) : Right;


    }
}
