/*
 * Describes a template type by id, name, icon string and category id. FolderType is derived from
 * the name once, in the constructor.
 */
using Pelrevio.MyPasswordApp.Services;

namespace Pelrevio.MyPasswordApp.Models
{
    public class TemplateType
    {
        [Realms.PrimaryKey]
        public long Id { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public long CategoryId { get; set; }
        public string FolderType { get; set; }

        public TemplateType(int id, string name, string icon, int categoryId)
        {
            Id = id;
            Name = name;
            Icon = icon;
            CategoryId = categoryId;
            // Computed only here, so later changes to Name do not update FolderType.
            FolderType = GetFolderType(name);
        }

        /// <summary>
        /// Exact, case-sensitive match: "Articles" gives "article", "Files" gives "file", and
        /// anything else, such as "articles", gives null.
        /// </summary>
        string GetFolderType(string name)
        {
            if (name == "Articles")
            {
                return "article";
            }
            if (name == "Files")
            {
                return "file";
            }
            return null;    
        }
    }
}
