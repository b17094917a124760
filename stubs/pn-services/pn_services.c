/*
 * Stand-in for the native PROFINET DCP library (pn-services.dll), which cannot be had.
 * It exports the functions AP_Tool/src/PROFINET/DCP.cs calls and does their work with
 * PROFINET DCP, each Ethernet frame carried in one UDP datagram from its destination MAC on
 * (destination MAC, source MAC, EtherType 0x8892, DCP PDU) instead of going out raw:
 * getPNDevices sends an Identify-All request to the DCP multicast MAC 01:0E:CF:00:00:00 and
 * collects the Identify responses addressed to the source MAC; setPNIPAddressGateway and
 * setPNStationName send a Set request to the device MAC and wait for its Set response.
 * The datagrams go to 255.255.255.255 port 34964; setDCPDestination names another address and
 * port (the tests point it at loopback). DCP fields go big endian, addresses in network order.
 * Build: gcc -shared -fPIC -O2 -o pn-services.dll.so pn_services.c
 */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define WAIT_MS 1500
#define HEADER 26 /* Ethernet header (14), frame ID (2) and DCP header (10) */

typedef struct /* matches PNDevice in DCP.cs: ANSI strings of 20 and 50 bytes, addresses in network order */
{
   char mac_address[20];
   uint32_t ip_address;
   uint32_t subnet_mask;
   uint32_t gateway;
   char device_vendor_value[50];
   char station_name[50];
} pn_device_t;
_Static_assert(sizeof(pn_device_t) == 132, "PNDevice is 132 bytes");

static const uint8_t identify_mac[6] = {0x01, 0x0E, 0xCF, 0x00, 0x00, 0x00};
static uint8_t src_mac[6];
static uint8_t dst_mac[6];
static struct in_addr dest_addr = {INADDR_BROADCAST};
static uint16_t dest_port = 34964;
static uint32_t xid;

