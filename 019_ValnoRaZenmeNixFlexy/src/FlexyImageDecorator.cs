/*
 * Overridable decorator hooks with neutral defaults: proportions may change, there is no
 * foreground or opacity mask, the image fills the control rect, and no control size is required.
 */
namespace ValnoRa.ZenmeNix.Flexy {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	public abstract class FlexyImageDecorator {
		public virtual bool CanChangeDefaultProportion() {
			return true;
		}

		public virtual FrameworkElement GetForeground() {
			return null;
		}

		public virtual Rect GetImagePosition(Rect controlRect) {
			return controlRect;
		}

		public virtual Brush GetOpacityMask() {
			return null;
		}

		public virtual Size GetRequiredControlSize() {
			return Size.Empty;
		}
	}
}
