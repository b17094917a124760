/*
 * Stand-in for the native golden device library (APGoldenDevice.dll), which cannot be had.
 * It exports the functions AP_Tool/src/ObjectModels/GoldenDevice.cs calls and keeps a plain
 * golden device in memory instead of talking to one: Create hands out a handle (1 to 255) for
 * a device address, each handle keeps an input and an output image of 8 bytes (SetInputs
 * writes the inputs, GetInputs/GetOutputs read them back), uploadFTPFile checks that the local
 * file can be read and records its remote name for the address, "file list" lists those names,
 * "file activate <name>" succeeds for a listed name, and every other command is accepted with
 * "OK". Command answers end with a line break and the device prompt ">". Functions return 0,
 * or 1 with a message.
 * Build: gcc -shared -fPIC -O2 -o APGoldenDevice.dll.so ap_golden_device.c
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define IMAGE_SIZE 8
#define MAX_FILES 64
#define MSG_SIZE 256 /* the callers' message buffers hold 255 characters */

typedef struct
{
   int used;
   char destination[64];
   uint8_t inputs[IMAGE_SIZE];
   uint8_t outputs[IMAGE_SIZE];
} device_t;

static device_t devices[256]; /* index 0 stays unused: handle 0 means "not connected" */
static struct
{
   char destination[64];
   char name[128];
} files[MAX_FILES];
static int file_count;

static int fail(char *msg, const char *text, const char *arg)
{
   snprintf(msg, MSG_SIZE, "%s%.200s", text, arg);
   return 1;
}

static device_t *device(uint8_t handle)
{
   return handle != 0 && devices[handle].used ? &devices[handle] : NULL;
}

static int has_file(const char *destination, const char *name)
{
   for (int i = 0; i < file_count; i++)
      if (strcmp(files[i].destination, destination) == 0 && strcmp(files[i].name, name) == 0)
         return 1;
   return 0;
}

int Create(const char *destination, uint8_t *handle, char *msg)
{
   for (int h = 1; h < 256; h++)
      if (!devices[h].used)
      {
         memset(&devices[h], 0, sizeof devices[h]);
         devices[h].used = 1;
         snprintf(devices[h].destination, sizeof devices[h].destination, "%s", destination);
         *handle = (uint8_t)h;
         return 0;
      }
   return fail(msg, "No free handle for ", destination);
}

int Destroy(uint8_t handle, char *msg)
{
   device_t *d = device(handle);
   if (d == NULL)
      return fail(msg, "Invalid handle.", "");
   d->used = 0;
   return 0;
}

int GetInputDataLength(uint8_t handle, uint8_t *length, char *msg)
{
   if (device(handle) == NULL)
      return fail(msg, "Invalid handle.", "");
   *length = IMAGE_SIZE;
   return 0;
}

/* Copies an image out; length goes in as the buffer size and comes back as the image size. */
static int read_image(uint8_t handle, int outputs, uint8_t *data, uint8_t *length, char *msg)
{
   device_t *d = device(handle);
   if (d == NULL)
      return fail(msg, "Invalid handle.", "");
   if (*length < IMAGE_SIZE)
      return fail(msg, "Buffer too small.", "");
   memcpy(data, outputs ? d->outputs : d->inputs, IMAGE_SIZE);
   *length = IMAGE_SIZE;
   return 0;
}

int GetInputs(uint8_t handle, uint8_t *inputs, uint8_t *length, char *msg)
{
   return read_image(handle, 0, inputs, length, msg);
}

int GetOutputs(uint8_t handle, uint8_t *outputs, uint8_t *length, char *msg)
{
   return read_image(handle, 1, outputs, length, msg);
}

int SetInputs(uint8_t handle, const uint8_t *inputs, uint8_t *length, char *msg)
{
   device_t *d = device(handle);
   if (d == NULL)
      return fail(msg, "Invalid handle.", "");
   if (*length != IMAGE_SIZE)
      return fail(msg, "The input length is 8 bytes.", "");
   memcpy(d->inputs, inputs, IMAGE_SIZE);
   return 0;
}

int uploadFTPFile(const char *destination, const char *localFilePath, const char *remoteFileName, char *msg)
{
   FILE *f = fopen(localFilePath, "rb");
   if (f == NULL)
      return fail(msg, "Cannot read ", localFilePath);
   fclose(f);
   if (has_file(destination, remoteFileName))
      return 0;
   if (file_count == MAX_FILES)
      return fail(msg, "No space left for ", remoteFileName);
   snprintf(files[file_count].destination, sizeof files[file_count].destination, "%s", destination);
   snprintf(files[file_count].name, sizeof files[file_count].name, "%s", remoteFileName);
   file_count++;
   return 0;
}

/* Runs a command; writes its answer (without the prompt) to result when given. */
static int run(device_t *d, const char *cmd, char *result, size_t size, char *msg)
{
   size_t len = 0;
   if (strncmp(cmd, "file activate ", 14) == 0 && !has_file(d->destination, cmd + 14))
      return fail(msg, "File not found: ", cmd + 14);
   if (result == NULL)
      return 0;
   result[0] = 0;
   if (strcmp(cmd, "file list") == 0)
   {
      for (int i = 0; i < file_count; i++)
         if (strcmp(files[i].destination, d->destination) == 0 && len < size)
            len += (size_t)snprintf(result + len, size - len, "%s\n", files[i].name);
   }
   else
      snprintf(result, size, "OK\n");
   return 0;
}

int ExecuteCmd(uint8_t Handle, const char *cmd, char *msg)
{
   device_t *d = device(Handle);
   return d == NULL ? fail(msg, "Invalid handle.", "") : run(d, cmd, NULL, 0, msg);
}

int ExecuteCmdResult(uint8_t Handle, const char *cmd, char *result, uint16_t *strResultLength, char *msg)
{
   device_t *d = device(Handle);
   if (d == NULL)
      return fail(msg, "Invalid handle.", "");
   if (*strResultLength < 3 || run(d, cmd, result, *strResultLength - 2, msg) != 0)
      return *strResultLength < 3 ? fail(msg, "Buffer too small.", "") : 1;
   strcat(result, ">");
   *strResultLength = (uint16_t)strlen(result);
   return 0;
}
