/*
 * Stand-in for the native PROFINET firmware transfer library (FileService\FMT_AP-PN.dll), which
 * cannot be had. It exports the five functions AP_Tool/src/Helper/GenHelpers.cs imports and
 * does their work over TCP: FMT_DLL_Connect connects to the IPv4 address after "TCPIP " (port
 * 4000, or the one given as "TCPIP <address>:<port>"; the tests use loopback) and reads the
 * module information of module 0, FMT_DLL_GetModuleEx that of another module; FMT_DLL_StartEx
 * sends the firmware file, or each .bin file of a folder in name order, on a thread, and
 * FMT_DLL_StatusEx reports error, state (1 running, 2 done, 3 failed), text and percent until
 * the device has acknowledged every file; FMT_DLL_Disconnect closes the connection.
 * Messages: type byte, payload length (32 bit), payload; numbers go little endian.
 *   'M' module request: module number (16 bit); answer 'M': revision, module code, submodule
 *       code (32 bit each); any other answer fails the call.
 *   'F' file: file name, 0 byte, content; answer 'A': error code (32 bit, 0 = stored).
 * Build: gcc -shared -fPIC -O2 -pthread -o 'FileService\FMT_AP-PN.dll.so' fmt_ap_pn.c
 */
#include <arpa/inet.h>
#include <dirent.h>
#include <errno.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <unistd.h>

#define FMT_PORT 4000
#define MAX_SESSIONS 8
#define MAX_FILES 32

typedef struct
{
   int sock; /* 0 for a free slot (socket fds of a .NET process are never 0) */
   int started;
   pthread_t thread;
   char path[4096];
   int running;
   int error;
   uint16_t state;
   uint16_t percent;
   char text[256];
} session_t;

