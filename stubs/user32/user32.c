/* Stand-in for user32.dll's window-class values, which Mono lacks: SetClassLong and GetClassLong
   keep a value per window and index, and SetClassLong returns the previous one. Built into
   libuser32.so beside NPSReport.exe. */
#include <stdlib.h>

struct entry { void *hwnd; int index; int value; };

static struct entry *entries;
static int count;

static struct entry *find(void *hwnd, int index, int create)
{
    for (int i = 0; i < count; i++)
        if (entries[i].hwnd == hwnd && entries[i].index == index)
            return &entries[i];
    if (!create)
        return NULL;
    entries = realloc(entries, (count + 1) * sizeof *entries);
    entries[count] = (struct entry){ hwnd, index, 0 };
    return &entries[count++];
}

int GetClassLong(void *hwnd, int index)
{
    struct entry *e = find(hwnd, index, 0);
    return e ? e->value : 0;
}

int SetClassLong(void *hwnd, int index, int value)
{
    struct entry *e = find(hwnd, index, 1);
    int previous = e->value;
    e->value = value;
    return previous;
}
