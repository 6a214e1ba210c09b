using System;
using System.Windows.Markup;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
	#region class GetStringExtension

	/// <summary>
	/// Estensione per il recupero delle stringhe
	/// </summary>
	public class GetStringExtension : MarkupExtension
	{
		public string S { get; set; }

        public string Case { get; set; }

        public GetStringExtension()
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
            // Resolved once when the XAML loads, so the text does not follow a later language
            // change.
            string st = ValnoRa.Base.Lang.LocManager.GetString(S);

            if (Case != null)
            {
                // Case is matched ignoring case, and any value other than lower or upper leaves
                // the text unchanged. ToLower and ToUpper use the current culture.
                if (Case.Equals("lower", StringComparison.InvariantCultureIgnoreCase))
                {
                    st = st.ToLower();
                }
                else if (Case.Equals("upper", StringComparison.InvariantCultureIgnoreCase))
                {
                    st = st.ToUpper();
                }
            }

            return st;
        }
    }

	#endregion
}
