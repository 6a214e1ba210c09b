using System;
using System.Windows.Markup;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
	#region class GetImageExtension

	public class GetImageExtension : MarkupExtension
	{
        public string S { get; set; }

        public GetImageExtension()
        {
        }
        
		/// <summary>
		/// When implemented in a derived class, returns an object that is provided as the value of the target property for this markup extension.
		/// </summary>
		/// <param name="serviceProvider">A service provider helper that can provide services for the markup extension.</param>
		/// <returns>
		/// The object value to set on the property where the extension is applied.
		/// </returns>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
            // No cache flag is passed, so every XAML use builds a new image unless another caller
            // has already cached the same key.
            return GetImageHelper.GetImage(S);
        }
    }

	#endregion
}
