/*
 * Stand-in for mspatcha.dll (Windows' delta patch API) as AuDiff's "mspatch" method calls it:
 * ApplyPatchToFile(patch, old, new, flags). Windows' delta format has no Debian tool, so this
 * one applies VCDIFF patches by running Debian's xdelta3 -d; it returns TRUE when xdelta3
 * succeeds. Flags are not used.
 */
#include <stdint.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <unistd.h>

int ApplyPatchToFile(const char *patch, const char *oldfile, const char *newfile, uint32_t flags)
{
	int status;
	pid_t pid = fork();
	if (pid < 0)
		return 0;
	if (pid == 0)
	{
		execlp("xdelta3", "xdelta3", "-d", "-f", "-s", oldfile, patch, newfile, (char *)0);
		_exit(127);
	}
	if (waitpid(pid, &status, 0) < 0)
		return 0;
	return WIFEXITED(status) && WEXITSTATUS(status) == 0;
}
