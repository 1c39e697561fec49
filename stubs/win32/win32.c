/*
 * win32.c - stand-in for the Win32 user32.dll / Comdlg32.dll calls that Mibeno
 * makes at run time, for running the program under Mono on Linux/X11.
 *
 * mibeno.exe.config (App.config) maps the DLLs here; Mono matches dll= case-
 * sensitively and finds the target beside mibeno.exe:
 *   <dllmap dll="user32.dll" target="libmibenowin32.so" os="!windows" />
 *   <dllmap dll="Comdlg32.dll" target="libmibenowin32.so" os="!windows" />
 *
 * Functions:
 *   FindWindow(class, caption)
 *       Opens $DISPLAY and looks through the top-level windows (the children of
 *       the root window, and under a reparenting window manager the client
 *       windows, i.e. those with WM_STATE, one level below them) for one whose
 *       title (_NET_WM_NAME, else WM_NAME) equals caption.  A non-NULL class
 *       must also equal the WM_CLASS name or class.  NULL caption matches any
 *       title.  Returns the X window id, or 0 if none is found or the display
 *       cannot be opened.  Mono's Form.Text sets both title properties on the
 *       form's outer X window, a direct child of the root, mapped or not.
 *   GetSaveFileName(OPENFILENAME *)
 *       Runs `zenity --file-selection --save` (fork/exec, output through a
 *       pipe) with --title=lpstrTitle and --filename=lpstrInitialDir/lpstrFile
 *       (--confirm-overwrite if OFN_OVERWRITEPROMPT).  On OK writes the chosen
 *       path into lpstrFile (at most nMaxFile bytes with the NUL), the name part
 *       into lpstrFileTitle, sets nFileOffset/nFileExtension, returns 1.  On
 *       cancel, or if zenity cannot be run, returns 0.  The hook (lpfnHook) is
 *       never called; filter and default extension are not used.
 *   CommDlgExtendedError()
 *       Returns 0, so a 0 from GetSaveFileName always reads as "cancelled".
 *
 * Strings: Mono marshals string / LPTStr (CharSet.Auto or Ansi) as UTF-8 char*
 * on Linux, and looks up "GetSaveFileName" before "GetSaveFileNameA".  The
 * OPENFILENAME struct below mirrors SaveFileDialogWithHightlightSwitch's
 * struct as Mono lays it out on 64-bit (x86-64 and arm64): 152 bytes.
 *
 * Build (from this folder):
 *   gcc -shared -fPIC -O2 -o libmibenowin32.so win32.c -lX11
 */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <errno.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <unistd.h>

/* ---------------------------------------------------------------- user32 */

static int ignore_x_error(Display *d, XErrorEvent *e) { (void)d; (void)e; return 0; }

/* Title of w as UTF-8 (caller frees with free), or NULL. */
static char *window_title(Display *d, Window w)
{
    Atom type, net_wm_name = XInternAtom(d, "_NET_WM_NAME", False);
    Atom utf8 = XInternAtom(d, "UTF8_STRING", False);
    int format;
    unsigned long n, after;
    unsigned char *data = NULL;
    char *title = NULL;

    if (XGetWindowProperty(d, w, net_wm_name, 0, 4096, False, utf8, &type, &format,
                           &n, &after, &data) == Success && data && type == utf8) {
        title = strdup((char *)data);
    }
    if (data) XFree(data);
    if (!title) {
        XTextProperty tp;
        char **list = NULL;
        int count = 0;
        if (XGetWMName(d, w, &tp) && tp.value) {
            if (Xutf8TextPropertyToTextList(d, &tp, &list, &count) >= Success && count > 0 && list)
                title = strdup(list[0]);
            if (list) XFreeStringList(list);
            XFree(tp.value);
        }
    }
    return title;
}

static int window_matches(Display *d, Window w, const char *cls, const char *caption)
{
    int ok = 1;
    if (caption) {
        char *t = window_title(d, w);
        ok = t && strcmp(t, caption) == 0;
        free(t);
    }
    if (ok && cls) {
        XClassHint h = { NULL, NULL };
        ok = XGetClassHint(d, w, &h) &&
             ((h.res_name && strcmp(h.res_name, cls) == 0) ||
              (h.res_class && strcmp(h.res_class, cls) == 0));
        if (h.res_name) XFree(h.res_name);
        if (h.res_class) XFree(h.res_class);
    }
    return ok;
}

