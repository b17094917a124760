/*
 * Stand-in for the native SLMP client library (libslmpClient.dll), which cannot be had.
 * It exports the six functions SLMP_Client/src/SLMPclient.cs imports and does their work
 * over UDP with the SLMP node search (0x0E30) and IP address set (0x0E31) commands:
 * slmp_client_init binds a UDP socket to the given interface address, the node search
 * broadcasts a search request to 255.255.255.255 port 45237 (bound to 127.0.0.1 it stays on
 * loopback) and collects the answers into the entry table, and slmp_client_set_ip_addr
 * broadcasts the new settings for the node an entry names and waits for its answer.
 * Frames: 19-byte request header (54 00, serial, 00 00, 00 FF FF 03 00, length, timer,
 * command, subcommand), 15-byte response header (D4 00, ..., length, end code); multi-byte
 * fields, MAC and IPv4 addresses go little endian (reversed) on the wire.
 * Build: gcc -shared -fPIC -O2 -o libslmpClient.dll.so slmp_client.c
 */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <poll.h>
#include <stdint.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define SLMP_PORT 45237
#define WAIT_MS 1500
#define MAX_NODES 64

#pragma pack(push, 1)
typedef struct /* matches SLMPServer in SLMPserver.cs byte for byte; addresses in network order */
{
   uint8_t mac_addr[6];
   uint16_t ip_format;
   uint32_t ip_addr;
   uint32_t subnet_mask;
   uint32_t gateway_addr;
   uint8_t hostname[64];
   uint16_t vendor_code;
   uint32_t model_name_code;
   uint16_t machine_version;
   uint16_t ip_format_target_unit;
   uint32_t ip_addr_target_unit;
   uint16_t comm_port_target_unit;
   uint16_t status;
   uint16_t comm_port;
   uint8_t comm_prot_settings;
} slmp_server_t;
#pragma pack(pop)
_Static_assert(sizeof(slmp_server_t) == 105, "SLMPServer is 105 bytes");

static int sock = -1;
static uint32_t own_ip;
static uint8_t own_mac[6];
static uint16_t serial;
static slmp_server_t nodes[MAX_NODES + 1]; /* the extra record stays zeroed for out-of-range reads */
static uint16_t node_count;

static uint8_t *put(uint8_t *p, uint32_t v, int n)
{
   for (int i = 0; i < n; i++)
      *p++ = (uint8_t)(v >> (8 * i));
   return p;
}

static uint32_t get(const uint8_t **p, int n)
{
   uint32_t v = 0;
   for (int i = 0; i < n; i++)
      v |= (uint32_t)*(*p)++ << (8 * i);
   return v;
}

static uint8_t *put_mac(uint8_t *p, const uint8_t *mac)
{
   for (int i = 0; i < 6; i++)
      *p++ = mac[5 - i];
   return p;
}

static void get_mac(const uint8_t **p, uint8_t *mac)
{
   for (int i = 0; i < 6; i++)
      mac[5 - i] = *(*p)++;
}

/* Writes the request header and this client's MAC and IP; returns where the rest goes. */
static uint8_t *begin_request(uint8_t *buf, uint16_t command)
{
   static const uint8_t route[] = {0x54, 0x00, 0, 0, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0x03, 0x00};
   memcpy(buf, route, sizeof route);
   put(buf + 2, ++serial, 2);
   uint8_t *p = put(buf + 13, 0, 2); /* timer */
   p = put(p, command, 2);
   p = put(p, 0, 2); /* subcommand */
   p = put_mac(p, own_mac);
   *p++ = 4;
   return put(p, ntohl(own_ip), 4);
}

static int send_request(uint8_t *buf, uint8_t *end)
{
   struct sockaddr_in to = {.sin_family = AF_INET, .sin_port = htons(SLMP_PORT), .sin_addr.s_addr = INADDR_BROADCAST};
   put(buf + 11, (uint32_t)(end - buf - 13), 2);
   return sendto(sock, buf, end - buf, 0, (struct sockaddr *)&to, sizeof to) == end - buf ? 0 : -1;
}

static long now_ms(void)
{
   struct timespec ts;
   clock_gettime(CLOCK_MONOTONIC, &ts);
   return ts.tv_sec * 1000L + ts.tv_nsec / 1000000;
}

