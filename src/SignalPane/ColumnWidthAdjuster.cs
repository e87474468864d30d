using System;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.Trace.SignalPane {
	/// <summary>The trace subset prose states that "witin a signal pane, all
	/// rows must display the value of all values with the same width". 
	/// "The width of a value column can be adjusted via drag and drop.
	/// The width of the cursor views is automatically aligned with the width
	/// pof the columns..."</summary>
	/// <remarks>This public class implements a service that assists the making
	/// definitions of a TreetableView the columnwith of which can be calculated
	/// automatcially based upon designer-defined default percentages.</remarks>
	public class ColumnWidthAdjuster {
		/// <summary>
		/// Stores the designer defaults apart from the live percentages, which change when the user
		/// drags a column.
		/// </summary>
		private int[] _colWidthPercentageDefaults;
		private int[] _colWidthPercentages;
		private readonly TreeTableView _ttv;

		private bool _bDuringAutomaticColumnWidthAdjustment;

		/// <summary>
		/// public constructor that sets the column with percentages initially.
		/// </summary>
		/// <param name="ttv">the controlled treetable view</param>
		/// <param name="defaultColumnWidthPercentages">initial array of default width percentages.</param>
		public ColumnWidthAdjuster(TreeTableView ttv, params int[] defaultColumnWidthPercentages) {
			if (ttv == null) {
				throw new ArgumentNullException("ttv");
			}

			if (defaultColumnWidthPercentages == null) {
				throw new ArgumentNullException("defaultColumnWidthPercentages");
			}

			_ttv = ttv;
			// Handlers are never detached, so this object lives as long as the view.
			_ttv.SizeChanged += OnTreeTableViewSizeChanged;
			_ttv.ColumnWidthChanged += OnTreeTableViewColumnWidthChanged;

			UpdateDefaultColumnWidthPercentages(defaultColumnWidthPercentages);
		}

		/// <summary>Enables to update the column width percentages.
		/// The method SetColumnsWidths must be applied thereafter.
		/// </summary>
		/// <param name="defaultColumnWidthPercentages">array of column widths in %</param>
		public void UpdateDefaultColumnWidthPercentages(
			params int[] defaultColumnWidthPercentages) {
			_colWidthPercentageDefaults = new int[defaultColumnWidthPercentages.Length];
			Array.Copy(defaultColumnWidthPercentages, _colWidthPercentageDefaults,
				_colWidthPercentageDefaults.Length);
			SetDefaultColumnWidthsPercentages();
		}

		/// <summary>Method for setting the column widths according to the 
		/// settings defined by the designer via SetDefaultColumnWidthsPercentage</summary>
		public void SetColumnsWidths() {
			// The loop uses the length of the percentages array. If there are fewer columns than
			// entries, Columns[i] throws in release builds, where the assert is gone.
			if (_ttv.Columns.Count == 0) {
				return;
			}

			Debug.Assert(_ttv.Columns.Count == _colWidthPercentageDefaults.Length,
				string.Format("The number of elements in array {0} does not match the effective number of columns of {1}",
					_colWidthPercentageDefaults, _ttv));

			float availableWidth = AvailableWidth;
			try {
				_bDuringAutomaticColumnWidthAdjustment = true;
				_ttv.BeginUpdate();
				for (int i = 0; i < _colWidthPercentages.Length; i++) {
					// Example: a view 405 wide gives 400 available. At 30% the column is 120 wide,
					// and the fraction is truncated.
					_ttv.Columns[i].Width = (int)((availableWidth * _colWidthPercentages[i]) / 100.0);
				}
			}
			finally {
				_ttv.EndUpdate();
				_bDuringAutomaticColumnWidthAdjustment = false;
			}
		}

		/// <summary>
		/// Five pixels are held back from the view width before percentages are applied.
		/// </summary>
		private float AvailableWidth {
			get {
				return _ttv.Width - 5;
			}
		}

		private void SetDefaultColumnWidthsPercentages() {
			_colWidthPercentages = new int[_colWidthPercentageDefaults.Length];
			for (int i = 0; i < _colWidthPercentageDefaults.Length; i++) {
				_colWidthPercentages[i] = _colWidthPercentageDefaults[i];
			}
		}

		/* ========================================================== *
		 *                     eventhandlers                          *
		 * ========================================================== */

		private void OnTreeTableViewSizeChanged(object sender, EventArgs e) {
			SetColumnsWidths();
		}

		private void OnTreeTableViewColumnWidthChanged(object sender, EventArgs e) {
			// This event is raised also if we resize columns ourselves.
			// To avoid recursive calls to SetColumnWidths we need to ignore this case.
			if (!_bDuringAutomaticColumnWidthAdjustment) {
				float avW = AvailableWidth;
				int iCountColumns = _ttv.Columns.Count;

				for (int i = 0; i < iCountColumns; i++) {
					// Converts the width back to a percentage. For example, 120 of 400 gives 30.
					// If there are more columns than stored percentages, this throws.
					float width = _ttv.Columns[i].Width * 100 / avW;
					_colWidthPercentages[i] = (int)Math.Round((double)width);
				}
			}
		}
	}
}
