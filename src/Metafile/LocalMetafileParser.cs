/*
 * Loads and stores the local metafile as JSON through LitJson. Parse turns the file into a
 * LocalParsedData keyed by root path and file name, and both Save overloads serialize the same
 * LocalMetaData shape back to disk.
 */
using LitJson;
using System;
using System.IO;
using System.Collections.Generic;
using Fenrivia.SmartDownloader.Util;

namespace Fenrivia.SmartDownloader.Metafile
{
    /// <summary>
    /// 로컬(SAVE_PATH_ROOT/ProjectName/metafile)의 MetaFile을 파싱하는 클래스.
    /// </summary>
    internal static class LocalMetafileParser
    {
        private const string METAFILE_NAME = "metafile";

        public static LocalParsedData Parse(string path, string projectName)
        {
            string contents;

            string savePath = PathUtil.Combine(path, projectName, METAFILE_NAME);
            // Any read failure, a missing file included, is logged at debug level and returns
            // null, so null means there is no usable local metafile.
            try
            {
                contents = File.ReadAllText(savePath);
            }
            catch (FileNotFoundException)
            {
                SmartDlLogger.Debug("CheckLoadMetaTime meta file not found");
                return null;
            }
            catch (Exception)
            {
                SmartDlLogger.Debug("CheckLoadMetaTime meta file load failed exception");
                return null;
            }

            try
            {
                LocalMetaData metafileJsonData = JsonMapper.ToObject<LocalMetaData>(contents);
                LocalParsedData parsedData = new LocalParsedData()
                {
                    SavePath = savePath,
                    ProjectName = metafileJsonData.ProjectName,
                    PublishDate = metafileJsonData.PublishDate,
                    FileList = new Dictionary<string, MetafilePatchInfo>()
                };

                // Keys are RootPath + "/" + FileName, so "data" and "a.bin" give "data/a.bin". A
                // duplicate key makes Add throw, and that error, like a missing file list, is
                // caught below and makes the whole parse return null.
                int fileCount = metafileJsonData.FileList.Count;
                for (int i = 0; i < fileCount; ++i)
                {
                    MetafilePatchInfo info = metafileJsonData.FileList[i];
                    parsedData.FileList.Add(info.RootPath + "/" + info.FileName, info);
                }

                return parsedData;
            }
            catch (Exception e)
            {
                SmartDlLogger.Error(string.Format("CheckLoadMetaTime meta file parse exception ({0}, {1})", e.GetType(), e.Message));
                return null;
            }
        }

        /// <summary>
        /// Writes to the SavePath recorded by Parse and rebuilds the list from the dictionary
        /// values. Write errors are not caught here and reach the caller.
        /// </summary>
        public static void Save(LocalParsedData originData)
        {
            LocalMetaData data = new LocalMetaData()
            {
                ProjectName = originData.ProjectName,
                PublishDate = originData.PublishDate,
                FileList = new List<MetafilePatchInfo>(originData.FileList.Values)
            };
            string str = JsonMapper.ToJson(data);
            // Every doubled comma in the serialized text is collapsed to one before the file is
            // written.
            str = str.Replace(",,", ",");
            File.WriteAllText(originData.SavePath, str);
        }

        public static void Save(string path, string projectName, string publishDate, List<MetafilePatchInfo> patchList)
        {
            LocalMetaData data = new LocalMetaData()
            {
                ProjectName = projectName,
                PublishDate = publishDate,
                FileList = patchList
            };

            string str = JsonMapper.ToJson(data);
            str = str.Replace(",,", ",");
            // Writes to the same path that Parse reads for this path and project name.
            File.WriteAllText(PathUtil.Combine(path, projectName, METAFILE_NAME), str);
        }
    }
}
