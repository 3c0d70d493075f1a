/*
 * Stand-in for the native libraries of the app's Heavy audio patches (Hv_<patch>_AudioLib),
 * which can't be had. It exports every function that the wrappers' DllImports name: one
 * constructor per patch and the shared hv_* calls. Per context it keeps the sample rate, the
 * values sent to each receiver (by hash), the tables (by hash; every table exists, and
 * setLength resizes it), the user data and the hooks. Processing leaves the buffer as it came
 * (no synthesis). What a patch sends out is an input here: hv_standin_send calls the registered
 * send hook with a one-float message, so a run plays a patch's message through the real path.
 * The build compiles this file once and copies it under each library name.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct HvMessage {
    uint32_t timestamp;
    int isFloat;
    float value;
} HvMessage;

typedef struct HeavyContext HeavyContext;
typedef void (HvPrintHook)(HeavyContext *c, const char *printName, const char *str, const HvMessage *m);
typedef void (HvSendHook)(HeavyContext *c, const char *sendName, uint32_t sendHash, const HvMessage *m);

typedef struct Receiver { uint32_t hash; float value; uint32_t count; } Receiver;
typedef struct Table { uint32_t hash; uint32_t length; float *buffer; } Table;

struct HeavyContext {
    double sampleRate;
    pthread_mutex_t lock;
    Receiver *receivers;
    int numReceivers, capReceivers;
    Table *tables;
    int numTables, capTables;
    void *userData;
    HvSendHook *sendHook;
    HvPrintHook *printHook;
    uint32_t currentSample;
};

static HeavyContext *newContext(double sampleRate) {
    HeavyContext *c = (HeavyContext *) calloc(1, sizeof(HeavyContext));
    c->sampleRate = sampleRate;
    pthread_mutex_init(&c->lock, NULL);
    return c;
}

/* One constructor per patch, in the form its DllImport declares. */
HeavyContext *hv_e_repeater_new_with_options(double sr, int poolKb, int queueKb) { return newContext(sr); }
HeavyContext *hv_horizons_car_new_with_options(double sr, int poolKb, int queueKb) { return newContext(sr); }
HeavyContext *hv_horizons_tortanor_new_with_options(double sr, int poolKb, int inQueueKb, int outQueueKb) { return newContext(sr); }
HeavyContext *hv_horizons_tortanor_noise_new_with_options(double sr, int poolKb, int inQueueKb, int outQueueKb) { return newContext(sr); }
HeavyContext *hv_horizons_fly_new_with_options(double sr, int poolKb, int inQueueKb, int outQueueKb) { return newContext(sr); }
HeavyContext *hv_outlier_flock_new_with_options(double sr, int poolKb, int inQueueKb, int outQueueKb) { return newContext(sr); }
HeavyContext *hv_outlier_main_new_with_options(double sr, int poolKb, int inQueueKb, int outQueueKb) { return newContext(sr); }
HeavyContext *hv_outlier_swells_new_with_options(double sr, int poolKb, int inQueueKb, int outQueueKb) { return newContext(sr); }
HeavyContext *hv_outlier_wind_new_with_options(double sr, int poolKb, int inQueueKb, int outQueueKb) { return newContext(sr); }
HeavyContext *hv_s_operator_new_with_options(double sr, int poolKb, int inQueueKb, int outQueueKb) { return newContext(sr); }

void hv_delete(HeavyContext *c) {
    for (int i = 0; i < c->numTables; i++) free(c->tables[i].buffer);
    free(c->tables);
    free(c->receivers);
    pthread_mutex_destroy(&c->lock);
    free(c);
}

double hv_getSampleRate(HeavyContext *c) { return c->sampleRate; }
int hv_getNumInputChannels(HeavyContext *c) { return 2; }
int hv_getNumOutputChannels(HeavyContext *c) { return 2; }

/* The wrappers process in place (in == out), frames of stereo. */
int hv_processInlineInterleaved(HeavyContext *c, float *in, float *out, int numFrames) {
    if (in != out) memmove(out, in, sizeof(float) * 2 * (size_t) numFrames);
    pthread_mutex_lock(&c->lock);
    c->currentSample += (uint32_t) numFrames;
    pthread_mutex_unlock(&c->lock);
    return numFrames;
}

uint32_t hv_getCurrentSample(HeavyContext *c) {
    pthread_mutex_lock(&c->lock);
    uint32_t n = c->currentSample;
    pthread_mutex_unlock(&c->lock);
    return n;
}

