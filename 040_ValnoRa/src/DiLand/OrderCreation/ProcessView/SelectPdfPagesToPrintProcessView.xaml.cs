/*
 * Shows one preview per PDF page image in a multi-select list box and returns the numbers of the
 * selected pages. The two-argument constructor numbers the files from 1 in list order and
 * preselects those whose numbers appear in pagesToPrint. GetPagesToPrint reads the selection back.
 * Select-all and unselect-all commands are registered on this view in the parameterless
 * constructor.
 */
namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using ValnoRa.Base.Commanding;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.Imaging;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;

    public partial class SelectPdfPagesToPrintProcessView : UserControl, IConfirmable
    {
        private readonly CommandRegistry registry;

        public SelectPdfPagesToPrintProcessView()
        {
            InitializeComponent();
            registry = new CommandRegistry(this);

            registry.Register("SelectAll", PagesListBox.SelectAll);
            registry.Register("UnselectAll", PagesListBox.UnselectAll);
        }

        public SelectPdfPagesToPrintProcessView(List<String> files, List<Int32> pagesToPrint)
            : this()
        {
            List<PdfPageFile> pdfFiles = new List<PdfPageFile>();

            // The counter is incremented before use, so numbering is 1-based: three files get
            // pages 1, 2 and 3.
            Int32 currentIndex = 0;
            foreach (String filename in files)
            {
                currentIndex++;
                pdfFiles.Add(new PdfPageFile(currentIndex, filename));
            }

            PagesListBox.ItemsSource = pdfFiles;
            // Numbers in pagesToPrint outside 1 to files.Count match no item and are ignored; each
            // file is tested once, so duplicates select it only once.
            foreach (PdfPageFile pdfFile in pdfFiles.Where(x => pagesToPrint.Contains(x.PageNumber)))
                PagesListBox.SelectedItems.Add(pdfFile);
        }

        public bool Confirm()
        {
            return true;
        }

        public List<Int32> GetPagesToPrint()
        {
            // Returns only page numbers, not file paths; an empty selection gives an empty list.
            return PagesListBox.SelectedItems.OfType<PdfPageFile>().Select(x => x.PageNumber).ToList();
        }

        public class PdfPageFile
        {
            public PdfPageFile(Int32 pageNumber, String fullPath)
            {
                PageNumber = pageNumber;
                FullPath = fullPath;
            }

            public String FullPath { get; private set; }

            public String Name
            {
                get { return PageNumber.ToString(); }
            }

            public Int32 PageNumber { get; private set; }

            /// <summary>
            /// Each read reopens the file through ImagingUtils with a 500 by 500 target size; the
            /// result is not cached.
            /// </summary>
            public BitmapSource PreviewImage
            {
                get { return ImagingUtils.OpenResizedBitmapSource(FullPath, new System.Windows.Size(500, 500), ImageDecodeResizeMode.Inner); }
            }
        }
    }
}
