using System;

namespace HAUtility.DataDefinition
{
    /// <summary>
    /// Codes begin at 1000, so the numeric value is not the number in the name: ERROR_0026 is 1026
    /// and ERROR_1000 is 2000.
    /// </summary>
    public enum ERROR_CODE
    {
        /* FROM  ~ TO */
        /* ERROR_1000 ~ ERROR_2000 : HA관련 오류 */
        ERROR_0000 = 1000,  // 정상
        ERROR_0001 = 1001,  // 이미 초기화를 수행하였습니다.
        ERROR_0002 = 1002,  // Redis 연결서버 생성오류
        ERROR_0003 = 1003,  // Redis 접속오류
        ERROR_0004 = 1004,  // Active 전환
        ERROR_0005 = 1005,  // Standby 전환
        ERROR_0006 = 1006,  // 이미 접속되어 실행중입니다.
        ERROR_0007 = 1007,  // Redis Disconnected - Exception 발생
        ERROR_0008 = 1008,  // Publish Message Failue - Exception 발생
        ERROR_0009 = 1009,  // Publish Message Failue - 응답 없음
        ERROR_0010 = 1010,  // Publish Message Failue - 잘못된 응답
        ERROR_0011 = 1011,  // HA 동작을 위한 설정이 잘못됨
        ERROR_0012 = 1012,  // 관련 프로세스가 실행중이 아님
        ERROR_0013 = 1013,  // Redis 연결과 끊어짐
        ERROR_0014 = 1014,  // 레디스 서비스가 실행중이 아닙니다.
        ERROR_0015 = 1015,  // 연결되지 않습니다.
        ERROR_0016 = 1016,  // 대상 서버의 레디스 서비스가 실행중이 아닙니다..
        ERROR_0017 = 1017,  // Redis 메시지 처리 예외오류
        ERROR_0018 = 1018,  // NIC 상태 비정상
        ERROR_0019 = 1019,  // NIC 상태 정상
        ERROR_0020 = 1020,  // ACTIVE 이중화 대상 장비없음
        ERROR_0021 = 1021,  // CallBack Function 이 할당되지 않았습니다.
        ERROR_0022 = 1022,  // 이전 접속서버가 실행중이 아닙니다.
        ERROR_0023 = 1023,  // 이중화 기능 실행실패
        ERROR_0024 = 1024,  // 이중화 기능 중지 실패
        ERROR_0025 = 1025,  // HA 운영모드 설정 실패
        ERROR_0026 = 1026,  // 이중화 설정 로드 실패
        ERROR_0027 = 1027,  // 이중화 설정 파일 없음
        ERROR_0028 = 1028,  // 이중화 설정 값 유효성 오류
        ERROR_0029 = 1029,  // HA 설정 파일 읽기 오류
        ERROR_0030 = 1030,  // HA 설정 파일 읽기 오류
        ERROR_0031 = 1031,  // 파일 서버 연동 인터페이스 에러 발생
        ERROR_0032 = 1032,  // 파일 서버 연동 인터페이스 문제 발생 
        ERROR_0033 = 1033,
        ERROR_0034 = 1034,
        ERROR_0035 = 1035,
        ERROR_0036 = 1036,
        ERROR_0037 = 1037,
        ERROR_0038 = 1038,
        ERROR_0039 = 1039,
        ERROR_0040 = 1040,
        ERROR_0041 = 1041,
        ERROR_0042 = 1042,
        ERROR_0043 = 1043,
        ERROR_0044 = 1044,
        ERROR_0045 = 1045,
        ERROR_0046 = 1046,
        ERROR_0047 = 1047,

        /* ERROR_0048 : 서비스의 설정(Config) 파일 스키마를 결정할 수 없음 */
        ERROR_0048 = 1048,

        // 경고 : 서비스 중지
        // HA 운영모드가 설정되지 않아 기능을 수행할 수 없습니다.
        ERROR_1000 = 2000,
        // 경고 : 서비스 중지
        // 비정상 연결에 의해 다시 연결하였습니다. 백업 Client 서버 장애로 추정됩니다.
        ERROR_1001 = 2001,
        // 경고 : 서비스 중지
        // 먼저 연결한 Active Client 서버에 문제가 발생하여 Standby Client 프로세스가 동작합니다.
        ERROR_1002 = 2002,
        // 경고 : 서비스 중지
        // Active Client 가 연결되어 있지 않아 Standby Client 프로세스가 동작합니다.
        ERROR_1003 = 2003,
        // 경고 : 서비스 중지
        // Active Client 서버에 문제가 발생하였습니다. Standby Client 가 Active 로 전환하겠습니다.
        ERROR_1004 = 2004,
        // 경고 : 서비스 중지
        // RedisDown 경고
        ERROR_1005 = 2005,

        ERROR_2002 = 3002,
        ERROR_2005 = 3005,
    }
}
