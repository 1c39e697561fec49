/*
 * Stores either a folder path or a drive-category marker, together with a blocked flag, and saves
 * both through ISerializable under the keys "folder" and "blocked". The two-argument constructor
 * turns localized category names into fixed ":"-prefixed markers. The is* checks and
 * getFriendlyName read those markers back.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace mibeno
{
    [Serializable()]
    public class BlockableFolder : ISerializable
    {
        public string folder = null;
        public bool blocked = false;

        public BlockableFolder()
        {
    
        }

        /// <summary>
        /// Reads the same keys that GetObjectData writes, so renaming either key breaks data
        /// already saved.
        /// </summary>
        public BlockableFolder(SerializationInfo info, StreamingContext ctxt)
        {
            folder = (string)info.GetValue("folder", typeof(string));
            blocked = (bool)info.GetValue("blocked", typeof(bool));

        }

        /// <summary>
        /// Entries made with only a folder start out blocked.
        /// </summary>
        public BlockableFolder(string folder) : this(folder, true) { }
        /// <summary>
        /// A null folder throws at Contains. For example, the text of Resources.CDDrives becomes
        /// ":CDDRIVES", while "C:\Temp" is kept as given because it contains a colon.
        /// </summary>
        public BlockableFolder(string folder, bool blocked)
        {
            // Backwards compatibility
            if (!folder.Contains(":") && !folder.Contains(@"\")) // Needed as updating resource won't update blocked folders in config
            {
                if (folder.Equals(Resources.NetworkedDrives))
                {
                    folder = ":NETWORK";
                }
                else if (folder.Equals(Resources.StorageDrives))
                {
                    folder = ":STORAGE";
                }
                else if (folder.Equals(Resources.CDDrives))
                {
                    folder = ":CDDRIVES";
                }

            }
            this.folder = folder;
            this.blocked = blocked;
        }

        public Boolean isNetworked()
        {
            return folder.Equals(":NETWORK");
        }

        public Boolean isStorage()
        {
            return folder.Equals(":STORAGE");
        }

        public Boolean isCDDrive()
        {
            return folder.Equals(":CDDRIVES");
        }

        /// <summary>
        /// Markers map back to the current Resources text, and any real path is returned unchanged.
        /// </summary>
        public string getFriendlyName()
        {
            if (folder.Equals(":STORAGE"))
            {
                return Resources.StorageDrives;
            }
            else if (folder.Equals(":NETWORK"))
            {
                return Resources.NetworkedDrives;
            }
            else if (folder.Equals(":CDDRIVES"))
            {
                return Resources.CDDrives;
            }
            else
            {
                return folder;
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("folder", this.folder);
            info.AddValue("blocked", this.blocked);
        }
    }
}
