/*
 * Persists a print-queue entry: the pages of one order line bound to a printer name, serial
 * number, paper type and priority, plus the full name of the printer class that prints it. Static
 * queries load entries by ascending priority, then creation time, and pick those that still need
 * output. GetDocumentPrinter instantiates the stored printer class by reflection. PurgeDocuments
 * removes finished entries and those whose order is missing or trashed, committing once. Read-only
 * properties derive display text and colour from the order line and pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.Base.Utils;
using ValnoRa.Base;
using DevExpress.Xpo.DB;

namespace ValnoRa.DiLand.Library.Domain
{
	public class PrinterQueueDocument : DomainObject
	{
		public PrinterQueueDocument(Session session) : base(session) { }
		/// <summary>
		/// Rejects any type that does not derive from PrinterQueueDocumentPrinter, including that
		/// base type itself, so GetDocumentPrinter can cast the created instance. The order line
		/// must be non-null, because its paper type and priority are copied here.
		/// </summary>
		public PrinterQueueDocument(Session session, Type documentPrinterType, string printerName, string serialNumber, OrderLine orderLine) : base(session)
		{
			if (!documentPrinterType.IsSubclassOf(typeof(PrinterQueueDocumentPrinter)))
				throw new ArgumentException("Type non è un tipo di PrinterQueueDocumentPrinter");

			DocumentPrinterTypeFullName = documentPrinterType.FullName;
			PrinterName = printerName;
			SerialNumber = serialNumber;
			this.OrderLine = orderLine;
			this.PaperType = orderLine.PaperType;
			Priority = orderLine.GetPrinterQueueDocumentPriority();
		}
		
		public System.Windows.Media.Brush Background
		{
			get
			{
				// A null or empty error gives a transparent background; any stored error gives
				// crimson.
				if (string.IsNullOrEmpty(LastError))
					return System.Windows.Media.Brushes.Transparent;

				return System.Windows.Media.Brushes.Crimson;
			}
		}

		public string ComputedDonePrints
		{
			// Printed pages over total pages, e.g. 3 printed of 5 gives "3 / 5".
			get { return string.Format("{0} / {1}", Pages.Where(x => x.Printed).Count(), Pages.Count); }
		}
		
		public string DocumentPrinterTypeFullName
		{
			get { return GetPropertyValue<string>("DocumentPrinterTypeFullName"); }
			set { SetPropertyValue<string>("DocumentPrinterTypeFullName", value); }
		}
		
		public string EndUserName
		{
			get
			{
				if (OrderLine != null && OrderLine.Order != null)
					return OrderLine.Order.EndUserName;

				return string.Empty;
			}
		}

		public uint EpsonSureLabPrinterID
		{
			get { return GetPropertyValue<uint>("EpsonSureLabPrinterID"); }
			set { SetPropertyValue<uint>("EpsonSureLabPrinterID", value); }
		}

		public uint EpsonSureLabTaskID
		{
			get { return GetPropertyValue<uint>("EpsonSureLabTaskID"); }
			set { SetPropertyValue<uint>("EpsonSureLabTaskID", value); }
		}

		public bool IsAssigned
		{
			get { return !string.IsNullOrEmpty(this.PrinterName); }
		}
		
		public bool IsPaused
		{
			get { return GetPropertyValue<bool>("IsPaused"); }
			set { SetPropertyValue<bool>("IsPaused", value); }
		}
		
		[Size(SizeAttribute.Unlimited)]
		public string LastError
		{
			get { return GetPropertyValue<string>("LastError"); }
			set
			{
				SetPropertyValue<string>("LastError", value);
				// Raises a Background change so bound views recolour, except while XPO is loading
				// the object.
				if (!IsLoading)
					OnPropertyChanged("Background");
			}
		}
		
		public string MultiSerialNumbers
		{
			get { return GetPropertyValue<string>("MultiSerialNumbers"); }
			set { SetPropertyValue<string>("MultiSerialNumbers", value); }
		}
		
		[Association]
		public OrderLine OrderLine
		{
			get { return GetPropertyValue<OrderLine>("OrderLine"); }
			set { SetPropertyValue<OrderLine>("OrderLine", value); }
		}

		public string OrderNumber
		{
			get
			{
				if (OrderLine != null && OrderLine.Order != null)
					return this.OrderLine.Order.DisplayedNumber.ToString();

				return string.Empty;
			}
		}
		
		[Association, Aggregated]
		public XPCollection<PrinterQueueDocumentPage> Pages
		{
			get { return GetCollection<PrinterQueueDocumentPage>("Pages"); }
		}
		
		public PaperType PaperType
		{
			get { return GetPropertyValue<PaperType>("PaperType"); }
			set { SetPropertyValue<PaperType>("PaperType", value); }
		}
		
		public string PrinterDriverFormat
		{
			get { return GetPropertyValue<string>("PrinterDriverFormat"); }
			set { SetPropertyValue<string>("PrinterDriverFormat", value); }
		}
		
		public string PrinterName
		{
			get { return GetPropertyValue<string>("PrinterName"); }
			set { SetPropertyValue<string>("PrinterName", value); }
		}

		public string PrinterUniqueId
		{
			// Joins name and serial with a hyphen, e.g. "P1" and "42" give "P1-42".
			get { return this.PrinterName + "-" + this.SerialNumber; }
		}

		public int Priority
		{
			get { return GetPropertyValue<int>("Priority"); }
			set { SetPropertyValue<int>("Priority", value); }
		}

		public string ProductName
		{
			get
			{
				if ((OrderLine != null) && (OrderLine.Product != null))
					return OrderLine.Product.GetFullName(OrderLine.PaperType);

				return string.Empty;
			}
		}
		
		public int QuantityToPrint
		{
			get
			{
				// Reloads the pages from the database first, so the count reflects changes saved
				// elsewhere; 5 pages with 3 printed give 2.
				this.Pages.Reload();
				return this.Pages.Count - this.Pages.Where(x => x.Printed).Count();
			}
		}
		
		public string SerialNumber
		{
			get { return GetPropertyValue<string>("SerialNumber"); }
			set { SetPropertyValue<string>("SerialNumber", value); }
		}
		
		public static ICollection<PrinterQueueDocument> GetAllDocuments(Session session)
		{
			// Lower Priority values come first; ties go to the older CreatedOn.
			var docQueueBySerialPriority = new[] { new SortProperty("Priority", SortingDirection.Ascending), new SortProperty("CreatedOn", SortingDirection.Ascending) };
			return new XPCollection<PrinterQueueDocument>(session, null, docQueueBySerialPriority);
		}
		
		public static ICollection<PrinterQueueDocument> GetDocumentsToPrint(Session session, Dictionary<string, object> queryParams = null)
		{
			var docQueueBySerialPriority = new[] { new SortProperty("Priority", SortingDirection.Ascending), new SortProperty("CreatedOn", SortingDirection.Ascending) };
			GroupOperator groupOperator = null;
			if (queryParams != null)
				groupOperator = new GroupOperator(GroupOperatorType.And, queryParams.Select(x => new BinaryOperator(x.Key, x.Value)).ToArray());
			
			var documents = new XPCollection<PrinterQueueDocument>(session, groupOperator, docQueueBySerialPriority);
			documents.Reload();

			// Filtered in memory after the query: only completed, unpaused orders with at least
			// one page not really printed. Documents with no order line or order are skipped.
			var filtered = documents.Where(x => x.OrderLine != null && x.OrderLine.Order != null && x.OrderLine.Order.Status == OrderStatus.Completed && x.IsPaused == false && x.Pages.Any(y => y.IsReallyPrinted == false)).ToList();
			return filtered.ToList();
		}
		
		public static ICollection<string> GetInPrintingSerialNumbers(int priority = int.MaxValue)
		{
			using (var session = new Session())
			{
				var serialDocumentsPages = new Dictionary<string, int>();
				// OrderLine is non-null here because GetDocumentsToPrint already dropped documents
				// without one. The default priority keeps every document.
				var documents = GetDocumentsToPrint(session).Where(x => x.Priority <= priority && !x.OrderLine.IsPaused).ToList();
				foreach (var document in documents)
				{
					if (serialDocumentsPages.ContainsKey(document.SerialNumber) == false)
						serialDocumentsPages.Add(document.SerialNumber, 0);

					serialDocumentsPages[document.SerialNumber] += document.GetPagesToPrint().Count;

				}
				// Serials are ordered by pending page count, ascending: A with 5 pages and B with
				// 2 give B, then A.
				var result = serialDocumentsPages.Keys.OrderBy(x => serialDocumentsPages[x]).ToList();
				return result.ToList();
			}
		}
		
		public static ICollection<PrinterQueueDocument> GetPrintedDocuments(Session session)
		{
			return new XPCollection<PrinterQueueDocument>(session)
				.Where(x => x.Pages.All(y => y.Printed)).ToList();
		}
		
		public static bool HasDocumentsToPrint()
		{
			using (var session = new Session())
				return GetDocumentsToPrint(session).Count > 0;
		}

		public static void PurgeDocuments()
		{
			using (var unitOfWork = new UnitOfWork())
			{
				var printedDocuments = GetPrintedDocuments(unitOfWork);
				foreach (var doc in printedDocuments)
				{
					// A printed document is kept while any page still waits on an Epson task, on
					// IXVONO prints left, or on a printer-driver job.
					if (doc.EpsonSureLabTaskID != 0 && doc.Pages.All(x => x.EpsonSureLabPrinted) == false)
						continue;

					if (doc.Pages.Any(x => x.IxvonoInitialRemainingPrints > 0 && x.IxvonoPrinted == false))
						continue; // I documenti IXVONO IDs verranno eliminati alla fine della stampa

					if (doc.Pages.Any(x => string.IsNullOrEmpty(x.PrinterDriverJobId) == false && x.PrinterDriverPrinted == false))
						continue;

					doc.Delete();
				}

				// A second pass over every document, printed or not, deletes those whose order
				// line or order is missing or whose order is trashed.
				var xPCollection = new XPCollection<PrinterQueueDocument>(unitOfWork);
				
				foreach (var doc in xPCollection.ToList())
				{
					if (doc.OrderLine == null || doc.OrderLine.Order == null || doc.OrderLine.Order.Status == OrderStatus.Trashed)
						doc.Delete();
				}

				unitOfWork.CommitChanges();
			}
		}
		
		public List<PrinterQueueDocumentPage> GetPagesToPrint()
		{
			// Pending pages in ascending Position order, which PrintDocument then splits into
			// ranges.
			return this.Pages.Where(x => x.Printed == false).OrderBy(x => x.Position).ToList();
		}

		public bool IsReallyPrinted()
		{
			// Uses each page's IsReallyPrinted flag, not Printed, which PrintDocument sets once
			// pages are sent; true when there are no pages.
			return Pages.All(x => x.IsReallyPrinted);
		}

		public void RefreshProps()
		{
			OnPropertyChanged("QuantityToPrint");
		}
		
		internal PrinterQueueDocumentPrinter GetDocumentPrinter()
		{
			var documentPrinterTypeFullName = DocumentPrinterTypeFullName;
			// The stored name has no assembly part, so Type.GetType finds the type only in the
			// calling assembly or mscorlib; otherwise it returns null and CreateInstance throws.
			var documentPrinterType = Type.GetType(documentPrinterTypeFullName);

			return (PrinterQueueDocumentPrinter)Activator.CreateInstance(documentPrinterType);
		}
	}
}
