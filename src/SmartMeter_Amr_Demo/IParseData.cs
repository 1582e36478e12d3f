namespace SmartMeter_Amr_Demo
{
    /// <summary>
    /// 所有解析器的接口: checks a frame and reads it as JSON.
    /// </summary>
    public interface IParseData
    {
        /// <summary>
        /// 0 for a good frame; otherwise the parser's own result code.
        /// </summary>
        int CheckData(byte[] bytes);

        /// <summary>
        /// The frame's reading as JSON.
        /// </summary>
        string GetJSON(byte[] bytes, string options);
    }
}
