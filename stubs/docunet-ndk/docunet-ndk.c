/*
 * Stand-in for the product's native library docunet-ndk.so (SQLite exports, libsearch, libannotate),
 * written from the P/Invoke declarations in Docunet.Droid/Externals/Search.cs and Annotate.cs
 * and their callers in Docunet/Services (SearchService.cs, AnnotateService.cs, Extras/).
 *
 * SQLite: the 12 sqlite3_* entry points are not defined here; the library links against libsqlite3,
 * and a symbol lookup through docunet-ndk.so finds them in that dependency.
 *
 * libsearch: one FTS5 table per document, fts(title, body, toc_id UNINDEXED, page_seq UNINDEXED) in
 * fts.sqlite. transformQuery turns the user's words into an FTS5 query: loose words become
 * "w1"* AND "w2"* (prefix terms), an exact phrase becomes "w1 w2". highlight wraps each match of
 * that query's terms in the page HTML (text outside tags, not inside head/script/style) in
 *   <span class="search-highlight" data-page="PAGEID" data-index="N">...</span>
 * where N counts matches on the page from 0 (data-page is left out when pageId < 0). The locale,
 * ICU data (setup_data) and idStart/idEnd are accepted and not used.
 *
 * libannotate: annotations.sqlite holds one row per annotation. The page's JSON object is kept in
 * the json column; the other fields are generated columns read from it. Annotation JSON keys:
 *   id, code, revision, page, anchor, tocId, tocTitle, tocOffset, startXpath, startOffset,
 *   endXpath, endOffset, category (-1..6), text, quote, status (0..4), width, height,
 *   permissions, user, serverId; unknown keys are kept and handed back unchanged.
 * On create, a missing code/revision/page is taken from the last jsGetAnnotationInfo call, a
 * missing id becomes "<deviceKey>-<16 hex digits>", user defaults to the init user. The objects
 * handed out (jsCreateAnnotation, jsGetAnnotationInfo, sync request) add resolvedRevision, order,
 * created, updated (ms since 1970), serverSync and deleted (bool).
 * jsGetAnnotationInfo answers {"code":..,"revision":..,"page":..,"user":..,"annotations":[{..}]}.
 * The revision an annotation resolves to is its own when the manual library lists it for the
 * code, else the code's effective revision.
 *
 * Sync (POST form field annotationUpdates to /query/annotation/updates):
 *   request  {"deviceKey":"..","user":"..","lastSync":<ms>,"annotations":[{annotation object}]}
 *            holding every local change not yet answered (deleted ones with "deleted":true);
 *            resetSync sends every annotation and lastSync 0.
 *   answer   {"annotations":[{annotation object}],"syncTime":<ms>}
 *            the annotations changed elsewhere since lastSync ("deleted":true removes one);
 *            the server's copy wins unless the row changed again after the request. The sent
 *            changes are then marked synced, syncTime becomes the next lastSync.
 */
#include <sqlite3.h>
#include <stdarg.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

typedef struct { char *p; size_t n, cap; } buf;

static void put(buf *b, const char *s, size_t n)
{
    if (b->n + n + 1 > b->cap)
    {
        b->cap = (b->n + n + 1) * 2;
        b->p = realloc(b->p, b->cap);
    }
    memcpy(b->p + b->n, s, n);
    b->n += n;
    b->p[b->n] = 0;
}

static char *copy(const char *s)
{
    return s ? strdup(s) : NULL;
}

static int wordc(unsigned char c)
{
    return c >= 0x80 || (c >= '0' && c <= '9') || ((c | 32) >= 'a' && (c | 32) <= 'z');
}

static int lc(unsigned char c)
{
    return c >= 'A' && c <= 'Z' ? c + 32 : c;
}

/* ------------------------------------------------------------------ libsearch */

typedef struct search_result
{
    char *title;
    char *tocId;
    int pageSequence;
    struct search_result *prev, *next;
} search_result;

void setup_data(const char *dataFileLocation) { (void)dataFileLocation; }
void libsearch_init(int arg0) { (void)arg0; sqlite3_initialize(); }
void libsearch_dispose(void) { }
void libsearch_free(void *p) { free(p); }

