namespace Pelrevio.MyPasswordApp.Droid
{
	public partial class Resource
	{
		public partial class Attribute
		{
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Attribute()
			{
			}
		}
		
		public class Boolean
		{
			public const int abc_action_bar_embed_tabs = 2131034112;
			
			public const int abc_config_actionMenuItemAllCaps = 2131034113;
			public const int config_materialPreferenceIconSpaceReserved = 2131034114;
			public const int is_tablet = 2131034115;
			
			public const int mtrl_btn_textappearance_all_caps = 2131034116;
			
			static Boolean()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Boolean()
			{
			}
		}
	}
}
