/*
 * Declares what an animation strip exposes: its frames and images, playback settings such as the
 * loop frame, flags that block attacking, collision, movement or jumping, and lookups between
 * frame indexes, frames and their frame events.
 */
using System.Collections.Generic;
using Assets.Scripts.Entities;

namespace Assets.Scripts.Containers.ContainerInterfaces
{
    public interface IAnimationStripContainer
    {
        IEnumerable<IAnimationStripFrame> Frames { get; }
        List<string> Images { get; }
        string ID { get; }
        bool IsRetroAnimator { get; }
        int FrameCount { get; }
        int LoopFrame { get; }
        string SuggestedTag { get; }
        bool AutoFlip { get; }
        /// <summary>
        /// Typed as this same interface, so one strip can refer to another strip.
        /// </summary>
        IAnimationStripContainer FlippedAnimation { get; }
        bool Streamed { get; }
        bool PreventAttack { get; }
        bool PreventCollision { get; }
        bool PreventMovement { get; }
        bool PreventJump { get; }
        bool IsSynchronised { get; }
        bool HideChildren { get; }
        string LinkedMap { get; }
        string OnFinish { get; }
        IAnimationStripFrame GetFrame(int index);
        int FrameIndex(IAnimationStripFrame frame);
        FrameEventContainer GetEventContainer(int index);
        string GetFullPath(string path);
    }
}
