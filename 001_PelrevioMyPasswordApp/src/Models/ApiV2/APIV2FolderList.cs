/*
 * Nests the folder list inside a Data object, giving the shape data.folders.
 */
using System.Collections.Generic;

namespace Pelrevio.MyPasswordApp.Models.ApiV2
{
    public class APIV2FolderList
    {
        public Data data { get; set; }
    }

    public class Data
    {
        public IList<Folder> folders { get; set; }
    }
}
