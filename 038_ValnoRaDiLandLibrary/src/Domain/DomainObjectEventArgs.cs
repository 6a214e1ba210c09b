using System;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// The domain object an event is about.
    /// </summary>
    public class DomainObjectEventArgs : EventArgs
    {
        public DomainObjectEventArgs(DomainObject obj)
        {
            Obj = obj;
        }

        public DomainObject Obj { get; private set; }
    }
}
