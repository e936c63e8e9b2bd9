/*
 * Stands in for the book engine of the native library "cloudapi": cdbook_call takes a
 * fenleno.books.Request and answers a fenleno.books.Response (book.proto), as Core/Native/BookNative.cs
 * and Core/Documents/BookClient.cs call it. It opens the file at the request's path, or fetches its url
 * (libcurl), and reads:
 *  - a zip of images (CBZ, libzip): one section per image in name order, each one image block whose
 *    width and height come from the image's header;
 *  - an EPUB (epub.c, libxml2): the OPF's metadata, spine, cover and nav/NCX table of contents, each
 *    spine item's headings, paragraphs (bold and italic runs, links) and images as blocks;
 *  - a PDF when the request asks for one (pdf.c): its pages' text lines through PDFium.
 * Each section comes back whole as one chunk. Every other request and format (MOBI, AZW, KFX, OCR
 * layout) answers KIND_UNSUPPORTED; a .epub or .cbz that is no readable zip answers BOOK_CORRUPT.
 */
#include <ctype.h>
#include <curl/curl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "book.h"

typedef struct {
    uint8_t *data;
    size_t len;
} cdbook_buffer;

/* ---- protobuf ---- */

void pb_raw(pbuf *b, const void *data, size_t len)
{
    if (b->len + len > b->cap) {
        b->cap = (b->len + len) * 2 + 64;
        b->p = realloc(b->p, b->cap);
    }
    if (len)
        memcpy(b->p + b->len, data, len);
    b->len += len;
}

static void put_varint(pbuf *b, uint64_t v)
{
    uint8_t tmp[10];
    size_t n = 0;
    do {
        tmp[n] = v & 0x7f;
        v >>= 7;
        tmp[n++] |= v ? 0x80 : 0;
    } while (v);
    pb_raw(b, tmp, n);
}

void pb_varint(pbuf *b, int field, uint64_t v)
{
    if (!v)
        return;
    put_varint(b, (uint64_t)field << 3);
    put_varint(b, v);
}

void pb_bytes(pbuf *b, int field, const void *data, size_t len)
{
    put_varint(b, (uint64_t)field << 3 | 2);
    put_varint(b, len);
    pb_raw(b, data, len);
}

void pb_str(pbuf *b, int field, const char *s)
{
    if (s && *s)
        pb_bytes(b, field, s, strlen(s));
}

void pb_float(pbuf *b, int field, float v)
{
    put_varint(b, (uint64_t)field << 3 | 5);
    pb_raw(b, &v, 4);
}

void pb_double(pbuf *b, int field, double v)
{
    put_varint(b, (uint64_t)field << 3 | 1);
    pb_raw(b, &v, 8);
}

void pb_msg(pbuf *b, int field, pbuf *sub)
{
    pb_bytes(b, field, sub->p, sub->len);
    free(sub->p);
    *sub = (pbuf){ 0 };
}

typedef struct {
    const uint8_t *p, *end;
} pread;

static int get_varint(pread *r, uint64_t *v)
{
    *v = 0;
    for (int shift = 0; r->p < r->end && shift < 64; shift += 7) {
        uint8_t c = *r->p++;
        *v |= (uint64_t)(c & 0x7f) << shift;
        if (!(c & 0x80))
            return 1;
    }
    return 0;
}

/* The next field's number (0 at the end or on bad input): a varint or fixed value in *v, a
   length-delimited one in *s and *n. */
static int pb_next(pread *r, uint64_t *v, const uint8_t **s, size_t *n)
{
    uint64_t key;
    if (r->p >= r->end || !get_varint(r, &key))
        return 0;
    switch (key & 7) {
    case 0:
        if (!get_varint(r, v))
            return 0;
        break;
    case 1:
    case 5: {
        size_t size = (key & 7) == 1 ? 8 : 4;
        if ((size_t)(r->end - r->p) < size)
            return 0;
        *v = 0;
        memcpy(v, r->p, size);
        r->p += size;
        break;
    }
    case 2:
        if (!get_varint(r, v) || *v > (uint64_t)(r->end - r->p))
            return 0;
        *s = r->p;
        *n = *v;
        r->p += *v;
        break;
    default:
        return 0;
    }
    return (int)(key >> 3);
}

