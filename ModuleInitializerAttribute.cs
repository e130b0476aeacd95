namespace System.Runtime.CompilerServices
{
    // C# 9 module initializers need this attribute; .NET Framework 4.8 does not declare it.
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
