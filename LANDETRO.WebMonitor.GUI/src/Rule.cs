/*
 * Plain data holder for a rule: an ID, a name, enabled and deleted flags, and an order number,
 * each exposed as a read-write property.
 */
namespace LANDETRO.WebMonitor.GUI
{
    public class Rule
    {
        /// <summary>
        /// Defaults used by the parameterless constructor: empty ID and name, enabled, not deleted,
        /// order zero.
        /// </summary>
        private string m_sID = "";
        private string m_sName = "";
        private bool m_bEnabled = true;
        private bool m_bDeleted = false;
        private int m_iOrder = 0;

        public string RuleID
        {
            get { return m_sID;  }
            set { m_sID = value; }
        }

        public string RuleName
        {
            get { return m_sName; }
            set { m_sName = value; }
        }

        public bool RuleEnabled
        {
            get { return m_bEnabled; }
            set { m_bEnabled = value; }
        }

        public bool RuleDeleted
        {
            get { return m_bDeleted; }
            set { m_bDeleted = value; }
        }

        public int RuleOrder
        {
            get { return m_iOrder; }
            set { m_iOrder = value; }
        }

        public Rule() { }

        /// <summary>
        /// Takes values in property order (ID, name, enabled, deleted, order) and applies no
        /// checks, so null strings are stored as given.
        /// </summary>
        public Rule(string p_sID, string p_sName, bool p_bEnabled, bool p_bDeleted, int p_iOrder)
        {
            this.RuleID = p_sID;
            this.RuleName = p_sName;
            this.RuleEnabled = p_bEnabled;
            this.RuleDeleted = p_bDeleted;
            this.RuleOrder = p_iOrder;
        }
    }
}
