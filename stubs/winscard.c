/*
 * Stand-in for winscard.dll, the PC/SC smart-card API that SPCSC imports. The reader and its
 * cards are a device: this library plays them from files. Built as libwinscard.so, with
 * libWinScard.so a symlink to it, so that both names SPCSC uses load this one library.
 *
 * Each file in the folder named by PCSC_READERS_DIR is a reader, named as the file. An empty
 * file is an empty reader; a non-empty one holds the card, one item a line:
 *   ATR hex, UID hex, BLOCK bytes-per-block, DATA hex (the memory, DATA lines joined),
 *   KEY hex (an ISO card's 3DES key), FILE path-hex data-hex (an ISO card's file).
 * The file is read at each call and the card written back after each change to it.
 * PCSC_DELAY_MS delays each card answer, as a real reader does.
 */
#include <ctype.h>
#include <dirent.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include <openssl/evp.h>
#include <openssl/rand.h>

typedef uint32_t DWORD;
typedef int32_t LONG;

#define SCARD_S_SUCCESS 0x00000000u
#define SCARD_E_INVALID_HANDLE 0x80100003u
#define SCARD_E_INSUFFICIENT_BUFFER 0x80100008u
#define SCARD_E_UNKNOWN_READER 0x80100009u
#define SCARD_E_TIMEOUT 0x8010000Au
#define SCARD_E_NO_SMARTCARD 0x8010000Cu
#define SCARD_E_UNSUPPORTED_FEATURE 0x80100022u
#define SCARD_E_NO_READERS_AVAILABLE 0x8010002Eu
#define SCARD_W_REMOVED_CARD 0x80100069u

#define SCARD_STATE_CHANGED 0x0002u
#define SCARD_STATE_EMPTY 0x0010u
#define SCARD_STATE_PRESENT 0x0020u
#define SCARD_STATE_INUSE 0x0100u
#define SCARD_SHARE_DIRECT 3u
#define SCARD_SPECIFIC 6u
#define SCARD_PROTOCOL_T1 2u
#define CONTROL_ESCAPE 0x312000u

#define MAX_MEM 8192
#define MAX_FILES 16
#define MAX_FILE_LEN 2048
#define MAX_READERS 64

/* SCARD_READERSTATE as SPCSC lays it out; the reader name arrives as UTF-8. */
typedef struct {
    const char *szReader;
    void *pvUserData;
    DWORD dwCurrentState;
    DWORD dwEventState;
    DWORD cbAtr;
    unsigned char rgbAtr[36];
} READERSTATE;

typedef struct {
    unsigned char path[16];
    int pathlen;
    unsigned char data[MAX_FILE_LEN];
    int len;
} cardfile;

typedef struct {
    int present;
    unsigned char atr[36];
    int atrlen;
    unsigned char uid[16];
    int uidlen;
    int block;
    unsigned char mem[MAX_MEM];
    int memlen;
    unsigned char key[16];
    int haskey;
    cardfile files[MAX_FILES];
    int nfiles;
} card;

/* What the reader itself holds: its RAM keys and the state of the card session. */
typedef struct {
    char name[256];
    unsigned char ram[256][6];
    unsigned char ramset[256];
    unsigned char lastauth;
    int authsector;
    unsigned char challenge[8];
    int haschallenge;
    int isoauth;
    int selected;
} reader;

typedef struct {
    int used;
    char *name;
    DWORD share;
    unsigned char id[52];
    int idlen;
} handle;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static reader readers[MAX_READERS];
static int nreaders;
static handle *handles;
static int nhandles;
static LONG contexts;
static card scratch;

static const unsigned char TRANSPORT_KEY[6] = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

/* ---------- card files ---------- */

static int reader_path(const char *name, char *path, size_t size)
{
    const char *dir = getenv("PCSC_READERS_DIR");
    struct stat st;
    if (dir == NULL || name == NULL || *name == '\0' || strchr(name, '/') != NULL)
        return 0;
    snprintf(path, size, "%s/%s", dir, name);
    return stat(path, &st) == 0 && S_ISREG(st.st_mode);
}

