/*
 * Stand-in for the native DaldevelVnc library (DaldevelVnc.dylib), which is not to be had.
 * Written from its callers in src/ (the Ffi declarations and the comments beside them). The real
 * work is handed on to Debian's libvncclient (RFB) and winpr (key-code tables, WLog). The exports
 * marked "plain stand-in" keep what they are given and answer as a library built without that
 * extension would; they write nothing on the wire.
 */
#include <arpa/inet.h>
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <poll.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#include <rfb/rfbclient.h>
#include <winpr/input.h>
#include <winpr/string.h>
#include <winpr/wlog.h>

#define EXPORT __attribute__((visibility("default")))

/* freevnc_get_last_error */
enum
{
    VNC_ERROR_NONE = 0,
    VNC_ERROR_NOT_REACHED = 1,
    VNC_ERROR_AUTHENTICATION = 2,
    VNC_ERROR_CANCELLED = 3,
    VNC_ERROR_CONNECTION_LOST = 4,
};

/* Callbacks that only the plain stand-ins keep. */
enum
{
    KEPT_DISPLAY_INFO,
    KEPT_VERIFY_CERTIFICATE,
    KEPT_VERIFY_CERTIFICATE_EX,
    KEPT_VERIFY_RSA_KEY,
    KEPT_QEMU_AUDIO_BEGIN,
    KEPT_QEMU_AUDIO_END,
    KEPT_QEMU_AUDIO_DATA,
    KEPT_QEMU_LED_STATE,
    KEPT_QEMU_POINTER_MOTION_MODE,
    KEPT_ARD_NEW_CURSOR_IMAGE,
    KEPT_ARD_SET_CURSOR_IMAGE,
    KEPT_VMRC_NEW_CURSOR_IMAGE,
    KEPT_VMRC_NEW_CURSOR_STATE,
    KEPT_VMRC_SERVER_CAPS,
    KEPT_VMRC_SERVER_LED_STATE,
    KEPT_DRAC_KEY2_REQUEST,
    KEPT_DRAC_SESSION_IS_SHARED,
    KEPT_DRAC_SHARING_REQUEST,
    KEPT_DRAC_SHARING_REQUEST_APPROVED,
    KEPT_DRAC_CHAT_MESSAGE,
    KEPT_DRAC_CLIENT_JOIN,
    KEPT_DRAC_CLIENT_EXIT,
    KEPT_DRAC_CLIENT_LIST,
    KEPT_COUNT,
};

typedef struct vnc_context vnc_context;

struct vnc_context
{
    char* host;
    int port;
    char* username;
    char* password;
    char* proxy;
    char* pcb;
    uint32_t security_type;
    int encoding;
    uint32_t quality;
    int color_level;
    int connection_mode;
    bool invert;
    bool extended_desktop_sizing;
    bool qemu_extended_key_event;
    int last_error;

    uint32_t (*on_authenticate)(vnc_context* ctx);
    void (*on_region_updated)(vnc_context* ctx, int x, int y, int width, int height);
    void (*on_server_clipboard)(vnc_context* ctx, const char* text, int length);
    void (*on_server_cut_text)(vnc_context* ctx, const char* text, int length);
    void (*on_display_change)(vnc_context* ctx, int* rect);
    void (*on_display_change_ex)(vnc_context* ctx, int* rect, uint32_t reason, uint32_t status);
    void (*on_cursor)(vnc_context* ctx, uint8_t* source, uint8_t* mask, int xhot, int yhot, int width, int height);

    /* Kept by the plain stand-ins, never used. */
    void* kept[KEPT_COUNT];
    bool vmrc;
    bool qemu_audio;
    bool qemu_led_state;
    bool qemu_pointer_motion_change;
    bool mvs_disable_simd;
    bool session_visibility;
    char* session_message;
    char* dsm_plugin;
    uint32_t ard_display;
    uint32_t resolution_quality;
    uint32_t session_select_request_type;

    /* The session */
    rfbClient* client;
    uint8_t* frame_buffer;
    _Atomic int sock;
    _Atomic bool cancelled;
    int server_major;
    int server_minor;
    uint8_t security_types[255];
    uint8_t security_type_count;
    uint8_t* display;
    char encodings[128];
    char* clipboard;
    int clipboard_length;
    bool resize_requested;
};

static void replace_copy(char** field, const char* value)
{
    free(*field);
    *field = value ? strdup(value) : NULL;
}

/* Context and settings */

