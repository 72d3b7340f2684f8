// Stand-in for the name service: getaddrinfo answers names listed in STANDIN_HOSTS ("name=address,...") with that address.
#define _GNU_SOURCE
#include <dlfcn.h>
#include <netdb.h>
#include <stdlib.h>
#include <string.h>

static int (*real)(const char *, const char *, const struct addrinfo *, struct addrinfo **);

// Looked up once as the library loads, before the program starts its threads.
__attribute__((constructor)) static void find_real(void) { real = dlsym(RTLD_NEXT, "getaddrinfo"); }

int getaddrinfo(const char *node, const char *service, const struct addrinfo *hints, struct addrinfo **res)
{
    const char *list = getenv("STANDIN_HOSTS"), *p = list;
    size_t n = node ? strlen(node) : 0;
    while (n && p && *p) {
        if (!strncasecmp(p, node, n) && p[n] == '=') {
            char addr[64]; size_t k = strcspn(p + n + 1, ",");
            if (k >= sizeof addr) break;
            memcpy(addr, p + n + 1, k); addr[k] = 0;
            return real(addr, service, hints, res);
        }
        p = strchr(p, ','); if (p) p++;
    }
    return real(node, service, hints, res);
}
