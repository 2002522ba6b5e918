using System;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// This class is a wrapper for keeping the following attributes for each ContentType
    /// that is about to be saved into DB: contentType, action, description, AV1, AV2, AV3
    /// AV1 - AV3 flags show the corresponding values of checkboxes in GUI
    /// </summary>
    public class VirusScanningRuleContentType
    {
        /// <summary>
        /// The numeric values are what gets stored, so existing members must keep their numbers.
        /// </summary>
        public enum ContentTypeAction
        {
            WarnAndAllow = 0,
            BlockAndQuarantine = 1,
            BlockAndDelete = 2
        }
        public string ContentType = String.Empty;
        public ContentTypeAction Action;
        public string Description = String.Empty;
        public bool AV_BitDefender;
        public bool AV_Kaspersky;
        public bool AV_Norman;
        public bool DCWindow;

        /// <summary>
        /// Leaves Action at WarnAndAllow (0) and every flag false.
        /// </summary>
        public VirusScanningRuleContentType() { }
        public VirusScanningRuleContentType(string p_sContentType, ContentTypeAction p_Action, string p_sDescription, bool p_bBitDefender, bool p_bKaspersky, bool p_bNorman, bool p_bDCWindow)
        {
            ContentType = p_sContentType;
            Action = p_Action;
            // Only the description is trimmed. A null description throws here.
            Description = p_sDescription.Trim();
            AV_BitDefender = p_bBitDefender;
            AV_Kaspersky = p_bKaspersky;
            AV_Norman = p_bNorman;
            DCWindow = p_bDCWindow;
        }
    }
}
