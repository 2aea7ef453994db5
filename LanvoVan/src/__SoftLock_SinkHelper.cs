using System.Runtime.InteropServices;

namespace LanvoVan
{
    /// <summary>
    /// Sink advised at the licence component's connection point, one per subscribed handler:
    /// each call of the component raises the delegate that the helper was made for.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class __SoftLock_SinkHelper : __SoftLock
    {
        public int m_dwCookie;
        public __SoftLock_RegistrationEventHandler m_RegistrationDelegate;
        public __SoftLock_TransferenceEventHandler m_TransferenceDelegate;
        public __SoftLock_InvalidDateEventHandler m_InvalidDateDelegate;

        internal __SoftLock_SinkHelper()
        {
            m_dwCookie = 0;
            m_RegistrationDelegate = null;
            m_TransferenceDelegate = null;
            m_InvalidDateDelegate = null;
        }

        public void Registration()
        {
            if (m_RegistrationDelegate != null)
            {
                m_RegistrationDelegate();
            }
        }

        public void Transference()
        {
            if (m_TransferenceDelegate != null)
            {
                m_TransferenceDelegate();
            }
        }

        public void InvalidDate()
        {
            if (m_InvalidDateDelegate != null)
            {
                m_InvalidDateDelegate();
            }
        }
    }
}
