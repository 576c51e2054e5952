/*
 * Stand-in for the USB-CAN adapter and its driver ControlCAN.dll, built to that file name beside
 * the program (the name loads on Linux too). The adapter's bus is a pty named by the environment
 * variable CONTROLCAN_PORT (one end of a socat pair, the pack stand-in on the other): Transmit
 * writes each frame's DataLen bytes to it, Receive hands back the bytes waiting there as frames of
 * up to 8, waiting at most WaitTime ms. The other calls succeed. Calls return 1 for success.
 */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

typedef struct
{
    uint32_t ID;
    uint32_t TimeStamp;
    uint8_t TimeFlag;
    uint8_t SendType;
    uint8_t RemoteFlag;
    uint8_t ExternFlag;
    uint8_t DataLen;
    uint8_t Data[8];
    uint8_t Reserved[3];
} VCI_CAN_OBJ;

typedef struct
{
    uint32_t AccCode;
    uint32_t AccMask;
    uint32_t Reserved;
    uint8_t Filter;
    uint8_t Timing0;
    uint8_t Timing1;
    uint8_t Mode;
} VCI_INIT_CONFIG;

static int bus = -1;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

uint32_t VCI_OpenDevice(uint32_t devType, uint32_t devIndex, uint32_t reserved)
{
    const char *path = getenv("CONTROLCAN_PORT");
    if (path == NULL || *path == 0)
        return 0;
    pthread_mutex_lock(&lock);
    if (bus < 0)
    {
        bus = open(path, O_RDWR | O_NOCTTY | O_NONBLOCK);
        if (bus >= 0)
        {
            struct termios t;
            if (tcgetattr(bus, &t) == 0)
            {
                cfmakeraw(&t);
                tcsetattr(bus, TCSANOW, &t);
            }
        }
    }
    int ok = bus >= 0;
    pthread_mutex_unlock(&lock);
    return ok;
}

uint32_t VCI_CloseDevice(uint32_t devType, uint32_t devIndex)
{
    pthread_mutex_lock(&lock);
    if (bus >= 0)
        close(bus);
    bus = -1;
    pthread_mutex_unlock(&lock);
    return 1;
}

uint32_t VCI_InitCAN(uint32_t devType, uint32_t devIndex, uint32_t canIndex, VCI_INIT_CONFIG *config)
{
    return 1;
}

uint32_t VCI_StartCAN(uint32_t devType, uint32_t devIndex, uint32_t canIndex)
{
    return 1;
}

uint32_t VCI_ResetCAN(uint32_t devType, uint32_t devIndex, uint32_t canIndex)
{
    return 1;
}

uint32_t VCI_SetReference2(uint32_t devType, uint32_t devIndex, uint32_t canIndex, uint32_t refType, void *data)
{
    return 1;
}

uint32_t VCI_ClearBuffer(uint32_t devType, uint32_t devIndex, uint32_t canIndex)
{
    return 1;
}

uint32_t VCI_GetReceiveNum(uint32_t devType, uint32_t devIndex, uint32_t canIndex)
{
    int n = 0;
    pthread_mutex_lock(&lock);
    struct pollfd p = { bus, POLLIN, 0 };
    if (bus >= 0 && poll(&p, 1, 0) > 0 && (p.revents & POLLIN))
        n = 1;
    pthread_mutex_unlock(&lock);
    return n;
}

uint32_t VCI_Transmit(uint32_t devType, uint32_t devIndex, uint32_t canIndex, VCI_CAN_OBJ *send, uint32_t len)
{
    uint32_t sent = 0;
    pthread_mutex_lock(&lock);
    for (; bus >= 0 && sent < len; sent++)
    {
        int n = send[sent].DataLen > 8 ? 8 : send[sent].DataLen;
        int done = 0;
        while (done < n)
        {
            ssize_t w = write(bus, send[sent].Data + done, n - done);
            if (w < 0 && errno != EAGAIN && errno != EINTR)
                break;
            if (w > 0)
                done += w;
        }
    }
    pthread_mutex_unlock(&lock);
    return sent;
}

uint32_t VCI_Receive(uint32_t devType, uint32_t devIndex, uint32_t canIndex, VCI_CAN_OBJ *receive, uint32_t len, int32_t waitTime)
{
    uint32_t count = 0;
    pthread_mutex_lock(&lock);
    if (bus >= 0)
    {
        struct pollfd p = { bus, POLLIN, 0 };
        if (poll(&p, 1, waitTime < 0 ? 0 : waitTime) > 0 && (p.revents & POLLIN))
        {
            while (count < len)
            {
                VCI_CAN_OBJ *f = &receive[count];
                ssize_t r = read(bus, f->Data, 8);
                if (r <= 0)
                    break;
                f->ID = 0;
                f->TimeStamp = 0;
                f->TimeFlag = 0;
                f->SendType = 0;
                f->RemoteFlag = 0;
                f->ExternFlag = 1;
                f->DataLen = (uint8_t)r;
                count++;
            }
        }
    }
    pthread_mutex_unlock(&lock);
    return count;
}
