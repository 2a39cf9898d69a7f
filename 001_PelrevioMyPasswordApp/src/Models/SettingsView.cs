/*
 * A settings row made of a title icon glyph, title text and an action glyph; the empty constructor
 * leaves both glyphs as '\0' and the title null.
 */
namespace Pelrevio.MyPasswordApp.Models
{
    public class SettingsView
    {
        public SettingsView()
        {
        }
        public SettingsView(char icon, string title, char action)
        {
            TitleIcon = icon;
            Title = title;
            ActionIcon = action;
        }
        public char TitleIcon { get; set; }
        public string Title { get; set; }
        public char ActionIcon { get; set; }
    }
}
