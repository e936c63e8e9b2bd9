/*
 * The PDF text of the cloudapi stand-in's book engine (see book.c): PDFium, loaded with dlopen from
 * the libpdfium.so beside this library (the one the app ships from the bblanchon.PDFium package), else
 * from the library path. A page's characters become lines (PDFium marks line ends with "\r\n"), each
 * with its box as fractions of the page from the top left; lines closer than a line's height make one
 * block. A page without text answers needs_ocr. PDFium is not thread-safe, so one lock guards it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "book.h"

static struct {
    void (*InitLibrary)(void);
    void *(*LoadMemDocument64)(const void *data, size_t size, const char *password);
    unsigned long (*GetLastError)(void);
    int (*GetPageCount)(void *doc);
    unsigned long (*GetMetaText)(void *doc, const char *tag, void *buffer, unsigned long length);
    void *(*LoadPage)(void *doc, int index);
    float (*GetPageWidthF)(void *page);
    float (*GetPageHeightF)(void *page);
    void *(*LoadTextPage)(void *page);
    int (*CountChars)(void *text);
    unsigned (*GetUnicode)(void *text, int index);
    int (*GetCharBox)(void *text, int index, double *left, double *right, double *bottom, double *top);
    void (*CloseTextPage)(void *text);
    void (*ClosePage)(void *page);
    void (*CloseDocument)(void *doc);
} fp;

static pthread_mutex_t pdf_lock = PTHREAD_MUTEX_INITIALIZER;
static int pdfium_state;   /* 0 not tried, 1 loaded, -1 missing */

static int load_pdfium(void)
{
    if (pdfium_state)
        return pdfium_state > 0;
    pdfium_state = -1;
    Dl_info info;
    char path[4096];
    void *lib = NULL;
    if (dladdr((void *)load_pdfium, &info) && info.dli_fname && strrchr(info.dli_fname, '/')) {
        snprintf(path, sizeof path, "%.*s/libpdfium.so",
                 (int)(strrchr(info.dli_fname, '/') - info.dli_fname), info.dli_fname);
        lib = dlopen(path, RTLD_NOW | RTLD_LOCAL);
    }
    if (!lib && !(lib = dlopen("libpdfium.so", RTLD_NOW | RTLD_LOCAL)))
        return 0;
    struct { void **slot; const char *name; } names[] = {
        { (void **)&fp.InitLibrary, "FPDF_InitLibrary" },
        { (void **)&fp.LoadMemDocument64, "FPDF_LoadMemDocument64" },
        { (void **)&fp.GetLastError, "FPDF_GetLastError" },
        { (void **)&fp.GetPageCount, "FPDF_GetPageCount" },
        { (void **)&fp.GetMetaText, "FPDF_GetMetaText" },
        { (void **)&fp.LoadPage, "FPDF_LoadPage" },
        { (void **)&fp.GetPageWidthF, "FPDF_GetPageWidthF" },
        { (void **)&fp.GetPageHeightF, "FPDF_GetPageHeightF" },
        { (void **)&fp.LoadTextPage, "FPDFText_LoadPage" },
        { (void **)&fp.CountChars, "FPDFText_CountChars" },
        { (void **)&fp.GetUnicode, "FPDFText_GetUnicode" },
        { (void **)&fp.GetCharBox, "FPDFText_GetCharBox" },
        { (void **)&fp.CloseTextPage, "FPDFText_ClosePage" },
        { (void **)&fp.ClosePage, "FPDF_ClosePage" },
        { (void **)&fp.CloseDocument, "FPDF_CloseDocument" },
    };
    for (size_t i = 0; i < sizeof names / sizeof names[0]; i++)
        if (!(*names[i].slot = dlsym(lib, names[i].name)))
            return 0;
    fp.InitLibrary();
    pdfium_state = 1;
    return 1;
}

static void put_utf8(pbuf *t, unsigned c)
{
    char u[4];
    size_t n = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
    static const unsigned char lead[] = { 0, 0, 0xc0, 0xe0, 0xf0 };
    for (size_t i = n - 1; i > 0; i--, c >>= 6)
        u[i] = (char)(0x80 | (c & 0x3f));
    u[0] = (char)(lead[n] | c);
    pb_raw(t, u, n);
}

