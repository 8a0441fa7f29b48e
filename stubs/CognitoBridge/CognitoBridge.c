/* Stand-in for the Cognito sync bridge: the native library "CognitoBridge" that src/Cognito calls through DllImport
 * (Amazon Cognito identity and sync). It has the entry points that src/Cognito calls and keeps everything in files under
 * the game's data folder, which the engine stand-in hands to native plug-ins as UNITY_PERSISTENT_DATA_PATH:
 *   CognitoSync/identity                       this device's identity ID (an unauthenticated one, made at once)
 *   CognitoSync/logins/<provider>              the token of each linked identity provider
 *   CognitoSync/datasets/<name>/meta           "<created> <last modified>\n<last modified by>\n"
 *   CognitoSync/datasets/<name>/records/<key>  "<sync count> <dirty> <deleted> <last modified>\n<last modified by>\n<value>"
 * (names and keys in file names with every byte but [A-Za-z0-9_-] written as %XX; values in UTF-8). There is no remote
 * store: a synchronize finds no remote changes, so it meets no conflict, merge or remote deletion; it marks the dirty
 * records synced and reports success through the sync callback, or failure when a record cannot be written.
 * Marshalling as src/Cognito declares it: strings in and out are UTF-16 (LPWStr; a returned one is malloc'd and freed by
 * the caller), the initialize strings UTF-8, bool a 4-byte int; arrays read by NativeUtil end with a null pointer and stay
 * the library's until the next call of the same entry point, while the handles in them are the caller's to dealloc. */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <ftw.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t wchar16;
typedef wchar16 *(*ConflictCallback)(const wchar16 *datasetName, void **conflictRecords);
typedef int (*DatasetDeletedCallback)(const wchar16 *datasetName);
typedef void (*DatasetMergedCallback)(const wchar16 *destinationDatasetName, void **sourceDatasetNames);
typedef void (*SyncSuccessCallback)(const wchar16 *datasetName);
typedef void (*SyncFailedCallback)(const wchar16 *errorMsg);

typedef struct { char *name; } Dataset;
typedef struct { char *key, *value, *by; double modified; int64_t sync; int dirty; } Record; /* value NULL: deleted */
typedef struct { char *name, *by; double created, modified; int64_t size, count; } Metadata;

static char *root;
static SyncSuccessCallback syncSucceeded;
static SyncFailedCallback syncFailed;
static void **keptHandles[2];  /* the arrays of ListDatasets and GetAllRecords */
static wchar16 **keptStrings[2]; /* the arrays of ListDatasetNames and GetAll, with their strings */

/* ---- strings ---- */

static char *narrow(const wchar16 *s)
{
	if (!s) return NULL;
	size_t n = 0;
	while (s[n]) n++;
	char *out = malloc(n * 3 + 1), *o = out;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		else if (c >= 0xD800 && c < 0xE000)
			c = 0xFFFD;
		if (c < 0x80) *o++ = c;
		else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 0x3F); }
		else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
		else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 0x3F); *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
	}
	*o = 0;
	return out;
}

static wchar16 *wide(const char *s)
{
	if (!s) return NULL;
	const unsigned char *u = (const unsigned char *)s;
	wchar16 *out = malloc((strlen(s) + 1) * sizeof(wchar16)), *o = out;
	while (*u) {
		uint32_t c = *u++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more) c &= 0x3F >> more;
		for (; more && (*u & 0xC0) == 0x80; more--) c = c << 6 | (*u++ & 0x3F);
		if (c >= 0x10000) { c -= 0x10000; *o++ = 0xD800 | c >> 10; *o++ = 0xDC00 | (c & 0x3FF); }
		else *o++ = c;
	}
	*o = 0;
	return out;
}

/* A name as a file name: bytes outside [A-Za-z0-9_-] as %XX, so "." and "/" never reach the file system. */
static char *encode(const char *s)
{
	char *out = malloc(strlen(s) * 3 + 1), *o = out;
	for (const unsigned char *u = (const unsigned char *)s; *u; u++) {
		if ((*u >= 'A' && *u <= 'Z') || (*u >= 'a' && *u <= 'z') || (*u >= '0' && *u <= '9') || *u == '_' || *u == '-') *o++ = *u;
		else o += sprintf(o, "%%%02X", *u);
	}
	*o = 0;
	return out;
}

