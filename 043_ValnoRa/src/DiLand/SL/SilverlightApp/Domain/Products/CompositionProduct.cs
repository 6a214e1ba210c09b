/*
 * Abstract base for products edited as compositions: it reports IsComposition, enables themes and
 * changes of background and layout by default, and disables the fit-or-fill choice.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.ZenmeNix.Flexy;
using System.Windows;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain.Products
{
    public abstract class CompositionProduct : Product
    {
        #region Constructors
        public CompositionProduct(ProductCategory c, string id, string name, int width, int height, string mediaSize)
            : base(c, id, name, width, height, mediaSize)
        {
            UseThemes = true;
            CanChangeBackground = true;
            CanChangeLayout = true;
        }
        #endregion



        #region Properties



        #endregion

        #region Public Methods

        public override bool IsComposition { get { return true; } }
        public bool UseThemes { get; set; }
        public bool CanChangeBackground { get; set; }
        public bool CanChangeLayout { get; set; }

        /// <summary>
        /// Overrides the base, which allows the fit-or-fill choice for every plain product.
        /// </summary>
        public override bool CanChangeFitOrFill(){return false;}

        #endregion
    }
}
