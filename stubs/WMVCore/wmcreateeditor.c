/* Stand-in for WMVCore.dll, the Windows Media Format runtime, built into libWMVCore.so beside the
   program. WMCreateEditor asks the managed stand-in WMVCoreStandIn.dll, found beside this library,
   for a new editor through Mono's embedding API and hands its interface pointer back. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>

#define E_FAIL ((int)0x80004005)

int WMCreateEditor(void **ppEditor)
{
    Dl_info self;
    char path[4096];
    if (!dladdr((void *)WMCreateEditor, &self))
        return E_FAIL;
    const char *slash = strrchr(self.dli_fname, '/');
    if (slash)
        snprintf(path, sizeof path, "%.*s/WMVCoreStandIn.dll", (int)(slash - self.dli_fname), self.dli_fname);
    else
        snprintf(path, sizeof path, "WMVCoreStandIn.dll");

    MonoAssembly *assembly = mono_domain_assembly_open(mono_domain_get(), path);
    if (!assembly)
        return E_FAIL;
    MonoClass *editor = mono_class_from_name(mono_assembly_get_image(assembly), "WMVCoreStandIn", "AsfMetadataEditor");
    MonoMethod *create = editor ? mono_class_get_method_from_name(editor, "Create", 0) : NULL;
    if (!create)
        return E_FAIL;
    MonoObject *exception = NULL;
    MonoObject *pointer = mono_runtime_invoke(create, NULL, NULL, &exception);
    if (exception || !pointer)
        return E_FAIL;
    *ppEditor = *(void **)mono_object_unbox(pointer);
    return 0;
}
