/*
 * Stand-in for Windows' user32.dll on X11: exports keybd_event alone, which NumpadGameForm
 * calls to press NumLock. The key's press or release is sent to the X server through XTest.
 * The build makes it into libuser32.so beside KeyMemoryGame.exe, where Mono finds it.
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>

#define KEYEVENTF_KEYUP 0x0002

static KeySym keysym_of(unsigned char vk)
{
    switch (vk) {
    case 0x90: return XK_Num_Lock; /* VK_NUMLOCK */
    default: return NoSymbol;
    }
}

void keybd_event(unsigned char bVk, unsigned char bScan, unsigned int dwFlags, int dwExtraInfo)
{
    (void)bScan;
    (void)dwExtraInfo;
    KeySym sym = keysym_of(bVk);
    if (sym == NoSymbol) return;

    Display *display = XOpenDisplay(NULL);
    if (display == NULL) return;
    KeyCode code = XKeysymToKeycode(display, sym);
    if (code != 0) {
        XTestFakeKeyEvent(display, code, (dwFlags & KEYEVENTF_KEYUP) ? False : True, CurrentTime);
        XFlush(display);
    }
    XCloseDisplay(display);
}