char *libsearch_transformQuery(const char *query, const char *locale, int exactPhrase)
{
    buf b = { 0 };
    const char *s = query ? query : "";
    int first = 1;
    (void)locale;
    put(&b, "", 0);
    while (*s)
    {
        if (!wordc(*s))
        {
            s++;
            continue;
        }
        const char *e = s;
        while (wordc(*e))
            e++;
        if (exactPhrase)
            put(&b, first ? "\"" : " ", 1);
        else
            put(&b, first ? "\"" : " AND \"", first ? 1 : 6);
        put(&b, s, e - s);
        if (!exactPhrase)
            put(&b, "\"*", 2);
        first = 0;
        s = e;
    }
    if (exactPhrase && !first)
        put(&b, "\"", 1);
    return b.p;
}

search_result *libsearch_search(const char *path, const char *query, int titlesOnly, int maxResults)
{
    sqlite3 *db = NULL;
    sqlite3_stmt *st = NULL;
    search_result *head = NULL, *tail = NULL;
    if (!path || !query || !*query)
        return NULL;
    if (sqlite3_open_v2(path, &db, SQLITE_OPEN_READONLY, NULL) == SQLITE_OK &&
        sqlite3_prepare_v2(db, "SELECT title, toc_id, page_seq FROM fts WHERE fts MATCH ?1 "
                               "ORDER BY CAST(page_seq AS INTEGER), rowid LIMIT ?2", -1, &st, NULL) == SQLITE_OK)
    {
        char *q = titlesOnly ? sqlite3_mprintf("title : (%s)", query) : NULL;
        sqlite3_bind_text(st, 1, q ? q : query, -1, SQLITE_TRANSIENT);
        sqlite3_bind_int(st, 2, maxResults < 0 ? -1 : maxResults);
        while (sqlite3_step(st) == SQLITE_ROW)
        {
            search_result *r = calloc(1, sizeof *r);
            r->title = copy((const char *)sqlite3_column_text(st, 0));
            r->tocId = copy((const char *)sqlite3_column_text(st, 1));
            r->pageSequence = sqlite3_column_int(st, 2);
            r->prev = tail;
            if (tail)
                tail->next = r;
            else
                head = r;
            tail = r;
        }
        sqlite3_free(q);
    }
    sqlite3_finalize(st);
    sqlite3_close(db);
    return head;
}

void libsearch_freeSearchResult(search_result *r)
{
    while (r)
    {
        search_result *next = r->next;
        free(r->title);
        free(r->tocId);
        free(r);
        r = next;
    }
}

typedef struct { size_t start, end; int run; } word;
typedef struct { const char *s; size_t n; } term;
typedef struct { int first, count, prefix; } pattern;

/* Words of the page text, outside tags and entities, skipping head, script and style. */
static word *page_words(const char *h, int *count)
{
    word *w = NULL;
    int n = 0, cap = 0, run = 0, skip = 0;
    size_t i = 0;
    while (h[i])
    {
        if (h[i] == '<')
        {
            size_t j = i + 1;
            int closing = h[j] == '/';
            if (!strncmp(h + i, "<!--", 4))
            {
                const char *e = strstr(h + i + 4, "-->");
                i = e ? (size_t)(e - h) + 3 : strlen(h);
                continue;
            }
            j += closing;
            size_t nameStart = j;
            while (wordc(h[j]))
                j++;
            size_t len = j - nameStart;
            const char *names[] = { "head", "script", "style" };
            for (int k = 0; k < 3; k++)
                if (len == strlen(names[k]) && !strncasecmp(h + nameStart, names[k], len))
                    skip = !closing;
            char quote = 0;
            while (h[j] && (quote || h[j] != '>'))
            {
                if (quote ? h[j] == quote : (h[j] == '"' || h[j] == '\''))
                    quote = quote ? 0 : h[j];
                j++;
            }
            i = h[j] ? j + 1 : j;
            run++;
            continue;
        }
        if (h[i] == '&')
        {
            size_t j = i + 1;
            while (j < i + 10 && (wordc(h[j]) || h[j] == '#'))
                j++;
            i = h[j] == ';' ? j + 1 : i + 1;
            continue;
        }
        if (!wordc(h[i]))
        {
            i++;
            continue;
        }
        size_t e = i;
        while (wordc(h[e]))
            e++;
        if (!skip)
        {
            if (n == cap)
                w = realloc(w, (cap = cap * 2 + 64) * sizeof *w);
            w[n++] = (word){ i, e, run };
        }
        i = e;
    }
    *count = n;
    return w;
}

