/*
 * Stand-in for SOCFMonitor.dll, the native library of the BLE dongle that reads a target's SOC
 * over Bluetooth LE. There is no dongle here: this library opens the dongle's serial port only to
 * check it exists, and walks the state numbering of BleSoc.Socfm_State as BleSoc drives it, with
 * a short scan list of simulated devices. The SOC it reports starts at SOCFM_SOC percent (default
 * 80) and falls by SOCFM_SOC_PER_MIN percent a minute (default 1; a negative value rises).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

enum {
    STATE_INITIALIZED = 0, STATE_SCANNING, STATE_SCAN_COMPLETED, STATE_CONNECT_READY,
    STATE_CONNECTED, STATE_REGISTER_NOTIFIER_READY, STATE_REGISTER_NOTIFIER,
    STATE_REGISTERED_NOTIFIER, STATE_READY_BATT_LEVEL, STATE_DONE_READ_BATT_LEVEL,
    STATE_DISCONNECT, STATE_CLOSED, STATE_NONE
};

#define SCAN_TICKS 10   /* calls of CSOCFM_ble_handle that a scan takes */
#define NUM_DEVICES 2

typedef struct {
    unsigned char free;
    unsigned char addr[6];
    unsigned short conidx;
    unsigned short conhdl;
    unsigned char idx;
    signed char rssi;
    unsigned char data_len;
    char data[32];
} slist;

static int state = STATE_NONE;
static int scan_ticks = 0;
static int num_found = 0;
static time_t connected_at = 0;

static double setting(const char *name, double fallback)
{
    const char *value = getenv(name);
    return (value != NULL && *value != '\0') ? atof(value) : fallback;
}

int CSOCFM_initialize(unsigned short port)
{
    char path[64];
    snprintf(path, sizeof(path), "/dev/ttyACM%u", port);
    if (access(path, R_OK | W_OK) != 0) {
        state = STATE_NONE;
        return -1;
    }
    state = STATE_INITIALIZED;
    return 0;
}

int CSOCFM_initialize_no_uart(void)
{
    state = STATE_INITIALIZED;
    num_found = 0;
    return 0;
}

int CSOCFM_scan_start(void)
{
    if (state != STATE_INITIALIZED)
        return -1;
    state = STATE_SCANNING;
    scan_ticks = 0;
    num_found = 0;
    return 0;
}

/* Advances what the dongle would report back between the caller's requests. */
int CSOCFM_ble_handle(void)
{
    switch (state) {
    case STATE_SCANNING:
        if (++scan_ticks >= SCAN_TICKS) {
            num_found = NUM_DEVICES;
            state = STATE_SCAN_COMPLETED;
        }
        break;
    case STATE_CONNECT_READY:
        state = STATE_CONNECTED;
        connected_at = time(NULL);
        break;
    case STATE_CONNECTED:
        state = STATE_REGISTER_NOTIFIER_READY;
        break;
    case STATE_READY_BATT_LEVEL:
        state = STATE_DONE_READ_BATT_LEVEL;
        break;
    }
    return state;
}

int CSOCFM_get_state(void)
{
    return state;
}

int CSOCFM_get_scan_list(slist *list)
{
    int i;
    for (i = 0; i < num_found; i++) {
        memset(&list[i], 0, sizeof(slist));
        list[i].free = 0;
        list[i].addr[0] = (unsigned char)(0x10 + i);
        list[i].addr[5] = 0xC0;
        list[i].conidx = (unsigned short)i;
        list[i].idx = (unsigned char)i;
        list[i].rssi = (signed char)(-50 - 10 * i);
        snprintf(list[i].data, sizeof(list[i].data), "SIM_TARGET_%d", i);
        list[i].data_len = (unsigned char)strlen(list[i].data);
    }
    return num_found;
}

int CSOCFM_get_scan_list_from_socfm(slist *list)
{
    return CSOCFM_get_scan_list(list);
}

int CSOCFM_scan_connect(unsigned short idx)
{
    if (state != STATE_SCAN_COMPLETED || idx >= num_found)
        return -1;
    state = STATE_CONNECT_READY;
    return 0;
}

int CSOCFM_register_notify_skip(void)
{
    if (state != STATE_REGISTER_NOTIFIER_READY)
        return -1;
    state = STATE_REGISTERED_NOTIFIER;
    return 0;
}

int CSOCFM_read_soc(void)
{
    if (state != STATE_REGISTERED_NOTIFIER && state != STATE_READY_BATT_LEVEL)
        return -1;
    state = STATE_READY_BATT_LEVEL;
    return 0;
}

/* The level read last; the link is then ready for the next read. */
int CSOCFM_get_soc(void)
{
    double soc = setting("SOCFM_SOC", 80) - setting("SOCFM_SOC_PER_MIN", 1) * difftime(time(NULL), connected_at) / 60.0;
    if (state != STATE_DONE_READ_BATT_LEVEL)
        return -1;
    state = STATE_REGISTERED_NOTIFIER;
    return soc < 0 ? 0 : (soc > 100 ? 100 : (int)soc);
}
