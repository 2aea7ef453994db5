// Stand-in for ADO's Recordset (ADODB, a COM library of Windows that no registry serves).
// It holds only the member that the project calls; the host's ledger manager that hands one out
// cannot be created on this machine, so no recordset is ever filled here.
namespace ADODB
{
    /// <summary>
    /// ADO recordset, as returned by the ledger manager's GetAccountList.
    /// </summary>
    public class Recordset
    {
        private bool m_IsOpen = true;

        /// <summary>
        /// Closes the recordset; a closed recordset can not be closed again.
        /// </summary>
        public void Close()
        {
            if (!m_IsOpen)
            {
                throw new System.InvalidOperationException("Operation is not allowed when the object is closed.");
            }
            m_IsOpen = false;
        }
    }
}
