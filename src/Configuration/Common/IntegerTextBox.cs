/*
 * Restricts key input in a text box to digits and editing keys, and optionally to a minus sign.
 */
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Trace.Configuration.Common
{
	public class IntegerTextBox : TextBox
	{
		public IntegerTextBox()
		{
			KeyDown += new KeyEventHandler(OnKeyDown);
			KeyUp += new KeyEventHandler(OnKeyUp);
		}

		public bool AllowNegativeValues { get; set; }

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			bool bDone;
			// Backspace, arrows, Home, End and Delete always pass.
			bDone = (Keys.Back == e.KeyCode) ||
					(Keys.Left == e.KeyCode) ||
					(Keys.Right == e.KeyCode) ||
					(Keys.Home == e.KeyCode) ||
					(Keys.End == e.KeyCode) ||
					(Keys.Delete == e.KeyCode);

			if (!bDone)
			{
				// The ranges 0x30–0x39 and 0x60–0x69 are the top-row and numeric-pad digit key
				// codes. They pass only with no modifier, so Shift+5 is blocked.
				bDone = (0x30 <= e.KeyValue && e.KeyValue <= 0x39)
					 && Keys.None == e.Modifiers;
			}

			if (!bDone)
			{
				bDone = (0x60 <= e.KeyValue && e.KeyValue <= 0x69)
					 && Keys.None == e.Modifiers;
			}

			if (!bDone && AllowNegativeValues)
			{
				// Minus from either key passes whatever the modifiers are, and may be typed at any
				// position.
				bDone = (Keys.OemMinus == e.KeyCode) || (Keys.Subtract == e.KeyCode);
			}

			// Every other key press is suppressed.
			if (!bDone)
			{
				e.SuppressKeyPress = true;
				e.Handled = true;
			}
		}

		private void OnKeyUp(object sender, KeyEventArgs e)
		{
			// Releasing the Alt (Menu) key is marked handled and suppressed.
			if (Keys.Menu == e.KeyCode)
			{
				e.SuppressKeyPress = true;
				e.Handled = true;
			}
		}
	}
}
