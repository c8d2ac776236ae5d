/* Stand-in for SendARP of Windows' iphlpapi.dll (IP Helper API), which NetworkFunctions.PingArp
   calls and which Linux lacks. Mono maps iphlpapi.dll to this libiphlpapi.so (dllmap in the exe's
   config). Like Windows, it has the kernel resolve the IPv4 neighbour (a UDP datagram to it starts
   ARP), then reads the hardware address from the kernel's neighbour table (/proc/net/arp). */
#include <stdio.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <sys/socket.h>

#define NO_ERROR 0
#define ERROR_GEN_FAILURE 31
#define ERROR_BAD_NET_NAME 67
#define ERROR_INVALID_PARAMETER 87
#define ERROR_BUFFER_OVERFLOW 111

/* Looks DestIP up in /proc/net/arp: the address length when resolved, 0 while it is being resolved,
   -1 when the kernel holds no entry (not on a local link). */
static int lookup(uint32_t DestIP, unsigned char *mac, int size)
{
    char line[256], ip[64], hw[128];
    unsigned int type, flags, b;
    int n = -1;
    struct in_addr a;
    FILE *f = fopen("/proc/net/arp", "r");
    if (f == NULL)
        return -1;
    while (n == -1 && fgets(line, sizeof line, f) != NULL)
    {
        if (sscanf(line, "%63s 0x%x 0x%x %127s", ip, &type, &flags, hw) != 4 || inet_aton(ip, &a) == 0
            || a.s_addr != DestIP)
            continue;
        n = 0;
        if ((flags & 0x2) == 0) /* ATF_COM: resolved */
            continue;
        for (char *p = hw; sscanf(p, "%2x", &b) == 1; p += 3)
        {
            if (n < size)
                mac[n] = (unsigned char)b;
            n++;
            if (p[2] != ':')
                break;
        }
    }
    fclose(f);
    return n;
}

int SendARP(uint32_t DestIP, uint32_t SrcIP, void *pMacAddr, uint32_t *PhyAddrLen)
{
    struct sockaddr_in sa;
    int s, n = 0;
    if (pMacAddr == NULL || PhyAddrLen == NULL || *PhyAddrLen == 0)
        return ERROR_INVALID_PARAMETER;
    s = socket(AF_INET, SOCK_DGRAM, 0);
    if (s < 0)
    {
        *PhyAddrLen = 0;
        return ERROR_GEN_FAILURE;
    }
    memset(&sa, 0, sizeof sa);
    sa.sin_family = AF_INET;
    sa.sin_addr.s_addr = SrcIP;
    if (SrcIP != 0)
        bind(s, (struct sockaddr *)&sa, sizeof sa);
    sa.sin_addr.s_addr = DestIP;
    sa.sin_port = htons(9); /* discard */
    sendto(s, "", 0, 0, (struct sockaddr *)&sa, sizeof sa);
    close(s);
    /* The send made the entry; the kernel gives up after its solicitations (3 x 1 s by default). */
    for (int i = 0; i < 35 && (n = lookup(DestIP, pMacAddr, *PhyAddrLen)) == 0; i++)
        usleep(100000);
    if (n <= 0 || n > (int)*PhyAddrLen)
    {
        *PhyAddrLen = 0;
        return n <= 0 ? ERROR_BAD_NET_NAME : ERROR_BUFFER_OVERFLOW;
    }
    *PhyAddrLen = n;
    return NO_ERROR;
}
