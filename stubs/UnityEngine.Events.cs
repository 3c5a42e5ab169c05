// Stand-in for Unity's UnityEvent: only the count of listeners set in the editor.
namespace UnityEngine.Events;

public class UnityEvent
{
    public int persistentListeners;

    public int GetPersistentEventCount() => persistentListeners;
}
