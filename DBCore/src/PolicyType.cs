namespace DBCore
{
    /// <summary>
    /// Filter that blocked a request; the numbers are the PolicyType values DBWriter and
    /// BackTracking read from a blocked record.
    /// </summary>
    public enum PolicyType
    {
        AntiPhishing = 0,
        DownloadControl = 1,
        WebGrade = 2,
        AntiVirus = 3
    }
}
