namespace ValnoRa.DiLand.OrderCreation.Controls {
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.DiLand.WindowsApp.Components;
    using ValnoRa.DiLand.Library.Domain;
    using System.Windows.Controls;
    using DevExpress.Xpo;

    /// <summary>
    /// Interaction logic for SelectHorizontalAndVerticalProductsAndFramesControl.xaml
    /// </summary>
    public partial class SelectHorizontalAndVerticalProductsAndFramesControl : UserControl, IConfirmable {

        /// <summary>
        /// Элемент управления для выбора продукта и рамки, 
        /// которые будут использоваться для горизонтальных фотографий.
        /// </summary>
        private readonly SelectProductsAndFramesControl horizontalProductsAndFrames;

        /// <summary>
        /// Элемент управления для выбора продукта и рамки,
        /// которые будут использоваться для вертикальных фотографий.
        /// </summary>
        private readonly SelectProductsAndFramesControl verticalProductsAndFrames;

        /// <summary>
        /// Неизменный менеджер единиц работ.
        /// </summary>
        private readonly UnitOfWorkViewManager viewManager;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SelectHorizontalAndVerticalProductsAndFramesControl"/>.
        /// </summary>
        public SelectHorizontalAndVerticalProductsAndFramesControl() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SelectHorizontalAndVerticalProductsAndFramesControl"/>.
        /// </summary>
        /// <param name="unitOfWork">Единица работы.</param>
        /// <param name="defaultProductForHorizontalPhotos">Продукт, который будет использоваться для горизонтальных фотографий по умолчанию.</param>
        /// <param name="defaultFrameForHorizontalPhotos">Продуктовая рамка, которая будет использоваться для горизонтальных фотографий по умолчанию.</param>
        /// <param name="defaultProductForVerticalPhotos">Продукт, который будет использоваться для вертикальных фотографий по умолчанию.</param>
        /// <param name="defaultFrameForVerticalPhotos">Продуктовая рамка, которая будет использоваться для вертикальных фотографий по умолчанию.</param>
        public SelectHorizontalAndVerticalProductsAndFramesControl(UnitOfWork unitOfWork, Product defaultProductForHorizontalPhotos, ProductFrame defaultFrameForHorizontalPhotos, Product defaultProductForVerticalPhotos, ProductFrame defaultFrameForVerticalPhotos)
            : this() {
            // UpdateData is empty, so the manager only binds the control to the unit of work. The
            // flag differs from the one used in the tag controls.
            this.viewManager = new UnitOfWorkViewManager(this, unitOfWork, this.UpdateData, true);
            // The product list is read once and the same instance is given to both child controls.
            var availableProducts = DomainHelper.GetAllProducts(unitOfWork);

            // An object initializer runs after the child's constructor. So the defaults are set on
            // a control that already holds the product list, product first and frame second.
            this.horizontalProductsAndFrames =
                new SelectProductsAndFramesControl(unitOfWork, availableProducts, false) {
                    SelectedProduct = defaultProductForHorizontalPhotos,
                    SelectedFrame = defaultFrameForHorizontalPhotos
                };

            // The child control is placed into a content host defined in markup.
            this.HorizontalProductsAndFramesContainer.Content = this.horizontalProductsAndFrames;

            // This is configured the same way as the horizontal control, but it holds its own
            // product and frame for vertical photos.
            this.verticalProductsAndFrames =
                new SelectProductsAndFramesControl(unitOfWork, availableProducts, false) {
                    SelectedProduct = defaultProductForVerticalPhotos,
                    SelectedFrame = defaultFrameForVerticalPhotos
                };

            this.VerticalProductsAndFramesContainer.Content = this.verticalProductsAndFrames;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SelectHorizontalAndVerticalProductsAndFramesControl"/>.
        /// </summary>
        /// <param name="ev">Интересующее событие.</param>
        public SelectHorizontalAndVerticalProductsAndFramesControl(Event ev) : this(ev.UnitOfWork, ev.DefaultProductForHorizontalPhotos, ev.DefaultFrameForHorizontalPhotos, ev.DefaultProductForVerticalPhotos, ev.DefaultFrameForVerticalPhotos) {
          
        }

        /// <summary>
        /// Продуктовая рамка, которая будет использоваться для горизонтальных фотографий.
        /// </summary>
        public ProductFrame FrameForHorizontalPhotos {
            // Each property reads the child's current selection live with no cached value, so it
            // reflects any change the user makes after construction.
            get { return this.horizontalProductsAndFrames.SelectedFrame; }
        }

        /// <summary>
        /// Продуктовая рамка, которая будет использоваться для вертикальных фотографий.
        /// </summary>
        public ProductFrame FrameForVerticalPhotos {
            get { return this.verticalProductsAndFrames.SelectedFrame; }
        }

        /// <summary>
        /// Продукт, который будет использоваться для горизонтальных фотографий.
        /// </summary>
        public Product ProductForHorizontalPhotos {
            get { return this.horizontalProductsAndFrames.SelectedProduct; }
        }

        /// <summary>
        /// Продукт, который будет использоваться для вертикальных фотографий.
        /// </summary>
        public Product ProductForVerticalPhotos {
            get { return this.verticalProductsAndFrames.SelectedProduct; }
        }

        /// <summary>
        /// Подтверждает введенное.
        /// </summary>
        public bool Confirm() {
            // There is nothing to check, so confirmation always succeeds.
            return true;
        }

        /// <summary>
        /// Обновляет данные.
        /// </summary>
        private void UpdateData() {

        }
    }
}
