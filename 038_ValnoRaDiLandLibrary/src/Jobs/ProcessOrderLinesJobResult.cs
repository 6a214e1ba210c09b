using System;
using System.Collections.Generic;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Jobs
{
	/// <summary>
	/// The GlobalUniqueId of each order ProcessOrderLinesJob created.
	/// </summary>
	public class ProcessOrderLinesJobResult : JobResult
	{
		public ProcessOrderLinesJobResult(List<Guid> createdOrders)
		{
			this.CreatedOrders = createdOrders;
		}

		public List<Guid> CreatedOrders { get; private set; }
	}
}
