/*
 * Identifies an image by reference id, source, rotation angle and a list of image commands, so
 * matching requests can share one cached result. Both constructors reset every field through
 * Initialize before setting the id and source, which leaves Commands as an empty list rather than
 * null. CacheId joins the id, angle and command text into one string and passes it through Hash().
 * Equals and GetHashCode decide equality from the id, source and commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;

namespace ValnoRa.DiLand.Flexy {
    public enum FlexyImageSource { Image, ExerciseImage }

    public struct FlexyImageRef {
        public Int32 Angle;
        public IList<ImageCommand> Commands;
        public String ImageRefId;
        public FlexyImageSource ImageSource;

        public FlexyImageRef(FlexyImageSource imageSource)
            : this() {
            // Runs after this() so that Commands holds an empty list, since Equals reads
            // Commands.Count.
            Initialize();
            this.ImageSource = imageSource;
        }

        public FlexyImageRef(String imageRefId, FlexyImageSource imageSource)
            : this() {
            Initialize();
            this.ImageRefId = imageRefId;
            this.ImageSource = imageSource;
        }

        public String CacheId {
            get {
                return
                    (this.ImageRefId + this.Angle + ImageCommandUtils.ConvertCommandsToString(this.Commands))
                        .Hash();
            }
        }

        public override bool Equals(Object obj) {
            if (!(obj is FlexyImageRef)) return false;
            var iRef = (FlexyImageRef)obj;
            // Ids match ignoring case, so "Logo" and "LOGO" count as the same image.
            if (!String.Equals(this.ImageRefId, iRef.ImageRefId, StringComparison.OrdinalIgnoreCase)) return false;
            if (this.ImageSource != iRef.ImageSource) return false;
            // Commands are compared by position, on Effect and Value, so the same commands in a
            // different order are unequal.
            if (this.Commands.Count != iRef.Commands.Count) return false;
            for (var i = 0; i < this.Commands.Count; i++) {
                var cmd1 = this.Commands[i];
                var cmd2 = iRef.Commands[i];
                if (cmd1.Effect != cmd2.Effect) return false;
                if (cmd1.Value != cmd2.Value) return false;
            }
            return true;
        }

        public override int GetHashCode() {
            unchecked {
                // Uses the same case-insensitive comparer as Equals, so refs that Equals treats as
                // equal get equal hashes. For example, ExerciseImage (1) gives hash * 31 + 1.
                var hash = this.ImageRefId == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(this.ImageRefId);
                return hash * 31 + (int)this.ImageSource;
            }
        }

        private void Initialize() {
            this.ImageRefId = null;
            this.ImageSource = FlexyImageSource.Image;
            this.Commands = new List<ImageCommand>();
        }
    }
}
