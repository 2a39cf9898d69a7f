using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Controls
{
	/// <summary>
	/// A list view that asks for the next page when its last row appears, when pagination is on.
	/// Pages are counted from 1, the first load.
	/// </summary>
	public class ExtendedListView : ListView
	{
		public static readonly BindableProperty EnablePaginationProperty =
			BindableProperty.Create(nameof(EnablePagination), typeof(bool), typeof(ExtendedListView), false);

		public bool EnablePagination
		{
			get => (bool)GetValue(EnablePaginationProperty);
			set => SetValue(EnablePaginationProperty, value);
		}

		public event EventHandler<PageEventArgs> PageChanged;

		int currentPage = 1;
		object lastItemPaged;

		public ExtendedListView()
		{
			ItemAppearing += OnItemAppearing;
		}

		void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			var items = ItemsSource as IEnumerable;
			object lastItem = items?.Cast<object>().LastOrDefault();
			// Each last row asks once, so a page that adds nothing is not asked for again.
			if (!EnablePagination || lastItem == null || e.Item != lastItem || lastItem == lastItemPaged)
			{
				return;
			}

			lastItemPaged = lastItem;
			currentPage++;
			PageChanged?.Invoke(this, new PageEventArgs(currentPage));
		}
	}
}
