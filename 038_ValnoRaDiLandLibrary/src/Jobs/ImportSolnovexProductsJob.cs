using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs {
	/// <summary>
	/// Job per l'importazione dei prodotti da SolnoVex.
	/// </summary>
	public class ImportSolnovexProductsJob : Job {

		private readonly string path;

		/// <summary>
		/// Crea una nuova istanza di <see cref="ImportSolnovexProductsJob"/>.
		/// </summary>
		/// <param name="path">File XML dei prodotti.</param>
		public ImportSolnovexProductsJob(string path) {
			this.path = path;
		}

		/// <see cref="Job.CancellationSupported"/>
		public override bool CancellationSupported {
			get {
				return false;
			}
		}

		/// <see cref="Job.ProgressSupported"/>
		public override bool ProgressSupported {
			get {
				return false;
			}
		}

		/// <see cref="Job.OnExecute"/>
		protected override void OnExecute() {
			var doc = System.Xml.Linq.XElement.Load(path);
			using (var uow = new UnitOfWork()) {
				int t = 0;
				// Descendants returns every Product element at any depth, in document order, so
				// that order drives DisplayOrder.
				foreach (var p in doc.Descendants("Product")) {
					var id = p.Attribute("ID").Value;
					var item = uow.FindObject<SolnovexProduct>(CriteriaOperator.Parse("ProductID = ?", id));
					if (item == null) {
						item = new SolnovexProduct(uow) {
							ProductID = id
						};
					}
					item.Name = p.Attribute("Name").Value;
					// Zero-based position in the file, also applied to existing products, so the
					// third Product gets 2.
					item.DisplayOrder = t++;
				}
				// Only this single commit saves anything; if a Product lacks ID or Name, Value
				// throws first and no changes are saved.
				uow.CommitChanges();
			}
		}

	}
}