static int term_matches(const char *h, const word *w, const term *t, int prefix)
{
    size_t len = w->end - w->start;
    if (len < t->n || (!prefix && len != t->n))
        return 0;
    for (size_t k = 0; k < t->n; k++)
        if (lc(h[w->start + k]) != lc(t->s[k]))
            return 0;
    return 1;
}

char *libsearch_highlight(const char *html, const char *query, const char *locale,
                                 const char *idStart, const char *idEnd, int pageId)
{
    term terms[256];
    pattern pats[64];
    int nt = 0, np = 0, nw = 0, index = 0;
    const char *q = query ? query : "";
    (void)locale; (void)idStart; (void)idEnd;
    if (!html)
        return strdup("");
    /* The transformed query's quoted strings are the patterns; a trailing * makes the last word a prefix. */
    while ((q = strchr(q, '"')) && np < 64)
    {
        const char *e = strchr(++q, '"');
        if (!e)
            break;
        pattern p = { nt, 0, e[1] == '*' };
        while (q < e && nt < 256)
        {
            if (!wordc(*q))
            {
                q++;
                continue;
            }
            const char *s = q;
            while (q < e && wordc(*q))
                q++;
            terms[nt++] = (term){ s, (size_t)(q - s) };
            p.count++;
        }
        if (p.count)
            pats[np++] = p;
        q = e + 1;
    }
    word *w = page_words(html, &nw);
    buf b = { 0 };
    size_t copied = 0;
    put(&b, "", 0);
    for (int k = 0; k < nw; k++)
    {
        for (int p = 0; p < np; p++)
        {
            int c = pats[p].count, ok = k + c <= nw;
            for (int t = 0; ok && t < c; t++)
                ok = term_matches(html, &w[k + t], &terms[pats[p].first + t], pats[p].prefix && t == c - 1);
            if (!ok)
                continue;
            /* One span when the match lies in one text run, otherwise one span per word. */
            int together = w[k].run == w[k + c - 1].run;
            for (int t = 0; t < c; t++)
            {
                if (together && t > 0)
                    break;
                const word *last = together ? &w[k + c - 1] : &w[k + t];
                char open[96];
                if (pageId >= 0)
                    snprintf(open, sizeof open, "<span class=\"search-highlight\" data-page=\"%d\" data-index=\"%d\">", pageId, index);
                else
                    snprintf(open, sizeof open, "<span class=\"search-highlight\" data-index=\"%d\">", index);
                put(&b, html + copied, w[k + t].start - copied);
                put(&b, open, strlen(open));
                put(&b, html + w[k + t].start, last->end - w[k + t].start);
                put(&b, "</span>", 7);
                copied = last->end;
            }
            index++;
            k += c - 1;
            break;
        }
    }
    put(&b, html + copied, strlen(html + copied));
    free(w);
    return b.p;
}

/* ------------------------------------------------------------------ libannotate */

typedef struct base_manual
{
    char *code;
    char *effectiveRevisionId;
    char **revisionId;
    char *lastUpdate;
} base_manual;

typedef struct annotation_result
{
    char *id, *anchor, *manualCode, *manualRevision, *resolvedRevision, *manualPage;
    int64_t updated;
    char *text, *quote;
    int status, order;
    char *tocId, *tocTitle;
    int tocOffset;
    char *startXpath;
    int startOffset;
    char *endXpath;
    int endOffset;
    char *user;
    int permissions, category, width, height;
    int64_t serverSync;
    struct annotation_result *prev, *next;
} annotation_result;