/* PdfInfo { pages, title } */
int pdf_open(book *b, pbuf *out, const char **message)
{
    pthread_mutex_lock(&pdf_lock);
    int rc = 0;
    if (!load_pdfium()) {
        *message = "libpdfium.so cannot be loaded";
        rc = KIND_UNSUPPORTED;
    } else if (!(b->pdf = fp.LoadMemDocument64(b->data, b->size, NULL))) {
        /* FPDF_ERR_PASSWORD is 4. */
        *message = "PDFium cannot open the file";
        rc = fp.GetLastError() == 4 ? KIND_PASSWORD_REQUIRED : BOOK_CORRUPT;
    } else {
        b->layout = LAYOUT_PDF;
        pb_varint(out, 1, (uint64_t)fp.GetPageCount(b->pdf));
        /* The title comes as UTF-16LE with a terminating zero. */
        unsigned long n = fp.GetMetaText(b->pdf, "Title", NULL, 0);
        uint8_t *u = malloc(n + 2);
        fp.GetMetaText(b->pdf, "Title", u, n);
        pbuf title = { 0 };
        for (unsigned long i = 0; i + 1 < n; i += 2) {
            unsigned c = u[i] | u[i + 1] << 8;
            if (c >= 0xd800 && c < 0xdc00 && i + 3 < n)
                c = 0x10000 + ((c - 0xd800) << 10) + ((u[i + 2] | u[i + 3] << 8) - 0xdc00), i += 2;
            if (c)
                put_utf8(&title, c);
        }
        pb_bytes(out, 2, title.p, title.len);
        free(title.p);
        free(u);
    }
    pthread_mutex_unlock(&pdf_lock);
    return rc;
}

void pdf_close(book *b)
{
    pthread_mutex_lock(&pdf_lock);
    fp.CloseDocument(b->pdf);
    b->pdf = NULL;
    pthread_mutex_unlock(&pdf_lock);
}

typedef struct {
    pbuf text, lines;
    float left, top, right, bottom;
} box;

/* Adds the finished block to the page: PdfBlock { text, heading, left, top, right, bottom, lines }. */
static void end_block(pbuf *out, box *k)
{
    if (!k->lines.len)
        return;
    pbuf m = { 0 };
    pb_bytes(&m, 1, k->text.p, k->text.len);
    pb_float(&m, 3, k->left);
    pb_float(&m, 4, k->top);
    pb_float(&m, 5, k->right);
    pb_float(&m, 6, k->bottom);
    pb_raw(&m, k->lines.p, k->lines.len);
    pb_msg(out, 3, &m);
    free(k->text.p);
    free(k->lines.p);
    memset(k, 0, sizeof *k);
}

/* PdfPage { page, needs_ocr, blocks } */
int pdf_page(book *b, uint32_t page, pbuf *out, const char **message)
{
    pthread_mutex_lock(&pdf_lock);
    void *p = fp.LoadPage(b->pdf, (int)page);
    if (!p) {
        pthread_mutex_unlock(&pdf_lock);
        *message = "no such page";
        return KIND_RESOURCE_MISSING;
    }
    double width = fp.GetPageWidthF(p), height = fp.GetPageHeightF(p);
    void *tp = fp.LoadTextPage(p);
    int count = tp ? fp.CountChars(tp) : 0, lines = 0;
    pb_varint(out, 1, page);
    box block = { 0 }, line = { 0 };
    int inked = 0;
    for (int i = 0; i <= count; i++) {
        unsigned c = i < count ? fp.GetUnicode(tp, i) : '\n';
        if (c == '\r')
            continue;
        if (c != '\n') {
            double l, r, bt, t;
            if (c >= 0xd800 && c < 0xdc00 && i + 1 < count)
                c = 0x10000 + ((c - 0xd800) << 10) + (fp.GetUnicode(tp, ++i) - 0xdc00);
            put_utf8(&line.text, c);
            if (c != ' ' && fp.GetCharBox(tp, i, &l, &r, &bt, &t)) {
                float box_l = (float)(l / width), box_t = (float)((height - t) / height);
                float box_r = (float)(r / width), box_b = (float)((height - bt) / height);
                if (!inked || box_l < line.left) line.left = box_l;
                if (!inked || box_t < line.top) line.top = box_t;
                if (!inked || box_r > line.right) line.right = box_r;
                if (!inked || box_b > line.bottom) line.bottom = box_b;
                inked = 1;
            }
            continue;
        }
        if (inked) {
            /* A gap above the line taller than the line itself starts a new block. */
            if (block.lines.len && line.top - block.bottom > line.bottom - line.top)
                end_block(out, &block);
            if (!block.lines.len) {
                block.left = line.left;
                block.top = line.top;
                block.right = line.right;
            } else
                pb_raw(&block.text, " ", 1);
            if (line.left < block.left) block.left = line.left;
            if (line.right > block.right) block.right = line.right;
            block.bottom = line.bottom;
            pb_raw(&block.text, line.text.p, line.text.len);
            pbuf m = { 0 };
            pb_bytes(&m, 1, line.text.p, line.text.len);
            pb_float(&m, 2, line.left);
            pb_float(&m, 3, line.top);
            pb_float(&m, 4, line.right);
            pb_float(&m, 5, line.bottom);
            pb_msg(&block.lines, 7, &m);
            lines++;
        }
        free(line.text.p);
        memset(&line, 0, sizeof line);
        inked = 0;
    }
    end_block(out, &block);
    pb_varint(out, 2, lines == 0);
    if (tp)
        fp.CloseTextPage(tp);
    fp.ClosePage(p);
    pthread_mutex_unlock(&pdf_lock);
    return 0;
}
