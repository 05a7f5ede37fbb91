namespace HAUtility.DataDefinition
{
    /// <summary>
    /// Separates an HA shutdown made by the user from one caused by a fault.
    /// </summary>
    public enum HAClientDisableMode
    {
        //DISABLE 은 사용자가 직접 HA 기능을 비활성화 시킨 경우
        DISABLE = 0,
        //FAILURE 는 네트워크/ 레디스서비스 / 서버다운 등의 문제로 HA 기능이 실행할 수 없는 경우
        FAILURE = 1
    }
}