/* Waits until deadline for a response to the current request; returns its data length or -1. */
static int receive_response(uint8_t *buf, int size, long deadline)
{
   struct pollfd pfd = {.fd = sock, .events = POLLIN};
   while (now_ms() < deadline && poll(&pfd, 1, (int)(deadline - now_ms())) > 0)
   {
      int n = (int)recv(sock, buf, size, 0);
      const uint8_t *p = buf + 2;
      if (n >= 15 && buf[0] == 0xD4 && buf[1] == 0x00 && get(&p, 2) == serial && buf[13] == 0 && buf[14] == 0)
         return n - 15;
   }
   return -1;
}

int slmp_client_init(uint32_t ip_addr_interface, const uint8_t mac_addr_interface[6])
{
   struct sockaddr_in addr = {.sin_family = AF_INET, .sin_addr.s_addr = ip_addr_interface};
   int on = 1;
   sock = socket(AF_INET, SOCK_DGRAM, 0);
   if (sock < 0 || setsockopt(sock, SOL_SOCKET, SO_BROADCAST, &on, sizeof on) != 0 ||
       bind(sock, (struct sockaddr *)&addr, sizeof addr) != 0)
   {
      close(sock);
      sock = -1;
      return 1;
   }
   own_ip = ip_addr_interface;
   memcpy(own_mac, mac_addr_interface, 6);
   node_count = 0;
   return 0;
}

void slmp_client_close(void)
{
   close(sock);
   sock = -1;
   node_count = 0;
}

void slmp_client_node_search(void)
{
   uint8_t buf[1500];
   int n;
   long deadline = now_ms() + WAIT_MS;
   memset(nodes, 0, sizeof nodes);
   node_count = 0;
   if (send_request(buf, begin_request(buf, 0x0E30)) != 0)
      return;
   while (node_count < MAX_NODES && (n = receive_response(buf, sizeof buf, deadline)) >= 0)
   {
      const uint8_t *p = buf + 15 + 11; /* skips the echoed client MAC and IP */
      slmp_server_t *s = &nodes[node_count];
      if (n < 11 + 40 || p[19] > sizeof s->hostname || n < 11 + 40 + p[19])
         continue;
      get_mac(&p, s->mac_addr);
      s->ip_format = (uint16_t)get(&p, 1);
      s->ip_addr = htonl(get(&p, 4));
      s->subnet_mask = htonl(get(&p, 4));
      s->gateway_addr = htonl(get(&p, 4));
      uint8_t len = (uint8_t)get(&p, 1);
      memcpy(s->hostname, p, len);
      p += len;
      s->vendor_code = (uint16_t)get(&p, 2);
      s->model_name_code = get(&p, 4);
      s->machine_version = (uint16_t)get(&p, 2);
      s->ip_format_target_unit = (uint16_t)get(&p, 1);
      s->ip_addr_target_unit = htonl(get(&p, 4));
      s->comm_port_target_unit = (uint16_t)get(&p, 2);
      s->status = (uint16_t)get(&p, 2);
      s->comm_port = (uint16_t)get(&p, 2);
      s->comm_prot_settings = (uint8_t)get(&p, 1);
      node_count++;
   }
}

uint16_t slmp_client_node_search_count(void)
{
   return node_count;
}

const slmp_server_t *slmp_client_node_search_entry(uint16_t index)
{
   return &nodes[index < node_count ? index : MAX_NODES];
}

int slmp_client_set_ip_addr(const slmp_server_t *server)
{
   uint8_t buf[1500];
   size_t len = strnlen((const char *)server->hostname, sizeof server->hostname);
   uint8_t *p = put_mac(begin_request(buf, 0x0E31), server->mac_addr);
   *p++ = 4;
   p = put(p, ntohl(server->ip_addr), 4);
   p = put(p, ntohl(server->subnet_mask), 4);
   p = put(p, ntohl(server->gateway_addr), 4);
   *p++ = (uint8_t)len;
   memcpy(p, server->hostname, len);
   p += len;
   *p++ = 4;
   p = put(p, ntohl(server->ip_addr_target_unit), 4);
   p = put(p, server->comm_port_target_unit, 2);
   *p++ = server->comm_prot_settings;
   if (send_request(buf, p) != 0)
      return 1;
   return receive_response(buf, sizeof buf, now_ms() + WAIT_MS) >= 6 ? 0 : 1;
}
