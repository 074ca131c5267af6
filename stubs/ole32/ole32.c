/*
 * Stand-in for the COM runtime's class registry (ole32.dll), which Linux does not have.
 * Built by stubs/ComStubs into libole32.so beside the assemblies; Mono loads it for "ole32.dll".
 * CoRegisterClassObject keeps the class factory of a CLSID with its class context;
 * CoCreateInstance asks the registered factory's IClassFactory::CreateInstance.
 * CoCreateInstance returns the interface pointer (NULL when no class is registered for the
 * context asked for), because Mono ignores PreserveSig = false on the caller's DllImport and
 * takes the return value as the interface pointer.
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>

typedef struct { uint32_t data1; uint16_t data2; uint16_t data3; uint8_t data4[8]; } GUID;

typedef struct IClassFactory IClassFactory;

typedef struct
{
    int32_t (*QueryInterface)(IClassFactory *self, const GUID *iid, void **object);
    uint32_t (*AddRef)(IClassFactory *self);
    uint32_t (*Release)(IClassFactory *self);
    int32_t (*CreateInstance)(IClassFactory *self, void *outer, const GUID *iid, void **object);
    int32_t (*LockServer)(IClassFactory *self, int32_t lock);
} IClassFactoryVtbl;

struct IClassFactory { const IClassFactoryVtbl *vtbl; };

#define MAX_CLASSES 256
#define E_NOINTERFACE ((int32_t)0x80004002)
#define E_OUTOFMEMORY ((int32_t)0x8007000E)

static const GUID IID_IClassFactory = { 0x00000001, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

static struct { GUID clsid; uint32_t context; IClassFactory *factory; } classes[MAX_CLASSES];
static uint32_t classCount;
static pthread_mutex_t classLock = PTHREAD_MUTEX_INITIALIZER;

int32_t CoRegisterClassObject(const GUID *clsid, IClassFactory *unknown, uint32_t context, uint32_t flags, uint32_t *cookie)
{
    IClassFactory *factory = NULL;
    int32_t hr = unknown->vtbl->QueryInterface(unknown, &IID_IClassFactory, (void **)&factory);
    (void)flags;
    if (hr != 0 || factory == NULL)
    {
        return hr != 0 ? hr : E_NOINTERFACE;
    }

    pthread_mutex_lock(&classLock);
    if (classCount == MAX_CLASSES)
    {
        pthread_mutex_unlock(&classLock);
        factory->vtbl->Release(factory);
        return E_OUTOFMEMORY;
    }
    classes[classCount].clsid = *clsid;
    classes[classCount].context = context;
    classes[classCount].factory = factory;
    *cookie = ++classCount;
    pthread_mutex_unlock(&classLock);
    return 0;
}

void *CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid)
{
    IClassFactory *factory = NULL;
    void *object = NULL;
    uint32_t i;

    pthread_mutex_lock(&classLock);
    for (i = 0; i < classCount && factory == NULL; i++)
    {
        if (memcmp(&classes[i].clsid, clsid, sizeof(GUID)) == 0 && (classes[i].context & context) != 0)
        {
            factory = classes[i].factory;
        }
    }
    pthread_mutex_unlock(&classLock);

    if (factory != NULL && factory->vtbl->CreateInstance(factory, outer, iid, &object) != 0)
    {
        object = NULL;
    }
    return object;
}
