// Stand-in for the game engine: the pointer event interfaces and data the scripts use.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Empty here, while Unity's EventSystem routes pointer input and tracks the selected object.
    /// </summary>
    public class EventSystem : MonoBehaviour { }

    public class BaseEventData
    {
        public EventSystem eventSystem;
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position, delta;
        public int pointerId;
        public PointerEventData(EventSystem eventSystem = null) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
}