static int parse_hex(const char *s, unsigned char *out, int max)
{
    int n = 0, half = -1;
    for (; *s != '\0' && !isspace((unsigned char)*s); s++) {
        int v;
        if (!isxdigit((unsigned char)*s))
            break;
        v = isdigit((unsigned char)*s) ? *s - '0' : (tolower((unsigned char)*s) - 'a' + 10);
        if (half < 0) {
            half = v;
        } else {
            if (n < max)
                out[n++] = (unsigned char)(half * 16 + v);
            half = -1;
        }
    }
    return n;
}

static void skip_word(const char **s)
{
    while (**s != '\0' && !isspace((unsigned char)**s))
        (*s)++;
    while (isspace((unsigned char)**s))
        (*s)++;
}

/* Reads the reader's file; returns 0 when there is no such reader. */
static int load_card(const char *name, card *c)
{
    char path[4096], line[8192];
    FILE *f;

    memset(c, 0, sizeof *c);
    c->block = 16;
    if (!reader_path(name, path, sizeof path) || (f = fopen(path, "r")) == NULL)
        return 0;
    while (fgets(line, sizeof line, f) != NULL) {
        const char *v = line;
        while (isspace((unsigned char)*v))
            v++;
        if (*v == '\0')
            continue;
        c->present = 1;
        skip_word(&v);
        if (strncmp(line, "ATR", 3) == 0) {
            c->atrlen = parse_hex(v, c->atr, sizeof c->atr);
        } else if (strncmp(line, "UID", 3) == 0) {
            c->uidlen = parse_hex(v, c->uid, sizeof c->uid);
        } else if (strncmp(line, "BLOCK", 5) == 0) {
            c->block = atoi(v);
        } else if (strncmp(line, "DATA", 4) == 0) {
            c->memlen += parse_hex(v, c->mem + c->memlen, MAX_MEM - c->memlen);
        } else if (strncmp(line, "KEY", 3) == 0) {
            c->haskey = parse_hex(v, c->key, sizeof c->key) == 16;
        } else if (strncmp(line, "FILE", 4) == 0 && c->nfiles < MAX_FILES) {
            cardfile *cf = &c->files[c->nfiles++];
            cf->pathlen = parse_hex(v, cf->path, sizeof cf->path);
            skip_word(&v);
            cf->len = parse_hex(v, cf->data, MAX_FILE_LEN);
        }
    }
    fclose(f);
    if (c->block <= 0)
        c->block = 16;
    return 1;
}

static void put_hex(FILE *f, const unsigned char *b, int n)
{
    for (int i = 0; i < n; i++)
        fprintf(f, "%02X", b[i]);
}

static void save_card(const char *name, const card *c)
{
    char path[4096];
    FILE *f;
    if (!reader_path(name, path, sizeof path) || (f = fopen(path, "w")) == NULL)
        return;
    fputs("ATR ", f);
    put_hex(f, c->atr, c->atrlen);
    fputs("\nUID ", f);
    put_hex(f, c->uid, c->uidlen);
    fprintf(f, "\nBLOCK %d\n", c->block);
    for (int i = 0; i < c->memlen; i += c->block) {
        fputs("DATA ", f);
        put_hex(f, c->mem + i, c->memlen - i < c->block ? c->memlen - i : c->block);
        fputs("\n", f);
    }
    if (c->haskey) {
        fputs("KEY ", f);
        put_hex(f, c->key, 16);
        fputs("\n", f);
    }
    for (int i = 0; i < c->nfiles; i++) {
        fputs("FILE ", f);
        put_hex(f, c->files[i].path, c->files[i].pathlen);
        fputs(" ", f);
        put_hex(f, c->files[i].data, c->files[i].len);
        fputs("\n", f);
    }
    fclose(f);
}

/* The card's identity, to tell it from another one put in its place. */
static int card_id(const card *c, unsigned char *id)
{
    memcpy(id, c->atr, c->atrlen);
    memcpy(id + c->atrlen, c->uid, c->uidlen);
    return c->atrlen + c->uidlen;
}

/* ---------- reader state and handles ---------- */

