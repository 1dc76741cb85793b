// Stand-in for the compiler's marker type that C# 9 init-only setters and records need on net48.
namespace System.Runtime.CompilerServices { public static class IsExternalInit { } }
