/* Stand-in for Windows Explorer (explorer.exe): prints what it was asked to open and whether it exists. */
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>

int main(int argc, char **argv)
{
	char target[4096] = "";
	struct stat st;
	int i;

	/* The caller's arguments arrive split at spaces; they are joined back into one path or URL. */
	for (i = 1; i < argc; i++) {
		if (i > 1)
			strncat(target, " ", sizeof(target) - strlen(target) - 1);
		strncat(target, argv[i], sizeof(target) - strlen(target) - 1);
	}

	if (strstr(target, "://") != NULL)
		printf("explorer: open URL %s\n", target);
	else if (stat(target, &st) == 0)
		printf("explorer: open %s %s (exists)\n", S_ISDIR(st.st_mode) ? "folder" : "file", target);
	else
		printf("explorer: open %s (does not exist)\n", target);
	return 0;
}
