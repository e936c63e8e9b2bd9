/*
 * The book engine of the cloudapi stand-in (book.c, epub.c, pdf.c): what an open book holds.
 * A CBZ or an EPUB is kept as sections of blocks; every place is a section and a byte offset in
 * that section's text (UTF-8, blocks parted by '\n'), which is what the reader's chunks, places and
 * fractions count in.
 */
#ifndef CLOUDAPI_BOOK_H
#define CLOUDAPI_BOOK_H

#include <stddef.h>
#include <stdint.h>
#include <zip.h>

/* The book protocol's numbers (002_FenleNoSrv/src/FenleNo/Books/Proto/book.proto). */
enum { CANCELLED = 1, CLOSED = 2, TRANSIENT = 3, DISCONNECTED = 6, BOOK_CORRUPT = 7,
       KIND_UNSUPPORTED = 8, KIND_PASSWORD_REQUIRED = 10, KIND_RESOURCE_MISSING = 12 };
enum { LAYOUT_REFLOWABLE = 0, LAYOUT_PDF = 1, LAYOUT_CBZ = 2 };
enum { BLOCK_PARAGRAPH = 0, BLOCK_HEADING = 1, BLOCK_CODE = 2, BLOCK_RULE = 3, BLOCK_IMAGE = 5 };
enum { STYLE_BOLD = 1, STYLE_ITALIC = 2 };

/* A protobuf message being written. */
typedef struct {
    uint8_t *p;
    size_t len, cap;
} pbuf;

void pb_raw(pbuf *b, const void *data, size_t len);
void pb_varint(pbuf *b, int field, uint64_t v);
void pb_bytes(pbuf *b, int field, const void *data, size_t len);
void pb_str(pbuf *b, int field, const char *s);
void pb_float(pbuf *b, int field, float v);
void pb_double(pbuf *b, int field, double v);
/* Writes sub as a message field and frees it. */
void pb_msg(pbuf *b, int field, pbuf *sub);

/* A run is the text[byte, byte + len) of its section. */
typedef struct {
    uint64_t byte, len;
    int style;
    int link;   /* 1-based into the section's links, 0 none */
} brun;

typedef struct {
    int kind, level;
    uint64_t byte;
    brun *runs;
    int nrun;
    char *image, *alt;   /* an image block: the resource id (its path in the container) */
    uint32_t width, height;
} bblock;

typedef struct {
    char *href;   /* an internal link: the target's path in the container and #fragment */
    int external, noteref;
} blink;

typedef struct {
    char *id;
    uint64_t byte;
} banchor;

typedef struct {
    char *href;
    uint64_t start, length;
    int linear;
    char *text;
    bblock *blocks;
    int nblock;
    blink *links;
    int nlink;
    banchor *anchors;
    int nanchor;
} bsection;

typedef struct {
    char *title;
    int depth;
    char *href;
} btoc;

typedef struct book {
    uint64_t handle;
    int busy, closed;
    volatile int cancelled;
    uint8_t *data;   /* the file's bytes */
    size_t size;
    zip_t *zip;
    int layout, progression, writing_mode;
    char *title, *lang, *cover;
    char **authors;
    int nauthor;
    bsection *secs;
    int nsec;
    btoc *toc, *pages;
    int ntoc, npage;
    void *pdf;
    struct book *next;
} book;

/* Grows an array held as (items, count) by one zeroed item and returns it. */
#define GROW(items, count) \
    ((items) = realloc((items), ((count) + 1) * sizeof *(items)), \
     memset(&(items)[count], 0, sizeof *(items)), &(items)[(count)++])

char *dupn(const char *s, size_t n);
/* The entry's bytes (malloc'd), or NULL. */
uint8_t *zip_entry(book *b, const char *name, size_t *len);
/* Width and height from a PNG, JPEG, GIF or WebP header; 0 when unknown. */
void image_size(const uint8_t *p, size_t n, uint32_t *w, uint32_t *h);
const char *mime_of(const char *name);

/* Each returns 0, or an ErrorKind with *message set; pdf_open writes the PdfInfo to out. */
int epub_open(book *b, const char **message);
int pdf_open(book *b, pbuf *out, const char **message);
int pdf_page(book *b, uint32_t page, pbuf *out, const char **message);
void pdf_close(book *b);

#endif
