// Own code: the module's startup, run when the host first calls into this assembly, as a mixed
// module's constructor does: the native module is loaded inside an entered LanguageSupport.
namespace System.Runtime.CompilerServices
{
    /// <summary>Marks the module initializer; net48 lacks this attribute, the compiler needs only its name.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

internal partial class Module1
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static unsafe void StartModule()
    {
        LanguageSupport languageSupport;
        Module1.EnterNativeModule(&languageSupport);
        try
        {
            Module1.LoadNativeModule(&languageSupport);
        }
        finally
        {
            Module1.LeaveNativeModule(&languageSupport);
        }
    }
}
