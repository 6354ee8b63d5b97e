/*
 * Holds the parsed local metafile state for one project: its save location, project name, publish
 * date and a map from file path to patch info. Create builds an empty instance whose save path is
 * the project folder under the given path plus "metafile". LocalMetaData carries the same name,
 * date and entries as a plain list.
 */
using System.Collections.Generic;

using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader.Metafile
{
    internal class LocalParsedData
    {
        public string SavePath        { get; set; }
        public string ProjectName     { get; set; }
        public string PublishDate     { get; set; }
        public Dictionary<string, MetafilePatchInfo> FileList { get; set; }

        public bool Remove(string filePath)
        {
            // Returns false when the path is not a key in the map.
            return this.FileList.Remove(filePath);
        }

        public static LocalParsedData Create(string path, string projectName, string publishDate)
        {
            var localMetafileData = new LocalParsedData();
            localMetafileData.SavePath    = PathUtil.Combine(path, projectName, "metafile");
            localMetafileData.ProjectName = projectName;
            localMetafileData.PublishDate = publishDate;
            localMetafileData.FileList    = new Dictionary<string, MetafilePatchInfo>();
            return localMetafileData;
        }
    }

    internal class LocalMetaData
    {
        public string ProjectName;
        public string PublishDate;
        public List<MetafilePatchInfo> FileList;
    }
}