/* Struct fields in order, with the kind of each: s = string, i = int, l = 64-bit. */
static const struct { size_t offset; char kind; } RESULT_FIELDS[] = {
    { offsetof(annotation_result, id), 's' }, { offsetof(annotation_result, anchor), 's' },
    { offsetof(annotation_result, manualCode), 's' }, { offsetof(annotation_result, manualRevision), 's' },
    { offsetof(annotation_result, resolvedRevision), 's' }, { offsetof(annotation_result, manualPage), 's' },
    { offsetof(annotation_result, updated), 'l' }, { offsetof(annotation_result, text), 's' },
    { offsetof(annotation_result, quote), 's' }, { offsetof(annotation_result, status), 'i' },
    { offsetof(annotation_result, order), 'i' }, { offsetof(annotation_result, tocId), 's' },
    { offsetof(annotation_result, tocTitle), 's' }, { offsetof(annotation_result, tocOffset), 'i' },
    { offsetof(annotation_result, startXpath), 's' }, { offsetof(annotation_result, startOffset), 'i' },
    { offsetof(annotation_result, endXpath), 's' }, { offsetof(annotation_result, endOffset), 'i' },
    { offsetof(annotation_result, user), 's' }, { offsetof(annotation_result, permissions), 'i' },
    { offsetof(annotation_result, category), 'i' }, { offsetof(annotation_result, width), 'i' },
    { offsetof(annotation_result, height), 'i' }, { offsetof(annotation_result, serverSync), 'l' },
};
#define NFIELDS (int)(sizeof RESULT_FIELDS / sizeof RESULT_FIELDS[0])

/* The SELECT columns follow RESULT_FIELDS. */
#define RESULT_SQL "SELECT id, anchor, iif(deleted, 'DELETED', code), revision, resolved, page, updated, text, " \
    "quote, status, sort_order, toc_id, toc_title, toc_offset, start_xpath, start_offset, end_xpath, " \
    "end_offset, user, permissions, category, width, height, server_sync FROM ann "
#define NOW_MS "CAST((julianday('now') - 2440587.5) * 86400000 AS INTEGER)"
#define NEXT_SEQ "(SELECT coalesce(max(dirty), 0) + 1 FROM annotation)"
#define FIELD(name, key) name " AS (json_extract(json, '$." key "')), "

static const char *SCHEMA =
    "CREATE TABLE IF NOT EXISTS annotation(id TEXT PRIMARY KEY, json TEXT NOT NULL, "
    FIELD("code TEXT", "code") FIELD("revision TEXT", "revision") FIELD("page TEXT", "page")
    FIELD("anchor TEXT", "anchor") FIELD("toc_id TEXT", "tocId") FIELD("toc_title TEXT", "tocTitle")
    FIELD("toc_offset INTEGER", "tocOffset") FIELD("start_xpath TEXT", "startXpath")
    FIELD("start_offset INTEGER", "startOffset") FIELD("end_xpath TEXT", "endXpath")
    FIELD("end_offset INTEGER", "endOffset") FIELD("category INTEGER", "category") FIELD("text TEXT", "text")
    FIELD("quote TEXT", "quote") FIELD("status INTEGER", "status") FIELD("width INTEGER", "width")
    FIELD("height INTEGER", "height") FIELD("permissions INTEGER", "permissions") FIELD("user TEXT", "user")
    FIELD("server_id TEXT", "serverId")
    "sort_order INTEGER NOT NULL DEFAULT 0, created INTEGER, updated INTEGER, server_sync INTEGER NOT NULL DEFAULT 0, "
    "dirty INTEGER NOT NULL DEFAULT 0, deleted INTEGER NOT NULL DEFAULT 0);"
    "CREATE TABLE IF NOT EXISTS meta(name TEXT PRIMARY KEY, value);"
    "CREATE TEMP TABLE manual(code TEXT PRIMARY KEY, effective TEXT);"
    "CREATE TEMP TABLE manual_rev(code TEXT, rev TEXT, PRIMARY KEY(code, rev));"
    "CREATE TEMP VIEW ann0 AS SELECT a.*, CASE WHEN EXISTS(SELECT 1 FROM manual_rev r WHERE r.code = a.code "
    "AND r.rev = a.revision) THEN a.revision ELSE coalesce((SELECT m.effective FROM manual m "
    "WHERE m.code = a.code), a.revision) END AS resolved FROM main.annotation a;"
    "CREATE TEMP VIEW ann AS SELECT *, json_patch(json, json_object('resolvedRevision', resolved, "
    "'order', sort_order, 'created', created, 'updated', updated, 'serverSync', server_sync, "
    "'deleted', json(iif(deleted, 'true', 'false')))) AS obj FROM ann0;";