static char *decode(const char *s)
{
	char *out = malloc(strlen(s) + 1), *o = out;
	unsigned int c;
	for (; *s; s++) {
		if (*s == '%' && sscanf(s + 1, "%2X", &c) == 1) { *o++ = c; s += 2; }
		else *o++ = *s;
	}
	*o = 0;
	return out;
}

static double now(void)
{
	struct timespec t;
	clock_gettime(CLOCK_REALTIME, &t);
	return t.tv_sec + t.tv_nsec / 1e9;
}

/* ---- files ---- */

static char *path(const char *a, const char *b, const char *c)
{
	char *p;
	if (asprintf(&p, "%s/%s%s%s", a, b, c ? "/" : "", c ? c : "") < 0) return NULL;
	return p;
}

static char *readFile(const char *file)
{
	FILE *f = fopen(file, "rb");
	if (!f) return NULL;
	fseek(f, 0, SEEK_END);
	long n = ftell(f);
	rewind(f);
	char *text = malloc(n + 1);
	text[fread(text, 1, n, f)] = 0;
	fclose(f);
	return text;
}

static int writeFile(const char *file, const char *text)
{
	FILE *f = fopen(file, "wb");
	if (!f) return 0;
	int ok = fputs(text, f) >= 0;
	return fclose(f) == 0 && ok;
}

static int removeEntry(const char *p, const struct stat *s, int flag, struct FTW *w)
{
	(void)s; (void)flag; (void)w;
	return remove(p);
}

static int removeTree(const char *dir)
{
	return nftw(dir, removeEntry, 16, FTW_DEPTH | FTW_PHYS) == 0 || errno == ENOENT;
}

/* The names in a folder, decoded, ending with NULL. */
static char **listFolder(const char *dir)
{
	size_t n = 0;
	char **names = malloc(sizeof(char *));
	DIR *d = opendir(dir);
	struct dirent *e;
	while (d && (e = readdir(d))) {
		if (e->d_name[0] == '.') continue;
		names = realloc(names, (n + 2) * sizeof(char *));
		names[n++] = decode(e->d_name);
	}
	if (d) closedir(d);
	names[n] = NULL;
	return names;
}

static void freeAll(void **items, void (*release)(void *))
{
	for (void **i = items; i && *i; i++) release(*i);
	free(items);
}

static char *identity(void)
{
	char *file = path(root, "identity", NULL), *id = readFile(file);
	free(file);
	return id;
}

/* The identity pool hands this device an unauthenticated identity at once, kept until a wipe. */
static int ensureIdentity(void)
{
	char *id = identity();
	if (id) { free(id); return 1; }
	unsigned char b[16] = {0};
	int fd = open("/dev/urandom", O_RDONLY);
	int ok = fd >= 0 && read(fd, b, sizeof b) == sizeof b;
	if (fd >= 0) close(fd);
	char text[64], *file = path(root, "identity", NULL);
	snprintf(text, sizeof text, "local:%02x%02x%02x%02x-%02x%02x-%02x%02x-%02x%02x-%02x%02x%02x%02x%02x%02x",
		b[0], b[1], b[2], b[3], b[4], b[5], 0x40 | (b[6] & 15), b[7], 0x80 | (b[8] & 0x3F), b[9], b[10], b[11], b[12], b[13], b[14], b[15]);
	ok = ok && writeFile(file, text);
	free(file);
	return ok;
}

/* ---- datasets and records ---- */

static char *datasetFolder(const char *name, const char *part)
{
	char *e = encode(name), *datasets = path(root, "datasets", NULL), *p = path(datasets, e, part);
	free(e);
	free(datasets);
	return p;
}

/* Makes the dataset's folders and metadata where missing; a change also marks it modified now by this identity. */
static void touchDataset(const char *name, int changed)
{
	char *dir = datasetFolder(name, NULL), *records = datasetFolder(name, "records"), *meta = datasetFolder(name, "meta");
	char *old = readFile(meta), *by = identity(), *text;
	mkdir(dir, 0777);
	mkdir(records, 0777);
	double created = now();
	if (old) sscanf(old, "%lf", &created);
	if ((!old || changed) && asprintf(&text, "%.6f %.6f\n%s\n", created, now(), by ? by : "") >= 0) {
		writeFile(meta, text);
		free(text);
	}
	free(old); free(by); free(meta); free(records); free(dir);
}

