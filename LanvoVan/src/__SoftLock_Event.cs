using System.Runtime.InteropServices;

namespace LanvoVan
{
    /// <summary>
    /// Outgoing (source) interface of the licence component: the component calls these methods
    /// on every sink advised at its connection point.
    /// </summary>
    [ComImport, Guid("A7707ECC-B005-422D-AA39-8AB4E35DF9A6"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface __SoftLock
    {
        /// <summary>
        /// 注册
        /// </summary>
        [DispId(1)]
        void Registration();

        /// <summary>
        /// 转移
        /// </summary>
        [DispId(2)]
        void Transference();

        /// <summary>
        /// 日期无效
        /// </summary>
        [DispId(3)]
        void InvalidDate();
    }

    /// <summary>
    /// Handler of the Registration event.
    /// </summary>
    public delegate void __SoftLock_RegistrationEventHandler();

    /// <summary>
    /// Handler of the Transference event.
    /// </summary>
    public delegate void __SoftLock_TransferenceEventHandler();

    /// <summary>
    /// Handler of the InvalidDate event.
    /// </summary>
    public delegate void __SoftLock_InvalidDateEventHandler();

    /// <summary>
    /// Events of the licence component, as .NET events; __SoftLock_EventProvider ties them to the
    /// component's connection point.
    /// </summary>
    [ComEventInterface(typeof(__SoftLock), typeof(__SoftLock_EventProvider))]
    [ComVisible(false)]
    public interface __SoftLock_Event
    {
        event __SoftLock_RegistrationEventHandler Registration;

        event __SoftLock_TransferenceEventHandler Transference;

        event __SoftLock_InvalidDateEventHandler InvalidDate;
    }
}
