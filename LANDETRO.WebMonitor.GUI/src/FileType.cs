/*
 * Holds four string fields for a file type.
 */
namespace LANDETRO.WebMonitor.GUI
{
    public class FileType
    {

        public string File_Type = "0";
        public string Content_Type = "";
        public string Name = "";
        public string Description = "";

        /// <summary>
        /// Keeps File_Type at "0" and the other three fields as empty strings rather than null.
        /// </summary>
        public FileType()
        {
        }

        public FileType(string p_sFileType, string p_sContentType, string p_sName, string p_sDescription)
        {
            File_Type = p_sFileType;
            Content_Type = p_sContentType;
            Name = p_sName;
            Description = p_sDescription;
        }

    }
}
