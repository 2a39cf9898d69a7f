/*
 * Document models: APIDocument is a Realm-persisted record that Realm identifies by its Id primary
 * key, while the other classes wrap JSON payloads for a document list, free-form attribute
 * details, a name with tags, and a folder list.
 */
using Realms;
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models
{
    public class APIDocument :RealmObject
    {
        [PrimaryKey]
        public long Id { get; set; }
        public long Client_Id { get; set; }
        public string Label { get; set; }
        public string Client_Name { get; set; }
        public string Description { get; set; }
        public long TemplateId { get; set; }
        public long Folder_Id { get; set; }
        public string Type { get; set; }
        public string TemplateName { get; set; }
        public long TemplateTypeId { get; set; }
        public bool Accessible { get; set; }
    }

    public class APIDocumentList
    {
        public List<APIDocument> Results { get; set; }
    }

    public class APIDocumentAttributes
    {
        /// <summary>
        /// Values are untyped, so each holds whatever the deserializer produced for that entry.
        /// </summary>
        public Dictionary<string, object> Details { get; set; }
    }

    public class APIDocumentDetails
    {
        public string name { get; set; }
        public List<string> tags { get; set; }
    }

    public class APIDocumentFolder
    {
        public List<Folder> Results { get; set; }
    }
}
