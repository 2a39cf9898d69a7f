/*
 * Defines records stored in Realm for clients, credentials and credential types, plus a wrapper
 * that is not stored and shows either a credential or a folder as one list row. Credential is also
 * filled from JSON. Its nested client object is ignored by Realm, but its setter copies the
 * client's id and name into stored columns. CredentialFolderView works out titles, icons, colors,
 * sort order and vault membership from whichever item it wraps. The Belongs*, ClientName and
 * HasTotp properties read CredentialItem without checking IsFolder, so they only work on
 * credential rows. Preserve keeps members from being stripped by the linker.
 */
using Realms;

using Newtonsoft.Json;
using Pelrevio.MyPasswordApp.Models.ApiV2;
using Xamarin.Forms;
using System.ComponentModel;

namespace Pelrevio.MyPasswordApp.Models
{
    [Preserve(AllMembers = true)]
    public class Client : RealmObject
    {
        [PrimaryKey, Preserve]
        public long Id { get; set; }

        [Preserve]
        public string Name { get; set; }


        [Preserve]
        public string Email { get; set; }

        [Preserve]
        public string Phone { get; set; }

        [Preserve]
        public string Autotask_Id { get; set; }

        [Preserve]
        public string Connectwise_Id { get; set; }

        [Preserve]
        public int AD { get; set; }

        [Preserve]
        public int State_Id { get; set; }

        [Preserve]
        public bool IsVault { get; set;}

        [Preserve]
        public bool Is_Company_Vault { get; set; }

        /// <summary>
        /// Being nullable lets a stored client hold no value here, which is distinct from false.
        /// </summary>
        [Preserve]
        public bool? Login_Enabled { get; set; }

        [Preserve]
        public int SortOrderId { get; set; }
    }
    [Preserve(AllMembers = true)]
    public class Credential : RealmObject
    {
        [PrimaryKey, JsonProperty("id"), Preserve]
        public long Id { get; set; }

        /// <summary>
        /// Members without JsonProperty, such as Pass_Id, Password and Client_Id, are bound by
        /// Newtonsoft's default matching on the property name, which ignores case.
        /// </summary>
        [Preserve]
        public long Pass_Id { get; set; }


        [Preserve]
        public string Password { get; set; }

        [JsonProperty("username"), Preserve]
        public string Username { get; set; }

        [JsonProperty("description"), Preserve]
        public string Description { get; set; }

        [JsonProperty("credentialTypeName"), Preserve]
        public string Credential_Name { get; set; }

        [JsonProperty("credentialTypeId"), Preserve]
        public long CredentialId { get; set; }

        [JsonProperty("totp"), Preserve]
        public bool Totp { get; set; }

        [JsonProperty("folderId"), Preserve]
        public long Folder_Id { get; set; }

        [JsonProperty("url"), Preserve]
        public string URL { get; set; }

        [JsonProperty("notes"), Preserve]
        public string Notes { get; set; }

        [JsonProperty("isInMyVault"), Preserve]
        public bool IsVault { get; set; }

        /// <summary>
        /// Setting this copies the nested client's id and name into the persisted Client_Id and
        /// Client_Name, so those stay filled after the ignored object is dropped. A null value
        /// leaves no client: a zero Client_Id and no Client_Name.
        /// </summary>
        [JsonProperty("client"), Realms.Ignored]
        public PasswordListClient client {
            get { return _client; }
            set {
                _client = value;
                Client_Id = value?.id ?? 0;
                Client_Name = value?.name;
            }
        }
        /// <summary>
        /// Realm does not store this field, so an instance read back from Realm has a null client
        /// while Client_Id and Client_Name keep their stored values.
        /// </summary>
        private PasswordListClient _client;

        [Preserve]
        public bool Is_Company_Vault { get; set; }

        [Preserve]
        public string Display_URL { get; set; }

        [Preserve]
        public string Formatted_URL { get; set; }

        /// <summary>
        /// These properties only have getters, so Realm does not store them. Each read recomputes
        /// them from the stored fields.
        /// </summary>
        public bool IsURLNotEmpty
        {
            get{ return !string.IsNullOrEmpty(URL);}
        }

        public bool IsFolderNotEmpty
        {
            // A Folder_Id of zero means no folder. This is also what a JSON record without
            // folderId leaves, since zero is the default for long.
            get { return Folder_Id !=0;}
        }

        public bool IsNotesNotEmpty
        {
            get { return !string.IsNullOrEmpty(Notes); }
        }

        public bool IsUserNotEmpty
        {
            get { return !string.IsNullOrEmpty(Username); }
        }

