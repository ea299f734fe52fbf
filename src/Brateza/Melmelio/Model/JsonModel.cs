namespace Brateza.Melmelio.Model
{
    /// <summary>
    /// Response wrapper: Data is meaningful only when IsError is false, Message carries extra text.
    /// </summary>
    public class JsonModel<T>
    {
        #region Public Properties (3) 

        /// <summary>
        /// 是否发生了错误
        /// </summary>
        public bool IsError { get; set; }

        /// <summary>
        /// json的数据部分
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// 附加消息
        /// </summary>
        public string Message { get; set; }

        #endregion Public Properties 
    }
}