EXPORT vnc_context* freevnc_context_new(const char* host, int port, const char* username, const char* password)
{
    vnc_context* ctx = calloc(1, sizeof(vnc_context));
    if (!ctx)
        return NULL;
    replace_copy(&ctx->host, host);
    ctx->port = port;
    replace_copy(&ctx->username, username);
    replace_copy(&ctx->password, password);
    ctx->resolution_quality = UINT32_MAX;
    ctx->sock = -1;
    return ctx;
}

EXPORT void freevnc_set_username(vnc_context* ctx, const char* username) { replace_copy(&ctx->username, username); }
EXPORT void freevnc_set_password(vnc_context* ctx, const char* password) { replace_copy(&ctx->password, password); }
EXPORT void freevnc_set_security_type(vnc_context* ctx, uint32_t type) { ctx->security_type = type; }
EXPORT void freevnc_set_proxy_hostname(vnc_context* ctx, const char* host) { replace_copy(&ctx->proxy, host); }
EXPORT void freevnc_client_set_pcb(vnc_context* ctx, const char* pcb) { replace_copy(&ctx->pcb, pcb); }
EXPORT void freevnc_set_preferred_encoding(vnc_context* ctx, int encoding) { ctx->encoding = encoding; }
EXPORT void freevnc_set_quality_mode(vnc_context* ctx, uint32_t quality) { ctx->quality = quality; }
EXPORT void freevnc_set_color_level(vnc_context* ctx, int level) { ctx->color_level = level; }
EXPORT void freevnc_set_connection_mode(vnc_context* ctx, int mode) { ctx->connection_mode = mode; }
EXPORT void freevnc_invert_color(vnc_context* ctx, bool invert) { ctx->invert = invert; }
EXPORT void freevnc_set_enable_extended_desktop_sizing(vnc_context* ctx, bool enable) { ctx->extended_desktop_sizing = enable; }
EXPORT void freevnc_set_enable_qemu_extended_key_event(vnc_context* ctx, bool enable) { ctx->qemu_extended_key_event = enable; }

EXPORT void freevnc_set_on_authenticate(vnc_context* ctx, uint32_t (*fn)(vnc_context*)) { ctx->on_authenticate = fn; }
EXPORT void freevnc_set_on_region_updated(vnc_context* ctx, void (*fn)(vnc_context*, int, int, int, int)) { ctx->on_region_updated = fn; }
EXPORT void freevnc_set_on_server_clipboard(vnc_context* ctx, void (*fn)(vnc_context*, const char*, int)) { ctx->on_server_clipboard = fn; }
EXPORT void freevnc_set_on_server_cut_text(vnc_context* ctx, void (*fn)(vnc_context*, const char*, int)) { ctx->on_server_cut_text = fn; }
EXPORT void freevnc_set_on_display_change(vnc_context* ctx, void (*fn)(vnc_context*, int*)) { ctx->on_display_change = fn; }
EXPORT void freevnc_set_on_display_change_ex(vnc_context* ctx, void (*fn)(vnc_context*, int*, uint32_t, uint32_t)) { ctx->on_display_change_ex = fn; }
EXPORT void freevnc_set_on_cursor_image_changed(vnc_context* ctx, void (*fn)(vnc_context*, uint8_t*, uint8_t*, int, int, int, int)) { ctx->on_cursor = fn; }

EXPORT int freevnc_get_last_error(vnc_context* ctx) { return ctx->last_error; }

/* Transport: TCP, through an UltraVNC repeater when a proxy is set, then the pre-connection PDU. */

static bool write_all(int sock, const void* data, size_t length)
{
    const uint8_t* bytes = data;
    while (length > 0)
    {
        ssize_t sent = send(sock, bytes, length, MSG_NOSIGNAL);
        if (sent < 0 && errno == EINTR)
            continue;
        if (sent <= 0)
            return false;
        bytes += sent;
        length -= (size_t)sent;
    }
    return true;
}

static bool read_all(int sock, void* data, size_t length)
{
    uint8_t* bytes = data;
    while (length > 0)
    {
        ssize_t received = recv(sock, bytes, length, 0);
        if (received < 0 && errno == EINTR)
            continue;
        if (received <= 0)
            return false;
        bytes += received;
        length -= (size_t)received;
    }
    return true;
}

static int open_tcp(const char* host, int port)
{
    struct addrinfo hints = { .ai_socktype = SOCK_STREAM };
    struct addrinfo *list, *address;
    char service[16];
    int sock = -1;
    snprintf(service, sizeof(service), "%d", port);
    if (!host || getaddrinfo(host, service, &hints, &list) != 0)
        return -1;
    for (address = list; address && sock < 0; address = address->ai_next)
    {
        sock = socket(address->ai_family, address->ai_socktype, address->ai_protocol);
        if (sock >= 0 && connect(sock, address->ai_addr, address->ai_addrlen) != 0)
        {
            close(sock);
            sock = -1;
        }
    }
    freeaddrinfo(list);
    return sock;
}

