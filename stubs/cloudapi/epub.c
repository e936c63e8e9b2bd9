/*
 * The EPUB reader of the cloudapi stand-in's book engine (see book.c), with libxml2:
 * META-INF/container.xml names the OPF; its metadata gives title, authors and language (and
 * primary-writing-mode), its spine the sections and the page progression, its manifest the cover
 * image and the nav document (else the spine's NCX) for the table of contents and page list.
 * Each spine item's XHTML becomes blocks: headings, paragraphs and preformatted text with runs of
 * plain, bold and italic text and links, rules, and images as image blocks; ids become anchors.
 */
#include <libxml/parser.h>
#include <libxml/tree.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "book.h"

__attribute__((constructor)) static void epub_init(void)
{
    xmlInitParser();
}

static xmlDoc *parse(book *b, const char *name)
{
    size_t n;
    uint8_t *data = zip_entry(b, name, &n);
    if (!data)
        return NULL;
    xmlDoc *doc = xmlReadMemory((const char *)data, (int)n, name, NULL,
                                XML_PARSE_RECOVER | XML_PARSE_NONET | XML_PARSE_NOERROR | XML_PARSE_NOWARNING);
    free(data);
    return doc;
}

static int named(xmlNode *n, const char *name)
{
    return n->type == XML_ELEMENT_NODE && strcasecmp((const char *)n->name, name) == 0;
}

/* The first element named so, depth first, from n on. */
static xmlNode *find(xmlNode *n, const char *name)
{
    for (; n; n = n->next) {
        if (named(n, name))
            return n;
        xmlNode *in = find(n->children, name);
        if (in)
            return in;
    }
    return NULL;
}

/* An attribute's value (malloc'd) by its local name, whatever its namespace, or NULL. */
static char *attr(xmlNode *n, const char *name)
{
    xmlChar *v = xmlGetProp(n, (const xmlChar *)name);
    char *s = v ? strdup((const char *)v) : NULL;
    xmlFree(v);
    return s;
}

/* Whether a space-separated attribute holds the word. */
static int has_word(xmlNode *n, const char *name, const char *word)
{
    char *v = attr(n, name);
    char *save = NULL;
    int found = 0;
    for (char *t = v ? strtok_r(v, " \t\n", &save) : NULL; t && !found; t = strtok_r(NULL, " \t\n", &save))
        found = strcmp(t, word) == 0;
    free(v);
    return found;
}

/* The element's text, whitespace as single spaces. */
static char *text_of(xmlNode *n)
{
    xmlChar *v = xmlNodeGetContent(n);
    char *s = strdup(v ? (const char *)v : ""), *d = s;
    xmlFree(v);
    int space = 1;
    for (char *p = s; *p; p++) {
        int ws = *p == ' ' || *p == '\t' || *p == '\n' || *p == '\r';
        if (ws && space)
            continue;
        *d++ = ws ? ' ' : *p;
        space = ws;
    }
    if (d > s && d[-1] == ' ')
        d--;
    *d = 0;
    return s;
}

static int hex(char c)
{
    return c >= '0' && c <= '9' ? c - '0' : (c | 32) >= 'a' && (c | 32) <= 'f' ? (c | 32) - 'a' + 10 : -1;
}

static int external(const char *href)
{
    size_t n = strcspn(href, ":/#?");
    return href[n] == ':' && n > 0;
}

/* An href taken from the file at base, as a path in the container: "../img/a.png" from
   "OEBPS/text/c1.xhtml" is "OEBPS/img/a.png". Percent escapes are decoded; the #fragment stays. */
static char *resolve(const char *base, const char *href)
{
    const char *slash = strrchr(base, '/');
    size_t dir = slash ? (size_t)(slash - base) + 1 : 0, n = strlen(href);
    const char *hash = strchr(href, '#');
    size_t path = hash ? (size_t)(hash - href) : n;
    char *joined = malloc(dir + n + strlen(base) + 2), *out = joined;
    if (path == 0) {
        /* "#id" is in the file itself. */
        strcpy(out, base);
        out += strlen(base);
    } else {
        memcpy(out, base, dir);
        out += dir;
        for (size_t i = 0; i < path; i++) {
            if (href[i] == '%' && i + 2 < path && hex(href[i + 1]) >= 0 && hex(href[i + 2]) >= 0) {
                *out++ = (char)(hex(href[i + 1]) * 16 + hex(href[i + 2]));
                i += 2;
            } else
                *out++ = href[i];
        }
    }
    *out = 0;
    /* Drops "." and "name/.." segments. */
    char *result = malloc(strlen(joined) + n + 2);
    size_t len = 0;
    char *save = NULL;
    for (char *seg = strtok_r(joined, "/", &save); seg; seg = strtok_r(NULL, "/", &save)) {
        if (strcmp(seg, ".") == 0)
            continue;
        if (strcmp(seg, "..") == 0) {
            while (len > 0 && result[len - 1] != '/')
                len--;
            if (len > 0)
                len--;
            continue;
        }
        if (len)
            result[len++] = '/';
        strcpy(result + len, seg);
        len += strlen(seg);
    }
    result[len] = 0;
    if (hash)
        strcat(result, hash);
    free(joined);
    return result;
}

