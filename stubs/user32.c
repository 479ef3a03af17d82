/*
 * Stand-in for the Windows desktop host's user32.dll: the entry points that src/Win32.cs
 * declares, doing their work on X11. Mono loads it as libuser32.so from LD_LIBRARY_PATH.
 * A window handle is the X window id; the desktop is the root window and its top-level
 * windows are the root's children.
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>

typedef int BOOL;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef BOOL ( *WNDENUMPROC )( intptr_t hwnd, intptr_t lparam );

#define HSHELL_WINDOWCREATED 1
#define HSHELL_WINDOWDESTROYED 2
#define GW_OWNER 4

static Display *display;		/* the callers' connection */
static Display *hook_display;	/* the shell hook thread's connection */
static XErrorHandler previous_handler;
static volatile Window shell_window;	/* window registered for the shell messages */
static unsigned int shell_message;	/* the SHELLHOOK message number */
static Atom post_atom;	/* Mono's atom for posted messages */
static char messages[64][256];	/* registered message names */
static int message_count;

/* Errors on this library's connections mean the window is gone: the call fails. */
static int ignore_error( Display *d, XErrorEvent *e ) {
	if( d == display || d == hook_display ) return 0;
	return previous_handler ? previous_handler( d, e ) : 0;
}

static Display *open_display( void ) {
	Display *d = XOpenDisplay( NULL );
	if( !previous_handler ) previous_handler = XSetErrorHandler( ignore_error );
	return d;
}

static Display *get_display( void ) {
	if( !display ) display = open_display();
	return display;
}

BOOL EnumWindows( WNDENUMPROC callback, intptr_t lparam ) {
	Display *d = get_display();
	Window root, parent, *children;
	unsigned int count, i;
	if( !XQueryTree( d, DefaultRootWindow( d ), &root, &parent, &children, &count ) ) return 0;
	for( i = 0; i < count && callback( children[i], lparam ); i++ );
	if( children ) XFree( children );
	return 1;
}

BOOL IsWindowVisible( intptr_t hwnd ) {
	XWindowAttributes a;
	return XGetWindowAttributes( get_display(), hwnd, &a ) && a.map_state == IsViewable;
}

intptr_t GetWindow( intptr_t hwnd, unsigned int cmd ) {
	Window owner = 0;
	if( cmd != GW_OWNER || !XGetTransientForHint( get_display(), hwnd, &owner ) ) return 0;
	return owner;
}

/* Copies text, cut to the buffer's size, and returns the length copied. */
static int copy_text( char *buffer, int size, const char *text ) {
	if( size <= 0 ) return 0;
	strncpy( buffer, text ? text : "", size - 1 );
	buffer[size - 1] = 0;
	return strlen( buffer );
}

int GetWindowTextA( intptr_t hwnd, char *buffer, int size ) {
	char *name = NULL;
	int length;
	XFetchName( get_display(), hwnd, &name );
	length = copy_text( buffer, size, name );
	if( name ) XFree( name );
	return length;
}

int GetWindowTextLengthA( intptr_t hwnd ) {
	char *name = NULL;
	int length = 0;
	if( XFetchName( get_display(), hwnd, &name ) && name ) length = strlen( name );
	if( name ) XFree( name );
	return length;
}

int GetClassNameA( intptr_t hwnd, char *buffer, int size ) {
	XClassHint hint = { NULL, NULL };
	int length;
	XGetClassHint( get_display(), hwnd, &hint );
	length = copy_text( buffer, size, hint.res_class );
	if( hint.res_name ) XFree( hint.res_name );
	if( hint.res_class ) XFree( hint.res_class );
	return length;
}

BOOL GetWindowRect( intptr_t hwnd, RECT *rect ) {
	Display *d = get_display();
	XWindowAttributes a;
	Window child;
	int x, y;
	if( !XGetWindowAttributes( d, hwnd, &a )
		|| !XTranslateCoordinates( d, hwnd, a.root, 0, 0, &x, &y, &child ) ) return 0;
	rect->left = x - a.border_width;
	rect->top = y - a.border_width;
	rect->right = rect->left + a.width + 2 * a.border_width;
	rect->bottom = rect->top + a.height + 2 * a.border_width;
	return 1;
}

BOOL MoveWindow( intptr_t hwnd, int x, int y, int width, int height, BOOL repaint ) {
	XWindowAttributes a;
	Display *d = get_display();
	if( !XGetWindowAttributes( d, hwnd, &a ) || width <= 0 || height <= 0 ) return 0;
	XMoveResizeWindow( d, hwnd, x, y, width - 2 * a.border_width, height - 2 * a.border_width );
	XSync( d, False );
	return 1;
}

/* One message number per name, the same each time, in the range Windows uses. */
unsigned int RegisterWindowMessageA( const char *name ) {
	int i;
	for( i = 0; i < message_count && strcmp( messages[i], name ); i++ );
	if( i == message_count ) {
		if( message_count == 64 || strlen( name ) >= 256 ) return 0;
		strcpy( messages[message_count++], name );
	}
	return 0xC000 + i;
}

/* Posts the shell message to the registered window as Mono's X11 driver expects it. */
static void post_shell_message( Window target, long wparam, Window window ) {
	XEvent e;
	memset( &e, 0, sizeof( e ) );
	e.xclient.type = ClientMessage;
	e.xclient.window = target;
	e.xclient.message_type = post_atom;
	e.xclient.format = 32;
	e.xclient.data.l[0] = target;
	e.xclient.data.l[1] = shell_message;
	e.xclient.data.l[2] = wparam;
	e.xclient.data.l[3] = window;
	XSendEvent( hook_display, target, False, NoEventMask, &e );
	XFlush( hook_display );
}

/* Watches the root window's children being mapped and unmapped. */
static void *watch_root( void *unused ) {
	XEvent e;
	Window target;
	for( ;; ) {
		XNextEvent( hook_display, &e );
		if( !( target = shell_window ) ) continue;
		if( e.type == MapNotify && !e.xmap.override_redirect ) {
			post_shell_message( target, HSHELL_WINDOWCREATED, e.xmap.window );
		} else if( e.type == UnmapNotify ) {
			post_shell_message( target, HSHELL_WINDOWDESTROYED, e.xunmap.window );
		}
	}
	return unused;
}

BOOL RegisterShellHookWindow( intptr_t hwnd ) {
	pthread_t thread;
	if( !hook_display ) {
		if( !( hook_display = open_display() ) ) return 0;
		shell_message = RegisterWindowMessageA( "SHELLHOOK" );
		post_atom = XInternAtom( hook_display, "_SWF_PostMessageAtom", False );
		XSelectInput( hook_display, DefaultRootWindow( hook_display ), SubstructureNotifyMask );
		XSync( hook_display, False );
		if( pthread_create( &thread, NULL, watch_root, NULL ) ) return 0;
	}
	shell_window = hwnd;
	return 1;
}

BOOL DeregisterShellHookWindow( intptr_t hwnd ) {
	if( shell_window != ( Window )hwnd ) return 0;
	shell_window = 0;
	return 1;
}
