/*
 * Holds the per-file-type settings of a rule as public fields: the action for the type, three
 * scanner flags and the action taken when a virus is found.
 */
namespace LANDETRO.WebMonitor.GUI
{
    using System;

    public class RuleFileType
    {
        public RuleFileType.FileTypeAction Action;
        public bool BitDefender;
        public string FileType = "";
        public bool Kaspersky;
        public bool Norman;
        public RuleFileType.VirusFoundAction VirusAction;

        /// <summary>
        /// Leaves FileType as the empty string and all three flags false. Action stays at Allow and
        /// VirusAction at Block_and_Delete, the first members of their enums.
        /// </summary>
        public RuleFileType()
        {
        }

        public RuleFileType(string p_sFileType, RuleFileType.FileTypeAction p_Action, bool p_bBitDefender, bool p_bKaspersky, bool p_bNorman, RuleFileType.VirusFoundAction p_VirusAction)
        {
            this.FileType = p_sFileType;
            this.Action = p_Action;
            this.BitDefender = p_bBitDefender;
            this.Kaspersky = p_bKaspersky;
            this.Norman = p_bNorman;
            this.VirusAction = p_VirusAction;
        }

        public enum FileTypeAction
        {
            Allow,
            Warn,
            Block,
            Quarantine
        }

        public enum VirusFoundAction
        {
            Block_and_Delete,
            Block_and_Quarantine,
            Warn_and_Allow
        }
    }
}