static int open_repeater(vnc_context* ctx)
{
    rfbClient* relay = rfbGetClient(8, 3, 4);
    char* host = strdup(ctx->proxy);
    char* colon = strrchr(host, ':');
    int port = 5900;
    int sock = -1;
    if (colon)
    {
        *colon = '\0';
        port = atoi(colon + 1);
    }
    if (ConnectToRFBRepeater(relay, host, port, ctx->host, ctx->port))
    {
        /* libvncclient leaves the socket non-blocking. */
        sock = relay->sock;
        relay->sock = RFB_INVALID_SOCKET;
        fcntl(sock, F_SETFL, fcntl(sock, F_GETFL) & ~O_NONBLOCK);
    }
    rfbClientCleanup(relay);
    free(host);
    return sock;
}

static void put_le(uint8_t* bytes, uint32_t value, int size)
{
    for (int i = 0; i < size; i++)
        bytes[i] = (uint8_t)(value >> (8 * i));
}

/* RDP_PRECONNECTION_PDU_V2_HEADER, then the blob in UTF-16LE with a zero unit. */
static bool write_pcb(int sock, const char* pcb)
{
    WCHAR* blob = NULL;
    uint8_t header[18];
    int units = ConvertToUnicode(CP_UTF8, 0, pcb, -1, &blob, 0);
    bool written;
    if (units <= 0)
        return false;
    put_le(header, 18 + 2 * (uint32_t)units, 4);
    put_le(header + 4, 0, 4);
    put_le(header + 8, 2, 4);
    put_le(header + 12, 0, 4);
    put_le(header + 16, (uint32_t)units - 1, 2);
    written = write_all(sock, header, sizeof(header)) && write_all(sock, blob, 2 * (size_t)units);
    free(blob);
    return written;
}

static int open_transport(vnc_context* ctx)
{
    int sock = ctx->proxy ? open_repeater(ctx) : open_tcp(ctx->host, ctx->port);
    ctx->sock = sock;
    /* A cancel that came before the socket was known is seen here. */
    if (sock >= 0 && (ctx->cancelled || (ctx->pcb && !write_pcb(sock, ctx->pcb))))
    {
        close(sock);
        ctx->sock = sock = -1;
    }
    return sock;
}

/* Session */

EXPORT void freevnc_request_server_clipboard(vnc_context* ctx);

static int context_tag;

static vnc_context* context_of(rfbClient* client) { return rfbClientGetClientData(client, &context_tag); }

static int fail(vnc_context* ctx, int error)
{
    ctx->last_error = ctx->cancelled ? VNC_ERROR_CANCELLED : error;
    return 0;
}

/* Reads the server's version and security types on a connection of its own, then closes it. */
static bool probe(vnc_context* ctx)
{
    char version[13] = { 0 };
    uint32_t type;
    int sock;
    bool answered;
    ctx->server_major = ctx->server_minor = 0;
    ctx->security_type_count = 0;
    sock = open_transport(ctx);
    answered = sock >= 0 && read_all(sock, version, 12) && sscanf(version, "RFB %d.%d", &ctx->server_major, &ctx->server_minor) == 2;
    if (answered && ctx->server_minor < 7)
    {
        answered = write_all(sock, "RFB 003.003\n", 12) && read_all(sock, &type, 4);
        type = ntohl(type);
        if (answered && type != 0)
        {
            ctx->security_types[0] = (uint8_t)type;
            ctx->security_type_count = 1;
        }
    }
    else if (answered)
    {
        answered = write_all(sock, "RFB 003.008\n", 12) && read_all(sock, &ctx->security_type_count, 1) &&
               read_all(sock, ctx->security_types, ctx->security_type_count);
    }
    if (sock >= 0)
        close(sock);
    ctx->sock = -1;
    return answered;
}

static char* get_password(rfbClient* client)
{
    vnc_context* ctx = context_of(client);
    return strdup(ctx->password ? ctx->password : "");
}

static rfbCredential* get_credential(rfbClient* client, int type)
{
    vnc_context* ctx = context_of(client);
    rfbCredential* credential;
    if (type != rfbCredentialTypeUser || !(credential = calloc(1, sizeof(rfbCredential))))
        return NULL;
    credential->userCredential.username = strdup(ctx->username ? ctx->username : "");
    credential->userCredential.password = strdup(ctx->password ? ctx->password : "");
    return credential;
}

