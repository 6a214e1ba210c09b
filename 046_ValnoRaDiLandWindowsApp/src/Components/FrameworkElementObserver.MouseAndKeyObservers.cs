/*
 * Runs an action when a user trigger occurs on a WPF element: either a press in one corner
 * followed by a press in another, or a key gesture. The abstract base holds the action, and each
 * subclass calls InvokeAction when its trigger fires. The corner observer keeps one flag between
 * mouse presses. The key observer hands the action to a command registry bound to the element.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ValnoRa.DiLand.WindowsApp.Components
{
    #region FrameworkElementObserver

    public abstract class FrameworkElementObserver
    {
        #region Constructors

        public FrameworkElementObserver(Action action)
        {
            this.action = action;
        }

        #endregion

        #region Protected methods

        protected void InvokeAction()
        {
            action();
        }

        #endregion

        #region Private fields

        private readonly Action action;

        #endregion
    }

    #endregion

    #region DoubleMousePressFrameworkElementObserver
    
    public class DoubleMousePressFrameworkElementObserver : FrameworkElementObserver
    {
        #region Constructors

        /// <summary>
        /// Corner numbers run from 1 to 4: 1 is left-top, 2 right-top, 3 left-bottom and 4
        /// right-bottom. Other values make GetSensibleArea throw on the first press. It hooks the
        /// tunnelling PreviewMouseDown, so presses are seen even when a child element handles them.
        /// </summary>
        public DoubleMousePressFrameworkElementObserver(FrameworkElement element, Action action, double sensibleAreaSize, int sensibleAreaCorner1, int sensibleAreaCorner2)
            : base(action)
        {
            element.PreviewMouseDown += WhenPreviewMouseDown;

            this.sensibleAreaSize = sensibleAreaSize;
            this.sensibleAreaCorner1 = sensibleAreaCorner1;
            this.sensibleAreaCorner2 = sensibleAreaCorner2;
        }

        #endregion

        #region Private fields

        private readonly int sensibleAreaCorner1;
        private readonly int sensibleAreaCorner2;
        private readonly double sensibleAreaSize;
        /// <summary>
        /// Set by each press that does not fire the action: true when that press landed in the
        /// first corner.
        /// </summary>
        private bool isWaitingForSecondPress;

        #endregion

        #region Private methods

        /// <summary>
        /// Each corner is a square of side sensibleAreaSize, recomputed from the element's current
        /// size on every press, so resizing is honoured. For an 800x600 element with size 100,
        /// corner 4 is Rect(700, 500, 100, 100).
        /// </summary>
        private Rect GetSensibleArea(FrameworkElement element, int corner)
        {
            Rect leftTop = new Rect(0, 0, sensibleAreaSize, sensibleAreaSize);
            Rect rightTop = new Rect(element.ActualWidth - sensibleAreaSize, 0, sensibleAreaSize, sensibleAreaSize);
            Rect leftBottom = new Rect(0, element.ActualHeight - sensibleAreaSize, sensibleAreaSize, sensibleAreaSize);
            Rect rightBottom = new Rect(element.ActualWidth - sensibleAreaSize, element.ActualHeight - sensibleAreaSize, sensibleAreaSize, sensibleAreaSize);

            Rect[] corners = { leftTop, rightTop, leftBottom, rightBottom };
            return corners[corner - 1];
        }

        private void WhenPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            Point position = Mouse.GetPosition(element);

            // Any press that does not fire re-arms or clears the flag depending only on whether it
            // hits the first corner. If both corner numbers are equal, two presses in that corner
            // fire the action.
            Rect firstCornerArea = GetSensibleArea(element, sensibleAreaCorner1);
            Rect secondCornerArea = GetSensibleArea(element, sensibleAreaCorner2);
            
            // Advance status if the second press occurs in the second corner and the first corner was pressed
            if (isWaitingForSecondPress && secondCornerArea.Contains(position))
            {
                // Returning here leaves the flag set, so a further press in the second corner
                // fires again without a new first-corner press.
                InvokeAction();
                return;
            }

            // Update status
            isWaitingForSecondPress = firstCornerArea.Contains(position);
        }

        #endregion
    }
    
    #endregion
    
    #region KeyGestureFrameworkElementObserver
    
    public class KeyGestureFrameworkElementObserver : FrameworkElementObserver
    {
        #region Constructors

        public KeyGestureFrameworkElementObserver(FrameworkElement element, Action action, KeyGesture keyGesture)
            : base(action)
        {
            // A fresh GUID as the command name keeps each observer's registration distinct. The
            // registry is held in a field so it lives as long as the observer.
            commandRegistry = new Base.Commanding.CommandRegistry(element);
            commandRegistry.Register(Guid.NewGuid().ToString(), InvokeAction, keyGesture);
        }

        #endregion

        #region Private fields

        private readonly Base.Commanding.CommandRegistry commandRegistry;

        #endregion
    }
    
    #endregion
}