/* ---- XHTML into blocks ---- */

typedef struct {
    book *b;
    bsection *s;
    const char *base;
    pbuf text;
    int kind, level, style, link, pre;
    int open;    /* the index of the block being filled, or -1 */
    int space;   /* whitespace here is dropped: the block's start, or just after a space */
} walker;

static void put(walker *w, char c)
{
    if (w->open < 0) {
        bblock *k = GROW(w->s->blocks, w->s->nblock);
        k->kind = w->kind;
        k->level = w->level;
        k->byte = w->text.len;
        w->open = w->s->nblock - 1;
    }
    bblock *k = &w->s->blocks[w->open];
    brun *r = k->nrun ? &k->runs[k->nrun - 1] : NULL;
    if (!r || r->style != w->style || r->link != w->link || r->byte + r->len != w->text.len) {
        r = GROW(k->runs, k->nrun);
        r->byte = w->text.len;
        r->style = w->style;
        r->link = w->link;
    }
    pb_raw(&w->text, &c, 1);
    r->len++;
}

static void add_text(walker *w, const char *t)
{
    for (; *t; t++) {
        int ws = *t == ' ' || *t == '\t' || *t == '\n' || *t == '\r';
        if (ws && !w->pre && w->space)
            continue;
        put(w, ws && !w->pre ? ' ' : *t);
        w->space = ws && !w->pre;
    }
}

/* Ends the open block: its trailing space goes, an empty one is dropped, and a '\n' parts it from
   the next. */
static void flush(walker *w)
{
    if (w->open >= 0) {
        bblock *k = &w->s->blocks[w->open];
        brun *r = &k->runs[k->nrun - 1];
        if (w->text.p[w->text.len - 1] == ' ' && !w->pre) {
            w->text.len--;
            if (!--r->len)
                k->nrun--;
        }
        if (!k->nrun) {
            free(k->runs);
            w->s->nblock--;
        } else
            pb_raw(&w->text, "\n", 1);
    }
    w->open = -1;
    w->space = 1;
}

static void add_block(walker *w, int kind, char *image, char *alt)
{
    flush(w);
    bblock *k = GROW(w->s->blocks, w->s->nblock);
    k->kind = kind;
    k->byte = w->text.len;
    k->image = image;
    k->alt = alt;
    if (image) {
        size_t n;
        uint8_t *data = zip_entry(w->b, image, &n);
        if (data)
            image_size(data, n, &k->width, &k->height);
        free(data);
    }
    pb_raw(&w->text, "\n", 1);
}

static int block_level(xmlNode *n)
{
    static const char *names[] = { "p", "div", "li", "ul", "ol", "dl", "dt", "dd", "blockquote", "section",
                                   "article", "aside", "header", "footer", "nav", "main", "figure",
                                   "figcaption", "table", "tr", "td", "th", "address", "center", "body" };
    for (size_t i = 0; i < sizeof names / sizeof names[0]; i++)
        if (named(n, names[i]))
            return 1;
    return 0;
}

