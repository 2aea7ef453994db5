/*
 * Holds one license's details as a serializable set of properties, each backed by a private field
 * that starts as an empty string, zero or false. Setters store values as given with no checks. Two
 * read-only properties are derived from the stored fields: LicenseCode picks between the dog
 * number and the software number, and IsHaveAuthLicense tests the sale and report usage counts.
 * Callers fill the settable properties first, then read the derived ones.
 */
using System;

namespace Kingdee.DRAVEZA.MobAppSer.Buz
{
    /// <summary>
    /// 合约信息
    /// </summary>
    [Serializable]
    public class LicenseInfor
    {
        /// <summary>
        /// 政策号
        /// </summary>
        public string LicenseCode
        {
            get
            {
                // A non-empty dog number wins over the software number; for example SoftDogNo ""
                // with SoftWareNum "X" returns "X", while SoftDogNo "D" returns "D" whatever
                // SoftWareNum holds.
                if (m_SoftDogNo.Length > 0)
                {
                    return m_SoftDogNo;
                }
                else
                {
                    // When both numbers are still at their empty defaults, the result is an empty
                    // string.
                    return SoftWareNum;
                }
            }
        }

        /// <summary>
        /// License Code
        /// </summary>
        private string m_SoftWareNum = "";
        // software lincese code  
        public string SoftWareNum
        {
            get
            {
                return m_SoftWareNum;
            }
            set
            {
                m_SoftWareNum = value;
            }
        }


        /// <summary>
        /// 公司名称
        /// </summary>
        private string m_SoftDogCompany = "";
        public string SoftDogCompany
        {
            get
            {
                return m_SoftDogCompany;
            }
            set
            {
                m_SoftDogCompany = value;
            }
        }

        /// <summary>
        /// 政策号
        /// </summary>
        private string m_SoftDogNo ="";
        /// <summary>
        /// This value is the first choice for LicenseCode, so setting it to any non-empty text
        /// hides SoftWareNum from that property.
        /// </summary>
        public string SoftDogNo
        {
            get
            {
                return m_SoftDogNo;
            }
            set
            {
                m_SoftDogNo = value;
            }
        }

        /// <summary>
        /// 机器码
        /// </summary>
        private string m_MachKey="";
        public string MachKey
        {
            get
            {
                return m_MachKey;
            }
            set
            {
                m_MachKey = value;
            }
        }

        /// <summary>
        /// 软件随机码
        /// </summary>
        private string m_CustID="";
        public string CustID
        {
            get
            {
                return m_CustID;
            }
            set
            {
                m_CustID = value;
            }
        }

        /// <summary>
        /// 移动报表分析使用许可
        /// </summary>
       private int m_LicenseMoblileRptAppNum=0;
        public int LicenseMoblileRptAppNum
        {
            get
            {
                return m_LicenseMoblileRptAppNum;
            }
            set
            {
                m_LicenseMoblileRptAppNum = value;
            }
        }
        /// <summary>
        /// 移动销售使用数
        /// </summary>
        private int m_LicenseMobileSaleAppNum=0;
        public int LicenseMobileSaleAppNum
        {
            get
            {
                return m_LicenseMobileSaleAppNum;
            }
            set
            {
                m_LicenseMobileSaleAppNum = value;
            }
        }


        /// <summary>
        /// 移动模块外延（现移动流程+审批中心模块使用数）
        /// </summary>
        private int m_LicenseMobileExterAppNum = 0;
        /// <summary>
        /// IsHaveAuthLicense does not read this count, so a value here alone does not grant
        /// authorization.
        /// </summary>
        public int LicenseMobileExterAppNum
        {
            get
            {
                return m_LicenseMobileExterAppNum;
            }
            set
            {
                m_LicenseMobileExterAppNum = value;
            }
        }


        /// <summary>
        /// 错误信息
        /// </summary>
        private string m_err="";
        public string Err
        {
            get
            {
                return m_err;
            }
            set
            {
                m_err = value;
            }
        }

        /// <summary>
        /// 是否有授权
        /// </summary>
        public bool IsHaveAuthLicense
        {
            get
            {
                // Only the sale and report counts are tested: sale 0 and report 3 gives true,
                // while both at 0 with the exterior count at 5 gives false. Zero or negative
                // counts both count as no license.
                return (this.m_LicenseMobileSaleAppNum > 0 || this.m_LicenseMoblileRptAppNum > 0);
            }
        }

        /// <summary>
        /// 是否试用
        /// </summary>
        private bool m_isOnTrival = false;
        /// <summary>
        /// The trial flag is stored on its own and is not read by IsHaveAuthLicense or LicenseCode.
        /// </summary>
        public bool IsOnTrival { get { return m_isOnTrival; } set { m_isOnTrival = value; } }
    }

}
