/*
 * Holds a success flag, a message and an integer folder id.
 */
namespace Pelrevio.MyPasswordApp.Models.ApiV2
{
    public class APIV2FolderReturn
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public int FolderId { get; set; }
    }
}
