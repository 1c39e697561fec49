using System;
using Microsoft.VisualBasic.FileIO;

namespace mibeno
{
    /// <summary>
    /// Moves files to the recycle bin without asking the user.
    /// </summary>
    static class RecybleBin
    {
        public static bool SendSilent(string path)
        {
            try
            {
                FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
