// Plain stand-in placeholders: src imports these Unity namespaces but uses nothing from them.
namespace UnityEngine.Events { }
namespace Unity.IO.LowLevel.Unsafe { }
