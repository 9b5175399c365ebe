/*
 * A serializable licence record that ties a registration ID to a software name, expiry time, tag
 * and remark. The constructor stamps RegTime with the current local time and starts LastRunTime at
 * that same value. LastRunTime is the only member that can change afterwards.
 */
using System;

namespace Jalbetor.License
{
    /// <summary>
    /// 许可证信息，序列化后保存为许可证文件
    /// </summary>
    [Serializable]
    public class LicInfo
    {
        /// <summary>
        /// The software name and remark are kept only as private fields, and no property exposes
        /// them.
        /// </summary>
        private readonly string _softName; //软件名称
        private readonly string _remark; //备注

        public LicInfo(string regID, string softName, DateTime stopTime, string tag, string remark)
        {
            RegID = regID;
            _softName = softName;
            StopTime = stopTime;
            Tag = tag;
            _remark = remark;
            RegTime = DateTime.Now;
            LastRunTime = RegTime;
        }
        /// <summary>
        /// 注册码
        /// </summary>
        public string RegID { get; }
        /// <summary>
        /// 注册时间
        /// </summary>
        public DateTime RegTime { get; }
        /// <summary>
        /// 到期时间
        /// </summary>
        public DateTime StopTime { get; }
        /// <summary>
        /// 最后运行时间
        /// </summary>
        public DateTime LastRunTime { get; set; }
        /// <summary>
        /// 标记
        /// </summary>
        public string Tag { get; }
    }
}