/* Called at connect (ctx->client not yet set) and whenever the server changes the size. */
static rfbBool malloc_frame_buffer(rfbClient* client)
{
    vnc_context* ctx = context_of(client);
    int rect[4] = { 0, 0, client->width, client->height };
    free(client->frameBuffer);
    ctx->frame_buffer = client->frameBuffer = calloc((size_t)client->width * client->height, 4);
    if (!client->frameBuffer)
        return FALSE;
    if (ctx->client)
    {
        /* The caller's buffer no longer fits. */
        ctx->display = NULL;
        if (ctx->on_display_change)
            ctx->on_display_change(ctx, rect);
        if (ctx->on_display_change_ex)
            ctx->on_display_change_ex(ctx, rect, ctx->resize_requested ? 1 : 0, 0);
        ctx->resize_requested = false;
    }
    return TRUE;
}

/* Copies the rectangle into the caller's buffer: XRGB32, or 3 bytes a pixel at colour level 3. */
static void got_frame_buffer_update(rfbClient* client, int x, int y, int width, int height)
{
    vnc_context* ctx = context_of(client);
    size_t pixel = ctx->color_level == 3 ? 3 : 4;
    for (int row = y; ctx->display && row < y + height; row++)
    {
        size_t offset = (size_t)row * client->width + x;
        const uint8_t* source = client->frameBuffer + offset * 4;
        uint8_t* target = ctx->display + offset * pixel;
        for (int column = 0; column < width; column++)
            memcpy(target + column * pixel, source + column * 4, pixel);
    }
    if (ctx->on_region_updated)
        ctx->on_region_updated(ctx, x, y, width, height);
}

static void got_cut_text(rfbClient* client, const char* text, int length)
{
    vnc_context* ctx = context_of(client);
    char* copy = malloc((size_t)length + 1);
    if (!copy)
        return;
    memcpy(copy, text, (size_t)length);
    copy[length] = '\0';
    free(ctx->clipboard);
    ctx->clipboard = copy;
    ctx->clipboard_length = length;
    freevnc_request_server_clipboard(ctx);
}

static void got_cursor_shape(rfbClient* client, int xhot, int yhot, int width, int height, int bytes_per_pixel)
{
    vnc_context* ctx = context_of(client);
    if (ctx->on_cursor)
        ctx->on_cursor(ctx, client->rcSource, client->rcMask, xhot, yhot, width, height);
}

static const char* const encoding_names[] = {
    "raw", "copyrect", "rre", "corre", "hextile", "zlib", "tight", "zlibhex", "ultra", "trle", "zrle", "zywrle",
};

static void apply_settings(vnc_context* ctx, rfbClient* client)
{
    /* libvncclient's default is R,G,B,X in memory; XRGB32 is B,G,R,X. */
    client->format.redShift = ctx->invert ? 0 : 16;
    client->format.blueShift = ctx->invert ? 16 : 0;
    if (ctx->encoding > 0 && ctx->encoding <= (int)(sizeof(encoding_names) / sizeof(encoding_names[0])))
    {
        snprintf(ctx->encodings, sizeof(ctx->encodings), "%s %s", encoding_names[ctx->encoding - 1], client->appData.encodingsString);
        client->appData.encodingsString = ctx->encodings;
    }
    client->appData.enableJPEG = ctx->quality >= 1 && ctx->quality <= 9;
    client->appData.qualityLevel = client->appData.enableJPEG ? (int)ctx->quality : -1;
    client->appData.useRemoteCursor = ctx->on_cursor != NULL;
}

EXPORT int freevnc_connect(vnc_context* ctx)
{
    rfbClient* client;
    uint32_t type = ctx->security_type;
    ctx->cancelled = false;
    ctx->last_error = VNC_ERROR_NONE;
    if (ctx->client)
        return 1;
    if (!probe(ctx))
        return fail(ctx, VNC_ERROR_NOT_REACHED);
    if (type == 0 && ctx->on_authenticate && (type = ctx->on_authenticate(ctx)) == 0)
        return fail(ctx, VNC_ERROR_AUTHENTICATION);
    if (type >= rfbVeNCryptPlain) /* a VeNCrypt subtype: libvncclient negotiates it under VeNCrypt */
        type = rfbVeNCrypt;

    client = rfbGetClient(8, 3, 4);
    rfbClientSetClientData(client, &context_tag, ctx);
    if (type != 0)
        SetClientAuthSchemes(client, &type, 1);
    client->GetPassword = get_password;
    client->GetCredential = get_credential;
    client->MallocFrameBuffer = malloc_frame_buffer;
    client->GotFrameBufferUpdate = got_frame_buffer_update;
    client->GotXCutText = got_cut_text;
    client->GotCursorShape = got_cursor_shape;
    client->canHandleNewFBSize = TRUE;
    apply_settings(ctx, client);
    if ((client->sock = open_transport(ctx)) < 0)
    {
        rfbClientCleanup(client);
        return fail(ctx, VNC_ERROR_NOT_REACHED);
    }
    client->listenSpecified = TRUE;
    if (!rfbInitClient(client, NULL, NULL))
    {
        /* rfbInitClient has freed the client and closed its socket. */
        free(ctx->frame_buffer);
        ctx->frame_buffer = NULL;
        ctx->sock = -1;
        return fail(ctx, VNC_ERROR_AUTHENTICATION);
    }
    ctx->client = client;
    return 1;
}

