namespace Fenrivia.SmartDownloader.Constant {
    /// <summary>
    /// Result codes returned by the server in the API response header.
    /// </summary>
    internal enum ApiResultCode {
        SUCCESS = 0,

        SHUTDOWN_ALREADY_EXECUTING = 500,
        SHUTDOWN_NOT_ENABLE = 501,
        SHUTDOWN_NOT_AUTHENTICATE = 502,

        /// <summary>
        /// Codes are grouped by hundreds: 5xx shutdown, 6xx session, 7xx service and storage, 8xx
        /// request, 9xx system.
        /// </summary>
        SESSION_EXPIRED = 600,

        APPKEY_VERIFY_FAILURE = 700,
        NOT_EXIST_SERVICE = 701, // 서비스가 존재하지 않습니다
        DB_ERROR = 702, //일시적인 문제로 데이터베이스를 확인할 수 없습니다
        NOT_EXIST_DATA = 703, // 데이터가 존재하지 않습니다
        NOT_EXIST_TOKEN = 704, // Access Key가 잘못되었습니다
        SERVICE_STATE_ERROR = 705, // 서비스 상태가 올바르지 않습니다
        OBJECT_STORAGE_UPLOAD_ERROR = 706, // Object Storage 업로드 에러입니다
        REGISTER_PUBLISH_JOB_ERROR = 707, //배포 등록 도중 에러입니다. 잠시 후 다시 시도해 주세요
        SERVICE_INACTIVATED = 708, // 구동중인 서비스가 없습니다.
        TC_CDN_PURGE_ERROR = 709, // TC CDN 퍼지중에 에러입니다.

        MODULE_UNDEFINED = 800,
        ERROR_WRONG_PATH = 801, // 잘못된 경로
        DUPLICATED_ERROR = 802, // key가 일치하는 데이터가 이미 존재합니다
        INVALID_PARAM = 803, // 잘못된 파라미터
        REQUEST_TIMEOUT = 804,
        RESOURCE_STILL_IN_USE = 805, // 서비스 삭제 요청을 했지만, 현재 서비스에서 사용중인 Resource 가 있어 삭제할 수 없음.

        SYSTEM_ERROR = 900,
    }
}
