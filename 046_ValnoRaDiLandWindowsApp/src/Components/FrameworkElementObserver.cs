/*
 * Holds a callback given at construction, which derived classes run through InvokeAction.
 */
using System;

namespace ValnoRa.DiLand.WindowsApp.Components
{
   public abstract class FrameworkElementObserver
   {
       private readonly Action action;

       public FrameworkElementObserver(Action action) {
           this.action = action;
       }

       protected void InvokeAction() {
           // A null action passed to the constructor makes this throw NullReferenceException.
           action.Invoke();
       }
   }
}
