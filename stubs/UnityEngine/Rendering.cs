// Stand-in for UnityEngine rendering, animation, UI, events and TMPro (plain data holders); not Unity's code.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceCamera = 1 }
    public enum RenderTextureFormat { ARGB32 }

    public class Texture : Object { }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The constructor ignores its width, height, depth and format and allocates nothing,
        /// unlike Unity, which creates a texture of that size and format.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { }
    }

    public class Sprite : Object { }
    public class RuntimeAnimatorController : Object { }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public float scaleFactor = 1;
    }

    public class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController controller;
        readonly Dictionary<string, object> values = new();

        public RuntimeAnimatorController runtimeAnimatorController { get => controller; set { controller = value; values.Clear(); } }
        public void SetBool(string name, bool value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInteger(string name, int value) => values[name] = value;
        public void SetTrigger(string name) => values[name] = true;
        public bool GetBool(string name) => values.TryGetValue(name, out var v) && v is true;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0;
    }

    // Screen space is the overlay canvas space (a camera is not projected).
    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera is ignored and the world point is returned unchanged, unlike Unity, which
        /// projects through the given camera and drops the depth.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // This always returns true and ignores the camera and the rect's scale, unlike Unity,
            // which projects through the camera and can return false.
            localPoint = Quaternion.Inverse(rect.rotation) * ((Vector3)screenPoint - rect.position);
            return true;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = new Color(1, 1, 1);
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public class ButtonClickedEvent : UnityEvent { }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public class PointerEventData
    {
        public Vector2 position;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text;
    }
}
