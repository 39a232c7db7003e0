/* Stand-in for gdi32.dll's CreateRoundRectRgn and DeleteObject and user32.dll's SetWindowRgn,
 * which SharpExModule's Ex_Form.ControlsRounded calls through Ex_WinDllApi. Under Mono a
 * control's Handle is its X client window, held in a "whole" window of the same size that stands
 * for the Win32 window with its frame; the region is applied to that whole window (the client
 * window's parent) on the X server with the X SHAPE extension. */
#include <X11/Xlib.h>
#include <X11/extensions/shape.h>
#include <math.h>
#include <stdint.h>
#include <stdlib.h>

typedef struct { int left, top, right, bottom, ellipse_width, ellipse_height; } RoundRect;

static Display *display;

void *CreateRoundRectRgn(int left, int top, int right, int bottom, int ellipse_width, int ellipse_height)
{
    RoundRect *rgn = malloc(sizeof *rgn);
    *rgn = (RoundRect){ left, top, right, bottom, ellipse_width, ellipse_height };
    return rgn;
}

int DeleteObject(void *object)
{
    free(object);
    return 1;
}

/* One rectangle a pixel row: the row's span inside the rounded rectangle, the corners cut along
 * an ellipse of the given size. On success the window owns the region, as in Win32: the shape
 * holds its own copy, so the region is freed here. */
int SetWindowRgn(uintptr_t window, RoundRect *rgn, int redraw)
{
    if (!rgn || (!display && !(display = XOpenDisplay(NULL))))
        return 0;
    int height = rgn->bottom - rgn->top, width = rgn->right - rgn->left;
    double rx = rgn->ellipse_width / 2.0, ry = rgn->ellipse_height / 2.0;
    if (rx > width / 2.0) rx = width / 2.0;
    if (ry > height / 2.0) ry = height / 2.0;
    XRectangle *rows = calloc(height > 0 ? height : 1, sizeof *rows);
    for (int y = 0; y < height; y++) {
        double centre = y + 0.5, dy = 0;
        if (centre < ry) dy = ry - centre;
        else if (centre > height - ry) dy = centre - (height - ry);
        double inset = ry > 0 && rx > 0 ? rx - rx * sqrt(1 - (dy / ry) * (dy / ry)) : 0;
        int cut = (int)floor(inset + 0.5);
        rows[y] = (XRectangle){ rgn->left + cut, rgn->top + y, width - 2 * cut, 1 };
    }
    Window root, parent, *children;
    unsigned int count;
    if (XQueryTree(display, (Window)window, &root, &parent, &children, &count)) {
        if (children) XFree(children);
        if (parent != root) window = parent;
    }
    XShapeCombineRectangles(display, (Window)window, ShapeBounding, 0, 0, rows, height > 0 ? height : 0, ShapeSet, Unsorted);
    XFlush(display);
    free(rows);
    free(rgn);
    return 1;
}
