/*
 * Carries a page index as the data of a page event.
 */
using System;

namespace Pelrevio.MyPasswordApp.Controls
{
	public class PageEventArgs : EventArgs
	{
		public int PageIndex { get; set; }

		public PageEventArgs(int pageIndex)
		{
			PageIndex = pageIndex;
		}
	}
}