static int has_wm_state(Display *d, Window w)
{
    Atom type, wm_state = XInternAtom(d, "WM_STATE", False);
    int format;
    unsigned long n, after;
    unsigned char *data = NULL;
    int has = XGetWindowProperty(d, w, wm_state, 0, 0, False, AnyPropertyType, &type,
                                 &format, &n, &after, &data) == Success && type != None;
    if (data) XFree(data);
    return has;
}

void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
    Display *d = XOpenDisplay(NULL);
    Window found = 0, root, parent, *kids = NULL, *sub;
    unsigned int nkids = 0, nsub, i, j;
    int (*old_handler)(Display *, XErrorEvent *);

    if (!d) return NULL;
    /* Windows may vanish while we look; don't let a BadWindow end the process. */
    old_handler = XSetErrorHandler(ignore_x_error);

    if (XQueryTree(d, DefaultRootWindow(d), &root, &parent, &kids, &nkids)) {
        for (i = 0; i < nkids && !found; i++) {
            if (window_matches(d, kids[i], lpClassName, lpWindowName)) {
                found = kids[i];
                break;
            }
            /* Window-manager frame: the client is a child carrying WM_STATE. */
            sub = NULL;
            if (XQueryTree(d, kids[i], &root, &parent, &sub, &nsub)) {
                for (j = 0; j < nsub && !found; j++)
                    if (has_wm_state(d, sub[j]) &&
                        window_matches(d, sub[j], lpClassName, lpWindowName))
                        found = sub[j];
            }
            if (sub) XFree(sub);
        }
    }
    if (kids) XFree(kids);

    XSync(d, False);
    XSetErrorHandler(old_handler);
    XCloseDisplay(d);
    return (void *)(uintptr_t)found;
}

/* -------------------------------------------------------------- comdlg32 */

typedef struct {
    int32_t lStructSize;
    void   *hwndOwner;
    int32_t hInstance;
    char   *lpstrFilter;
    char   *lpstrCustomFilter;
    int32_t nMaxCustFilter;
    int32_t nFilterIndex;
    char   *lpstrFile;
    int32_t nMaxFile;
    char   *lpstrFileTitle;
    int32_t nMaxFileTitle;
    char   *lpstrInitialDir;
    char   *lpstrTitle;
    int32_t Flags;
    int16_t nFileOffset;
    int16_t nFileExtension;
    char   *lpstrDefExt;
    int32_t lCustData;
    void   *lpfnHook;
    char   *lpTemplateName;
    int32_t pvReserved;
    int32_t dwReserved;
    int32_t FlagsEx;
} OPENFILENAME;

#if defined(__LP64__)
_Static_assert(offsetof(OPENFILENAME, lpstrFile) == 48, "OPENFILENAME layout");
_Static_assert(offsetof(OPENFILENAME, lpstrTitle) == 88, "OPENFILENAME layout");
_Static_assert(sizeof(OPENFILENAME) == 152, "OPENFILENAME layout");
#endif

#define OFN_OVERWRITEPROMPT 0x00000002

/* Copies s into a new buffer without trailing blanks (the C# side pads lpstrFile). */
static char *trimmed(const char *s)
{
    size_t n = s ? strlen(s) : 0;
    char *r = malloc(n + 1);
    if (!r) return NULL;
    if (n) memcpy(r, s, n);
    while (n > 0 && (r[n - 1] == ' ' || r[n - 1] == '\n' || r[n - 1] == '\r' || r[n - 1] == '\t'))
        n--;
    r[n] = '\0';
    return r;
}

static char *concat(const char *a, const char *b, const char *c)
{
    size_t la = strlen(a), lb = strlen(b), lc = strlen(c);
    char *r = malloc(la + lb + lc + 1);
    if (!r) return NULL;
    memcpy(r, a, la);
    memcpy(r + la, b, lb);
    memcpy(r + la + lb, c, lc + 1);
    return r;
}