typedef struct
{
    sqlite3 *db;
    char *deviceKey, *user, *directory;
    int directoryFormat;
    char *code, *revision, *page;   /* the page of the last jsGetAnnotationInfo call */
    sqlite3_int64 sentSeq;          /* highest change sent by the last sync request */
} state;

/* Prepares sql and binds the arguments described by types: s = string, i = int, l = 64-bit. */
static sqlite3_stmt *prep(state *s, const char *sql, const char *types, ...)
{
    sqlite3_stmt *st = NULL;
    va_list ap;
    if (sqlite3_prepare_v2(s->db, sql, -1, &st, NULL) != SQLITE_OK)
        return NULL;
    va_start(ap, types);
    for (int i = 0; types[i]; i++)
    {
        if (types[i] == 's')
            sqlite3_bind_text(st, i + 1, va_arg(ap, const char *), -1, SQLITE_TRANSIENT);
        else if (types[i] == 'i')
            sqlite3_bind_int(st, i + 1, va_arg(ap, int));
        else
            sqlite3_bind_int64(st, i + 1, va_arg(ap, sqlite3_int64));
    }
    va_end(ap);
    return st;
}

/* Runs a statement to the end; returns the changed row count, or -1 on error. */
static int run(sqlite3_stmt *st, sqlite3 *db)
{
    int rc;
    if (!st)
        return -1;
    while ((rc = sqlite3_step(st)) == SQLITE_ROW)
        ;
    sqlite3_finalize(st);
    return rc == SQLITE_DONE ? sqlite3_changes(db) : -1;
}

/* First column of the first row, malloc'ed, or NULL. */
static char *text_of(sqlite3_stmt *st)
{
    char *r = NULL;
    if (st && sqlite3_step(st) == SQLITE_ROW)
        r = copy((const char *)sqlite3_column_text(st, 0));
    sqlite3_finalize(st);
    return r;
}

static sqlite3_int64 int_of(sqlite3_stmt *st)
{
    sqlite3_int64 r = 0;
    if (st && sqlite3_step(st) == SQLITE_ROW)
        r = sqlite3_column_int64(st, 0);
    sqlite3_finalize(st);
    return r;
}

static annotation_result *result_list(sqlite3_stmt *st)
{
    annotation_result *head = NULL, *tail = NULL;
    while (st && sqlite3_step(st) == SQLITE_ROW)
    {
        annotation_result *r = calloc(1, sizeof *r);
        for (int i = 0; i < NFIELDS; i++)
        {
            char *field = (char *)r + RESULT_FIELDS[i].offset;
            if (RESULT_FIELDS[i].kind == 's')
                *(char **)field = copy((const char *)sqlite3_column_text(st, i));
            else if (RESULT_FIELDS[i].kind == 'i')
                *(int *)field = sqlite3_column_int(st, i);
            else
                *(int64_t *)field = sqlite3_column_int64(st, i);
        }
        r->prev = tail;
        if (tail)
            tail->next = r;
        else
            head = r;
        tail = r;
    }
    sqlite3_finalize(st);
    return head;
}

static const char *nz(const char *s)
{
    return s && *s ? s : NULL;
}

#define LOCK(s) if (!(s) || !(s)->db) return 0; sqlite3_mutex_enter(sqlite3_db_mutex((s)->db))
#define UNLOCK(s) sqlite3_mutex_leave(sqlite3_db_mutex((s)->db))

void *libannotate_malloc(int size) { return malloc(size > 0 ? size : 1); }
void libannotate_free(void *p) { free(p); }

