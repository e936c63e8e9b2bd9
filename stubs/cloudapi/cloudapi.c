/*
 * Stands in for the native library "cloudapi" (libcloudapi), which hosts the FenleNo backend in the
 * app's own process and renders books. Neither the backend nor the book engine can be had here, so:
 *  - start_system_c / system_initialized_c / shutdown_and_unmount_c start and stop the stand-in
 *    backend (stubs/Backend) as a child process `dotnet FenleNo.Stubs.Backend.dll --workdir <dir>`.
 *    The assembly is taken from FENLENO_BACKEND_DLL, else from next to this library; the dotnet
 *    host from DOTNET_HOST_PATH, else "dotnet" on PATH. The server reads http_port from
 *    <dir>/config.toml and writes <dir>/device_token.txt once it is listening.
 *  - the book engine's cdbook_* calls are answered by book.c (CBZ and EPUB; PDF text through PDFium).
 * Linux only (fork/exec); built by stubs/cloudapi/cloudapi.targets with the machine's gcc.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <limits.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

static pid_t backend_pid;
static char token_path[PATH_MAX];

static int backend_assembly(char *out, size_t size)
{
    const char *env = getenv("FENLENO_BACKEND_DLL");
    if (env && *env) {
        snprintf(out, size, "%s", env);
        return access(out, R_OK);
    }
    Dl_info info;
    if (!dladdr((void *)backend_assembly, &info) || !info.dli_fname)
        return -1;
    const char *slash = strrchr(info.dli_fname, '/');
    int dir = slash ? (int)(slash - info.dli_fname) : 1;
    snprintf(out, size, "%.*s/FenleNo.Stubs.Backend.dll", dir, slash ? info.dli_fname : ".");
    return access(out, R_OK);
}

int start_system_c(const char *working_directory, const char *mount_point, int option1, int option2, int option3)
{
    (void)mount_point; (void)option1; (void)option2; (void)option3;
    if (backend_pid > 0)
        return 0;
    char dll[PATH_MAX];
    if (!working_directory || backend_assembly(dll, sizeof dll) != 0)
        return 2;

    /* A token left by an earlier run must not pass for this run's. */
    snprintf(token_path, sizeof token_path, "%s/device_token.txt", working_directory);
    unlink(token_path);

    char parent[32];
    snprintf(parent, sizeof parent, "%d", (int)getpid());
    const char *host = getenv("DOTNET_HOST_PATH");
    if (!host || !*host)
        host = "dotnet";

    pid_t pid = fork();
    if (pid < 0)
        return 3;
    if (pid == 0) {
        if (chdir(working_directory) != 0)
            _exit(126);
        execlp(host, host, dll, "--workdir", working_directory, "--parent-pid", parent, (char *)NULL);
        _exit(127);
    }
    backend_pid = pid;
    return 0;
}

/* 1 while the backend process runs and has written its token (it does so once listening). */
int system_initialized_c(void)
{
    if (backend_pid <= 0)
        return 0;
    if (waitpid(backend_pid, NULL, WNOHANG) == backend_pid) {
        backend_pid = 0;
        return 0;
    }
    return access(token_path, R_OK) == 0 ? 1 : 0;
}

void shutdown_and_unmount_c(void)
{
    if (backend_pid <= 0)
        return;
    kill(backend_pid, SIGTERM);
    /* Up to 5 s for a clean stop, then the process is killed. */
    for (int i = 0; i < 100; i++) {
        if (waitpid(backend_pid, NULL, WNOHANG) == backend_pid) {
            backend_pid = 0;
            return;
        }
        struct timespec ts = { 0, 50 * 1000 * 1000 };
        nanosleep(&ts, NULL);
    }
    kill(backend_pid, SIGKILL);
    waitpid(backend_pid, NULL, 0);
    backend_pid = 0;
}
