namespace Library
{
    /// <summary>
    /// Fixed addresses Account uses to build full avatar image addresses from stored values.
    /// </summary>
    public class SourceConfig
    {
        /// <summary>
        /// 当前版本
        /// </summary>
        internal const string Version = "0.1.0";

        /// <summary>
        /// CDN路径
        /// </summary>
        internal const string CdnPath = "http://cdn.example";

        /// <summary>
        /// 默认的HeadImg
        /// </summary>
        internal const string DefaultAvatar = "http://cdn.example/default/avatar.png";


    }
}