static session_t sessions[MAX_SESSIONS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int send_all(int sock, const void *buf, size_t len)
{
   for (const char *p = buf; len > 0;)
   {
      ssize_t n = send(sock, p, len, MSG_NOSIGNAL);
      if (n <= 0)
         return -1;
      p += n;
      len -= (size_t)n;
   }
   return 0;
}

static int recv_all(int sock, void *buf, size_t len)
{
   for (char *p = buf; len > 0;)
   {
      ssize_t n = recv(sock, p, len, 0);
      if (n <= 0)
         return -1;
      p += n;
      len -= (size_t)n;
   }
   return 0;
}

static uint32_t get32(const uint8_t *p)
{
   return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24;
}

static int send_header(int sock, char type, uint32_t len)
{
   uint8_t h[5] = {(uint8_t)type, (uint8_t)len, (uint8_t)(len >> 8), (uint8_t)(len >> 16), (uint8_t)(len >> 24)};
   return send_all(sock, h, sizeof h);
}

/* Reads an answer of the given type with up to 12 bytes of payload; returns its length, or -1. */
static int receive_answer(int sock, char type, uint8_t *payload)
{
   uint8_t h[5];
   if (recv_all(sock, h, sizeof h) != 0 || h[0] != (uint8_t)type || get32(h + 1) > 12 ||
       recv_all(sock, payload, get32(h + 1)) != 0)
      return -1;
   return (int)get32(h + 1);
}

static session_t *session(int id)
{
   return id >= 0 && id < MAX_SESSIONS && sessions[id].sock > 0 ? &sessions[id] : NULL;
}

static void report(session_t *s, int running, int error, uint16_t state, uint16_t percent, const char *text, const char *name)
{
   pthread_mutex_lock(&lock);
   s->running = running;
   s->error = error;
   s->state = state;
   s->percent = percent;
   snprintf(s->text, sizeof s->text, "%s%.200s", text, name);
   pthread_mutex_unlock(&lock);
}

static int compare_names(const void *a, const void *b)
{
   return strcmp(*(char *const *)a, *(char *const *)b);
}

/* Sends one file and waits for its answer; returns 0 when the device stored it, else reports
   the failure and returns nonzero. */
static int send_file(session_t *s, const char *path, const char *name, long long *sent, long long total)
{
   char buf[65536];
   size_t n;
   int failed = 0;
   uint8_t answer[12];
   struct stat st;
   FILE *f = fopen(path, "rb");
   if (f == NULL || fstat(fileno(f), &st) != 0)
   {
      report(s, 0, errno, 3, s->percent, "Cannot read ", path);
      if (f != NULL)
         fclose(f);
      return 1;
   }
   failed = send_header(s->sock, 'F', (uint32_t)(strlen(name) + 1 + st.st_size)) != 0 || send_all(s->sock, name, strlen(name) + 1) != 0;
   while (!failed && (n = fread(buf, 1, sizeof buf, f)) > 0)
   {
      failed = send_all(s->sock, buf, n) != 0;
      *sent += (long long)n;
      report(s, 1, 0, 1, (uint16_t)(total > 0 ? *sent * 99 / total : 0), "Transferring ", name);
   }
   failed = failed || ferror(f) || receive_answer(s->sock, 'A', answer) != 4;
   fclose(f);
   if (failed)
      report(s, 0, errno != 0 ? errno : ECONNRESET, 3, s->percent, "Connection lost at ", name);
   else if (get32(answer) != 0)
      report(s, 0, (int)get32(answer), 3, s->percent, "Device rejected ", name);
   return failed || get32(answer) != 0;
}

static void *transfer(void *arg)
{
   session_t *s = arg;
   char *names[MAX_FILES], path[4352];
   int count = 0, result = 0;
   long long total = 0, sent = 0;
   struct stat st;
   DIR *dir = opendir(s->path);
   if (dir != NULL)
   {
      for (struct dirent *e; count < MAX_FILES && (e = readdir(dir)) != NULL;)
      {
         size_t len = strlen(e->d_name);
         snprintf(path, sizeof path, "%s/%s", s->path, e->d_name);
         if (len > 4 && strcasecmp(e->d_name + len - 4, ".bin") == 0 && stat(path, &st) == 0 && S_ISREG(st.st_mode))
         {
            names[count++] = strdup(e->d_name);
            total += st.st_size;
         }
      }
      closedir(dir);
      qsort(names, count, sizeof *names, compare_names);
   }
   else if (stat(s->path, &st) == 0)
   {
      const char *slash = strrchr(s->path, '/');
      names[count++] = strdup(slash != NULL ? slash + 1 : s->path);
      total = st.st_size;
   }
   if (count == 0)
      report(s, 0, ENOENT, 3, 0, "No firmware file in ", s->path);
   for (int i = 0; i < count; i++)
   {
      if (dir != NULL)
         snprintf(path, sizeof path, "%s/%s", s->path, names[i]);
      if (result == 0)
         result = send_file(s, dir != NULL ? path : s->path, names[i], &sent, total);
      free(names[i]);
   }
   if (count > 0 && result == 0)
      report(s, 0, 0, 2, 100, "Transfer complete", "");
   return NULL;
}

int FMT_DLL_GetModuleEx(int UniqueDeviceId, short nModule, uint32_t *ulRevision, uint32_t *uchModulCode, uint32_t *uchSubModulCode)
{
   session_t *s = session(UniqueDeviceId);
   uint8_t request[2] = {(uint8_t)nModule, (uint8_t)(nModule >> 8)}, answer[12];
   if (s == NULL || s->started)
      return -1;
   if (send_header(s->sock, 'M', 2) != 0 || send_all(s->sock, request, 2) != 0 || receive_answer(s->sock, 'M', answer) != 12)
      return 1;
   *ulRevision = get32(answer);
   *uchModulCode = get32(answer + 4);
   *uchSubModulCode = get32(answer + 8);
   return 0;
}

int FMT_DLL_Connect(const char *szCommParms, char *szLogon, uint32_t *ulRevision, uint32_t *uchModulCode, uint32_t *uchSubModulCode)
{
   char host[64];
   unsigned int port = FMT_PORT;
   struct sockaddr_in addr = {.sin_family = AF_INET};
   struct timeval timeout = {.tv_sec = 10};
   int id = 0;
   (void)szLogon;
   if (sscanf(szCommParms, "TCPIP %63[^:]:%u", host, &port) < 1 || inet_pton(AF_INET, host, &addr.sin_addr) != 1)
      return -1;
   addr.sin_port = htons((uint16_t)port);
   while (id < MAX_SESSIONS && sessions[id].sock > 0)
      id++;
   if (id == MAX_SESSIONS)
      return -1;
   memset(&sessions[id], 0, sizeof sessions[id]);
   sessions[id].sock = socket(AF_INET, SOCK_STREAM, 0);
   if (sessions[id].sock <= 0 || setsockopt(sessions[id].sock, SOL_SOCKET, SO_SNDTIMEO, &timeout, sizeof timeout) != 0 ||
       setsockopt(sessions[id].sock, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout) != 0 ||
       connect(sessions[id].sock, (struct sockaddr *)&addr, sizeof addr) != 0 ||
       FMT_DLL_GetModuleEx(id, 0, ulRevision, uchModulCode, uchSubModulCode) != 0)
   {
      if (sessions[id].sock > 0)
         close(sessions[id].sock);
      sessions[id].sock = 0;
      return -1;
   }
   return id;
}

int FMT_DLL_StartEx(int UniqueDeviceId, uint32_t Flags, const char *szPathName, int bWaitForConnection)
{
   session_t *s = session(UniqueDeviceId);
   (void)Flags;
   (void)bWaitForConnection;
   if (s == NULL || s->started || strlen(szPathName) >= sizeof s->path)
      return -1;
   strcpy(s->path, szPathName);
   report(s, 1, 0, 1, 0, "Starting transfer", "");
   if (pthread_create(&s->thread, NULL, transfer, s) != 0)
   {
      report(s, 0, errno, 3, 0, "Cannot start transfer", "");
      return -1;
   }
   s->started = 1;
   return 0;
}

int FMT_DLL_StatusEx(int UniqueDeviceId, int *dwError, uint16_t *wStatus, char *szStatus, uint16_t *wPercent)
{
   session_t *s = session(UniqueDeviceId);
   int running;
   if (s == NULL)
   {
      *dwError = EINVAL;
      return 0;
   }
   pthread_mutex_lock(&lock);
   running = s->running;
   *dwError = s->error;
   *wStatus = s->state;
   *wPercent = s->percent;
   strcpy(szStatus, s->text);
   pthread_mutex_unlock(&lock);
   return running;
}

int FMT_DLL_Disconnect(int UniqueDeviceId)
{
   session_t *s = session(UniqueDeviceId);
   if (s == NULL)
      return -1;
   shutdown(s->sock, SHUT_RDWR);
   if (s->started)
      pthread_join(s->thread, NULL);
   close(s->sock);
   s->sock = 0;
   return 0;
}
