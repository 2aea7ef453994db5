using System;
using System.Runtime.Serialization;   

namespace Kingdee.DRAVEZA.AccMobWeb.AcctInfoAPI
{
    /// <summary>
    /// 帐套数据结构
    /// </summary>
    [Serializable]
    [DataContract]
    public class AcctInfoData
    {
        /// <summary>
        /// 帐套显示名称
        /// </summary>
        [DataMember]
        public string AcctName { get; set; }

        /// <summary>
        /// 帐套数据库连接字符串
        /// </summary>
        public string DBCnnStr { get; set; }

        /// <summary>
        /// 帐套代码
        /// </summary>
        [DataMember]
        public string AcctNumber { get; set; }

        /// <summary>
        /// 帐号ID
        /// </summary>
        [DataMember]
        public string AcctID { get; set; }

        /// <summary>
        /// 公司名称
        /// </summary>
        [DataMember]
        public string CompanyName { get; set; }

        /// <summary>
        /// Holds the value exactly as set. It may be null or any text.
        /// </summary>
        private string m_IsDefault;

        /// <summary>
        /// 是否默认的账套
        /// </summary>
        [DataMember]
        public string IsDefault
        {
            get
            {
                // Only null, "0" or "false" in any letter case count as not default. Every other
                // value reads as "1", so "True" and "yes" both give "1".
                if (m_IsDefault == null || m_IsDefault == "0" || m_IsDefault.ToLower() == "false")
                {
                    return "0";
                }
                else
                {
                    return "1";
                }
            }
            // The raw value is stored unchanged and normalised only on read. Serialization goes
            // through the getter, so the wire value is always "0" or "1", whatever was set or
            // deserialized.
            set { m_IsDefault = value; }
        }

        /// <summary>
        /// 账套加密字符串
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// 数据库名
        /// </summary>
        [DataMember]
        public string DBName { get; set; }

        /// <summary>
        /// 账套版本
        /// </summary>
        [DataMember]
        public string Edition { get; set; }

        /// <summary>
        /// 账套行业类型
        /// </summary>
        [DataMember]
        public string IndustryType { get; set; }

        /// <summary>
        /// 真实账套id
        /// </summary>
        [DataMember]
        public string ID { get; set; }

        /// <summary>
        /// 账套openid
        /// </summary>
        [DataMember]
        public string OpenID { get; set; }

        /// <summary>
        /// 用户id
        /// </summary>
        [DataMember]
        public string UserID { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// 账套用户密码
        /// </summary>
        [DataMember]
        public string UserPassword { get; set; }
    }
}
