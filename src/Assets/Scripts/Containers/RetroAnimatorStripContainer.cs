/*
 * Presents one animation from a RetroAnimator project as a read-only animation strip: IsEditable
 * is false and the frame-editing and undo methods do nothing. The constructor wraps each FrameData
 * entry with the shared frame that the parent project holds under the same FrameID. Strip settings
 * are stored as strings in the animation's Properties. The flipped counterpart is built on demand
 * over the same Data and Parent. SetDirty saves edited events, rebuilds the frame wrappers and
 * marks the project dirty.
 */
using BigGustave;
using Assets;
using Assets.Scripts;
using System.Collections.Generic;
using Assets.Scripts.Compiler;
using Assets.Scripts.ScorpionImage;
using RetroAnimator.Entities;
using Assets.Scripts.Entities;
using Assets.Scripts.Containers.ContainerInterfaces;
using Scorpion.Entities;
using System;
using Sprite = RetroAnimator.Entities.Sprite;

namespace Assets.Scripts.Containers
{
    public class RetroAnimatorStripContainer : IAnimationStripContainer, IRetroAnimatorPropertyContainer
    {
        /// <summary>
        /// The flipped container shares this same animation object, so both views read and write
        /// one set of properties and frames.
        /// </summary>
        public RetroAnimator.Entities.Animation Data;
        public RetroAnimatorProjectContainer Parent;

        private List<IAnimationStripFrame> _frames;
        private bool _xflipped;

        public bool IsEditable { get { return false; } }

        public string SuggestedTag
        {
            get
            {
                // Stays empty when no AnimationTag is stored, and is then passed with the ID to
                // SuggestedTag.
                string suggestion = "";

                if (Data.Properties.ContainsKey("AnimationTag"))
                {
                    suggestion = Data.Properties["AnimationTag"];
                }

                return suggestion.SuggestedTag(ID);
            }
            set { Data.Properties["AnimationTag"] = value; }
        }

        public RetroAnimatorStripContainer(string combinedKey, RetroAnimator.Entities.Animation animation, RetroAnimatorProjectContainer parent, string folderPath, bool xflipped)
        {
            ID = combinedKey;
            Data = animation;
            Parent = parent;
            FolderPath = folderPath;

            LinkFrames(xflipped);
        }

        private void LinkFrames(bool xflipped)
        {
            // Rebuilding replaces every frame wrapper, discarding their cached event containers.
            _xflipped = xflipped;
            _frames = new List<IAnimationStripFrame>();
            foreach (var frame in Data.FrameData)
            {
                // Each frame is matched to the project's shared frame by its FrameID.
                _frames.Add(new RetroAnimatorFrameContainer(frame, Parent.Data.Frames[frame.FrameID], xflipped, this));
            }
        }

        IEnumerable<IAnimationStripFrame> IAnimationStripContainer.Frames => _frames;

        public string ID { get; set; }
        /// <summary>
        /// AutoFlip follows from the ID alone; writes are discarded.
        /// </summary>
        public bool AutoFlip { get { return ID.CanAutoFlip(); } set { } }
        public string FolderPath { get; private set; }
        public bool IsSynchronised { get { return this.GetBoolProperty("IsSynchronised", true); } set { this.SetBoolProperty("IsSynchronised", value); } }
        public bool Streamed { get { return this.GetBoolProperty("Streamed", true); } set { this.SetBoolProperty("Streamed", value); } }
        public int LoopFrame { get { return this.GetIntProperty("LoopFrame"); } set { this.SetIntProperty("LoopFrame", value); } }

        public bool HideChildren { get { return this.GetBoolProperty("HideChildren", false); } set { this.SetBoolProperty("HideChildren", value); } }
        public bool PreventAttack { get { return this.GetBoolProperty("PreventAttack", false); } set { this.SetBoolProperty("PreventAttack", value); } }
        public bool PreventCollision { get { return this.GetBoolProperty("PreventCollision", false); } set { this.SetBoolProperty("PreventCollision", value); } }
        public bool PreventMovement { get { return this.GetBoolProperty("PreventMovement", false); } set { this.SetBoolProperty("PreventMovement", value); } }
        public bool PreventJump { get { return this.GetBoolProperty("PreventJump", false); } set { this.SetBoolProperty("PreventJump", value); } }

        public string OnFinish { get { return this.GetStringProperty("OnFinish"); } set { this.SetStringProperty("OnFinish", value); } }
        public string LinkedMap { get { return this.GetStringProperty("LinkedMap"); } set { this.SetStringProperty("LinkedMap", value); } }
        
        public IAnimationStripContainer FlippedAnimation
        {
            // A new flipped container, with its own freshly linked frames, is built on every read
            // of this property.
            get { return new RetroAnimatorStripContainer(this.FlippedName(), Data, Parent, FolderPath, true); }
        }
        public Dictionary<string, string> Properties => Data.Properties;
        public bool IsRetroAnimator => true;
                
        /// <summary>
        /// No image paths are listed; frame images come from the sprite paths instead.
        /// </summary>
        List<string> IAnimationStripContainer.Images => new List<string>();
        public int FrameCount => _frames.Count;

        public string GetFullPath(string path)
        {
            // E.g. FolderPath "anims" and path "a.png" give "anims.\a.png" before FixPath.
            return (FolderPath + ".\\" + path).FixPath();
        }

        /// <summary>
        /// Order matters: events are saved into the shared data first, then the frames are
        /// re-linked so the new wrappers read the saved state, then the project is flagged for
        /// saving.
        /// </summary>
        public void SetDirty()
        {
            foreach (var frame in _frames)
            {
                var raFrame = frame as RetroAnimatorFrameContainer;
                // LinkFrames only creates RetroAnimatorFrameContainer objects, so this cast holds
                // for every frame.
                raFrame.SaveEventContainer();
            }

            LinkFrames(_xflipped);
            Parent.IsDirty = true;
        }





        /// <summary>
        /// Frame-list edits do nothing; the frames come from the project file.
        /// </summary>
        public void AddFrame(IAnimationStripFrame frame)
        {
        }
        public void DeleteFrame(IAnimationStripFrame frame)
        {
        }
        public void ReplaceFrames(List<IAnimationStripFrame> newFrameList)
        {
        }
        public int FrameIndex(IAnimationStripFrame frame)
        {
            // Returns -1 for a frame not held by this strip.
            return _frames.IndexOf(frame);
        }
        public void InsertFrame(int frameId, IAnimationStripFrame frame)
        {
        }
        public IAnimationStripFrame GetFrame(int index)
        {
            return _frames[index];
        }

        /// <summary>
        /// Undo and redo do nothing for this container.
        /// </summary>
        public void PopFromUndoBuffer()
        {
        }
        public void PopFromRedoBuffer()
        {
        }
        public FrameEventContainer GetEventContainer(int index)
        {
            // Returns the frame's lazily merged event container; an index outside the frame list
            // throws.
            return (GetFrame(index) as RetroAnimatorFrameContainer).EventContainer;
        }
    }
}