static void walk(walker *w, xmlNode *n)
{
    for (; n; n = n->next) {
        if (n->type == XML_TEXT_NODE || n->type == XML_CDATA_SECTION_NODE) {
            add_text(w, n->content ? (const char *)n->content : "");
            continue;
        }
        if (n->type != XML_ELEMENT_NODE || named(n, "head") || named(n, "script") || named(n, "style"))
            continue;
        const char *name = (const char *)n->name;
        int heading = (name[0] | 32) == 'h' && name[1] >= '1' && name[1] <= '6' && !name[2];
        int block = heading || named(n, "pre") || block_level(n);
        if (block)
            flush(w);
        char *id = attr(n, "id");
        if (id) {
            banchor *a = GROW(w->s->anchors, w->s->nanchor);
            a->id = id;
            a->byte = w->text.len;
        }
        if (named(n, "img") || named(n, "image")) {
            char *src = attr(n, named(n, "img") ? "src" : "href");
            if (src && !external(src))
                add_block(w, BLOCK_IMAGE, resolve(w->base, src), attr(n, "alt"));
            free(src);
        } else if (named(n, "hr"))
            add_block(w, BLOCK_RULE, NULL, NULL);
        else if (named(n, "br")) {
            put(w, '\n');
            w->space = 1;
        } else if (block) {
            int kind = w->kind, level = w->level, pre = w->pre;
            if (heading) {
                w->kind = BLOCK_HEADING;
                w->level = name[1] - '0';
            } else if (named(n, "pre")) {
                w->kind = BLOCK_CODE;
                w->pre = 1;
            }
            walk(w, n->children);
            flush(w);
            w->kind = kind;
            w->level = level;
            w->pre = pre;
        } else {
            int style = w->style, link = w->link;
            if (named(n, "b") || named(n, "strong"))
                w->style |= STYLE_BOLD;
            if (named(n, "i") || named(n, "em") || named(n, "cite"))
                w->style |= STYLE_ITALIC;
            char *href = named(n, "a") ? attr(n, "href") : NULL;
            if (href) {
                blink *l = GROW(w->s->links, w->s->nlink);
                l->external = external(href);
                l->href = l->external ? strdup(href) : resolve(w->base, href);
                l->noteref = has_word(n, "type", "noteref");
                w->link = w->s->nlink;
                free(href);
            }
            walk(w, n->children);
            w->style = style;
            w->link = link;
        }
    }
}

static void read_section(book *b, bsection *s)
{
    walker w = { .b = b, .s = s, .base = s->href, .open = -1, .space = 1 };
    xmlDoc *doc = parse(b, s->href);
    if (doc) {
        xmlNode *root = xmlDocGetRootElement(doc);
        xmlNode *body = find(root, "body");
        walk(&w, body ? body->children : root);
        flush(&w);
        xmlFreeDoc(doc);
    }
    pb_raw(&w.text, "", 1);
    s->text = (char *)w.text.p;
    s->length = w.text.len - 1;
}

/* ---- table of contents ---- */

static void nav_list(book *b, xmlNode *ol, int depth, const char *base, btoc **items, int *count)
{
    for (xmlNode *li = ol->children; li; li = li->next) {
        if (!named(li, "li"))
            continue;
        for (xmlNode *c = li->children; c; c = c->next) {
            if (named(c, "a") || named(c, "span")) {
                btoc *t = GROW(*items, *count);
                char *href = attr(c, "href");
                t->title = text_of(c);
                t->depth = depth;
                t->href = href ? resolve(base, href) : NULL;
                free(href);
            } else if (named(c, "ol"))
                nav_list(b, c, depth + 1, base, items, count);
        }
    }
}

static void ncx_list(book *b, xmlNode *parent, int depth, const char *base)
{
    for (xmlNode *p = parent->children; p; p = p->next) {
        if (!named(p, "navPoint"))
            continue;
        xmlNode *label = find(p->children, "navLabel"), *content = find(p->children, "content");
        btoc *t = GROW(b->toc, b->ntoc);
        char *src = content ? attr(content, "src") : NULL;
        t->title = label ? text_of(label) : strdup("");
        t->depth = depth;
        t->href = src ? resolve(base, src) : NULL;
        free(src);
        ncx_list(b, p, depth + 1, base);
    }
}

static void read_toc(book *b, const char *nav, const char *ncx)
{
    xmlDoc *doc = parse(b, nav ? nav : ncx ? ncx : "");
    if (!doc)
        return;
    xmlNode *root = xmlDocGetRootElement(doc);
    if (nav) {
        for (xmlNode *n = find(root, "nav"); n; n = find(n->next, "nav")) {
            xmlNode *ol = find(n->children, "ol");
            if (ol && has_word(n, "type", "toc"))
                nav_list(b, ol, 0, nav, &b->toc, &b->ntoc);
            else if (ol && has_word(n, "type", "page-list"))
                nav_list(b, ol, 0, nav, &b->pages, &b->npage);
        }
    } else {
        xmlNode *map = find(root, "navMap");
        if (map)
            ncx_list(b, map, 0, ncx);
    }
    xmlFreeDoc(doc);
}