EXPORT int freevnc_disconnect(vnc_context* ctx)
{
    if (!ctx->client)
        return 0;
    rfbClientCleanup(ctx->client);
    free(ctx->frame_buffer);
    ctx->frame_buffer = NULL;
    ctx->client = NULL;
    ctx->sock = -1;
    ctx->display = NULL;
    return 1;
}

EXPORT int freevnc_cancel_connection(vnc_context* ctx)
{
    int sock = ctx->sock;
    ctx->cancelled = true;
    return sock >= 0 && shutdown(sock, SHUT_RDWR) == 0;
}

/* WAIT_OBJECT_0 ready, WAIT_TIMEOUT timed out, WAIT_FAILED not connected or failed; a negative timeout waits for ever. */
static uint32_t wait_for_data(vnc_context* ctx, int timeout)
{
    struct pollfd fd;
    int ready;
    if (!ctx->client)
        return WAIT_FAILED;
    if (ctx->client->buffered > 0)
        return WAIT_OBJECT_0;
    fd.fd = ctx->client->sock;
    fd.events = POLLIN;
    ready = poll(&fd, 1, timeout);
    if (ctx->cancelled)
    {
        ctx->last_error = VNC_ERROR_CANCELLED;
        return WAIT_FAILED;
    }
    return ready > 0 ? WAIT_OBJECT_0 : ready == 0 ? WAIT_TIMEOUT : WAIT_FAILED;
}

EXPORT void freevnc_waitforsingleobject(vnc_context* ctx) { wait_for_data(ctx, -1); }
EXPORT uint32_t freevnc_waitforsingleobjectex(vnc_context* ctx, uint32_t timeout) { return wait_for_data(ctx, (int)timeout); }

EXPORT int freevnc_check_event_handles(vnc_context* ctx)
{
    if (!ctx->client)
        return 0;
    while (wait_for_data(ctx, 0) == WAIT_OBJECT_0)
    {
        if (!HandleRFBServerMessage(ctx->client))
            return fail(ctx, VNC_ERROR_CONNECTION_LOST);
    }
    return ctx->cancelled ? 0 : 1;
}

EXPORT const uint8_t* freevnc_get_security_types(vnc_context* ctx, uint8_t* length)
{
    *length = ctx->security_type_count;
    return ctx->security_types;
}

EXPORT uint32_t freevnc_get_server_width(vnc_context* ctx) { return ctx->client ? (uint32_t)ctx->client->width : 0; }
EXPORT uint32_t freevnc_get_server_height(vnc_context* ctx) { return ctx->client ? (uint32_t)ctx->client->height : 0; }

/* Screen and input */

EXPORT int freevnc_set_display_buffer(vnc_context* ctx, uint8_t* buffer)
{
    if (!buffer || !ctx->client)
        return 0;
    ctx->display = buffer;
    return 1;
}

EXPORT void freevnc_request_framebuffer_update(vnc_context* ctx, bool incremental)
{
    if (ctx->client)
        SendFramebufferUpdateRequest(ctx->client, 0, 0, ctx->client->width, ctx->client->height, incremental);
}

EXPORT bool freevnc_is_remote_sizing_supported(vnc_context* ctx)
{
    return ctx->extended_desktop_sizing && ctx->client && ctx->client->screen.width != 0;
}

/* Written here: libvncclient 0.9.14's SendExtDesktopSize sends no screen id. */
EXPORT void freevnc_set_desktop_size(vnc_context* ctx, uint16_t width, uint16_t height)
{
    rfbSetDesktopSizeMsg message = { .type = rfbSetDesktopSize, .width = htons(width), .height = htons(height), .numberOfScreens = 1 };
    rfbExtDesktopScreen screen;
    if (!freevnc_is_remote_sizing_supported(ctx))
        return;
    screen = ctx->client->screen;
    screen.x = screen.y = 0;
    screen.width = htons(width);
    screen.height = htons(height);
    ctx->resize_requested = WriteToRFBServer(ctx->client, (char*)&message, sz_rfbSetDesktopSizeMsg) &&
                            WriteToRFBServer(ctx->client, (char*)&screen, sz_rfbExtDesktopScreen);
}

