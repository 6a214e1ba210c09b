/*
 * Base for steps that ask the user for one value. GetOrderContent gathers the header, icon,
 * default value, input type and maximum length from overridable hooks. It passes them to an
 * InputValueView, with OnInputValue as the callback for the entered value. The defaults are an
 * empty default value, no icon, text input and a maximum length of 0.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	internal abstract class InputValueViewStep : OrderViewStep
	{
		protected abstract string GetHeader();

		protected abstract bool OnInputValue(DependencyObject owner, string value);

		protected virtual string GetDefaultValue()
		{
			return string.Empty;
		}

		protected virtual BitmapSource GetIcon()
		{
			return null;
		}

		protected virtual InputValueType GetInputValueType()
		{
			return InputValueType.Text;
		}

		protected virtual int GetMaxLength()
		{
			return 0;
		}

		protected override FrameworkElement GetOrderContent()
		{
			string header = this.GetHeader();
			string defaultValue = this.GetDefaultValue();
			// GetHeader and GetDefaultValue are called first, then the remaining hooks in argument
			// order.
			return new InputValueView(header, this.GetIcon(), defaultValue, this.GetInputValueType(), this.GetMaxLength(), this.OnInputValue);
		}
	}
}