typedef struct {
    int kind;   /* the Request's oneof field */
    char *path, *url, *name, *text, *href, *id;
    uint64_t sec, byte, page;
    int pdf, has_place;
    double fraction;
} request;

char *dupn(const char *s, size_t n)
{
    char *d = malloc(n + 1);
    memcpy(d, s, n);
    d[n] = 0;
    return d;
}

static void parse_request(const uint8_t *data, size_t len, request *q)
{
    pread top = { data, data + len };
    uint64_t v;
    const uint8_t *s = NULL;
    size_t n = 0;
    int k;
    while ((k = pb_next(&top, &v, &s, &n))) {
        if (!s)
            continue;
        q->kind = k;
        pread r = { s, s + n };
        const uint8_t *fs = NULL;
        size_t fn = 0;
        int f;
        while ((f = pb_next(&r, &v, &fs, &fn))) {
            char *str = fs ? dupn((const char *)fs, fn) : NULL;
            char **slot = NULL;
            if (k == 1 && f <= 3)
                slot = f == 1 ? &q->path : f == 2 ? &q->url : &q->name;
            else if (k == 1 && f == 5)
                q->pdf = (int)v;
            else if (k == 3 && f == 1)
                slot = &q->id;
            else if (k == 4 && f == 3)
                slot = &q->text;
            else if (k == 4 && f == 4)
                memcpy(&q->fraction, &v, 8);
            else if (k == 6 && f == 2)
                slot = &q->href;
            else if (k == 6 && f == 3 && fs) {
                /* Place { sec = 1, byte = 2 } */
                pread pr = { fs, fs + fn };
                int pf;
                q->has_place = 1;
                while ((pf = pb_next(&pr, &v, &fs, &fn)))
                    *(pf == 1 ? &q->sec : &q->byte) = v;
            } else if (k == 9 && f == 1)
                q->page = v;
            else if (f == 1)
                q->sec = v;
            else if (f == 2)
                q->byte = v;
            if (slot) {
                free(*slot);
                *slot = str;
            } else
                free(str);
            fs = NULL;
        }
        s = NULL;
    }
}

/* ---- books and handles ---- */

static pthread_mutex_t books_lock = PTHREAD_MUTEX_INITIALIZER;
static book *books;
static uint64_t next_handle;

__attribute__((constructor)) static void book_init(void)
{
    curl_global_init(CURL_GLOBAL_DEFAULT);
}

static void free_content(book *b)
{
    if (b->pdf)
        pdf_close(b);
    if (b->zip)
        zip_discard(b->zip);
    for (int i = 0; i < b->nsec; i++) {
        bsection *s = &b->secs[i];
        for (int j = 0; j < s->nblock; j++) {
            free(s->blocks[j].runs);
            free(s->blocks[j].image);
            free(s->blocks[j].alt);
        }
        for (int j = 0; j < s->nlink; j++)
            free(s->links[j].href);
        for (int j = 0; j < s->nanchor; j++)
            free(s->anchors[j].id);
        free(s->blocks);
        free(s->links);
        free(s->anchors);
        free(s->href);
        free(s->text);
    }
    for (int i = 0; i < b->ntoc; i++) {
        free(b->toc[i].title);
        free(b->toc[i].href);
    }
    for (int i = 0; i < b->npage; i++) {
        free(b->pages[i].title);
        free(b->pages[i].href);
    }
    for (int i = 0; i < b->nauthor; i++)
        free(b->authors[i]);
    free(b->authors);
    free(b->secs);
    free(b->toc);
    free(b->pages);
    free(b->title);
    free(b->lang);
    free(b->cover);
    free(b->data);
    book keep = *b;
    memset(b, 0, sizeof *b);
    b->handle = keep.handle;
    b->busy = keep.busy;
    b->closed = keep.closed;
    b->cancelled = keep.cancelled;
    b->next = keep.next;
}

