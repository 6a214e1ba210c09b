/*
 * A value that names one piece of image content by id and source, together with the edit commands
 * and rotation angle applied to it. Equals and GetHashCode decide identity from the id (ignoring
 * case), the source and the commands, while CacheId keys results by id, angle and commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;

namespace ValnoRa.ZenmeNix.Flexy {
	public struct FlexyImageRef {
		public int Angle;

		public IList<ImageCommand> Commands;

		public string ImageRefId;

		public FlexyImageSource ImageSource;

		public FlexyImageRef(FlexyImageSource imageSource) {
			// Assigning a fresh default zeroes every field, Angle included, before Initialize sets
			// the empty command list.
			this = new FlexyImageRef();
			this.Initialize();
			this.ImageSource = imageSource;
		}

		public FlexyImageRef(string imageRefId, FlexyImageSource imageSource) {
			this = new FlexyImageRef();
			this.Initialize();
			this.ImageRefId = imageRefId;
			this.ImageSource = imageSource;
		}

		public string CacheId {
			get {
				// A null ImageRefId concatenates as empty; for id "a" and angle 90 the hashed
				// string is "a90" followed by the serialized commands.
				return StringUtils.Hash(this.ImageRefId + this.Angle + ImageCommandUtils.ConvertCommandsToString(this.Commands));
			}
		}

		public override bool Equals(object obj) {
			if (!(obj is FlexyImageRef)) {
				return false;
			}

			var other = (FlexyImageRef) obj;
			if (!string.Equals(this.ImageRefId, other.ImageRefId, StringComparison.OrdinalIgnoreCase)) {
				return false;
			}

			if (this.ImageSource != other.ImageSource) {
				return false;
			}

			if (this.Commands.Count != other.Commands.Count) {
				return false;
			}

			for (int i = 0; i < this.Commands.Count; i++) {
				ImageCommand command = this.Commands[i];
				ImageCommand otherCommand = other.Commands[i];
				if (command.Effect != otherCommand.Effect) {
					return false;
				}

				if (command.Value != otherCommand.Value) {
					return false;
				}
			}

			return true;
		}

		public override int GetHashCode() {
			unchecked {
				// Only fields that Equals compares feed the hash, with the same case-insensitive
				// comparison, so equal refs hash alike; unchecked lets the multiplication wrap.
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