static void reset_session(reader *r)
{
    r->authsector = -1;
    r->haschallenge = 0;
    r->isoauth = 0;
    r->selected = -1;
}

static reader *find_reader(const char *name)
{
    for (int i = 0; i < nreaders; i++)
        if (strcmp(readers[i].name, name) == 0)
            return &readers[i];
    if (nreaders == MAX_READERS)
        nreaders = 0;
    reader *r = &readers[nreaders++];
    memset(r, 0, sizeof *r);
    snprintf(r->name, sizeof r->name, "%s", name);
    reset_session(r);
    return r;
}

static handle *get_handle(LONG h)
{
    if (h <= 0 || h > nhandles || !handles[h - 1].used)
        return NULL;
    return &handles[h - 1];
}

static int in_use(const char *name)
{
    for (int i = 0; i < nhandles; i++)
        if (handles[i].used && strcmp(handles[i].name, name) == 0)
            return 1;
    return 0;
}

/* ---------- card commands ---------- */

static int sw(unsigned char *out, int n, unsigned char sw1, unsigned char sw2)
{
    out[n] = sw1;
    out[n + 1] = sw2;
    return n + 2;
}

static int sector_of(int block)
{
    return block < 128 ? block / 4 : 32 + (block - 128) / 16;
}

static int trailer_of(int sector)
{
    return sector < 32 ? sector * 4 + 3 : 128 + (sector - 32) * 16 + 15;
}

static int is_classic(const card *c)
{
    return c->block == 16;
}

static int try_key(reader *r, card *c, int sector, const unsigned char *key, int keyB)
{
    const unsigned char *trailer = c->mem + trailer_of(sector) * 16;
    if ((trailer_of(sector) + 1) * 16 > c->memlen || memcmp(trailer + (keyB ? 10 : 0), key, 6) != 0)
        return 0;
    r->authsector = sector;
    return 1;
}

/* The reader's own key search: its loaded RAM slots in order, then the EEPROM transport key. */
static int key_search(reader *r, card *c, int sector)
{
    for (int slot = 0; slot < 256; slot++)
        for (int b = 0; b < 2 && r->ramset[slot]; b++)
            if (try_key(r, c, sector, r->ram[slot], b)) {
                r->lastauth = (unsigned char)(0x80 | (b ? 0x20 : 0) | (slot & 0x0F));
                return 1;
            }
    for (int b = 0; b < 2; b++)
        if (try_key(r, c, sector, TRANSPORT_KEY, b)) {
            r->lastauth = (unsigned char)(0x40 | (b ? 0x20 : 0));
            return 1;
        }
    r->authsector = -1;
    return 0;
}

/* Reads or writes n bytes of the memory from block on; a MIFARE Classic needs the sector opened. */
static int memory(reader *r, card *c, int block, unsigned char *buf, int n, int write, unsigned char *out)
{
    int off = block * c->block;
    if (n <= 0 || off + n > c->memlen)
        return sw(out, 0, 0x6B, 0x00);
    if (is_classic(c))
        for (int b = block; b <= (off + n - 1) / 16; b++)
            if (sector_of(b) != r->authsector)
                return sw(out, 0, 0x69, 0x82);
    if (write) {
        memcpy(c->mem + off, buf, n);
        return sw(out, 0, 0x90, 0x00);
    }
    memcpy(out, c->mem + off, n);
    /* Key A of a sector trailer never reads back. */
    if (is_classic(c))
        for (int b = block; b <= (off + n - 1) / 16; b++)
            if (b == trailer_of(sector_of(b)))
                memset(out + b * 16 - off, 0, 6);
    return sw(out, n, 0x90, 0x00);
}

static int triple_des(const unsigned char *key, const unsigned char *in, unsigned char *out)
{
    int len = 0, ok;
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    ok = EVP_EncryptInit_ex(ctx, EVP_des_ede_ecb(), NULL, key, NULL) &&
         EVP_CIPHER_CTX_set_padding(ctx, 0) && EVP_EncryptUpdate(ctx, out, &len, in, 8);
    EVP_CIPHER_CTX_free(ctx);
    return ok && len == 8;
}

