/*
 * Stand-in for a Windows Explorer folder window: a top-level X11 window of class CabinetWClass.
 * Usage: explorer TITLE X Y WIDTH HEIGHT [UNTITLED_MS]
 * With UNTITLED_MS it is titled "Windows Explorer" for that long before it takes TITLE, as a
 * folder window that has not navigated yet. Prints its window id once shown. A key or a click
 * in it, SIGTERM, or its standard input closing when that is a pipe closes it: it hides the
 * window, pauses, then destroys it, as the shell does.
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <poll.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

static volatile sig_atomic_t closing;

static void on_signal( int signal ) {
	closing = signal;
}

static long now_ms( void ) {
	struct timespec t;
	clock_gettime( CLOCK_MONOTONIC, &t );
	return t.tv_sec * 1000 + t.tv_nsec / 1000000;
}

int main( int argc, char **argv ) {
	Display *d;
	Window w;
	XEvent e;
	XClassHint hint = { "explorer", "CabinetWClass" };
	struct stat input;
	struct pollfd fds[2];
	long titled_at;
	char byte;

	if( argc < 6 || !( d = XOpenDisplay( NULL ) ) ) {
		fprintf( stderr, "usage: explorer TITLE X Y WIDTH HEIGHT [UNTITLED_MS] (with $DISPLAY set)\n" );
		return 2;
	}
	titled_at = argc > 6 ? now_ms() + atol( argv[6] ) : 0;
	signal( SIGTERM, on_signal );

	w = XCreateSimpleWindow( d, DefaultRootWindow( d ), atoi( argv[2] ), atoi( argv[3] ),
		atoi( argv[4] ), atoi( argv[5] ), 0, 0, WhitePixel( d, DefaultScreen( d ) ) );
	XSetClassHint( d, w, &hint );
	XStoreName( d, w, titled_at ? "Windows Explorer" : argv[1] );
	XSelectInput( d, w, StructureNotifyMask | KeyPressMask | ButtonPressMask );
	XMapWindow( d, w );
	do XNextEvent( d, &e ); while( e.type != MapNotify );
	printf( "%lu\n", w );
	fflush( stdout );

	fds[0].fd = ConnectionNumber( d );
	fds[0].events = POLLIN;
	fds[1].fd = fstat( 0, &input ) == 0 && S_ISFIFO( input.st_mode ) ? 0 : -1;
	fds[1].events = POLLIN;
	while( !closing ) {
		if( titled_at && now_ms() >= titled_at ) {
			XStoreName( d, w, argv[1] );
			XFlush( d );
			titled_at = 0;
		}
		while( XPending( d ) ) {
			XNextEvent( d, &e );
			if( e.type == KeyPress || e.type == ButtonPress ) closing = 1;
		}
		if( poll( fds, 2, 10 ) > 0 && ( fds[1].revents & ( POLLIN | POLLHUP ) ) && read( 0, &byte, 1 ) <= 0 ) {
			closing = 1;
		}
	}

	XUnmapWindow( d, w );
	XSync( d, False );
	usleep( 500000 );
	XDestroyWindow( d, w );
	XCloseDisplay( d );
	return 0;
}
