namespace Pelrevio.MyPasswordApp.Droid
{
	public partial class Resource
	{
		public partial class Id
		{
			public const int app_name = 2131361792;
			
			public const int btnOpenList = 2131361793;
			
			public const int closeButton = 2131361794;
			
			public const int entry_username = 2131361795;
			
			public const int listViewSuggestions = 2131361796;
			
			public const int textViewCredentialDescription = 2131361797;
			
			public const int textViewCredentialUsername = 2131361798;
			
			public const int textViewNoCredentials = 2131361799;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		
		public partial class Layout
		{
			public const int autofill_item = 2131492864;
			
			public const int autofill_with_password = 2131492865;
			
			public const int keyboard_autofill_item = 2131492866;
			
			public const int list_item_credential = 2131492867;
			
			public const int view_overlay_autofill = 2131492868;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
	}
}