static int storage_command(reader *r, card *c, unsigned char ins, int p1, int p2,
                           const unsigned char *data, int lc, int le, unsigned char *out, int *changed)
{
    int block = (p1 << 8) | p2;
    switch (ins) {
    case 0xCA:
        if (p1 == 0x00) {
            int n = (le == 0 || le > c->uidlen) ? c->uidlen : le;
            memcpy(out, c->uid, n);
            return sw(out, n, 0x90, 0x00);
        }
        if (p1 == 0xF0) {
            memcpy(out, c->atr, c->atrlen);
            return sw(out, c->atrlen, 0x90, 0x00);
        }
        if (p1 == 0xF1 && c->atrlen >= 15) {
            memcpy(out, c->atr + 12, 3);
            return sw(out, 3, 0x90, 0x00);
        }
        return sw(out, 0, 0x6B, 0x00);
    case 0xB0:
        return memory(r, c, block, NULL, le == 0 ? 256 : le, 0, out);
    case 0xD6:
        *changed = 1;
        return memory(r, c, block, (unsigned char *)data, lc, 1, out);
    case 0x82:
        if (lc != 6)
            return sw(out, 0, 0x67, 0x00);
        memcpy(r->ram[p2], data, 6);
        r->ramset[p2] = 1;
        return sw(out, 0, 0x90, 0x00);
    case 0x86:
        if (lc != 5 || !is_classic(c))
            return sw(out, 0, 0x6D, 0x00);
        block = (data[1] << 8) | data[2];
        if (r->ramset[data[4]] && try_key(r, c, sector_of(block), r->ram[data[4]], data[3] == 0x40 || data[3] == 0x61)) {
            r->lastauth = (unsigned char)(0x80 | (data[3] == 0x40 || data[3] == 0x61 ? 0x20 : 0) | (data[4] & 0x0F));
            return sw(out, 0, 0x90, 0x00);
        }
        r->authsector = -1;
        return sw(out, 0, 0x69, 0x82);
    case 0xF3:
    case 0xF4:
        if (!is_classic(c))
            return sw(out, 0, 0x6D, 0x00);
        if (block * 16 >= c->memlen || !key_search(r, c, sector_of(block)))
            return sw(out, 0, 0x69, 0x82);
        if (ins == 0xF3)
            return memory(r, c, block, NULL, le == 0 ? 256 : le, 0, out);
        *changed = 1;
        return memory(r, c, block, (unsigned char *)data, lc, 1, out);
    }
    return sw(out, 0, 0x6D, 0x00);
}

static int iso_command(reader *r, card *c, unsigned char cla, unsigned char ins, int p1, int p2,
                       const unsigned char *data, int lc, int le, unsigned char *out, int *changed)
{
    cardfile *f = r->selected >= 0 && r->selected < c->nfiles ? &c->files[r->selected] : NULL;
    int off = (p1 << 8) | p2;

    if (cla == 0x80) {
        if (ins != 0xE0)
            return sw(out, 0, 0x6D, 0x00);
        if (!r->isoauth)
            return sw(out, 0, 0x69, 0x82);
        for (int i = 0; i < c->nfiles; i++)
            memset(c->files[i].data, 0, c->files[i].len);
        *changed = 1;
        return sw(out, 0, 0x90, 0x00);
    }
    switch (ins) {
    case 0xA4:
        r->selected = -1;
        for (int i = 0; i < c->nfiles; i++)
            if (c->files[i].pathlen == lc && memcmp(c->files[i].path, data, lc) == 0) {
                r->selected = i;
                return sw(out, 0, 0x61, 0x02);
            }
        return sw(out, 0, 0x6A, 0x82);
    case 0xC0:
        if (f == NULL)
            return sw(out, 0, 0x69, 0x86);
        out[0] = (unsigned char)(f->len >> 8);
        out[1] = (unsigned char)f->len;
        return sw(out, 2, 0x90, 0x00);
    case 0xB0:
    case 0xD6:
        if (f == NULL)
            return sw(out, 0, 0x69, 0x86);
        if (ins == 0xB0) {
            if (le == 0)
                le = 256;
            if (off + le > f->len)
                return sw(out, 0, 0x6B, 0x00);
            memcpy(out, f->data + off, le);
            return sw(out, le, 0x90, 0x00);
        }
        if (off + lc > f->len)
            return sw(out, 0, 0x6B, 0x00);
        memcpy(f->data + off, data, lc);
        *changed = 1;
        return sw(out, 0, 0x90, 0x00);
    case 0x84: /* GET CHALLENGE */
        if (lc != 0)
            return sw(out, 0, 0x67, 0x00);
        RAND_bytes(r->challenge, 8);
        r->haschallenge = 1;
        memcpy(out, r->challenge, 8);
        return sw(out, 8, 0x90, 0x00);
    case 0x82: { /* EXTERNAL AUTHENTICATE: the challenge encrypted with the card's key */
        unsigned char expected[8];
        int ok = lc == 8 && r->haschallenge && c->haskey &&
                 triple_des(c->key, r->challenge, expected) && memcmp(expected, data, 8) == 0;
        r->haschallenge = 0;
        r->isoauth = ok;
        return ok ? sw(out, 0, 0x90, 0x00) : sw(out, 0, 0x69, 0x82);
    }
    case 0x0E:
        if (f == NULL)
            return sw(out, 0, 0x69, 0x86);
        memset(f->data, 0, f->len);
        *changed = 1;
        return sw(out, 0, 0x90, 0x00);
    }
    return sw(out, 0, 0x6D, 0x00);
}