void hv_setSendHook(HeavyContext *c, HvSendHook *f) { c->sendHook = f; }
void hv_setPrintHook(HeavyContext *c, HvPrintHook *f) { c->printHook = f; }
int hv_setUserData(HeavyContext *c, void *userData) { c->userData = userData; return 1; }
void *hv_getUserData(HeavyContext *c) { return c->userData; }

/* FNV-1a: the stand-in's own hash of a receiver or table name. */
uint32_t hv_stringToHash(const char *s) {
    uint32_t h = 2166136261u;
    while (s != NULL && *s != '\0') {
        h ^= (unsigned char) *s++;
        h *= 16777619u;
    }
    return h;
}

static Receiver *receiver(HeavyContext *c, uint32_t hash) {
    for (int i = 0; i < c->numReceivers; i++) if (c->receivers[i].hash == hash) return &c->receivers[i];
    if (c->numReceivers == c->capReceivers) {
        c->capReceivers = c->capReceivers ? 2 * c->capReceivers : 32;
        c->receivers = (Receiver *) realloc(c->receivers, sizeof(Receiver) * (size_t) c->capReceivers);
    }
    Receiver *r = &c->receivers[c->numReceivers++];
    r->hash = hash;
    r->value = 0.0f;
    r->count = 0;
    return r;
}

void hv_sendFloatToReceiver(HeavyContext *c, uint32_t receiverHash, float x) {
    pthread_mutex_lock(&c->lock);
    Receiver *r = receiver(c, receiverHash);
    r->value = x;
    r->count++;
    pthread_mutex_unlock(&c->lock);
}

void hv_sendBangToReceiver(HeavyContext *c, uint32_t receiverHash) {
    pthread_mutex_lock(&c->lock);
    receiver(c, receiverHash)->count++;
    pthread_mutex_unlock(&c->lock);
}

/* How many messages a receiver got (0: none), and the last float sent to it. */
uint32_t hv_standin_received(HeavyContext *c, uint32_t receiverHash, float *value) {
    pthread_mutex_lock(&c->lock);
    Receiver *r = receiver(c, receiverHash);
    *value = r->value;
    uint32_t n = r->count;
    pthread_mutex_unlock(&c->lock);
    return n;
}

uint32_t hv_msg_getTimestamp(const HvMessage *m) { return m->timestamp; }
int hv_msg_hasFormat(const HvMessage *m, const char *fmt) { return strcmp(fmt, m->isFloat ? "f" : "b") == 0; }
float hv_msg_getFloat(const HvMessage *m, int index) { return index == 0 && m->isFloat ? m->value : 0.0f; }

float hv_samplesToMilliseconds(HeavyContext *c, uint32_t numSamples) {
    return (float) (1000.0 * numSamples / c->sampleRate);
}

/* Called with the lock held. */
static Table *table(HeavyContext *c, uint32_t hash) {
    for (int i = 0; i < c->numTables; i++) if (c->tables[i].hash == hash) return &c->tables[i];
    if (c->numTables == c->capTables) {
        c->capTables = c->capTables ? 2 * c->capTables : 16;
        c->tables = (Table *) realloc(c->tables, sizeof(Table) * (size_t) c->capTables);
    }
    Table *t = &c->tables[c->numTables++];
    t->hash = hash;
    t->length = 0;
    t->buffer = (float *) calloc(1, sizeof(float));
    return t;
}

float *hv_table_getBuffer(HeavyContext *c, uint32_t tableHash) {
    pthread_mutex_lock(&c->lock);
    float *b = table(c, tableHash)->buffer;
    pthread_mutex_unlock(&c->lock);
    return b;
}

uint32_t hv_table_getLength(HeavyContext *c, uint32_t tableHash) {
    pthread_mutex_lock(&c->lock);
    uint32_t n = table(c, tableHash)->length;
    pthread_mutex_unlock(&c->lock);
    return n;
}

int hv_table_setLength(HeavyContext *c, uint32_t tableHash, uint32_t newSampleLength) {
    pthread_mutex_lock(&c->lock);
    Table *t = table(c, tableHash);
    size_t size = newSampleLength > 0 ? newSampleLength : 1;
    float *b = (float *) realloc(t->buffer, sizeof(float) * size);
    if (b != NULL) {
        if (newSampleLength > t->length)
            memset(b + t->length, 0, sizeof(float) * (newSampleLength - t->length));
        t->buffer = b;
        t->length = newSampleLength;
    }
    pthread_mutex_unlock(&c->lock);
    return b != NULL;
}

/* The patch sends a float out: the send hook gets it as a one-float message. */
void hv_standin_send(HeavyContext *c, const char *name, float value) {
    HvMessage m = { hv_getCurrentSample(c), 1, value };
    if (c->sendHook != NULL) c->sendHook(c, name, hv_stringToHash(name), &m);
}
