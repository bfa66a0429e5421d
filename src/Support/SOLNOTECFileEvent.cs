/*
 * A plain mutable record of one file system change. It holds the kind of change, the full and
 * relative paths, the folder, the name and a directory flag, plus the previous paths and name, and
 * has a one-line text form.
 */
namespace SOLNOTEC.Support
{
    public class SOLNOTECFileEvent
    {
        private SOLNOTECFileChange fileChange;
        private string fullPathText;
        private string relativePathText;
        private string folderName;
        private string entryName;
        private bool directoryFlag;
        /// <summary>
        /// The previous path and name of the entry. ToString reads only the old relative path, and
        /// only when change is Renamed.
        /// </summary>
        private string oldFullPathText;
        private string oldRelativePathText;
        private string oldEntryName;

        public SOLNOTECFileEvent()
        {
        }

        public SOLNOTECFileChange change
        {
            get { return fileChange; }
            set { fileChange = value; }
        }

        public string fullPath
        {
            get { return fullPathText; }
            set { fullPathText = value; }
        }

        public string relativePath
        {
            get { return relativePathText; }
            set { relativePathText = value; }
        }

        public string folder
        {
            get { return folderName; }
            set { folderName = value; }
        }

        public string name
        {
            get { return entryName; }
            set { entryName = value; }
        }

        public bool isDirectory
        {
            get { return directoryFlag; }
            set { directoryFlag = value; }
        }

        public string oldFullPath
        {
            get { return oldFullPathText; }
            set { oldFullPathText = value; }
        }

        public string oldRelativePath
        {
            get { return oldRelativePathText; }
            set { oldRelativePathText = value; }
        }

        public string oldName
        {
            get { return oldEntryName; }
            set { oldEntryName = value; }
        }

        /// <summary>
        /// A Renamed event shows the kind with both old and new relative paths. Any other kind
        /// shows the kind with the current relative path only.
        /// </summary>
        public override string ToString()
        {
            if (change != SOLNOTECFileChange.Renamed)
                return string.Format(aa.hm(-825005479), change, relativePath);
            else
                return string.Format(aa.hm(-825084800), change, oldRelativePath, relativePath);
        }
    }
}