static int card_command(reader *r, card *c, const unsigned char *in, int n, unsigned char *out, int *changed)
{
    int lc = 0, le = 0;
    const unsigned char *data = NULL;
    if (n < 4)
        return sw(out, 0, 0x67, 0x00);
    if (n == 5) {
        le = in[4];
    } else if (n > 5) {
        lc = in[4];
        data = in + 5;
        if (n < 5 + lc)
            return sw(out, 0, 0x67, 0x00);
        if (n > 5 + lc)
            le = in[5 + lc];
    }
    if (in[0] == 0xFF)
        return storage_command(r, c, in[1], in[2], in[3], data, lc, le, out, changed);
    if (in[0] == 0x00 || in[0] == 0x80)
        return iso_command(r, c, in[0], in[1], in[2], in[3], data, lc, le, out, changed);
    return sw(out, 0, 0x6E, 0x00);
}

/* ---------- the PC/SC entry points, with SPCSC's signatures ---------- */

DWORD SCardEstablishContext(DWORD scope, LONG reserved1, LONG reserved2, LONG *context)
{
    pthread_mutex_lock(&lock);
    *context = ++contexts;
    pthread_mutex_unlock(&lock);
    return SCARD_S_SUCCESS;
}

DWORD SCardReleaseContext(LONG context)
{
    return SCARD_S_SUCCESS;
}

