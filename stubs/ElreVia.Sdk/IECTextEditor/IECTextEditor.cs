// Stand-in for the host IDE's single-line IEC text editor: not the real one. It holds only the members
// the Trace plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PELTELOR.ElreVia.InputAssistant;

namespace PELTELOR.ElreVia.IECTextEditor
{
	public interface ISingleLineIECTextEditor
	{
		/// <summary>The editor's window control, to be added to a parent.</summary>
		Control Control { get; }

		string Text { get; set; }
		Font Font { get; set; }
		Color ForeColor { get; set; }
		Color BackColor { get; set; }
		Rectangle Bounds { get; set; }
		int SelectionStart { get; }
		int SelectionLength { get; }

		/// <summary>Categories shown by the input assistant opened from the editor.</summary>
		IInputAssistantCategory[] InputAssistantCategories { get; set; }

		void SetIntelliSenseItemsCallback(IntelliSenseItemsCallback callback);
		void Select(int nStart, int nLength);
		void SelectAll();
	}

	public interface ISingleLineIECTextEditor3 : ISingleLineIECTextEditor
	{
		bool ReadOnly { get; set; }

		/// <summary>Raised with the editor itself as sender.</summary>
		event KeyEventHandler KeyDown;
	}

	public interface ISingleLineIECTextEditor6 : ISingleLineIECTextEditor3
	{
		bool AcceptsEnter { get; set; }
		bool AcceptsTab { get; set; }
		bool AcceptsEscape { get; set; }

		event EventHandler TextChanged;
	}

	public interface ISingleLineIECTextEditor8 : ISingleLineIECTextEditor6 { }

	/// <summary>
	/// A one-line text box as a control. IntelliSense: after typing '.' or on Ctrl+Space the editor
	/// asks the callback for the entries after the access path before the caret (e.g. "GVL." or ""
	/// at the top level) and offers those that start with the word being typed in a small list
	/// (Up/Down, Enter or Tab to insert, Escape to close). With AcceptsEnter/Tab/Escape false
	/// (default true) these keys go to the dialog instead of the editor.
	/// </summary>
	public class SingleLineIECTextEditor : UserControl, ISingleLineIECTextEditor8
	{
		private readonly EditorTextBox _textBox;
		private readonly CompletionList _list;
		private IntelliSenseItemsCallback _callback;
		private string[] _completionTexts = new string[0];
		private int _iReplaceStart;
		private bool _bDotTyped;

		public SingleLineIECTextEditor()
		{
			_textBox = new EditorTextBox(this) { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, HideSelection = false };
			_list = new CompletionList { Visible = false, IntegralHeight = false };
			_textBox.TextChanged += OnTextBoxTextChanged;
			_textBox.KeyDown += OnTextBoxKeyDown;
			_textBox.KeyPress += OnTextBoxKeyPress;
			_textBox.LostFocus += OnTextBoxLostFocus;
			_list.MouseDown += OnListMouseDown;
			Controls.Add(_textBox);
			Height = _textBox.PreferredHeight;
			AcceptsEnter = true;
			AcceptsTab = true;
			AcceptsEscape = true;
		}

		public Control Control
		{
			get { return this; }
		}

		public override string Text
		{
			get { return _textBox.Text; }
			set { _textBox.Text = value ?? string.Empty; }
		}

		public override Font Font
		{
			get { return base.Font; }
			set
			{
				base.Font = value;
				if (_textBox != null)
				{
					_textBox.Font = value;
					_list.Font = value;
				}
			}
		}

		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set
			{
				base.ForeColor = value;
				if (_textBox != null)
				{
					_textBox.ForeColor = value;
				}
			}
		}

		public override Color BackColor
		{
			get { return base.BackColor; }
			set
			{
				base.BackColor = value;
				if (_textBox != null)
				{
					_textBox.BackColor = value;
				}
			}
		}

		public int SelectionStart
		{
			get { return _textBox.SelectionStart; }
		}

		public int SelectionLength
		{
			get { return _textBox.SelectionLength; }
		}