/* Runs argv, returns its standard output (malloc'd) if it exits 0, else NULL. */
static char *run_capture(char *const argv[])
{
    int fd[2], status;
    pid_t pid, w;
    char *out = NULL, *grown;
    size_t len = 0, cap = 0;
    ssize_t n;

    if (pipe(fd) != 0) return NULL;
    pid = fork();
    if (pid < 0) { close(fd[0]); close(fd[1]); return NULL; }
    if (pid == 0) {
        dup2(fd[1], STDOUT_FILENO);
        close(fd[0]);
        close(fd[1]);
        execvp(argv[0], argv);
        _exit(127);
    }
    close(fd[1]);
    for (;;) {
        if (len + 1024 > cap) {
            cap = cap ? cap * 2 : 4096;
            grown = realloc(out, cap);
            if (!grown) break;
            out = grown;
        }
        n = read(fd[0], out + len, cap - len - 1);
        if (n < 0 && errno == EINTR) continue;
        if (n <= 0) break;
        len += (size_t)n;
    }
    close(fd[0]);
    if (out) out[len] = '\0';

    do { w = waitpid(pid, &status, 0); } while (w < 0 && errno == EINTR);
    /* If someone else reaped the child (ECHILD), judge by the output alone. */
    if (w == pid && !(WIFEXITED(status) && WEXITSTATUS(status) == 0)) {
        free(out);
        return NULL;
    }
    return out;
}

int GetSaveFileName(OPENFILENAME *ofn)
{
    char *file, *start, *title_arg, *file_arg, *out;
    char *argv[8];
    int argc = 0, ok = 0;
    size_t len, max;
    const char *name, *dot;

    if (!ofn || !ofn->lpstrFile || ofn->nMaxFile <= 0) return 0;

    /* Start at lpstrInitialDir/lpstrFile; an absolute lpstrFile wins. */
    file = trimmed(ofn->lpstrFile);
    if (!file) return 0;
    if (file[0] != '/' && ofn->lpstrInitialDir && ofn->lpstrInitialDir[0]) {
        size_t dl = strlen(ofn->lpstrInitialDir);
        start = concat(ofn->lpstrInitialDir,
                       ofn->lpstrInitialDir[dl - 1] == '/' ? "" : "/", file);
    } else {
        start = concat(file, "", "");
    }
    free(file);
    title_arg = concat("--title=", ofn->lpstrTitle ? ofn->lpstrTitle : "Save As", "");
    file_arg = start ? concat("--filename=", start, "") : NULL;
    free(start);
    if (!title_arg || !file_arg) { free(title_arg); free(file_arg); return 0; }

    argv[argc++] = "zenity";
    argv[argc++] = "--file-selection";
    argv[argc++] = "--save";
    if (ofn->Flags & OFN_OVERWRITEPROMPT) argv[argc++] = "--confirm-overwrite";
    argv[argc++] = title_arg;
    if (file_arg[strlen("--filename=")]) argv[argc++] = file_arg;
    argv[argc] = NULL;

    out = run_capture(argv);
    free(title_arg);
    free(file_arg);
    if (!out) return 0;

    len = strcspn(out, "\n");   /* one path, newline-terminated */
    out[len] = '\0';
    max = (size_t)ofn->nMaxFile;
    if (len > 0 && len < max) {
        memcpy(ofn->lpstrFile, out, len + 1);
        name = strrchr(out, '/');
        name = name ? name + 1 : out;
        dot = strrchr(name, '.');
        ofn->nFileOffset = (int16_t)(name - out);
        ofn->nFileExtension = (int16_t)(dot ? (size_t)(dot + 1 - out) : len);
        if (ofn->lpstrFileTitle && ofn->nMaxFileTitle > 0 &&
            strlen(name) < (size_t)ofn->nMaxFileTitle)
            memcpy(ofn->lpstrFileTitle, name, strlen(name) + 1);
        ok = 1;
    }
    free(out);
    return ok;
}

int CommDlgExtendedError(void)
{
    return 0;
}
