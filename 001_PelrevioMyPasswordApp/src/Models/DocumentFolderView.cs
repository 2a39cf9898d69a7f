/*
 * Wraps either a Folder or an APIDocument as one list row; the constructor used decides which one
 * is set. IsFolder is just whether FolderItem is non-null, and every other property branches on
 * it. Folders get SortOrder 0 and documents 1, so folders sort first. Folders are always
 * accessible and keep PageIndex at 0. A document's icon is found in two steps: its type selects a
 * template id from DocumentConstants.DocumentTypes, and that id selects a template icon from
 * DataStore.
 */
using Pelrevio.MyPasswordApp.Helpers;
using System.Linq;
using Xamarin.Forms;
using Pelrevio.MyPasswordApp.Services;

namespace Pelrevio.MyPasswordApp.Models
{
    public class DocumentFolderView
    {
        /// <summary>
        /// Stays 0 for folder rows because the setter ignores assigned values for them.
        /// </summary>
        int pageIndex = 0;

        public Folder FolderItem { get; set; }
        public APIDocument DocumentItem { get; set; }
        /// <summary>
        /// Only DocumentItem is set here, so IsFolder is false. With a null document both items are
        /// null, and any document branch then throws NullReferenceException.
        /// </summary>
        public DocumentFolderView(APIDocument document)
        {
            DocumentItem = document;
        }
        public DocumentFolderView(Folder folder)
        {
            FolderItem = folder;
        }

        public int PageIndex
        {
            get
            {
                return pageIndex;
            }
            set
            {
                // For folders the assigned value is dropped: setting 3 on a folder row leaves
                // PageIndex at 0, while on a document row it becomes 3.
                if (IsFolder)
                {
                    pageIndex = 0;
                }
                else
                {
                    pageIndex = value;
                }
            }
        }

        public string ClientName
        {
            get
            {
                // Reads DocumentItem without checking IsFolder, so this is only meaningful on
                // document rows.
                return DocumentItem.Client_Name;
            }
        }
        public bool IsFolder
        {
            get
            {
                return FolderItem != null;
            }
        }
        public int SortOrder
        {
            get
            {
                if (IsFolder)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }
        public char TypeIcon
        {
            get
            {
                if (IsFolder)
                {
                    return '\uF07B';
                }
                else
                {

                    // Takes the key of the first DocumentTypes entry whose value contains the
                    // document's type. With no match, FirstOrDefault yields a default entry whose
                    // Key is the default of its type.
                    var templateId = DocumentConstants.DocumentTypes.Where(x => x.Value.Contains(DocumentItem.Type)).FirstOrDefault().Key;
                    // char.Parse needs Icon to be exactly one character; a null, empty or longer
                    // string throws.
                    return char.Parse(DataStore.GetTemplateTypes().Find(x => x.Id == templateId).Icon);
                }
            }
        }
        public Color TypeIconColor
        {
            get
            {
                if (IsFolder)
                {
                    // Colors are looked up by key in Application.Current.Resources and unboxed, so
                    // each of the three keys must hold a Color.
                    return (Color)Application.Current.Resources["ColorPrimary"];
                }
                else
                {
                    if (IsAccessible)
                    {
                        return (Color)Application.Current.Resources["ColorSecondary"];
                    }
                    else
                    {
                        return (Color)Application.Current.Resources["InAccesibleColor"];
                    }
                }
            }
        }
        public char ActionIcon
        {
            get
            {
                if (IsFolder)
                {
                    return '\uF054';
                }
                else
                {
                    // Inaccessible documents get a space as their action glyph, so no action icon
                    // is shown.
                    if (IsAccessible)
                    {
                        return '\uF142';
                    }
                    return ' ';
                }
            }
        }

        public string Title
        {
            get
            {
                if (IsFolder)
                {
                    return FolderItem.Name;
                }
                else
                {
                    // Null or empty labels become "", so a document title is never null; a folder
                    // title is its Name, which can be null.
                    if (string.IsNullOrEmpty(DocumentItem.Label))
                    {
                        return "";
                    }
                    else
                    {
                        return DocumentItem.Label;
                    }
                }
            }
        }
        public string Description
        {
            get
            {
                if (!IsFolder)
                {
                    if (string.IsNullOrEmpty(DocumentItem.Description))
                    {
                        return "";
                    }
                    else
                    {
                        return DocumentItem.Description;
                    }
                }
                else
                {
                    return "";
                }
            }
        }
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
                    return DocumentItem.Client_Id;
                }
            }
        }
        public long FolderId
        {
            get
            {
                // Documents report folder id 0.
                if (IsFolder)
                {
                    return FolderItem.Id;
                }
                else
                {
                    return 0;
                }
            }
        }
        public bool IsAccessible
        {
            get
            {
                // Folders are always accessible, while documents use the Accessible flag of their
                // APIDocument.
                if (IsFolder)
                {
                    return true;
                }
                else
                {
                    return DocumentItem.Accessible;
                }
            }
        }
    }
}