state *libannotate_init(const char *path, const char *directory, int directoryFormat,
                               const char *deviceKey, const char *user)
{
    sqlite3 *db = NULL;
    if (!path)
        return NULL;
    if (directory)
        mkdir(directory, 0777);
    if (sqlite3_open_v2(path, &db, SQLITE_OPEN_READWRITE | SQLITE_OPEN_CREATE | SQLITE_OPEN_FULLMUTEX, NULL) != SQLITE_OK ||
        sqlite3_exec(db, SCHEMA, NULL, NULL, NULL) != SQLITE_OK)
    {
        sqlite3_close(db);
        return NULL;
    }
    state *s = calloc(1, sizeof *s);
    s->db = db;
    s->deviceKey = strdup(deviceKey ? deviceKey : "");
    s->user = copy(user);
    s->directory = copy(directory);
    s->directoryFormat = directoryFormat;
    return s;
}

/* The state itself stays allocated (closed) because the app may dispose the same pointer twice. */
void libannotate_dispose(state *s)
{
    if (!s || !s->db)
        return;
    sqlite3_close_v2(s->db);
    s->db = NULL;
    free(s->deviceKey); free(s->user); free(s->directory);
    free(s->code); free(s->revision); free(s->page);
    s->deviceKey = s->user = s->directory = s->code = s->revision = s->page = NULL;
}

/* Takes ownership of the NULL-terminated base_manual* array, everything in it allocated with libannotate_malloc. */
void libannotate_setManualLibrary(state *s, base_manual **manuals)
{
    if (s && s->db)
    {
        sqlite3_mutex_enter(sqlite3_db_mutex(s->db));
        sqlite3_exec(s->db, "BEGIN; DELETE FROM manual; DELETE FROM manual_rev;", NULL, NULL, NULL);
        for (int i = 0; manuals && manuals[i]; i++)
        {
            run(prep(s, "INSERT OR REPLACE INTO manual VALUES(?1, ?2)", "ss", manuals[i]->code, manuals[i]->effectiveRevisionId), s->db);
            for (int k = 0; manuals[i]->revisionId && manuals[i]->revisionId[k]; k++)
                run(prep(s, "INSERT OR IGNORE INTO manual_rev VALUES(?1, ?2)", "ss", manuals[i]->code, manuals[i]->revisionId[k]), s->db);
        }
        sqlite3_exec(s->db, "COMMIT", NULL, NULL, NULL);
        UNLOCK(s);
    }
    for (int i = 0; manuals && manuals[i]; i++)
    {
        for (int k = 0; manuals[i]->revisionId && manuals[i]->revisionId[k]; k++)
            free(manuals[i]->revisionId[k]);
        free(manuals[i]->revisionId);
        free(manuals[i]->code);
        free(manuals[i]->effectiveRevisionId);
        free(manuals[i]->lastUpdate);
        free(manuals[i]);
    }
    free(manuals);
}

/* The manual was updated to this revision: it replaces the code's revisions, so all its annotations resolve to it. */
void libannotate_updateManual(state *s, const char *code, const char *revision)
{
    if (!s || !s->db || !code)
        return;
    sqlite3_mutex_enter(sqlite3_db_mutex(s->db));
    run(prep(s, "DELETE FROM manual_rev WHERE code = ?1", "s", code), s->db);
    run(prep(s, "INSERT INTO manual_rev VALUES(?1, ?2)", "ss", code, revision), s->db);
    run(prep(s, "INSERT INTO manual VALUES(?1, ?2) ON CONFLICT(code) DO UPDATE SET effective = excluded.effective",
             "ss", code, revision), s->db);
    UNLOCK(s);
}

char *libannotate_jsGetAnnotationInfo(state *s, const char *code, const char *revision, const char *page)
{
    LOCK(s);
    free(s->code); free(s->revision); free(s->page);
    s->code = copy(code);
    s->revision = copy(revision);
    s->page = copy(page);
    char *r = text_of(prep(s,
        "SELECT json_object('code', ?1, 'revision', ?2, 'page', ?3, 'user', ?4, 'annotations', "
        "json((SELECT json_group_array(json(obj)) FROM (SELECT obj FROM ann WHERE deleted = 0 AND code = ?1 "
        "AND resolved = ?2 AND page = ?3 ORDER BY sort_order, created))))",
        "ssss", code, revision, page, s->user));
    UNLOCK(s);
    return r;
}