static rfbClient* input_client(vnc_context* ctx) { return ctx->connection_mode == 1 ? NULL : ctx->client; }

EXPORT void freevnc_send_keyboard_event(vnc_context* ctx, uint32_t keycode, uint32_t keysym, bool down)
{
    rfbClient* client = input_client(ctx);
    if (client && keycode != 0 && ctx->qemu_extended_key_event && SupportsClient2Server(client, rfbQemuEvent))
        SendExtendedKeyEvent(client, keysym, keycode, down);
    else if (client)
        SendKeyEvent(client, keysym, down);
}

EXPORT void freevnc_send_mouse_input(vnc_context* ctx, uint8_t mask, uint16_t x, uint16_t y)
{
    if (input_client(ctx))
        SendPointerEvent(ctx->client, x, y, mask);
}

EXPORT void freevnc_send_clipboard(vnc_context* ctx, const char* text, int length)
{
    if (input_client(ctx) && text)
        SendClientCutText(ctx->client, (char*)text, length);
}

/* RFB has no request: the text the server sent last is handed on again. */
EXPORT void freevnc_request_server_clipboard(vnc_context* ctx)
{
    if (ctx->clipboard && ctx->on_server_clipboard)
        ctx->on_server_clipboard(ctx, ctx->clipboard, ctx->clipboard_length);
    if (ctx->clipboard && ctx->on_server_cut_text)
        ctx->on_server_cut_text(ctx, ctx->clipboard, ctx->clipboard_length);
}

/* Server kinds, from the probe at connect; QEMU extended key events */

static bool offered(vnc_context* ctx, uint8_t type) { return memchr(ctx->security_types, type, ctx->security_type_count) != NULL; }

EXPORT bool freevnc_get_apple_remote_desktop(vnc_context* ctx)
{
    return (ctx->server_major == 3 && ctx->server_minor == 889) || offered(ctx, rfbARD);
}

EXPORT bool freevnc_get_ultra(vnc_context* ctx)
{
    int minor = ctx->server_minor;
    return (ctx->server_major == 3 && (minor == 4 || minor == 6 || minor == 14 || minor == 16)) || offered(ctx, rfbUltra);
}

/* The server acknowledged QEMU extended key events. */
EXPORT bool freevnc_get_qemu_extended_key_event_supported(vnc_context* ctx)
{
    return ctx->client && SupportsClient2Server(ctx->client, rfbQemuEvent);
}

EXPORT bool freevnc_get_qemu(vnc_context* ctx) { return freevnc_get_qemu_extended_key_event_supported(ctx); }

EXPORT int freevnc_send_qemu_extended_key_event(vnc_context* ctx, uint16_t down, uint32_t keysym, uint32_t keycode)
{
    if (!input_client(ctx) || !ctx->qemu_extended_key_event || !freevnc_get_qemu_extended_key_event_supported(ctx))
        return 0;
    return SendExtendedKeyEvent(ctx->client, keysym, keycode, down != 0) ? 1 : 0;
}

/* Key codes (winpr) */

EXPORT uint32_t freevnc_keyboard_vk_from_xkb_keycode(uint32_t keycode)
{
    /* winpr's EVDEV table is indexed by X keycodes. */
    return GetVirtualKeyCodeFromKeycode(keycode, KEYCODE_TYPE_EVDEV);
}

EXPORT uint32_t freevnc_keyboard_vk_from_evdev_keycode(uint32_t keycode)
{
    /* A kernel evdev code is its X keycode less 8. */
    return GetVirtualKeyCodeFromKeycode(keycode + 8, KEYCODE_TYPE_EVDEV);
}

EXPORT uint32_t freevnc_keyboard_vk_from_apple_keycode(uint32_t keycode)
{
    /* winpr's Apple table starts at 8. */
    return GetVirtualKeyCodeFromKeycode(keycode + 8, KEYCODE_TYPE_APPLE);
}

EXPORT uint32_t freevnc_keyboard_scancode_from_vk(uint32_t vk) { return GetVirtualScanCodeFromVirtualKeyCode(vk, 4); }

EXPORT uint32_t freevnc_keyboard_qemu_encode(uint32_t scancode)
{
    return (scancode & 0xFF) | ((scancode & KBDEXT) ? 0x80 : 0);
}

/* Logging (winpr WLog) */

