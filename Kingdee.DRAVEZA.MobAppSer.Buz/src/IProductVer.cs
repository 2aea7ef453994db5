using System;

namespace Kingdee.DRAVEZA.MobAppSer.Buz
{
    /// <summary>
    /// 产品版本接口
    /// </summary>
    public interface IProductVer
    {
        /// <summary>
        ///当前研发产品名
        /// </summary>
        string ProductName { get; set; }

        /// <summary>
        /// 当前研发产品代码
        /// </summary>
        string ProuctCode { get; set; }

        /// <summary>
        /// 当前研发产品版本
        /// </summary>
         string Version { get; set; }

        /// <summary>
        /// 机器硬权限
        /// </summary>
         string MachUniqueID { get; set; }

         /// <summary>
         /// 软件的License点
         /// </summary>
         string LincenseKey
         {
             // Holds the software licence point for the product, separate from MachUniqueID, which
             // identifies the hardware.
             get;
             // Settable, so implementers must allow it to be assigned after construction, for
             // example once a licence has been read.
             set;
         }
    }
}
