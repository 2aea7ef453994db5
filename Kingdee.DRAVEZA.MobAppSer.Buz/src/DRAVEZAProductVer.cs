/*
 * Holds product version details behind the IProductVer contract as five string properties, each a
 * plain get/set over its own private field with no checks or conversion, so whatever a caller
 * assigns, including null, is returned unchanged.
 */
using System;

namespace Kingdee.DRAVEZA.MobAppSer.Buz
{
    /// <summary>
    /// 本产品版本信息
    /// </summary>
    public class DRAVEZAProductVer:IProductVer
    {
        /// <summary>
        /// Starts as an empty string rather than null, so MachUniqueID and LincenseKey read as
        /// empty until assigned.
        /// </summary>
        private string mMachUniqueID = string.Empty;
        public string MachUniqueID
        {
            get
            {
                return mMachUniqueID;
            }
            set
            {
                mMachUniqueID = value;
            }
        }
        private string mLincenseKey = string.Empty;
        public string LincenseKey
        {
            get
            {
                return mLincenseKey;
            }
            set
            {
                mLincenseKey = value;
            }
        }
        /// <summary>
        /// Unlike the two fields above, this one and the two below have no initializer, so they
        /// read as null until set.
        /// </summary>
        private string mProductName;
        public string ProductName
        {
            get
            {
                return this.mProductName;
            }
            set
            {
                this.mProductName = value;
            }
        }
        private string mVersion;
        public string Version
        {
            get
            {
                return this.mVersion;
            }
            set
            {
                this.mVersion = value;
            }
        }
        private string mProuctCode;
        public string ProuctCode
        {
            get
            {
                return this.mProuctCode;
            }
            set
            {
                this.mProuctCode = value;
            }
        }
    }
}
