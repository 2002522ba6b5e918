using System;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// This class is a wrapper for keeping the following attributes for each FileType
    /// that is about to be saved into DB: FileTypeID, action
    /// </summary>
    public class DownloadControlRuleFileType
    {
        /// <summary>
        /// The numeric values are what gets stored, so keep them unchanged when adding members.
        /// </summary>
        public enum FileTypeAction
        {
            Allow = 0,
            Warn = 1,
            Block = 2,
            Quarantine = 3
        }
        /// <summary>
        /// "0" is the default ID when none is given.
        /// </summary>
        public string FileTypeID = "0";
        public FileTypeAction Action;

        public DownloadControlRuleFileType() { }
        public DownloadControlRuleFileType(string p_sFileTypeID, FileTypeAction p_Action)
        {
            FileTypeID = p_sFileTypeID;
            Action = p_Action;
        }
    }
}
