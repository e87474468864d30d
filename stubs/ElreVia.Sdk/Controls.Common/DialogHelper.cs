// Stand-in for the host IDE's dialog helpers: not the real one. It holds only the members the Trace plug-in
// calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.Controls.Common
{
	/// <summary>
	/// Remembers the size, position and window state of dialogs under a key, for the rest of the
	/// session.
	/// </summary>
	public static class DialogHelper
	{
		private static readonly Dictionary<Guid, KeyValuePair<Rectangle, FormWindowState>> s_states =
			new Dictionary<Guid, KeyValuePair<Rectangle, FormWindowState>>();

		public static void StoreState(Form form, Guid gdKey)
		{
			Rectangle bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
			FormWindowState state = form.WindowState == FormWindowState.Maximized ? FormWindowState.Maximized : FormWindowState.Normal;
			lock (s_states)
			{
				s_states[gdKey] = new KeyValuePair<Rectangle, FormWindowState>(bounds, state);
			}
		}

		/// <summary>
		/// Applies the state stored under the key, if any. The stored position is only used while it
		/// is still on a screen; otherwise just the size is restored.
		/// </summary>
		public static void RestoreStateWithPosition(Form form, Guid gdKey)
		{
			KeyValuePair<Rectangle, FormWindowState> stored;
			lock (s_states)
			{
				if (!s_states.TryGetValue(gdKey, out stored))
				{
					return;
				}
			}
			Rectangle bounds = stored.Key;
			bool bOnScreen = false;
			foreach (Screen screen in Screen.AllScreens)
			{
				bOnScreen |= screen.WorkingArea.IntersectsWith(bounds);
			}
			if (bOnScreen)
			{
				form.StartPosition = FormStartPosition.Manual;
				form.Bounds = bounds;
			}
			else
			{
				form.Size = bounds.Size;
			}
			form.WindowState = stored.Value;
		}
	}
}
