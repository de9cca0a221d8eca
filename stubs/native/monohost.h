/* Part of the native stand-ins (not a Windows header): the Mono runtime that hosts a stand-in,
 * reached through dlsym, for the stand-ins that set managed wait handles or registry values in
 * the calling process. */
#ifndef MONOHOST_H
#define MONOHOST_H
#include <dlfcn.h>
#include <pthread.h>

typedef struct {
    void *(*root_domain)(void);
    void *(*attach)(void *);
    void (*detach)(void *);
    void *(*corlib)(void);
    void *(*class_from_name)(void *, const char *, const char *);
    void *(*method_from_name)(void *, const char *, int);
    void *(*invoke)(void *, void *, void **, void **);
    void *(*new_string)(void *, const char *);
    void *(*box)(void *, void *, void *);
    void *(*int32_class)(void);
} mono_host;

/* Finds the runtime's functions; 0 when not hosted by Mono. */
static int mono_host_load(mono_host *m)
{
    m->root_domain = dlsym(RTLD_DEFAULT, "mono_get_root_domain");
    m->attach = dlsym(RTLD_DEFAULT, "mono_thread_attach");
    m->detach = dlsym(RTLD_DEFAULT, "mono_thread_detach");
    m->corlib = dlsym(RTLD_DEFAULT, "mono_get_corlib");
    m->class_from_name = dlsym(RTLD_DEFAULT, "mono_class_from_name");
    m->method_from_name = dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    m->invoke = dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    m->new_string = dlsym(RTLD_DEFAULT, "mono_string_new");
    m->box = dlsym(RTLD_DEFAULT, "mono_value_box");
    m->int32_class = dlsym(RTLD_DEFAULT, "mono_get_int32_class");
    return m->root_domain && m->attach && m->detach && m->corlib && m->class_from_name && m->method_from_name
        && m->invoke && m->new_string && m->box && m->int32_class;
}

/* Runs fn(arg) on a thread of its own and waits for it: a thread that has been into managed code
 * (a callback, a P/Invoke) may not attach to the runtime again. */
static void mono_host_run(void *(*fn)(void *), void *arg)
{
    pthread_t thread;
    if (pthread_create(&thread, NULL, fn, arg) == 0) pthread_join(thread, NULL);
}
#endif