static char *recordFile(const char *dataset, const char *key)
{
	char *records = datasetFolder(dataset, "records"), *e = encode(key), *p = path(records, e, NULL);
	free(records);
	free(e);
	return p;
}

static void freeRecord(void *p)
{
	Record *r = p;
	if (!r) return;
	free(r->key); free(r->value); free(r->by); free(r);
}

static Record *readRecord(const char *dataset, const char *key)
{
	char *file = recordFile(dataset, key), *text = readFile(file);
	free(file);
	if (!text) return NULL;
	Record *r = calloc(1, sizeof(Record));
	long long sync = 0;
	int deleted = 0;
	sscanf(text, "%lld %d %d %lf", &sync, &r->dirty, &deleted, &r->modified);
	r->sync = sync;
	r->key = strdup(key);
	char *by = strchr(text, '\n'), *value = by ? strchr(by + 1, '\n') : NULL;
	r->by = value ? strndup(by + 1, value - by - 1) : strdup("");
	r->value = !deleted && value ? strdup(value + 1) : NULL;
	free(text);
	return r;
}

static int writeRecord(const char *dataset, const Record *r)
{
	char *file = recordFile(dataset, r->key), *text;
	int ok = asprintf(&text, "%lld %d %d %.6f\n%s\n%s", (long long)r->sync, r->dirty, r->value == NULL, r->modified, r->by,
		r->value ? r->value : "") >= 0;
	if (ok) {
		ok = writeFile(file, text);
		free(text);
	}
	free(file);
	return ok;
}

static Record **readRecords(const char *dataset)
{
	char *records = datasetFolder(dataset, "records"), **keys = listFolder(records);
	size_t n = 0;
	while (keys[n]) n++;
	Record **all = calloc(n + 1, sizeof(Record *));
	for (size_t i = 0, j = 0; i < n; i++)
		if ((all[j] = readRecord(dataset, keys[i]))) j++;
	freeAll((void **)keys, free);
	free(records);
	return all;
}

static int64_t recordSize(const Record *r)
{
	return r && r->value ? (int64_t)(strlen(r->key) + strlen(r->value)) : 0;
}

static Metadata *readMetadata(const char *name)
{
	Metadata *m = calloc(1, sizeof(Metadata));
	char *meta = datasetFolder(name, "meta"), *text = readFile(meta), *by = text ? strchr(text, '\n') : NULL;
	m->name = strdup(name);
	if (text) sscanf(text, "%lf %lf", &m->created, &m->modified);
	m->by = by ? strndup(by + 1, strcspn(by + 1, "\n")) : strdup("");
	Record **all = readRecords(name);
	for (Record **r = all; *r; r++) {
		m->size += recordSize(*r);
		m->count += (*r)->value != NULL;
	}
	freeAll((void **)all, freeRecord);
	free(text);
	free(meta);
	return m;
}

/* ---- the bridge ---- */

void CognitoBridgeSetCallbacks(ConflictCallback conflict, DatasetDeletedCallback deleted, DatasetMergedCallback merged,
	SyncSuccessCallback success, SyncFailedCallback failed)
{
	/* The conflict, deletion and merge callbacks are taken as the bridge's interface hands them over; with no remote
	 * store no sync calls them. */
	(void)conflict; (void)deleted; (void)merged;
	syncSucceeded = success;
	syncFailed = failed;
}

int CognitoBridgeInitialize(const char *cognitoAppID, const char *cognitoPoolID)
{
	(void)cognitoAppID; (void)cognitoPoolID;
	const char *data = getenv("UNITY_PERSISTENT_DATA_PATH");
	if (!data || !*data) return 0;
	free(root);
	root = path(data, "CognitoSync", NULL);
	char *datasets = path(root, "datasets", NULL), *logins = path(root, "logins", NULL);
	mkdir(root, 0777);
	mkdir(datasets, 0777);
	mkdir(logins, 0777);
	free(datasets);
	free(logins);
	return ensureIdentity();
}

void CognitoBridgeWipe(void)
{
	removeTree(root);
	CognitoBridgeInitialize(NULL, NULL);
}

