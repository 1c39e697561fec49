/*
 * Shows the Win32 common save dialog through GetSaveFileName, with a hook procedure attached.
 * ShowDialog fills an OPENFILENAME from the properties, records the screen that holds the parent
 * form, and copies the chosen path back into FileName when the user confirms. The hook centres the
 * dialog on that recorded screen. It then fills the focused text box with FileName once, and
 * m_HighlightFile works as a one-shot flag for this: it is false before the rewrite and true
 * after. Setting HighlightFile to true before showing the dialog skips the rewrite.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

namespace mibeno
{
    public class SaveFileDialogWithHightlightSwitch
    {
        /// <summary>
        /// Matches the hook callback the dialog calls, with window handles and message parameters
        /// passed as int.
        /// </summary>
        private delegate int OFNHookProcDelegate(int hdlg, int msg, int wParam, int lParam);

        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        private struct OPENFILENAME
        {
            public Int32 lStructSize;
            public IntPtr hwndOwner;
            public int hInstance;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrFilter;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrCustomFilter;
            public int nMaxCustFilter;
            public int nFilterIndex;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrFile;
            public int nMaxFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrFileTitle;
            public int nMaxFileTitle;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrInitialDir;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrTitle;
            public int Flags;
            public short nFileOffset;
            public short nFileExtension;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpstrDefExt;
            public int lCustData;
            public OFNHookProcDelegate lpfnHook;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpTemplateName;
            /// <summary>
            /// pvReserved, dwReserved and FlagsEx are the last three fields, 12 bytes in all, which
            /// ShowDialog cuts from lStructSize on platforms that are not NT.
            /// </summary>
            public int pvReserved;
            public int dwReserved;
            public int FlagsEx;
        }

        [DllImport("user32.dll")]
        public static extern bool SetWindowText(int hWnd, String strNewWindowName);

        [DllImport("Comdlg32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool GetSaveFileName(ref OPENFILENAME lpofn);

        [DllImport("Comdlg32.dll")]
        private static extern int CommDlgExtendedError();

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(int hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32")]
        private static extern int SetTimer(int hwnd, int nIDEvent, int uElapse, IntPtr CB);

        [DllImport("user32")]
        private static extern int KillTimer(int hwnd, int nIDEvent);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(int hWnd, ref RECT lpRect);

        [DllImport("user32.dll")]
        private static extern int GetParent(int hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(int hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int PostMessage(int hWnd, int Msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(int hwnd);

        [DllImport("user32")]
        public static extern int GetFocus();

        private const UInt32 WM_KEYDOWN = 0x0100;
        private const UInt32 WM_KEYUP = 0x0101;
        private const int WM_USER = 0x400;
        public const int WM_TIMER = 275;

        private const int OFN_ENABLEHOOK = 0x00000020;
        private const int OFN_EXPLORER = 0x00080000;
        private const int OFN_FILEMUSTEXIST = 0x00001000;
        private const int OFN_HIDEREADONLY = 0x00000004;
        private const int OFN_CREATEPROMPT = 0x00002000;
        private const int OFN_NOTESTFILECREATE = 0x00010000;
        private const int OFN_OVERWRITEPROMPT = 0x00000002;
        private const int OFN_PATHMUSTEXIST = 0x00000800;

        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;

        private const int WM_INITDIALOG = 0x0110;
        private const int WM_DESTROY = 0x0002;
        private const int WM_SETFONT = 0x30;
        private const int WM_GETFONT = 0x31;
        private const int CBS_DROPDOWNLIST = 0x0003;
        private const int CBS_HASSTRINGS = 0x00000200;
        private const int CB_ADDSTRING = 0x0143;
        private const int CB_SETCURSEL = 0x014E;
        private const int CB_GETCURSEL = 0x0147;

        private const UInt32 WS_VISIBLE = 0x10000000;
        private const UInt32 WS_CHILD = 0x40000000;
        private const UInt32 WS_TABSTOP = 0x00010000;

        private const int CDN_FILEOK = (-606);
        private const int WM_NOTIFY = 0x0004e;
        private const int WM_ACTIVATE = 6;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        } 

        private string m_Filter = "";
        private string m_DefaultExt = "";
        private string m_InitialDirectory = null;
        private string m_FileName = "";
        private string m_Title = "Save File As";
        /// <summary>
        /// Set by ShowDialog before the dialog opens and read by HookProc on WM_INITDIALOG, so
        /// HookProc relies on ShowDialog running first.
        /// </summary>
        private Screen m_ActiveScreen;
        private bool m_HighlightFile;

        /// <summary>
        /// Always returns 0, so the dialog still does its own default handling of every message.
        /// </summary>
        private int HookProc(int hdlg, int msg, int wParam, int lParam)
        {
            switch (msg)
            {
                case WM_INITDIALOG:                    
                    Rectangle r = m_ActiveScreen.Bounds;
                    RECT rChild = new RECT();

                    // With an Explorer-style hook, hdlg is a child of the visible dialog, so the
                    // window to move is its parent.
                    int h = GetParent(hdlg);
                    GetWindowRect(h, ref rChild);

                    int width = rChild.Right - rChild.Left;
                    int height = rChild.Bottom - rChild.Top;

                    // Centres on the recorded screen's bounds. For example, on a screen spanning 0
                    // to 1920 with an 800-pixel-wide dialog, x is (1920 + 0 − 800) / 2 = 560.
                    int x = (r.Right + r.Left - width) / 2;
                    int y = (r.Bottom + r.Top - height) / 2;
                    
                    // Passes the dialog's current width and height, so only its position changes.
                    // SWP_NOZORDER keeps its stacking order.
                    SetWindowPos(h, 0, x, y, width, height, SWP_NOZORDER);
                    break;
                case WM_NOTIFY:
                    // Runs on any notification, not one particular code, and acts on whichever
                    // control has focus.
                    if (!m_HighlightFile)
                    {

                        int hwnd = GetFocus();
                        if (hwnd != 0)
                        {
                            //get the number of characters in the text box
                            int numChar = SendMessage(hwnd, 193, 0, 0);
                            // Acts only if the box already holds text. If it is empty, the attempt
                            // is repeated on the next notification.
                            if(numChar > 0){
                                SetWindowText(hwnd, m_FileName);
                                //place the caret after the file name
                                SendMessage(hwnd, 177, m_FileName.Length, m_FileName.Length);
                                // Setting the flag makes this a one-time rewrite.
                                m_HighlightFile = true;
                            }
                        }
                    }
                    break;
            }
            return 0;
        }

        public bool HighlightFile
        {
            get { return m_HighlightFile; }
            set { m_HighlightFile = value; }
        }

        public String Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        public String DefaultExt
        {
            get { return m_DefaultExt; }
            set { m_DefaultExt = value; }
        }

        public String Filter
        {
            get { return m_Filter; }
            set { m_Filter = value; }
        }

        public String InitialDirectory
        {
            get { return m_InitialDirectory; }
            set { m_InitialDirectory = value; }
        }

        public String FileName
        {
            get
            {
                return m_FileName;
            }
            set
            {
                m_FileName = value;
            }
        }

        public System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.Form parentForm)
        {            
            OPENFILENAME ofn = new OPENFILENAME();

            ofn.lStructSize = Marshal.SizeOf(ofn);

            // Turns pipes into nulls and adds one more null. For example, "JPEG|*.jpg" becomes
            // "JPEG\0*.jpg\0", and the marshalled string's own terminator completes the
            // double-null ending the API expects.
            ofn.lpstrFilter = m_Filter.Replace('|', '\0') + '\0';
            // The 512 spaces of padding give the dialog room to write the chosen path back, and
            // nMaxFile tells it that limit.
            ofn.lpstrFile = m_FileName + new string(' ', 512);
            ofn.nMaxFile = 512;
            ofn.lpstrFileTitle = Path.GetFileName(m_FileName) + new string(' ', 512);
            ofn.nMaxFileTitle = 512;
            ofn.lpstrTitle = m_Title;
            ofn.lpstrDefExt = m_DefaultExt;
            // parentForm must not be null, because both its handle and its screen are read.
            ofn.hwndOwner = parentForm.Handle;
            ofn.lpstrInitialDir = m_InitialDirectory;

            m_ActiveScreen = Screen.FromControl(parentForm);
            ofn.Flags = OFN_EXPLORER | OFN_NOTESTFILECREATE | OFN_PATHMUSTEXIST | OFN_OVERWRITEPROMPT | OFN_HIDEREADONLY | OFN_ENABLEHOOK ;

            // The hook is called only because OFN_ENABLEHOOK is included in Flags above.
            ofn.lpfnHook = new OFNHookProcDelegate(HookProc);

            if (System.Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Subtracting 12 drops the three trailing fields, giving the shorter structure
                // size used outside NT.
                ofn.lStructSize = ofn.lStructSize - 12;
            }

            if (!GetSaveFileName(ref ofn))
            {
                // When GetSaveFileName returns false and the extended error is 0, the user
                // cancelled. A non-zero code is thrown with its number in the message.
                int i = CommDlgExtendedError();
                if (i != 0)
                {
                    throw new System.ApplicationException("Couldn't show file open dialog - " + i.ToString());
                }
                return System.Windows.Forms.DialogResult.Cancel;
            }
            else
            {
                // On OK, FileName holds the path returned through lpstrFile.
                m_FileName = ofn.lpstrFile;                
                return System.Windows.Forms.DialogResult.OK;
            }            
        }

        

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int GetDlgItem(int hDlg, int nIDDlgItem);

        [DllImport("user32", EntryPoint = "SetDlgItemText")]
        public static extern int SetDlgItemTextA(int hDlg, int nIDDlgItem, string lpString);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int CreateWindowEx(
           int dwExStyle,
           string lpClassName,
           string lpWindowName,
           uint dwStyle,
           int x,
           int y,
           int nWidth,
           int nHeight,
           int hWndParent,
           int hMenu,
           int hInstance,
           int lpParam
               );
    }
}
