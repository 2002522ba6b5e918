using System;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// This class is a wrapper for keeping the following attributes for each ContentType
    /// that is about to be saved into DB: contentType, action, description
    /// </summary>
    public class DownloadControlRuleContentType
    {
        /// <summary>
        /// The numeric values are what gets stored, so keep them unchanged when adding members.
        /// </summary>
        public enum ContentTypeAction
        {
            Allow = 0,
            Warn = 1,
            Block = 2,
            Quarantine = 3
        }
        public string ContentType = String.Empty;
        public string Description = String.Empty;
        public ContentTypeAction Action;

        public DownloadControlRuleContentType() { }
        public DownloadControlRuleContentType(string p_sContentType, ContentTypeAction p_Action, string p_sDescription)
        {
            ContentType = p_sContentType;
            Action = p_Action;
            // Only the description is trimmed. A null description throws here.
            Description = p_sDescription.Trim();
        }
    }
}