int CognitoBridgeRefreshDatasetMetadata(void)
{
	return 1; /* the metadata is the local one: no remote store to fetch it from */
}

void *CognitoBridgeOpenOrCreateDataset(const wchar16 *key)
{
	char *name = narrow(key);
	if (!name || !*name) { free(name); return NULL; }
	touchDataset(name, 0);
	Dataset *d = malloc(sizeof(Dataset));
	d->name = name;
	return d;
}

static char **datasetNames(size_t *n)
{
	char *datasets = path(root, "datasets", NULL), **names = listFolder(datasets);
	free(datasets);
	for (*n = 0; names[*n]; ++*n) {}
	return names;
}

void **CognitoBridgeListDatasets(void)
{
	size_t n;
	char **names = datasetNames(&n);
	void **list = calloc(n + 1, sizeof(void *));
	for (size_t i = 0; i < n; i++) list[i] = readMetadata(names[i]);
	freeAll((void **)names, free);
	free(keptHandles[0]);
	return (void **)(keptHandles[0] = list);
}

wchar16 **CognitoBridgeListDatasetNames(void)
{
	size_t n;
	char **names = datasetNames(&n);
	wchar16 **list = calloc(n + 1, sizeof(wchar16 *));
	for (size_t i = 0; i < n; i++) list[i] = wide(names[i]);
	freeAll((void **)names, free);
	freeAll((void **)keptStrings[0], free);
	return keptStrings[0] = list;
}

int CognitoBridgeAddIdentityProvider(const wchar16 *providerKey, const wchar16 *token)
{
	char *key = narrow(providerKey), *value = narrow(token), *e = encode(key), *logins = path(root, "logins", NULL);
	char *file = path(logins, e, NULL);
	int ok = writeFile(file, value);
	free(file); free(logins); free(e); free(value); free(key);
	return ok;
}

int CognitoBridgeRemoveIdentityProvider(const wchar16 *providerKey)
{
	char *key = narrow(providerKey), *e = encode(key), *logins = path(root, "logins", NULL), *file = path(logins, e, NULL);
	int ok = remove(file) == 0 || errno == ENOENT;
	free(file); free(logins); free(e); free(key);
	return ok;
}

wchar16 *CognitoBridgeGetIdentityID(void)
{
	char *id = identity();
	wchar16 *w = wide(id);
	free(id);
	return w;
}

int CognitoBridgeGetHasCredentials(void)
{
	char *id = identity();
	free(id);
	return id != NULL;
}

/* Debug action 0 describes the identity and the linked providers; -1 asks how many actions there are. */
wchar16 *CognitoBridgePerformDebugActions(int action)
{
	if (action == -1) return wide("1");
	if (action != 0) return NULL;
	char *id = identity(), *logins = path(root, "logins", NULL), **providers = listFolder(logins), text[256];
	size_t n = 0;
	while (providers[n]) n++;
	snprintf(text, sizeof text, "identity %s, %zu linked provider(s)", id ? id : "(none)", n);
	wchar16 *w = wide(text);
	freeAll((void **)providers, free);
	free(logins);
	free(id);
	return w;
}

void CognitoDatasetDealloc(Dataset *d)
{
	if (d) { free(d->name); free(d); }
}

void *CognitoDatasetGetMetadata(Dataset *d)
{
	return readMetadata(d->name);
}

int CognitoDatasetDelete(Dataset *d)
{
	char *dir = datasetFolder(d->name, NULL);
	int ok = removeTree(dir);
	free(dir);
	return ok;
}

wchar16 **CognitoDatasetGetAll(Dataset *d)
{
	Record **all = readRecords(d->name);
	size_t n = 0, j = 0;
	while (all[n]) n++;
	wchar16 **list = calloc(2 * n + 1, sizeof(wchar16 *));
	for (size_t i = 0; i < n; i++)
		if (all[i]->value) { list[j++] = wide(all[i]->key); list[j++] = wide(all[i]->value); }
	freeAll((void **)all, freeRecord);
	freeAll((void **)keptStrings[1], free);
	return keptStrings[1] = list;
}

void **CognitoDatasetGetAllRecords(Dataset *d)
{
	free(keptHandles[1]);
	return (void **)(keptHandles[1] = (void **)readRecords(d->name));
}