/* Returns the stored annotation as a JSON object, or NULL when the JSON could not be stored. */
char *libannotate_jsCreateAnnotation(state *s, const char *json)
{
    LOCK(s);
    char *id = text_of(prep(s,
        "WITH j(id, v) AS (SELECT coalesce(nullif(CAST(json_extract(?1, '$.id') AS TEXT), ''), "
        "?5 || '-' || lower(hex(randomblob(8)))), ?1) "
        "INSERT INTO annotation(id, json, created, updated, dirty, sort_order) "
        "SELECT id, json_patch(v, json_object('id', id, 'code', coalesce(json_extract(v, '$.code'), ?2), "
        "'revision', coalesce(json_extract(v, '$.revision'), ?3), 'page', coalesce(json_extract(v, '$.page'), ?4), "
        "'user', coalesce(json_extract(v, '$.user'), ?6))), " NOW_MS ", " NOW_MS ", " NEXT_SEQ ", "
        "coalesce(json_extract(v, '$.order'), (SELECT coalesce(max(sort_order), 0) + 1 FROM annotation)) "
        "FROM j WHERE true ON CONFLICT(id) DO UPDATE SET json = excluded.json, updated = excluded.updated, "
        "dirty = excluded.dirty, deleted = 0 RETURNING id",
        "ssssss", json, s->code, s->revision, s->page, s->deviceKey, s->user));
    char *r = id ? text_of(prep(s, "SELECT obj FROM ann WHERE id = ?1", "s", id)) : NULL;
    free(id);
    UNLOCK(s);
    return r;
}

int libannotate_jsUpdateAnnotation(state *s, const char *json)
{
    LOCK(s);
    int n = run(prep(s, "UPDATE annotation SET json = json_patch(json, ?1), updated = " NOW_MS ", dirty = " NEXT_SEQ
                        " WHERE id = CAST(json_extract(?1, '$.id') AS TEXT) AND deleted = 0", "s", json), s->db);
    UNLOCK(s);
    return n;
}

int libannotate_deleteAnnotation(state *s, const char *id)
{
    LOCK(s);
    int n = run(prep(s, "UPDATE annotation SET deleted = 1, updated = " NOW_MS ", dirty = " NEXT_SEQ
                        " WHERE id = ?1 AND deleted = 0", "s", id), s->db);
    UNLOCK(s);
    return n;
}

int libannotate_jsDeleteAnnotation(state *s, const char *json)
{
    LOCK(s);
    char *id = text_of(prep(s, "SELECT CAST(json_extract(?1, '$.id') AS TEXT)", "s", json));
    UNLOCK(s);
    int n = id ? libannotate_deleteAnnotation(s, id) : 0;
    free(id);
    return n;
}

/* Sets each listed annotation's order to its position in the NULL-terminated id array (copied, not kept). */
int libannotate_setAnnotationOrder(state *s, char **ids)
{
    int n = 0;
    LOCK(s);
    sqlite3_exec(s->db, "BEGIN", NULL, NULL, NULL);
    for (int i = 0; ids && ids[i]; i++)
        n += run(prep(s, "UPDATE annotation SET sort_order = ?2 WHERE id = ?1", "si", ids[i], i), s->db) > 0;
    sqlite3_exec(s->db, "COMMIT", NULL, NULL, NULL);
    UNLOCK(s);
    return n;
}

/* NULL or empty filters match everything, category -1 is any category, text matches text or quote. */
annotation_result *libannotate_loadAnnotations(state *s, const char *id, const char *code, const char *revision,
                                                      const char *page, int category, const char *text)
{
    LOCK(s);
    annotation_result *r = result_list(prep(s, RESULT_SQL
        "WHERE deleted = 0 AND (?1 IS NULL OR id = ?1) AND (?2 IS NULL OR code = ?2) AND (?3 IS NULL OR resolved = ?3) "
        "AND (?4 IS NULL OR page = ?4) AND (?5 < 0 OR category = ?5) AND (?6 IS NULL OR "
        "instr(lower(coalesce(text, '') || char(10) || coalesce(quote, '')), lower(?6)) > 0) ORDER BY sort_order, created",
        "ssssis", nz(id), nz(code), nz(revision), nz(page), category, nz(text)));
    UNLOCK(s);
    return r;
}

