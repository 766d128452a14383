// Stand-in for UnityEngine.Events.UnityAction<T> (Unity engine): the callback type of event listeners.
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
}
