// Plain stand-in placeholders: src imports these Unity namespaces but uses nothing from them.
namespace UnityEngine.Events
{
	/// <summary>Placeholder so the namespace exists.</summary>
	public delegate void UnityAction();
}

namespace Unity.IO.LowLevel.Unsafe
{
	/// <summary>Placeholder so the namespace exists.</summary>
	public enum ReadStatus { Complete, InProgress, Failed }
}
