using System;
using System.Collections.Generic;

namespace ValnoRa.Base.Libraries
{
    /// <summary>
    /// A DPOF order as read by DPOFOrderReader: its header and its print jobs.
    /// </summary>
    public class DPOFOrder
    {
        public DPOFOrder()
        {
            Jobs = new List<DPOFJob>();
        }

        public string Channel { get; set; }
        public DateTime Date { get; set; }
        public IList<DPOFJob> Jobs { get; private set; }
        public string Name { get; set; }
    }
}
