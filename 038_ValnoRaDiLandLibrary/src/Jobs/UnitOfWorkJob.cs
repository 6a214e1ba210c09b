using DevExpress.Xpo;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Jobs
{
	/// <summary>
	/// Job whose work runs inside one unit of work, committed when the work returns.
	/// </summary>
	public abstract class UnitOfWorkJob : Job
	{
		protected override void OnExecute()
		{
			using (var uow = new UnitOfWork())
			{
				ExecuteIntoUnitOfWork(uow);
				uow.CommitChanges();
			}
		}

		protected abstract void ExecuteIntoUnitOfWork(UnitOfWork uow);
	}
}