void *CognitoDatasetGetRecord(Dataset *d, const wchar16 *key)
{
	char *k = narrow(key);
	Record *r = k ? readRecord(d->name, k) : NULL;
	free(k);
	return r;
}

wchar16 *CognitoDatasetGet(Dataset *d, const wchar16 *key)
{
	Record *r = CognitoDatasetGetRecord(d, key);
	wchar16 *value = r ? wide(r->value) : NULL;
	freeRecord(r);
	return value;
}

/* A null value deletes the record; writing the value it already holds changes nothing. */
int CognitoDatasetSet(Dataset *d, const wchar16 *key, const wchar16 *value)
{
	char *k = narrow(key), *v = narrow(value);
	if (!k || !*k) { free(k); free(v); return 0; }
	Record *r = readRecord(d->name, k);
	int ok = 1;
	if (r ? (r->value == NULL ? v != NULL : v == NULL || strcmp(r->value, v) != 0) : v != NULL) {
		if (!r) { r = calloc(1, sizeof(Record)); r->key = strdup(k); }
		free(r->value); free(r->by);
		r->value = v; v = NULL;
		r->by = identity();
		if (!r->by) r->by = strdup("");
		r->modified = now();
		r->dirty = 1;
		touchDataset(d->name, 1);
		ok = writeRecord(d->name, r);
	}
	freeRecord(r);
	free(v);
	free(k);
	return ok;
}

int64_t CognitoDatasetGetSizeInBytes(Dataset *d)
{
	Metadata *m = readMetadata(d->name);
	int64_t size = m->size;
	free(m->name); free(m->by); free(m);
	return size;
}

int64_t CognitoDatasetGetSizeOfRecordInBytes(Dataset *d, const wchar16 *key)
{
	Record *r = CognitoDatasetGetRecord(d, key);
	int64_t size = recordSize(r);
	freeRecord(r);
	return size;
}

/* No remote changes to pull: the dirty records are pushed (marked synced, their sync count up by one). */
int CognitoDatasetSynchronize(Dataset *d)
{
	Record **all = readRecords(d->name);
	int ok = 1;
	for (Record **r = all; *r; r++) {
		if (!(*r)->dirty) continue;
		(*r)->dirty = 0;
		(*r)->sync++;
		ok = ok && writeRecord(d->name, *r);
	}
	freeAll((void **)all, freeRecord);
	wchar16 *text = wide(ok ? d->name : "could not write the dataset's records");
	if (ok && syncSucceeded) syncSucceeded(text);
	else if (!ok && syncFailed) syncFailed(text);
	free(text);
	return ok;
}

int CognitoDatasetSynchronizeOnConnectivity(Dataset *d)
{
	return CognitoDatasetSynchronize(d); /* the stand-in is always connected */
}

void CognitoDatasetMetadataDealloc(Metadata *m)
{
	if (m) { free(m->name); free(m->by); free(m); }
}

wchar16 *CognitoDatasetMetadataGetName(Metadata *m) { return wide(m->name); }
double CognitoDatasetMetadataGetCreationTimestamp(Metadata *m) { return m->created; }
wchar16 *CognitoDatasetMetadataGetLastModifiedBy(Metadata *m) { return wide(m->by); }
double CognitoDatasetMetadataGetLastModifiedTimestamp(Metadata *m) { return m->modified; }
int64_t CognitoDatasetMetadataGetStorageSize(Metadata *m) { return m->size; }
int64_t CognitoDatasetMetadataGetRecordCount(Metadata *m) { return m->count; }

void CognitoRecordDealloc(Record *r) { freeRecord(r); }
int CognitoRecordGetDeleted(Record *r) { return r->value == NULL; }
int CognitoRecordGetDirty(Record *r) { return r->dirty; }
double CognitoRecordGetLastModified(Record *r) { return r->modified; }
wchar16 *CognitoRecordGetLastModifiedBy(Record *r) { return wide(r->by); }
int64_t CognitoRecordGetSyncCount(Record *r) { return r->sync; }
wchar16 *CognitoRecordGetValue(Record *r) { return wide(r->value); }
wchar16 *CognitoRecordGetKey(Record *r) { return wide(r->key); }