void libannotate_freeAnnotationList(state *s, annotation_result *r)
{
    (void)s;
    while (r)
    {
        annotation_result *next = r->next;
        for (int i = 0; i < NFIELDS; i++)
            if (RESULT_FIELDS[i].kind == 's')
                free(*(char **)((char *)r + RESULT_FIELDS[i].offset));
        free(r);
        r = next;
    }
}

char *libannotate_getServerUpdateRequest(state *s, int resetSync)
{
    LOCK(s);
    if (resetSync)
    {
        run(prep(s, "UPDATE annotation SET dirty = " NEXT_SEQ " WHERE dirty = 0", ""), s->db);
        run(prep(s, "DELETE FROM meta WHERE name = 'lastSync'", ""), s->db);
    }
    s->sentSeq = int_of(prep(s, "SELECT coalesce(max(dirty), 0) FROM annotation", ""));
    char *r = text_of(prep(s,
        "SELECT json_object('deviceKey', ?1, 'user', ?2, 'lastSync', coalesce((SELECT value FROM meta "
        "WHERE name = 'lastSync'), 0), 'annotations', json((SELECT json_group_array(json(obj)) FROM "
        "(SELECT obj FROM ann WHERE dirty > 0 ORDER BY dirty))))",
        "ss", s->deviceKey, s->user));
    UNLOCK(s);
    return r;
}

/* Applies the server's answer; returns the annotations it changed (deleted ones with ManualCode "DELETED"). */
annotation_result *libannotate_serverUpdateResponse(state *s, const char *response)
{
    LOCK(s);
    annotation_result *r = NULL;
    if (response && int_of(prep(s, "SELECT json_valid(?1)", "s", response)))
    {
        sqlite3_int64 syncTime = int_of(prep(s, "SELECT coalesce(json_extract(?1, '$.syncTime'), " NOW_MS ")", "s", response));
        sqlite3_exec(s->db, "BEGIN", NULL, NULL, NULL);
        run(prep(s,
            "INSERT INTO annotation(id, json, created, updated, deleted, dirty, server_sync, sort_order) "
            "SELECT CAST(json_extract(value, '$.id') AS TEXT), value, coalesce(json_extract(value, '$.created'), " NOW_MS "), "
            "coalesce(json_extract(value, '$.updated'), " NOW_MS "), json_extract(value, '$.deleted') IS 1, 0, ?2, "
            "coalesce(json_extract(value, '$.order'), (SELECT coalesce(max(sort_order), 0) FROM annotation) + key + 1) "
            "FROM json_each(?1, '$.annotations') WHERE json_extract(value, '$.id') IS NOT NULL "
            "ON CONFLICT(id) DO UPDATE SET json = excluded.json, updated = excluded.updated, deleted = excluded.deleted, "
            "dirty = 0, server_sync = excluded.server_sync WHERE annotation.dirty <= ?3",
            "sll", response, syncTime, s->sentSeq), s->db);
        run(prep(s, "UPDATE annotation SET dirty = 0, server_sync = ?1 WHERE dirty BETWEEN 1 AND ?2", "ll",
                 syncTime, s->sentSeq), s->db);
        r = result_list(prep(s, RESULT_SQL "WHERE id IN (SELECT CAST(json_extract(value, '$.id') AS TEXT) "
                                "FROM json_each(?1, '$.annotations'))", "s", response));
        run(prep(s, "DELETE FROM annotation WHERE deleted = 1 AND dirty = 0", ""), s->db);
        run(prep(s, "INSERT OR REPLACE INTO meta VALUES('lastSync', ?1)", "l", syncTime), s->db);
        sqlite3_exec(s->db, "COMMIT", NULL, NULL, NULL);
        s->sentSeq = 0;
    }
    UNLOCK(s);
    return r;
}
