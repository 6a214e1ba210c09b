/*
 * Selects whether amounts are labelled as VAT (0) or as tax (1).
 */
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.WindowsApp
{
	public enum DisplaysVatAs
	{
		[StringValue("S_Texts_VatAmount")]
		Vat,

		[StringValue("S_Texts_TaxAmount")]
		Tax
	}
}