uint64_t cdbook_new(void)
{
    book *b = calloc(1, sizeof *b);
    pthread_mutex_lock(&books_lock);
    b->handle = ++next_handle;
    b->next = books;
    books = b;
    pthread_mutex_unlock(&books_lock);
    return b->handle;
}

static book *find_book(uint64_t handle)
{
    for (book *b = books; b; b = b->next)
        if (b->handle == handle && !b->closed)
            return b;
    return NULL;
}

/* Frees a closed book once no call holds it; books_lock is held. */
static void reap(book *b)
{
    if (!b->closed || b->busy)
        return;
    for (book **p = &books; *p; p = &(*p)->next)
        if (*p == b) {
            *p = b->next;
            break;
        }
    free_content(b);
    free(b);
}

void cdbook_cancel(uint64_t handle)
{
    pthread_mutex_lock(&books_lock);
    book *b = find_book(handle);
    if (b)
        b->cancelled = 1;
    pthread_mutex_unlock(&books_lock);
}

void cdbook_close(uint64_t handle)
{
    pthread_mutex_lock(&books_lock);
    book *b = find_book(handle);
    if (b) {
        b->closed = 1;
        b->cancelled = 1;
        reap(b);
    }
    pthread_mutex_unlock(&books_lock);
}

void cdbook_free(cdbook_buffer buffer) { free(buffer.data); }

/* ---- the file ---- */

static size_t on_data(char *p, size_t size, size_t n, void *user)
{
    pb_raw(user, p, size * n);
    return size * n;
}

static int on_progress(void *user, curl_off_t a, curl_off_t b, curl_off_t c, curl_off_t d)
{
    (void)a; (void)b; (void)c; (void)d;
    return ((book *)user)->cancelled;
}

/* Reads the file at q->path, or fetches q->url, into b->data. */
static int load(book *b, request *q, const char **message)
{
    pbuf data = { 0 };
    if (q->path && *q->path) {
        FILE *f = fopen(q->path, "rb");
        if (!f) {
            *message = "the file cannot be opened";
            return KIND_RESOURCE_MISSING;
        }
        char chunk[65536];
        size_t n;
        while ((n = fread(chunk, 1, sizeof chunk, f)) > 0)
            pb_raw(&data, chunk, n);
        fclose(f);
    } else if (q->url && *q->url) {
        CURL *c = curl_easy_init();
        curl_easy_setopt(c, CURLOPT_URL, q->url);
        curl_easy_setopt(c, CURLOPT_FOLLOWLOCATION, 1L);
        curl_easy_setopt(c, CURLOPT_WRITEFUNCTION, on_data);
        curl_easy_setopt(c, CURLOPT_WRITEDATA, &data);
        curl_easy_setopt(c, CURLOPT_NOPROGRESS, 0L);
        curl_easy_setopt(c, CURLOPT_XFERINFOFUNCTION, on_progress);
        curl_easy_setopt(c, CURLOPT_XFERINFODATA, b);
        CURLcode rc = curl_easy_perform(c);
        long status = 0;
        curl_easy_getinfo(c, CURLINFO_RESPONSE_CODE, &status);
        curl_easy_cleanup(c);
        if (rc != CURLE_OK || status >= 400) {
            free(data.p);
            if (b->cancelled) {
                *message = "cancelled";
                return CANCELLED;
            }
            *message = rc != CURLE_OK ? curl_easy_strerror(rc) : "the server refused the file";
            return rc != CURLE_OK ? DISCONNECTED : status == 404 ? KIND_RESOURCE_MISSING : TRANSIENT;
        }
    } else {
        *message = "no path or url";
        return KIND_RESOURCE_MISSING;
    }
    b->data = data.p;
    b->size = data.len;
    return 0;
}

static int ends_with(const char *s, const char *tail)
{
    size_t n = s ? strlen(s) : 0, m = strlen(tail);
    return n >= m && strcasecmp(s + n - m, tail) == 0;
}