        public bool IsTypeNotEmpty
        {
            get { return !string.IsNullOrEmpty(Credential_Name); }
        }

        [Preserve]
        public long Client_Id { get; set; }

        [Preserve]
        public string Client_Name { get; set; }

    }


    /// <summary>
    /// Each constructor sets only one of the two items and leaves the other null. IsFolder tests
    /// FolderItem, so a view built from a credential is never a folder.
    /// </summary>
    public class CredentialFolderView
    {
        public Credential CredentialItem { get; set; }
        public Folder FolderItem { get; set; }

        public CredentialFolderView(Credential credential)
        {
            CredentialItem = credential;
        }

        public CredentialFolderView(Folder folder)
        {
            FolderItem = folder;
        }

        /// <summary>
        /// These three flags split the two vault booleans. False/false is a client credential,
        /// true/false is my vault and false/true is the company vault. A credential with both flags
        /// true matches none of them, so all three return false.
        /// </summary>
        public bool BelongsToMyVault
        {
            get
            {
                if(CredentialItem.IsVault==true && CredentialItem.Is_Company_Vault == false)
                {
                    return true;
                }
                return false;
            }
        }

        public bool BelongsToCompanyVault
        {
            get
            {
                if (CredentialItem.IsVault == false && CredentialItem.Is_Company_Vault == true)
                {
                    return true;
                }
                return false;
            }
        }

        public bool BelongsToClient
        {
            get
            {
                if (CredentialItem.IsVault == false && CredentialItem.Is_Company_Vault == false)
                {
                    return true;
                }
                return false;
            }
        }

        public string ClientName
        {
            get { return CredentialItem.Client_Name; }
        }


        public bool IsFolder
        {
            get
            {
                return FolderItem != null;
            }
        }

        /// <summary>
        /// Folders get 0 and credentials get 1, so an ascending sort on this value lists folders
        /// before credentials.
        /// </summary>
        public int SortOrder
        {
            get
            {
                if (IsFolder == true)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// This returns one of two fixed characters depending on IsFolder. ActionIcon below follows
        /// the same pattern.
        /// </summary>
        public char TypeIcon
        {
            get
            {
                if (IsFolder == true)
                {
                    return '\uF07B';
                }
                else
                {
                    return '\uF084';
                }
            }
        }

        public bool HasTotp
        {
            get { return CredentialItem.Totp; }
        }

        /// <summary>
        /// The colors are looked up on every read. This needs Application.Current to be set and
        /// Color values under both resource keys, otherwise the lookup or cast throws.
        /// </summary>
        public Color TypeIconColor
        {
            get
            {
                if (IsFolder == true)
                {
                    return (Color)Application.Current.Resources["ColorPrimary"];
                }
                else
                {                    
                    return (Color)Application.Current.Resources["ColorSecondary"];
                }
            }
        }

        public char ActionIcon
        {
            get
            {
                if (IsFolder == true)
                {
                    return '\uF054';
                }
                else
                {
                    return '\uF142';
                }
            }
        }

        /// <summary>
        /// Folders get an empty title because Description carries the folder name. A credential
        /// whose Username is null or "" shows "No Username".
        /// </summary>
        public string Title
        {
            get
            {
                if (!IsFolder)
                {
                    if (string.IsNullOrEmpty(CredentialItem.Username))
                    {
                        return "No Username";
                    }
                    else
                    {
                        return CredentialItem.Username;
                    }
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// For a credential with Description "VPN", this returns "VPN", and an empty description
        /// gives "No Description". For a folder view it returns FolderItem.Name unchanged, which
        /// may be null.
        /// </summary>
        public string Description
        {
            get
            {
                if (!IsFolder)
                {
                    if (string.IsNullOrEmpty(CredentialItem.Description))
                    {
                        return "No Description";
                    }
                    else
                    {
                        return CredentialItem.Description;
                    }
                }
                else
                {
                    return FolderItem.Name;
                }
            }
        }
        
        /// <summary>
        /// This reads Client_Id from whichever item the view wraps, so folder and credential rows
        /// can be filtered by client the same way. A credential with no client gives 0.
        /// </summary>
        public long ClientId
        {
            get
            {
                if (IsFolder)
                {
                    return FolderItem.Client_Id;
                }
                else
                {
                    return CredentialItem.Client_Id;
                }
            }
        }
    }

    /// <summary>
    /// Stores a credential type's Id and Name. Credential keeps its own CredentialId and
    /// Credential_Name as plain values, not as a Realm link to this class.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CredentialType : RealmObject
    {
        [PrimaryKey, Preserve]
        public long Id { get; set; }

        [Preserve]
        public string Name { get; set; }
    }
}