static int parse_mac(const char *text, uint8_t *mac)
{
   unsigned int b[6];
   if (text == NULL || sscanf(text, "%2x:%2x:%2x:%2x:%2x:%2x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) != 6)
      return 1;
   for (int i = 0; i < 6; i++)
      mac[i] = (uint8_t)b[i];
   return 0;
}

static uint8_t *put16(uint8_t *p, uint16_t v)
{
   *p++ = (uint8_t)(v >> 8);
   *p++ = (uint8_t)v;
   return p;
}

static uint16_t get16(const uint8_t *p)
{
   return (uint16_t)(p[0] << 8 | p[1]);
}

static long now_ms(void)
{
   struct timespec ts;
   clock_gettime(CLOCK_MONOTONIC, &ts);
   return ts.tv_sec * 1000L + ts.tv_nsec / 1000000;
}

/* Writes the Ethernet and DCP headers of a request; the DCP data follows at buf + HEADER. */
static void begin_request(uint8_t *buf, const uint8_t *to, uint16_t frame_id, uint8_t service, uint16_t delay)
{
   memcpy(buf, to, 6);
   memcpy(buf + 6, src_mac, 6);
   uint8_t *p = put16(put16(buf + 12, 0x8892), frame_id);
   *p++ = service;
   *p++ = 0; /* request */
   xid++;
   p = put16(put16(p, (uint16_t)(xid >> 16)), (uint16_t)xid);
   put16(p, delay);
}

/* Sends the request and returns the socket that waits for its responses, or -1. */
static int send_request(uint8_t *buf, uint8_t *end)
{
   struct sockaddr_in to = {.sin_family = AF_INET, .sin_port = htons(dest_port), .sin_addr = dest_addr};
   int on = 1, sock = socket(AF_INET, SOCK_DGRAM, 0);
   put16(buf + HEADER - 2, (uint16_t)(end - buf - HEADER));
   if (sock >= 0 && setsockopt(sock, SOL_SOCKET, SO_BROADCAST, &on, sizeof on) == 0 &&
       sendto(sock, buf, end - buf, 0, (struct sockaddr *)&to, sizeof to) == end - buf)
      return sock;
   if (sock >= 0)
      close(sock);
   return -1;
}

/* Waits until deadline for a response to the current request; returns its length or -1. */
static int receive_response(int sock, uint8_t *buf, int size, uint16_t frame_id, long deadline)
{
   struct pollfd pfd = {.fd = sock, .events = POLLIN};
   while (now_ms() < deadline && poll(&pfd, 1, (int)(deadline - now_ms())) > 0)
   {
      int n = (int)recv(sock, buf, size, 0);
      if (n >= HEADER && memcmp(buf, src_mac, 6) == 0 && get16(buf + 12) == 0x8892 && get16(buf + 14) == frame_id &&
          buf[17] == 1 && ((uint32_t)get16(buf + 18) << 16 | get16(buf + 20)) == xid && HEADER + get16(buf + 24) <= n)
         return HEADER + get16(buf + 24);
   }
   return -1;
}

static void copy_text(char *to, size_t size, const uint8_t *from, size_t len)
{
   len = len < size ? len : size - 1;
   memcpy(to, from, len);
   to[len] = 0;
}

int setDCPDestination(const char *address, uint16_t port)
{
   struct in_addr addr;
   if (address == NULL || inet_pton(AF_INET, address, &addr) != 1)
      return 1;
   dest_addr = addr;
   dest_port = port;
   return 0;
}

int setSrcMacAddress(const char *srcMacAddress)
{
   return parse_mac(srcMacAddress, src_mac);
}

int setDstMacAddress(const char *dstMacAddress)
{
   return parse_mac(dstMacAddress, dst_mac);
}

int getPNDevices(pn_device_t *devices, int *maxEntries)
{
   uint8_t buf[1500];
   int n, count = 0, sock;
   long deadline = now_ms() + WAIT_MS;
   memset(devices, 0, sizeof *devices * (*maxEntries > 0 ? *maxEntries : 0));
   begin_request(buf, identify_mac, 0xFEFE, 5, 1);
   uint8_t *p = buf + HEADER;
   *p++ = 0xFF; /* all selector */
   *p++ = 0xFF;
   if ((sock = send_request(buf, put16(p, 0))) < 0)
      return 1;
   while (count < *maxEntries && (n = receive_response(sock, buf, sizeof buf, 0xFEFF, deadline)) >= 0)
   {
      pn_device_t *d = &devices[count++];
      snprintf(d->mac_address, sizeof d->mac_address, "%02X:%02X:%02X:%02X:%02X:%02X", buf[6], buf[7], buf[8], buf[9], buf[10], buf[11]);
      for (p = buf + HEADER; p + 6 <= buf + n && p + 4 + get16(p + 2) <= buf + n; p += 4 + ((get16(p + 2) + 1) & ~1))
      {
         uint16_t len = get16(p + 2) < 2 ? 0 : get16(p + 2) - 2; /* without the block info */
         const uint8_t *data = p + 6;
         if (p[0] == 1 && p[1] == 2 && len >= 12)
         {
            memcpy(&d->ip_address, data, 4);
            memcpy(&d->subnet_mask, data + 4, 4);
            memcpy(&d->gateway, data + 8, 4);
         }
         else if (p[0] == 2 && p[1] == 1)
            copy_text(d->device_vendor_value, sizeof d->device_vendor_value, data, len);
         else if (p[0] == 2 && p[1] == 2)
            copy_text(d->station_name, sizeof d->station_name, data, len);
      }
   }
   close(sock);
   *maxEntries = count;
   return 0;
}

/* Sends a Set request with one block (option, suboption, qualifier 1 = permanent, data) to
   the destination MAC and returns the block error of the response, or -1 without one. */
static int set_block(const char *dstMacAddress, uint8_t option, uint8_t suboption, const void *data, size_t len)
{
   uint8_t buf[1500];
   int n, sock;
   if (setDstMacAddress(dstMacAddress) != 0 || len > 240)
      return 1;
   begin_request(buf, dst_mac, 0xFEFD, 4, 0);
   uint8_t *p = buf + HEADER;
   *p++ = option;
   *p++ = suboption;
   p = put16(put16(p, (uint16_t)(len + 2)), 1);
   memcpy(p, data, len);
   p += len;
   if (len % 2)
      *p++ = 0;
   if ((sock = send_request(buf, p)) < 0)
      return 1;
   n = receive_response(sock, buf, sizeof buf, 0xFEFD, now_ms() + WAIT_MS);
   close(sock);
   for (p = buf + HEADER; n >= 0 && p + 7 <= buf + n; p += 4 + ((get16(p + 2) + 1) & ~1))
      if (p[0] == 5 && p[1] == 4 && p[4] == option && p[5] == suboption)
         return p[6];
   return -1;
}

int setPNIPAddressGateway(const char *dstMacAddress, uint32_t dstIPAddress, uint32_t dstsubnetMask, uint32_t dstGateway)
{
   uint32_t ip[3] = {dstIPAddress, dstsubnetMask, dstGateway};
   return set_block(dstMacAddress, 1, 2, ip, sizeof ip);
}

int setPNStationName(const char *dstMacAddress, const char *stationName)
{
   return set_block(dstMacAddress, 2, 2, stationName, strlen(stationName));
}