const char *mime_of(const char *name)
{
    static const char *types[][2] = {
        { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".png", "image/png" },
        { ".gif", "image/gif" }, { ".webp", "image/webp" }, { ".bmp", "image/bmp" },
        { ".svg", "image/svg+xml" },
    };
    for (size_t i = 0; i < sizeof types / sizeof types[0]; i++)
        if (ends_with(name, types[i][0]))
            return types[i][1];
    return "application/octet-stream";
}

uint8_t *zip_entry(book *b, const char *name, size_t *len)
{
    zip_stat_t st;
    if (!b->zip || zip_stat(b->zip, name, 0, &st) != 0 || !(st.valid & ZIP_STAT_SIZE))
        return NULL;
    zip_file_t *f = zip_fopen(b->zip, name, 0);
    if (!f)
        return NULL;
    uint8_t *data = malloc(st.size + 1);
    zip_int64_t n = zip_fread(f, data, st.size);
    zip_fclose(f);
    if (n != (zip_int64_t)st.size) {
        free(data);
        return NULL;
    }
    data[n] = 0;
    *len = (size_t)n;
    return data;
}

static uint32_t be16(const uint8_t *p) { return (uint32_t)p[0] << 8 | p[1]; }
static uint32_t be32(const uint8_t *p) { return be16(p) << 16 | be16(p + 2); }
static uint32_t le16(const uint8_t *p) { return (uint32_t)p[1] << 8 | p[0]; }
static uint32_t le24(const uint8_t *p) { return le16(p) | (uint32_t)p[2] << 16; }
static uint32_t le32(const uint8_t *p) { return le16(p) | le16(p + 2) << 16; }

void image_size(const uint8_t *p, size_t n, uint32_t *w, uint32_t *h)
{
    *w = *h = 0;
    if (n >= 24 && memcmp(p, "\x89PNG", 4) == 0) {
        *w = be32(p + 16);
        *h = be32(p + 20);
    } else if (n >= 10 && memcmp(p, "GIF8", 4) == 0) {
        *w = le16(p + 6);
        *h = le16(p + 8);
    } else if (n >= 26 && memcmp(p, "BM", 2) == 0) {
        *w = le32(p + 18);
        int32_t height = (int32_t)le32(p + 22);
        *h = (uint32_t)(height < 0 ? -height : height);
    } else if (n >= 30 && memcmp(p, "RIFF", 4) == 0 && memcmp(p + 8, "WEBP", 4) == 0) {
        if (memcmp(p + 12, "VP8 ", 4) == 0) {
            *w = le16(p + 26) & 0x3fff;
            *h = le16(p + 28) & 0x3fff;
        } else if (memcmp(p + 12, "VP8L", 4) == 0) {
            uint32_t bits = le32(p + 21);
            *w = (bits & 0x3fff) + 1;
            *h = (bits >> 14 & 0x3fff) + 1;
        } else if (memcmp(p + 12, "VP8X", 4) == 0) {
            *w = le24(p + 24) + 1;
            *h = le24(p + 27) + 1;
        }
    } else if (n >= 4 && p[0] == 0xff && p[1] == 0xd8) {
        /* JPEG: the first start-of-frame marker holds the size. */
        for (size_t i = 2; i + 9 < n;) {
            if (p[i] != 0xff) {
                i++;
                continue;
            }
            uint8_t m = p[i + 1];
            if (m >= 0xc0 && m <= 0xcf && m != 0xc4 && m != 0xc8 && m != 0xcc) {
                *h = be16(p + i + 5);
                *w = be16(p + i + 7);
                return;
            }
            i += m == 0xff || m == 0xd8 || (m >= 0xd0 && m <= 0xd7) ? 1 : 2 + be16(p + i + 2);
        }
    }
}