EXPORT void freevnc_print_message(const char* tag, int level, uint32_t line, const char* file, const char* function, const char* message)
{
    wLog* log = WLog_Get(tag);
    if (log && WLog_IsLevelActive(log, (DWORD)level))
        WLog_PrintMessage(log, WLOG_MESSAGE_TEXT, (DWORD)level, line, file, function, "%s", message);
}

EXPORT bool freevnc_set_log_output(int level, const char* path, const char* name)
{
    wLog* root = WLog_GetRoot();
    wLogAppender* appender;
    if (!root || !path || !name || !WLog_SetLogAppenderType(root, WLOG_APPENDER_FILE))
        return false;
    appender = WLog_GetLogAppender(root);
    return appender && WLog_ConfigureAppender(appender, "outputfilepath", (void*)path) &&
           WLog_ConfigureAppender(appender, "outputfilename", (void*)name) &&
           WLog_SetLogLevel(root, (DWORD)level) && WLog_OpenAppender(root);
}

/* Plain stand-in: the callbacks below are kept, and nothing calls them. */

#define KEEP_CALLBACK(name, slot) \
    EXPORT void name(vnc_context* ctx, void* fn) { ctx->kept[slot] = fn; }

KEEP_CALLBACK(freevnc_set_on_display_info, KEPT_DISPLAY_INFO)
KEEP_CALLBACK(freevnc_set_on_verify_certificate, KEPT_VERIFY_CERTIFICATE)
KEEP_CALLBACK(freevnc_set_on_verify_certificate_ex, KEPT_VERIFY_CERTIFICATE_EX)
KEEP_CALLBACK(freevnc_set_on_verify_rsa_key, KEPT_VERIFY_RSA_KEY)
KEEP_CALLBACK(freevnc_set_on_qemu_audio_begin, KEPT_QEMU_AUDIO_BEGIN)
KEEP_CALLBACK(freevnc_set_on_qemu_audio_end, KEPT_QEMU_AUDIO_END)
KEEP_CALLBACK(freevnc_set_on_qemu_audio_data, KEPT_QEMU_AUDIO_DATA)
KEEP_CALLBACK(freevnc_set_on_qemu_led_state, KEPT_QEMU_LED_STATE)
KEEP_CALLBACK(freevnc_set_on_qemu_pointer_motion_mode, KEPT_QEMU_POINTER_MOTION_MODE)
KEEP_CALLBACK(freevnc_set_on_ard_new_cursor_image, KEPT_ARD_NEW_CURSOR_IMAGE)
KEEP_CALLBACK(freevnc_set_on_ard_set_cursor_image, KEPT_ARD_SET_CURSOR_IMAGE)
KEEP_CALLBACK(freevnc_set_on_vmrc_new_cursor_image, KEPT_VMRC_NEW_CURSOR_IMAGE)
KEEP_CALLBACK(freevnc_set_on_vmrc_new_cursor_state, KEPT_VMRC_NEW_CURSOR_STATE)
KEEP_CALLBACK(freevnc_vmrc_set_on_server_caps_callback, KEPT_VMRC_SERVER_CAPS)
KEEP_CALLBACK(freevnc_set_on_vmrc_server_led_state, KEPT_VMRC_SERVER_LED_STATE)
KEEP_CALLBACK(freevnc_drac_set_on_key2_request_callback, KEPT_DRAC_KEY2_REQUEST)
KEEP_CALLBACK(freevnc_drac_set_on_session_is_shared_callback, KEPT_DRAC_SESSION_IS_SHARED)
KEEP_CALLBACK(freevnc_drac_set_on_sharing_request_callback, KEPT_DRAC_SHARING_REQUEST)
KEEP_CALLBACK(freevnc_drac_set_on_sharing_request_approved_callback, KEPT_DRAC_SHARING_REQUEST_APPROVED)
KEEP_CALLBACK(freevnc_drac_set_on_chat_message_callback, KEPT_DRAC_CHAT_MESSAGE)
KEEP_CALLBACK(freevnc_drac_set_on_client_join_callback, KEPT_DRAC_CLIENT_JOIN)
KEEP_CALLBACK(freevnc_drac_set_on_client_exit_callback, KEPT_DRAC_CLIENT_EXIT)
KEEP_CALLBACK(freevnc_drac_set_on_client_list_callback, KEPT_DRAC_CLIENT_LIST)

/* Plain stand-in: settings with no counterpart in libvncclient, kept and not used. */

