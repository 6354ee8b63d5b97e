using LitJson;
using System;
using System.Collections.Generic;
using System.Text;
using Fenrivia.SmartDownloader.ThirdParty.Json;

namespace Fenrivia.SmartDownloader.Metafile
{
    /// <summary>
    /// 원격지의 metafile을 파싱하는 클래스.
    /// Json 라이브러리를 사용한다.
    /// </summary>
    internal class MetafileParser
    {
        private static readonly string TAG = "MetafileParser";

        /// <summary>
        /// 원격지의 metafile을 파싱하는 함수.
        /// Json 라이브러리를 사용한다.
        /// </summary>
        /// <param name="data">
        /// json으로 이루어진 string을 바이트 배열로 변환한 값
        /// </param>
        /// <param name="downloadConfig">
        /// 다운로드 대상 파일을 판별하는 설정
        /// </param>
        /// <returns>파싱되어 접근 가능한 ParsedData</returns>
        public ParsedData Parse(byte[] data, DownloadConfig downloadConfig)
        {
            // Any failure here is logged and queued as an error log with the raw metafile text,
            // and the method returns null.
            try
            {
                RootMetadata metadataRoot = new RootMetadata(data.ToJson());
                ParsedData parsedData = new ParsedData()
                {
                    ProjectName = metadataRoot.ProjectName,
                    PublishDate = metadataRoot.PublishDate,
                    ChecksumAlgorithm = metadataRoot.ChecksumAlgorithm,
                    FileList = new Dictionary<string, MetafilePatchInfo>(),
                    IsFileNotFound = false
                };

                JsonData installData = metadataRoot.Install;
                int installCount = installData.Count;
                for (int i = 0; i < installCount; ++i)
                {
                    JsonData installEntity = installData[i];
                    // Unlike fileInfo, rootpath and filename are read directly rather than through
                    // SafeGet.
                    string rootPath = (string)installEntity["rootpath"];

                    // An install entry without a fileInfo key is skipped instead of failing the
                    // parse.
                    JsonData fileInfoList = SafeGet(installEntity, "fileInfo");
                    if (fileInfoList == null)
                    {
                        continue;
                    }

                    int fileInfoCount = fileInfoList.Count;
                    for (int j = 0; j < fileInfoCount; ++j)
                    {
                        JsonData fileInfoEntity = fileInfoList[j];
                        string fileName = (string)fileInfoEntity["filename"];

                        // Only files the config selects are kept, so FileList can be a subset of
                        // the remote list.
                        if (downloadConfig.IsDownloadFile(rootPath, fileName))
                        {
                            // The key is "rootPath/fileName". A duplicate key makes Dictionary.Add
                            // throw, which fails the whole parse.
                            MetafilePatchInfo fileInfo = new MetafilePatchInfo()
                            {
                                RootPath = rootPath,
                                FileName = fileName,
                                FileSize = (int)fileInfoEntity["filesize"],
                                FileCompSize = (int)fileInfoEntity["filecompsize"],
                                FileVersion = (string)fileInfoEntity["fileversion"],
                                FileCheckSum = (int)fileInfoEntity["filechecksum"]
                            };
                            // file_info의 순서는 파일 생성 순서 혹은 파일 이름순으로 DataBaker에서 보내주기 때문에
                            // 리스트에 아이템 추가할 때마다 새로 정렬할 필요 없이
                            // 비슷한 파일이 있을 확률이 높은 서버 파일 리스트 순서를 그대로 둔 채로 dictionary에 추가한다.
                            // The order of file_info is determined based on the file creation order or file name,
                            // so there is no need to sort the list anew every time an item is added.
                            parsedData.FileList.Add(rootPath + "/" + fileName, fileInfo);
                        }
                    }
                }
                // True when no remote file matched the config, even if the server lists other
                // files. For example, if the config selects one file the server does not list,
                // FileList is empty and this is true. Also true when the config reports a
                // specified file as missing.
                parsedData.IsFileNotFound = parsedData.FileList.Count == 0 || downloadConfig.IsSpecifyFileNotFound;

                return parsedData;
            }
            catch (Exception e)
            {
                SmartDlLogger.Error(e.ToString());
                SmartDlLogSender.EnqueueErrorLog(TAG, "Fail to parse metafile", e, new Dictionary<string, string> {
                    { "txtMetafile", Encoding.UTF8.GetString(data) }
                });
                return null;
            }
        }

        /// <summary>
        /// Json Array 형태의 데이터를 안전하게 가져오는 함수.
        ///
        /// data로 넘어온 Json 데이터에 key가 없는 경우에는 null을 반환한다.
        /// </summary>
        /// <param name="data">metafile을 파싱한 구조체</param>
        /// <param name="key">조회할 목록의 key</param>
        /// <returns>Json Array 타입의 key로 조회된 목록(없으면 null)</returns>
        private static JsonData SafeGet(JsonData data, string key)
        {
            // Used for optional keys, so a missing one returns null rather than indexing a key
            // that is not there.
            if (!data.ContainsKey(key))
            {
                return null;
            }

            return data[key];
        }

        /// <summary>
        /// Metafile의 최상단 노드 파싱 구조체.
        /// </summary>
        private class RootMetadata
        {
            /// <summary>
            /// The properties read from this JSON on every access. Nothing is cached.
            /// </summary>
            private readonly JsonData metafileData;

            public RootMetadata(JsonData data)
            {
                this.metafileData = data;
            }

            public string ProjectName
            {
                get
                {
                    return (string)this.metafileData["projectName"];
                }
            }

            public string PublishDate
            {
                get
                {
					return (string)this.metafileData["pubdate"];
                }
            }

            public string ChecksumAlgorithm
            {
                get
                {
					return (string)this.metafileData["checksum_algorithm"];
                }
            }

            public JsonData Install
            {
                get
                {
					return this.metafileData["install"];
                }
            }
        }
    }
}
