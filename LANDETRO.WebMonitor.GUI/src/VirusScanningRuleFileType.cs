using System;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// This class is a wrapper for keeping the following attributes for each FileType
    /// that is about to be saved into DB: FileTypeID, action, description, AV1, AV2, AV3
    /// AV1 - AV3 flags show the corresponding values of checkboxes in GUI
    /// </summary>
    public class VirusScanningRuleFileType
    {
        /// <summary>
        /// The numeric values are what gets stored, so existing members must keep their numbers.
        /// </summary>
        public enum FileTypeAction
        {
            WarnAndAllow = 0,
            BlockAndQuarantine = 1,
            BlockAndDelete = 2
        }
        /// <summary>
        /// "0" is the default ID when none is given.
        /// </summary>
        public string FileTypeID = "0";
        public FileTypeAction Action;
        public bool AV_BitDefender;
        public bool AV_Kaspersky;
        public bool AV_Norman;
        public bool DCWindow;

        /// <summary>
        /// Leaves Action at WarnAndAllow (0) and every flag false.
        /// </summary>
        public VirusScanningRuleFileType() { }
        public VirusScanningRuleFileType(string p_sFileTypeID, FileTypeAction p_Action, bool p_bBitDefender, bool p_bKaspersky, bool p_bNorman, bool p_bDCWindow)
        {
            FileTypeID = p_sFileTypeID;
            Action = p_Action;
            AV_BitDefender = p_bBitDefender;
            AV_Kaspersky = p_bKaspersky;
            AV_Norman = p_bNorman;
            DCWindow = p_bDCWindow;
        }
    }
}
