using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace LanvoVan
{
    /// <summary>
    /// Default interface of the accounting host's ledger manager (a COM server of the host).
    /// </summary>
    [ComImport, Guid("5B1D2C3E-7A44-4F0B-9C61-2E8F0A9D4B17"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _AcctMgr
    {
        /// <summary>
        /// 集团中心库所有账套信息
        /// </summary>
        [DispId(1)]
        ADODB.Recordset GetAccountList();
    }

    /// <summary>
    /// 账套管理器：the ledger manager, created with new AcctMgr() or from its CLSID.
    /// </summary>
    [ComImport, Guid("5B1D2C3E-7A44-4F0B-9C61-2E8F0A9D4B17"), CoClass(typeof(AcctMgrClass))]
    public interface AcctMgr : _AcctMgr
    {
    }

    /// <summary>
    /// The ledger manager's COM class.
    /// </summary>
    [ComImport, Guid("AAD2FA37-EBB8-46A4-BEF7-BB7E76B68A97"), ClassInterface(ClassInterfaceType.None)]
    public class AcctMgrClass : _AcctMgr, AcctMgr
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern ADODB.Recordset GetAccountList();
    }
}