static int by_name(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* A zip of images: one section per image, in name order; each page counts one byte. */
static int cbz_open(book *b, const char **message)
{
    zip_int64_t count = zip_get_num_entries(b->zip, 0);
    char **names = NULL;
    int n = 0;
    for (zip_int64_t i = 0; i < count; i++) {
        const char *name = zip_get_name(b->zip, i, 0);
        if (name && strncmp(mime_of(name), "image/", 6) == 0 && !ends_with(name, ".svg"))
            *GROW(names, n) = strdup(name);
    }
    if (!n) {
        *message = "neither an EPUB nor a zip of images";
        return KIND_UNSUPPORTED;
    }
    qsort(names, n, sizeof *names, by_name);
    b->layout = LAYOUT_CBZ;
    for (int i = 0; i < n; i++) {
        bsection *s = GROW(b->secs, b->nsec);
        s->href = names[i];
        s->start = i;
        s->length = 1;
        s->linear = 1;
        s->text = strdup("\n");
        bblock *k = GROW(s->blocks, s->nblock);
        k->kind = BLOCK_IMAGE;
        k->image = strdup(names[i]);
        size_t len;
        uint8_t *data = zip_entry(b, names[i], &len);
        if (data)
            image_size(data, len, &k->width, &k->height);
        free(data);
    }
    b->cover = strdup(names[0]);
    free(names);
    return 0;
}

static int open_container(book *b, request *q, const char **message)
{
    const char *name = q->name && *q->name ? q->name : q->path ? q->path : q->url;
    zip_error_t error;
    zip_error_init(&error);
    zip_source_t *src = zip_source_buffer_create(b->data, b->size, 0, &error);
    if (src && !(b->zip = zip_open_from_source(src, ZIP_RDONLY, &error)))
        zip_source_free(src);
    zip_error_fini(&error);
    if (!b->zip) {
        int named = ends_with(name, ".epub") || ends_with(name, ".cbz") || ends_with(name, ".zip");
        *message = named || (b->size > 2 && memcmp(b->data, "PK", 2) == 0)
            ? "the file is no readable zip" : "not a book this engine reads";
        return named ? BOOK_CORRUPT : KIND_UNSUPPORTED;
    }
    return zip_name_locate(b->zip, "META-INF/container.xml", 0) >= 0 ? epub_open(b, message)
                                                                    : cbz_open(b, message);
}

/* ---- answers ---- */

static uint64_t book_length(book *b)
{
    return b->nsec ? b->secs[b->nsec - 1].start + b->secs[b->nsec - 1].length : 0;
}

/* The section and byte an href ("path#fragment" in the container) points at. */
static int find_target(book *b, const char *href, uint64_t *sec, uint64_t *byte)
{
    const char *hash = strchr(href, '#');
    size_t n = hash ? (size_t)(hash - href) : strlen(href);
    for (int i = 0; i < b->nsec; i++) {
        bsection *s = &b->secs[i];
        if (strlen(s->href) != n || strncmp(s->href, href, n) != 0)
            continue;
        *sec = i;
        *byte = 0;
        for (int j = 0; hash && j < s->nanchor; j++)
            if (strcmp(s->anchors[j].id, hash + 1) == 0)
                *byte = s->anchors[j].byte;
        return 1;
    }
    return 0;
}

static void put_place(pbuf *out, int field, uint64_t sec, uint64_t byte)
{
    pbuf p = { 0 };
    pb_varint(&p, 1, sec);
    pb_varint(&p, 2, byte);
    pb_msg(out, field, &p);
}

static void put_toc(book *b, pbuf *out, int field, btoc *items, int n)
{
    for (int i = 0; i < n; i++) {
        pbuf t = { 0 };
        uint64_t sec, byte;
        pb_str(&t, 1, items[i].title);
        pb_varint(&t, 2, items[i].depth);
        if (items[i].href && find_target(b, items[i].href, &sec, &byte)) {
            put_place(&t, 3, sec, byte);
            pb_varint(&t, 4, 1);
        }
        pb_msg(out, field, &t);
    }
}

static void put_book(book *b, pbuf *out)
{
    pbuf m = { 0 };
    pb_str(&m, 1, b->title);
    for (int i = 0; i < b->nauthor; i++)
        pb_str(&m, 2, b->authors[i]);
    pb_str(&m, 3, b->lang);
    pb_msg(out, 1, &m);
    for (int i = 0; i < b->nsec; i++) {
        pbuf s = { 0 };
        pb_varint(&s, 1, b->secs[i].start);
        pb_varint(&s, 2, b->secs[i].length);
        pb_varint(&s, 3, b->secs[i].linear);
        pb_str(&s, 4, b->secs[i].href);
        pb_msg(out, 2, &s);
    }
    put_toc(b, out, 3, b->toc, b->ntoc);
    pb_varint(out, 4, book_length(b));
    pb_varint(out, 5, b->writing_mode);
    pb_varint(out, 6, b->layout);
    pb_varint(out, 7, b->progression);
    pb_str(out, 8, b->lang);
    put_toc(b, out, 9, b->pages, b->npage);
}

static void put_image(pbuf *out, int field, bblock *k)
{
    pbuf i = { 0 };
    pb_str(&i, 1, k->image);
    pb_varint(&i, 2, k->width);
    pb_varint(&i, 3, k->height);
    pb_str(&i, 4, k->alt);
    pb_msg(out, field, &i);
}

/* Chunk { sec, first, end, last, blocks, links, run_styles, lang, writing_mode, direction }: the whole
   section. An image block also carries its image as a run, for the layouts that draw runs. */
static void put_chunk(book *b, uint64_t sec, pbuf *out)
{
    bsection *s = &b->secs[sec];
    pb_varint(out, 1, sec);
    pb_varint(out, 3, s->length);
    pb_varint(out, 4, 1);
    for (int i = 0; i < s->nblock; i++) {
        bblock *k = &s->blocks[i];
        pbuf m = { 0 };
        pb_varint(&m, 1, k->kind);
        pb_varint(&m, 2, k->level);
        pb_varint(&m, 3, k->byte);
        for (int j = 0; j < k->nrun; j++) {
            pbuf r = { 0 };
            pb_bytes(&r, 1, s->text + k->runs[j].byte, k->runs[j].len);
            pb_varint(&r, 2, k->runs[j].byte);
            pb_varint(&r, 4, k->runs[j].style);
            pb_varint(&r, 5, k->runs[j].link);
            pb_msg(&m, 4, &r);
        }
        if (k->image) {
            pbuf r = { 0 };
            pb_varint(&r, 2, k->byte);
            put_image(&r, 7, k);
            pb_msg(&m, 4, &r);
            put_image(&m, 10, k);
        }
        pb_msg(out, 5, &m);
    }
    for (int i = 0; i < s->nlink; i++) {
        blink *l = &s->links[i];
        pbuf m = { 0 };
        uint64_t tsec, tbyte;
        pb_varint(&m, 1, l->external);
        pb_str(&m, 2, l->href);
        pb_varint(&m, 3, l->noteref);
        if (!l->external && find_target(b, l->href, &tsec, &tbyte)) {
            pb_varint(&m, 4, 1);
            put_place(&m, 5, tsec, tbyte);
        }
        pb_msg(out, 6, &m);
    }
    /* RunStyle 0 plain, 1 bold, 2 italic, 3 both: a run's style bits index them. */
    for (int i = 0; b->layout == LAYOUT_REFLOWABLE && i < 4; i++) {
        pbuf m = { 0 };
        pb_varint(&m, 4, i & STYLE_BOLD ? 700 : 0);
        pb_varint(&m, 5, i & STYLE_ITALIC ? 1 : 0);
        pb_msg(out, 7, &m);
    }
    pb_str(out, 9, b->lang);
    pb_varint(out, 10, b->writing_mode);
    pb_varint(out, 13, b->progression);
}

/* UTF-16 units in UTF-8 text, as the reader counts characters. */
static uint32_t utf16_len(const char *s, size_t n)
{
    uint32_t units = 0;
    for (size_t i = 0; i < n; i++)
        if (((uint8_t)s[i] & 0xc0) != 0x80)
            units += (uint8_t)s[i] >= 0xf0 ? 2 : 1;
    return units;
}

static double fraction_at(book *b, uint64_t sec, uint64_t byte)
{
    uint64_t total = book_length(b);
    return total ? (double)(b->secs[sec].start + byte) / total : 0;
}

/* Located { place, chunk_first, block, run, offset, frac }. A section past the last is the
   fraction's place; a text snippet moves the place to its nearest occurrence in the section. */
static void put_located(book *b, request *q, pbuf *out)
{
    uint64_t sec = q->sec, byte = q->byte;
    if (sec >= (uint64_t)b->nsec) {
        uint64_t target = (uint64_t)(q->fraction * book_length(b));
        for (sec = 0; sec + 1 < (uint64_t)b->nsec && b->secs[sec + 1].start <= target; sec++)
            ;
        byte = target > b->secs[sec].start ? target - b->secs[sec].start : 0;
    }
    bsection *s = &b->secs[sec];
    if (byte > s->length)
        byte = s->length;
    if (q->text && *q->text) {
        uint64_t best = UINT64_MAX;
        for (const char *hit = s->text; (hit = strstr(hit, q->text)); hit++) {
            uint64_t at = hit - s->text;
            if (best == UINT64_MAX || (at > byte ? at - byte : byte - at) < (best > byte ? best - byte : byte - best))
                best = at;
        }
        if (best != UINT64_MAX)
            byte = best;
    }
    int block = 0, run = 0;
    uint32_t offset = 0;
    for (int i = 0; i < s->nblock; i++)
        if (s->blocks[i].byte <= byte)
            block = i;
    for (int j = 0; s->nblock && j < s->blocks[block].nrun; j++) {
        brun *r = &s->blocks[block].runs[j];
        if (r->byte <= byte) {
            run = j;
            uint64_t n = byte - r->byte < r->len ? byte - r->byte : r->len;
            offset = utf16_len(s->text + r->byte, n);
        }
    }
    put_place(out, 1, sec, byte);
    pb_varint(out, 3, block);
    pb_varint(out, 4, run);
    pb_varint(out, 5, offset);
    pb_double(out, 6, fraction_at(b, sec, byte));
}

/* The words from a place on, whitespace as single spaces, at most 64 characters. */
static char *text_from(bsection *s, uint64_t byte)
{
    pbuf t = { 0 };
    int chars = 0, space = 1;
    for (uint64_t i = byte; i < s->length && chars < 64; i++) {
        char c = s->text[i];
        if (isspace((unsigned char)c)) {
            if (space)
                continue;
            c = ' ';
        }
        space = c == ' ';
        chars += ((uint8_t)c & 0xc0) != 0x80;
        pb_raw(&t, &c, 1);
    }
    while (t.len && t.p[t.len - 1] == ' ')
        t.len--;
    pb_raw(&t, "", 1);
    return (char *)t.p;
}

/* LinkTarget { found, place, note }: the note is the text of the block the target falls in. */
static void put_link(book *b, request *q, pbuf *out)
{
    uint64_t sec = q->sec, byte = q->byte;
    int found = q->has_place ? sec < (uint64_t)b->nsec : q->href && find_target(b, q->href, &sec, &byte);
    if (!found)
        return;
    bsection *s = &b->secs[sec];
    pb_varint(out, 1, 1);
    put_place(out, 2, sec, byte);
    int block = -1;
    for (int i = 0; i < s->nblock; i++)
        if (s->blocks[i].byte <= byte)
            block = i;
    if (block >= 0 && s->blocks[block].nrun) {
        bblock *k = &s->blocks[block];
        brun *last = &k->runs[k->nrun - 1];
        pb_bytes(out, 3, s->text + k->byte, last->byte + last->len - k->byte);
    }
}

static int put_resource(book *b, const char *id, pbuf *out, const char **message)
{
    size_t len;
    uint8_t *data = id ? zip_entry(b, id, &len) : NULL;
    if (!data) {
        *message = "no such resource";
        return KIND_RESOURCE_MISSING;
    }
    pb_str(out, 1, id);
    pb_str(out, 2, mime_of(id));
    pb_bytes(out, 3, data, len);
    free(data);
    return 0;
}

/* Fills out with the reply's message and returns its Response field, or returns an ErrorKind. */
static int answer(book *b, request *q, pbuf *out, int *field, const char **message)
{
    int rc;
    if (q->kind == 1) {
        free_content(b);
        if ((rc = load(b, q, message)))
            return rc;
        rc = q->pdf ? pdf_open(b, out, message) : open_container(b, q, message);
        if (!rc && b->cancelled) {
            *message = "cancelled";
            rc = CANCELLED;
        }
        if (rc)
            free_content(b);
        *field = q->pdf ? 9 : 2;
        if (!rc && !q->pdf)
            put_book(b, out);
        return rc;
    }
    if (q->kind == 9 && b->pdf) {
        *field = 10;
        return pdf_page(b, (uint32_t)q->page, out, message);
    }
    if (q->kind < 2 || q->kind > 8) {
        *message = "not in the book engine stand-in";
        return KIND_UNSUPPORTED;
    }
    if (!b->zip) {
        *message = b->pdf ? "not for a PDF" : "no book is open";
        return b->pdf ? KIND_UNSUPPORTED : CLOSED;
    }
    if ((q->kind == 2 || q->kind == 4 || q->kind == 5) && q->sec >= (uint64_t)b->nsec
        && !(q->kind == 4 && b->nsec)) {
        *message = "no such section";
        return KIND_RESOURCE_MISSING;
    }
    static const int fields[] = { 0, 0, 3, 4, 5, 6, 7, 8, 4 };
    *field = fields[q->kind];
    switch (q->kind) {
    case 2:
        put_chunk(b, q->sec, out);
        return 0;
    case 3:
        return put_resource(b, q->id, out, message);
    case 4:
        put_located(b, q, out);
        return 0;
    case 5: {
        char *text = text_from(&b->secs[q->sec], q->byte > b->secs[q->sec].length ? b->secs[q->sec].length : q->byte);
        pb_str(out, 1, text);
        pb_double(out, 2, fraction_at(b, q->sec, q->byte));
        free(text);
        return 0;
    }
    case 6:
        put_link(b, q, out);
        return 0;
    case 7:
        put_toc(b, out, 1, b->toc, b->ntoc);
        put_toc(b, out, 2, b->pages, b->npage);
        return 0;
    default:
        if (!b->cover) {
            *message = "the book has no cover";
            return KIND_RESOURCE_MISSING;
        }
        return put_resource(b, b->cover, out, message);
    }
}

cdbook_buffer cdbook_call(uint64_t handle, const uint8_t *data, size_t len)
{
    request q = { 0 };
    parse_request(data, len, &q);
    pthread_mutex_lock(&books_lock);
    book *b = find_book(handle);
    if (b) {
        b->busy++;
        b->cancelled = 0;
    }
    pthread_mutex_unlock(&books_lock);

    pbuf body = { 0 }, out = { 0 };
    int field = 0, kind = CLOSED;
    const char *message = "the book was closed";
    if (b)
        kind = answer(b, &q, &body, &field, &message);
    if (kind) {
        /* Response { error = Error { kind, message } } */
        free(body.p);
        body = (pbuf){ 0 };
        pb_varint(&body, 1, kind);
        pb_str(&body, 2, message);
        field = 1;
    }
    pb_msg(&out, field, &body);

    if (b) {
        pthread_mutex_lock(&books_lock);
        b->busy--;
        reap(b);
        pthread_mutex_unlock(&books_lock);
    }
    free(q.path);
    free(q.url);
    free(q.name);
    free(q.text);
    free(q.href);
    free(q.id);
    return (cdbook_buffer){ out.p, out.len };
}
