/* Stand-in for Loader360, the program that Updater360 stops, replaces and restarts; it is not part
   of this project. Built with gcc into a native file named Loader360.exe, so that its process is
   named "Loader360": it says that it started, with its process id, and waits until it is stopped. */
#include <stdio.h>
#include <unistd.h>

int main(void)
{
    printf("Loader360 started (pid %d)\n", (int)getpid());
    fflush(stdout);
    for (;;)
        pause();
}
