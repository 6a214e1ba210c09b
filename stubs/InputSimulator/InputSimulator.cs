// Stand-in for InputSimulator (WindowsInput), written from the kiosk's callers: the on-screen
// keyboards type text and press keys. Instead of Windows input events, the text goes into the WPF
// text box that has the keyboard focus; keys other than the editing keys below do nothing.
using System.Windows.Controls;
using System.Windows.Input;
using WindowsInput.Native;

namespace WindowsInput.Native
{
	public enum VirtualKeyCode
	{
		BACK = 0x08,
		TAB = 0x09,
		RETURN = 0x0D,
		SHIFT = 0x10,
		CAPITAL = 0x14,
		SPACE = 0x20,
		LEFT = 0x25,
		RIGHT = 0x27,
	}
}

namespace WindowsInput
{
	public interface IKeyboardSimulator
	{
		IKeyboardSimulator KeyPress(VirtualKeyCode keyCode);

		IKeyboardSimulator TextEntry(string text);
	}

	public class InputSimulator
	{
		public InputSimulator()
		{
			Keyboard = new KeyboardSimulator();
		}

		public IKeyboardSimulator Keyboard { get; private set; }

		private class KeyboardSimulator : IKeyboardSimulator
		{
			public IKeyboardSimulator KeyPress(VirtualKeyCode keyCode)
			{
				var textBox = System.Windows.Input.Keyboard.FocusedElement as TextBox;
				if (textBox == null)
					return this;
				switch (keyCode)
				{
					case VirtualKeyCode.BACK:
						if (textBox.SelectionLength == 0 && textBox.CaretIndex > 0)
							textBox.Select(textBox.CaretIndex - 1, 1);
						textBox.SelectedText = string.Empty;
						break;
					case VirtualKeyCode.SPACE:
						TextEntry(" ");
						break;
					case VirtualKeyCode.RETURN:
						if (textBox.AcceptsReturn)
							TextEntry("\r\n");
						break;
					case VirtualKeyCode.TAB:
						textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
						break;
					case VirtualKeyCode.LEFT:
						if (textBox.CaretIndex > 0)
							textBox.CaretIndex--;
						break;
					case VirtualKeyCode.RIGHT:
						textBox.CaretIndex++;
						break;
				}
				return this;
			}

			public IKeyboardSimulator TextEntry(string text)
			{
				var textBox = System.Windows.Input.Keyboard.FocusedElement as TextBox;
				if (textBox != null)
				{
					textBox.SelectedText = text;
					textBox.CaretIndex = textBox.SelectionStart + textBox.SelectionLength;
					textBox.SelectionLength = 0;
				}
				return this;
			}
		}
	}
}