/* ---- the package ---- */

typedef struct {
    char *id, *href;
    int cover, nav;
} item;

int epub_open(book *b, const char **message)
{
    xmlDoc *container = parse(b, "META-INF/container.xml");
    xmlNode *rootfile = container ? find(xmlDocGetRootElement(container), "rootfile") : NULL;
    char *opf = rootfile ? attr(rootfile, "full-path") : NULL;
    xmlFreeDoc(container);
    xmlDoc *doc = opf ? parse(b, opf) : NULL;
    xmlNode *package = doc ? xmlDocGetRootElement(doc) : NULL;
    xmlNode *metadata = package ? find(package, "metadata") : NULL;
    xmlNode *manifest = package ? find(package, "manifest") : NULL;
    xmlNode *spine = package ? find(package, "spine") : NULL;
    if (!manifest || !spine) {
        *message = "the EPUB has no readable package";
        free(opf);
        xmlFreeDoc(doc);
        return BOOK_CORRUPT;
    }

    char *cover_id = NULL;
    for (xmlNode *n = metadata ? metadata->children : NULL; n; n = n->next) {
        if (named(n, "title") && !b->title)
            b->title = text_of(n);
        else if (named(n, "creator"))
            *GROW(b->authors, b->nauthor) = text_of(n);
        else if (named(n, "language") && !b->lang)
            b->lang = text_of(n);
        else if (named(n, "meta")) {
            char *name = attr(n, "name"), *content = attr(n, "content");
            if (name && content && strcmp(name, "cover") == 0 && !cover_id) {
                cover_id = content;
                content = NULL;
            } else if (name && content && strcmp(name, "primary-writing-mode") == 0)
                b->writing_mode = strcmp(content, "vertical-rl") == 0 ? 1 : strcmp(content, "vertical-lr") == 0 ? 2 : 0;
            free(name);
            free(content);
        }
    }

    item *items = NULL;
    int nitem = 0;
    for (xmlNode *n = manifest->children; n; n = n->next) {
        char *href = named(n, "item") ? attr(n, "href") : NULL;
        if (!href)
            continue;
        item *it = GROW(items, nitem);
        it->id = attr(n, "id");
        it->href = resolve(opf, href);
        it->cover = has_word(n, "properties", "cover-image");
        it->nav = has_word(n, "properties", "nav");
        free(href);
    }
    char *direction = attr(spine, "page-progression-direction"), *ncx_id = attr(spine, "toc");
    b->progression = direction && strcmp(direction, "rtl") == 0;
    const char *nav = NULL, *ncx = NULL;
    for (int i = 0; i < nitem; i++) {
        /* The cover-image property wins over the older <meta name="cover">. */
        if (items[i].cover || (cover_id && items[i].id && strcmp(items[i].id, cover_id) == 0 && !b->cover)) {
            free(b->cover);
            b->cover = strdup(items[i].href);
        }
        if (items[i].nav)
            nav = items[i].href;
        if (ncx_id && items[i].id && strcmp(items[i].id, ncx_id) == 0)
            ncx = items[i].href;
    }

    uint64_t start = 0;
    for (xmlNode *n = spine->children; n; n = n->next) {
        char *idref = named(n, "itemref") ? attr(n, "idref") : NULL, *linear = idref ? attr(n, "linear") : NULL;
        for (int i = 0; idref && i < nitem; i++) {
            if (!items[i].id || strcmp(items[i].id, idref) != 0)
                continue;
            bsection *s = GROW(b->secs, b->nsec);
            s->href = strdup(items[i].href);
            s->linear = !linear || strcmp(linear, "no") != 0;
            s->start = start;
            read_section(b, s);
            start += s->length;
            break;
        }
        free(idref);
        free(linear);
    }
    b->layout = LAYOUT_REFLOWABLE;
    read_toc(b, nav, ncx);

    for (int i = 0; i < nitem; i++) {
        free(items[i].id);
        free(items[i].href);
    }
    free(items);
    free(cover_id);
    free(direction);
    free(ncx_id);
    free(opf);
    xmlFreeDoc(doc);
    if (!b->nsec) {
        *message = "the EPUB's spine is empty";
        return BOOK_CORRUPT;
    }
    return 0;
}