EXPORT void freevnc_set_dsm_plugin(vnc_context* ctx, const char* path) { replace_copy(&ctx->dsm_plugin, path); }
EXPORT void freevnc_set_mvs_disable_simd(vnc_context* ctx, bool disable) { ctx->mvs_disable_simd = disable; }
EXPORT void freevnc_set_resolution_quality(vnc_context* ctx, uint32_t quality) { ctx->resolution_quality = quality; }
EXPORT void freevnc_set_session_select_request_type(vnc_context* ctx, uint32_t type) { ctx->session_select_request_type = type; }

EXPORT void freevnc_set_session_visibility(vnc_context* ctx, bool visibility, const char* message)
{
    ctx->session_visibility = visibility;
    replace_copy(&ctx->session_message, message);
}

/* Plain stand-in: Dell DRAC. This library is built without DRAC support. */

EXPORT bool freevnc_get_drac(vnc_context* ctx) { return false; }
EXPORT int freevnc_send_drac_key2(vnc_context* ctx, const char* key2) { return 0; }
EXPORT int freevnc_send_drac_sharing_request(vnc_context* ctx) { return 0; }
EXPORT int freevnc_send_drac_sharing_approval(vnc_context* ctx, uint8_t approval, uint32_t client_id) { return 0; }
EXPORT int freevnc_send_drac_chat(vnc_context* ctx, const void* message, uint16_t size) { return 0; }
EXPORT int freevnc_send_drac_update_statistics(vnc_context* ctx, bool state) { return 0; }
EXPORT int freevnc_send_drac_focus_out(vnc_context* ctx) { return 0; }
EXPORT int freevnc_send_drac_window_close(vnc_context* ctx) { return 0; }

/* Plain stand-in: VMware. */

EXPORT void freevnc_set_enable_vmrc(vnc_context* ctx, bool enable) { ctx->vmrc = enable; }
EXPORT bool freevnc_get_vmrc(vnc_context* ctx) { return false; }
EXPORT void* freevnc_get_vmrc_client_context(vnc_context* ctx) { return NULL; }
EXPORT bool freevnc_vmrc_use_vmw_key_event(vnc_context* ctx) { return false; }
EXPORT bool freevnc_vmrc_use_vmw_request_resolution(vnc_context* ctx) { return false; }
EXPORT int freevnc_send_vmrc_resolution_request(vnc_context* ctx, int16_t width, int16_t height) { return 0; }

/* Plain stand-in: QEMU beyond extended key events. */

EXPORT void* freevnc_get_qemu_client_context(vnc_context* ctx) { return NULL; }
EXPORT bool freevnc_get_qemu_audio_supported(vnc_context* ctx) { return false; }
EXPORT bool freevnc_get_qemu_led_state_supported(vnc_context* ctx) { return false; }
EXPORT bool freevnc_get_qemu_pointer_motion_change_supported(vnc_context* ctx) { return false; }
EXPORT bool freevnc_get_qemu_pointer_motion_is_absolute(vnc_context* ctx) { return false; }
EXPORT void freevnc_set_enable_qemu_audio(vnc_context* ctx, bool enable) { ctx->qemu_audio = enable; }
EXPORT void freevnc_set_enable_qemu_led_state(vnc_context* ctx, bool enable) { ctx->qemu_led_state = enable; }
EXPORT void freevnc_set_enable_qemu_pointer_motion_change(vnc_context* ctx, bool enable) { ctx->qemu_pointer_motion_change = enable; }
EXPORT int freevnc_send_qemu_audio_enable(vnc_context* ctx) { return 0; }
EXPORT int freevnc_send_qemu_audio_disable(vnc_context* ctx) { return 0; }
EXPORT int freevnc_send_qemu_audio_set_format(vnc_context* ctx, uint8_t format, uint8_t channels, uint32_t frequency) { return 0; }

/* Plain stand-in: Apple Remote Desktop. */

EXPORT int freevnc_set_ard_display(vnc_context* ctx, uint32_t display)
{
    ctx->ard_display = display;
    return 0;
}

EXPORT void freevnc_send_ard_scroll_wheel_event(vnc_context* ctx, int32_t dx, int32_t dy, int32_t dz, uint32_t fdx, uint32_t fdy,
                                                uint32_t fdz, uint32_t pdx, uint32_t pdy, uint32_t pdz, uint32_t scroll_phase,
                                                uint32_t momentum_phase, uint32_t scroll_count, uint32_t flags, uint16_t x, uint16_t y)
{
}

/* Plain stand-in: UltraVNC. */

EXPORT void freevnc_send_switch_desktop(vnc_context* ctx, uint16_t x, uint16_t y) {}
EXPORT void* freevnc_get_ultra_client_context(vnc_context* ctx) { return NULL; }
