/*
 * Runs an action when the user makes a particular gesture on an element. The abstract base only
 * stores the action and lets subclasses call it through InvokeAction. One subclass watches for a
 * mouse press in the element's bottom-left corner followed by a press in its bottom-right corner.
 * The other registers a key gesture with a CommandRegistry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ValnoRa.Base.Commanding;

namespace ValnoRa.Base.WindowsApp.Components
{
	public abstract class FrameworkElementObserver
	{
		private readonly Action action;

		public FrameworkElementObserver(Action action)
		{
			this.action = action;
		}

		protected void InvokeAction()
		{
			action();
		}
	}

	public class DoubleMousePressFrameworkElementObserver : FrameworkElementObserver
	{
		private readonly double sensibleAreaSize;

		private bool isWaitingForSecondPress;

		public DoubleMousePressFrameworkElementObserver(FrameworkElement element, Action action, double sensibleAreaSize)
			: base(action)
		{
			element.PreviewMouseDown += WhenPreviewMouseDown;
			this.sensibleAreaSize = sensibleAreaSize;
		}

		/// <summary>
		/// The corners are squares with sides of sensibleAreaSize, measured from the element's
		/// current size. For example, on a 200×100 element with size 20, a press at (10,90) arms
		/// the flag and a next press at (190,90) runs the action. Any other press first clears the
		/// flag.
		/// </summary>
		private void WhenPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			FrameworkElement element = (FrameworkElement)sender;
			Point position = Mouse.GetPosition(element);
			Rect rectBottomLeft = new Rect(0, element.ActualHeight - sensibleAreaSize, sensibleAreaSize, sensibleAreaSize);
			Rect rectBottomRight = new Rect(element.ActualWidth - sensibleAreaSize, element.ActualHeight - sensibleAreaSize, sensibleAreaSize, sensibleAreaSize);
			Rect rect1 = rectBottomLeft;
			Rect rect2 = rectBottomRight;
			if (isWaitingForSecondPress && rect2.Contains(position))
			{
				InvokeAction();
				return;
			}
			isWaitingForSecondPress = rect1.Contains(position);
		}
	}

	public class KeyGestureFrameworkElementObserver : FrameworkElementObserver
	{
		private readonly CommandRegistry commandRegistry;
		public KeyGestureFrameworkElementObserver(FrameworkElement element, Action action, KeyGesture keyGesture)
			: base(action)
		{
			commandRegistry = new CommandRegistry(element);
			// A new GUID gives each observer's registration its own name.
			commandRegistry.Register(Guid.NewGuid().ToString(), InvokeAction, keyGesture);
		}
	}


}