		public bool ReadOnly
		{
			get { return _textBox.ReadOnly; }
			set
			{
				_textBox.ReadOnly = value;
				_textBox.BackColor = BackColor;
			}
		}

		public bool AcceptsEnter { get; set; }
		public bool AcceptsTab { get; set; }
		public bool AcceptsEscape { get; set; }

		/// <summary>Kept for the caller; the editor itself does not open the input assistant.</summary>
		public IInputAssistantCategory[] InputAssistantCategories { get; set; }

		public void SetIntelliSenseItemsCallback(IntelliSenseItemsCallback callback)
		{
			_callback = callback;
		}

		/// <summary>The range is clamped to the text.</summary>
		public void Select(int nStart, int nLength)
		{
			int nTextLength = _textBox.Text.Length;
			nStart = Math.Max(0, Math.Min(nStart, nTextLength));
			_textBox.Select(nStart, Math.Max(0, Math.Min(nLength, nTextLength - nStart)));
		}

		public void SelectAll()
		{
			_textBox.SelectAll();
		}

		/// <summary>True while the IntelliSense list is shown.</summary>
		public bool CompletionVisible
		{
			get { return _list.Visible; }
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			_textBox.Focus();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				CloseCompletion();
				_list.Dispose();
			}
			base.Dispose(disposing);
		}

		private void OnTextBoxTextChanged(object sender, EventArgs e)
		{
			OnTextChanged(e);
			if (_bDotTyped)
			{
				_bDotTyped = false;
				ShowCompletion();
			}
			else if (CompletionVisible)
			{
				if (_textBox.SelectionStart < _iReplaceStart)
				{
					CloseCompletion();
				}
				else
				{
					FillList();
				}
			}
		}

		private void OnTextBoxKeyPress(object sender, KeyPressEventArgs e)
		{
			_bDotTyped = e.KeyChar == '.' && !_textBox.ReadOnly && _callback != null;
			// Enter, Tab and Escape taken as input keys must not reach the one-line text.
			if (e.KeyChar == '\r' || e.KeyChar == '\t' || e.KeyChar == (char)27)
			{
				e.Handled = true;
			}
		}

		private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			if (CompletionVisible)
			{
				switch (e.KeyCode)
				{
					case Keys.Up:
					case Keys.Down:
						int nIndex = _list.SelectedIndex + (e.KeyCode == Keys.Up ? -1 : 1);
						_list.SelectedIndex = Math.Max(0, Math.Min(_list.Items.Count - 1, nIndex));
						e.Handled = e.SuppressKeyPress = true;
						return;
					case Keys.Enter:
					case Keys.Tab:
						Complete();
						e.Handled = e.SuppressKeyPress = true;
						return;
					case Keys.Escape:
						CloseCompletion();
						e.Handled = e.SuppressKeyPress = true;
						return;
				}
			}
			if (e.KeyCode == Keys.Space && e.Control && !_textBox.ReadOnly)
			{
				ShowCompletion();
				e.Handled = e.SuppressKeyPress = true;
				return;
			}
			OnKeyDown(e);
		}

		private void OnTextBoxLostFocus(object sender, EventArgs e)
		{
			if (IsHandleCreated)
			{
				BeginInvoke((Action)(() =>
				{
					if (!_textBox.Focused)
					{
						CloseCompletion();
					}
				}));
			}
		}

		private void OnListMouseDown(object sender, MouseEventArgs e)
		{
			int nIndex = _list.IndexFromPoint(e.Location);
			if (nIndex >= 0)
			{
				_list.SelectedIndex = nIndex;
				Complete();
			}
			_textBox.Focus();
		}

		/// <summary>Asks the callback for the entries after the access path before the caret and shows them.</summary>
		private void ShowCompletion()
		{
			if (_callback == null)
			{
				return;
			}
			string stBefore = _textBox.Text.Substring(0, _textBox.SelectionStart);
			int iPathStart = stBefore.Length;
			while (iPathStart > 0 && (char.IsLetterOrDigit(stBefore[iPathStart - 1]) || stBefore[iPathStart - 1] == '_' || stBefore[iPathStart - 1] == '.'))
			{
				iPathStart--;
			}
			string stSegment = stBefore.Substring(iPathStart);
			int iLastDot = stSegment.LastIndexOf('.');
			string stAccessPath = iLastDot >= 0 ? stSegment.Substring(0, iLastDot + 1) : string.Empty;
			_iReplaceStart = stAccessPath == "." ? iPathStart : iPathStart + iLastDot + 1;
			Icon[] icons;
			string[] texts;
			string[] descriptions;
			bool bIncludeKeywords;
			try
			{
				_callback(stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywords);
			}
			catch (Exception)
			{
				texts = null;
			}
			_completionTexts = (texts ?? new string[0]).Where(st => !string.IsNullOrEmpty(st)).ToArray();
			FillList();
		}

		/// <summary>Lists the entries that start with the word typed since the access path.</summary>
		private void FillList()
		{
			int iCaret = _textBox.SelectionStart;
			string stPrefix = iCaret >= _iReplaceStart ? _textBox.Text.Substring(_iReplaceStart, iCaret - _iReplaceStart) : string.Empty;
			List<string> matches = _completionTexts.Where(st => st.StartsWith(stPrefix, StringComparison.OrdinalIgnoreCase)
				|| st.Substring(st.LastIndexOf('.') + 1).StartsWith(stPrefix, StringComparison.OrdinalIgnoreCase)).ToList();
			Form form = FindForm();
			if (matches.Count == 0 || form == null)
			{
				CloseCompletion();
				return;
			}
			_list.BeginUpdate();
			_list.Items.Clear();
			_list.Items.AddRange(matches.ToArray<object>());
			_list.SelectedIndex = 0;
			_list.EndUpdate();
			if (_list.Parent != form)
			{
				form.Controls.Add(_list);
			}
			Point location = form.PointToClient(PointToScreen(new Point(0, Height)));
			_list.SetBounds(location.X, location.Y, Math.Max(Width, 160), Math.Min(8, matches.Count) * _list.ItemHeight + 4);
			_list.Visible = true;
			_list.BringToFront();
		}

		/// <summary>Replaces the typed word with the selected entry.</summary>
		private void Complete()
		{
			string stChosen = _list.SelectedItem as string;
			int iCaret = _textBox.SelectionStart;
			CloseCompletion();
			if (stChosen == null || iCaret < _iReplaceStart)
			{
				return;
			}
			string stText = _textBox.Text;
			_textBox.Text = stText.Substring(0, _iReplaceStart) + stChosen + stText.Substring(iCaret);
			_textBox.Select(_iReplaceStart + stChosen.Length, 0);
		}

		private void CloseCompletion()
		{
			_list.Visible = false;
			_list.Parent?.Controls.Remove(_list);
		}

		/// <summary>A text box that takes Enter, Tab and Escape as input keys as its editor says.</summary>
		private sealed class EditorTextBox : TextBox
		{
			private readonly SingleLineIECTextEditor _editor;

			public EditorTextBox(SingleLineIECTextEditor editor)
			{
				_editor = editor;
			}

			protected override bool IsInputKey(Keys keyData)
			{
				Keys key = keyData & Keys.KeyCode;
				bool bCompletionKey = key == Keys.Enter || key == Keys.Tab || key == Keys.Escape || key == Keys.Up || key == Keys.Down;
				if (_editor.CompletionVisible && bCompletionKey)
				{
					return true;
				}
				switch (key)
				{
					case Keys.Enter:
						return _editor.AcceptsEnter;
					case Keys.Tab:
						return _editor.AcceptsTab && (keyData & (Keys.Control | Keys.Alt)) == 0;
					case Keys.Escape:
						return _editor.AcceptsEscape;
					default:
						return base.IsInputKey(keyData);
				}
			}
		}

		/// <summary>The IntelliSense list; it does not take the focus from the text box.</summary>
		private sealed class CompletionList : ListBox
		{
			public CompletionList()
			{
				SetStyle(ControlStyles.Selectable, false);
				TabStop = false;
			}
		}
	}
}