static int by_name(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* The reader names as UTF-16 into the caller's string, each ended by a NUL, then a final NUL. */
DWORD SCardListReaders(LONG context, const uint16_t *groups, uint16_t *list, LONG *size)
{
    const char *dir = getenv("PCSC_READERS_DIR");
    char *names[256], path[4096];
    int count = 0, need = 1, pos = 0;
    DWORD rc = SCARD_S_SUCCESS;
    struct dirent *e;
    DIR *d = dir != NULL ? opendir(dir) : NULL;

    while (d != NULL && (e = readdir(d)) != NULL && count < 256)
        if (e->d_name[0] != '.' && reader_path(e->d_name, path, sizeof path)) {
            names[count++] = strdup(e->d_name);
            need += (int)strlen(e->d_name) + 1;
        }
    if (d != NULL)
        closedir(d);
    qsort(names, count, sizeof names[0], by_name);
    if (count == 0)
        rc = SCARD_E_NO_READERS_AVAILABLE;
    else if (list != NULL && *size < need)
        rc = SCARD_E_INSUFFICIENT_BUFFER;
    else if (list != NULL) {
        for (int i = 0; i < count; i++)
            for (const char *s = names[i]; ; s++) {
                list[pos++] = (unsigned char)*s;
                if (*s == '\0')
                    break;
            }
        list[pos] = 0;
    }
    if (rc == SCARD_S_SUCCESS)
        *size = need;
    for (int i = 0; i < count; i++)
        free(names[i]);
    return rc;
}

DWORD SCardGetStatusChange(LONG context, LONG timeout, READERSTATE *states, DWORD count)
{
    for (LONG waited = 0; ; waited += 50) {
        int changed = 0;
        pthread_mutex_lock(&lock);
        for (DWORD i = 0; i < count; i++) {
            DWORD state;
            if (!load_card(states[i].szReader, &scratch)) {
                pthread_mutex_unlock(&lock);
                return SCARD_E_UNKNOWN_READER;
            }
            state = !scratch.present ? SCARD_STATE_EMPTY
                    : SCARD_STATE_PRESENT | (in_use(states[i].szReader) ? SCARD_STATE_INUSE : 0);
            states[i].cbAtr = scratch.atrlen;
            memset(states[i].rgbAtr, 0, sizeof states[i].rgbAtr);
            memcpy(states[i].rgbAtr, scratch.atr, scratch.atrlen);
            if ((states[i].dwCurrentState & (SCARD_STATE_EMPTY | SCARD_STATE_PRESENT | SCARD_STATE_INUSE)) != state) {
                state |= SCARD_STATE_CHANGED;
                changed = 1;
            }
            states[i].dwEventState = state;
        }
        pthread_mutex_unlock(&lock);
        if (changed)
            return SCARD_S_SUCCESS;
        if (timeout >= 0 && waited >= timeout)
            return SCARD_E_TIMEOUT;
        usleep(50 * 1000);
    }
}

DWORD SCardConnect(LONG context, const char *name, DWORD share, DWORD protocols, LONG *card_handle, LONG *active)
{
    DWORD rc = SCARD_S_SUCCESS;
    pthread_mutex_lock(&lock);
    if (!load_card(name, &scratch)) {
        rc = SCARD_E_UNKNOWN_READER;
    } else if (!scratch.present && share != SCARD_SHARE_DIRECT) {
        rc = SCARD_E_NO_SMARTCARD;
    } else {
        int i = 0;
        while (i < nhandles && handles[i].used)
            i++;
        if (i == nhandles)
            handles = realloc(handles, ++nhandles * sizeof *handles);
        handles[i].used = 1;
        handles[i].name = strdup(name);
        handles[i].share = share;
        handles[i].idlen = card_id(&scratch, handles[i].id);
        if (share != SCARD_SHARE_DIRECT)
            reset_session(find_reader(name));
        *card_handle = i + 1;
        *active = share == SCARD_SHARE_DIRECT ? 0 : SCARD_PROTOCOL_T1;
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

/* Checks the handle and loads its card; a card taken out or changed since connecting is removed. */
static DWORD handle_card(LONG h, handle **out)
{
    unsigned char id[52];
    handle *hd = get_handle(h);
    if (hd == NULL)
        return SCARD_E_INVALID_HANDLE;
    *out = hd;
    if (!load_card(hd->name, &scratch) || !scratch.present)
        return hd->share == SCARD_SHARE_DIRECT ? SCARD_S_SUCCESS : SCARD_W_REMOVED_CARD;
    if (hd->share != SCARD_SHARE_DIRECT &&
        (card_id(&scratch, id) != hd->idlen || memcmp(id, hd->id, hd->idlen) != 0))
        return SCARD_W_REMOVED_CARD;
    return SCARD_S_SUCCESS;
}

DWORD SCardReconnect(LONG h, DWORD share, DWORD protocols, DWORD init, LONG *active)
{
    handle *hd = NULL;
    DWORD rc;
    pthread_mutex_lock(&lock);
    rc = handle_card(h, &hd);
    if (rc == SCARD_W_REMOVED_CARD && scratch.present) {
        hd->idlen = card_id(&scratch, hd->id);
        rc = SCARD_S_SUCCESS;
    }
    if (rc == SCARD_S_SUCCESS) {
        hd->share = share;
        reset_session(find_reader(hd->name));
        *active = SCARD_PROTOCOL_T1;
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

DWORD SCardDisconnect(LONG h, LONG disposition)
{
    handle *hd;
    DWORD rc = SCARD_S_SUCCESS;
    pthread_mutex_lock(&lock);
    if ((hd = get_handle(h)) == NULL) {
        rc = SCARD_E_INVALID_HANDLE;
    } else {
        hd->used = 0;
        free(hd->name);
        hd->name = NULL;
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

DWORD SCardTransmit(LONG h, const void *send_pci, const unsigned char *send, DWORD send_len,
                    void *recv_pci, unsigned char *recv, DWORD *recv_len)
{
    const char *delay = getenv("PCSC_DELAY_MS");
    unsigned char out[MAX_FILE_LEN + 2];
    handle *hd = NULL;
    DWORD rc;
    int n = 0, changed = 0;

    if (delay != NULL)
        usleep((useconds_t)atoi(delay) * 1000);
    pthread_mutex_lock(&lock);
    rc = handle_card(h, &hd);
    if (rc == SCARD_S_SUCCESS && !scratch.present)
        rc = SCARD_E_NO_SMARTCARD;
    if (rc == SCARD_S_SUCCESS) {
        n = card_command(find_reader(hd->name), &scratch, send, (int)send_len, out, &changed);
        if (changed)
            save_card(hd->name, &scratch);
        if ((DWORD)n > *recv_len)
            rc = SCARD_E_INSUFFICIENT_BUFFER;
    }
    if (rc == SCARD_S_SUCCESS) {
        memcpy(recv, out, n);
        *recv_len = n;
    } else if (rc != SCARD_E_INVALID_HANDLE) {
        /* As in PC/SC, a handle that is not known leaves the receive length as it was. */
        *recv_len = 0;
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

/* The reader's escape command 58 33 answers 00 and the key of the last authentication. */
DWORD SCardControl(LONG h, DWORD code, const unsigned char *in, DWORD in_len,
                   unsigned char *out, DWORD out_size, DWORD *recv_len)
{
    handle *hd;
    DWORD rc = SCARD_S_SUCCESS;
    *recv_len = 0;
    pthread_mutex_lock(&lock);
    if ((hd = get_handle(h)) == NULL) {
        rc = SCARD_E_INVALID_HANDLE;
    } else if (code != CONTROL_ESCAPE || out_size < 2) {
        rc = SCARD_E_UNSUPPORTED_FEATURE;
    } else if (in_len == 2 && in[0] == 0x58 && in[1] == 0x33) {
        out[0] = 0x00;
        out[1] = find_reader(hd->name)->lastauth;
        *recv_len = 2;
    } else {
        *recv_len = sw(out, 0, 0x6D, 0x00);
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

/* The reader name goes into the caller's buffer of *name_len characters, ended by two NULs; with
   no buffer, only its length is given. */
DWORD SCardStatus(LONG h, char *name, DWORD *name_len, DWORD *state, DWORD *protocol,
                  unsigned char *atr, DWORD *atr_len)
{
    handle *hd = NULL;
    DWORD rc;
    pthread_mutex_lock(&lock);
    rc = handle_card(h, &hd);
    if (rc == SCARD_S_SUCCESS && name != NULL && *name_len < (DWORD)strlen(hd->name) + 2)
        rc = SCARD_E_INSUFFICIENT_BUFFER;
    if (rc == SCARD_S_SUCCESS) {
        int n = (DWORD)scratch.atrlen < *atr_len ? scratch.atrlen : (int)*atr_len;
        if (name != NULL) {
            strcpy(name, hd->name);
            name[strlen(hd->name) + 1] = '\0';
        }
        *name_len = (DWORD)strlen(hd->name) + 2;
        *state = SCARD_SPECIFIC;
        *protocol = hd->share == SCARD_SHARE_DIRECT ? 0 : SCARD_PROTOCOL_T1;
        memcpy(atr, scratch.atr, n);
        *atr_len = scratch.atrlen;
    }
    pthread_mutex_unlock(&lock);
    return rc;
}
