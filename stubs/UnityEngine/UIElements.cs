// Stand-in for Unity's UI Toolkit (UnityEngine.UIElements): the element tree, events, UXML views and
// UIDocument. No renderer: a plain layout on a 1920x1080 screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum TrickleDown
    {
        NoTrickleDown,
        TrickleDown
    }

    public delegate void EventCallback<in T>(T evt);

    public class VisualElement
    {
        internal static readonly Dictionary<int, VisualElement> captures = new Dictionary<int, VisualElement>();

        private readonly List<VisualElement> children = new List<VisualElement>();
        private readonly List<(Type type, Delegate callback, TrickleDown phase, Action<EventBase> invoke)> callbacks = new List<(Type, Delegate, TrickleDown, Action<EventBase>)>();
        private bool enabledSelf = true;

        public string name { get; set; }
        public InlineStyle style { get; } = new InlineStyle();
        public VisualElement parent { get; private set; }

        internal bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);

        // The plain layout: the parent's box, moved by left/top and sized by width/height where set.
        public Rect worldBound
        {
            get
            {
                // Unity computes this with its layout engine, but no layout pass runs here:
                // siblings overlap, and margins, padding, flex settings, right and bottom are
                // ignored.
                Rect box = parent?.worldBound ?? new Rect(0, 0, 1920, 1080);
                return new Rect(box.x + style.left.value.value, box.y + style.top.value.value,
                    style.width.isSet ? style.width.value.value : box.width,
                    style.height.isSet ? style.height.value.value : box.height);
            }
        }

        public void Add(VisualElement child)
        {
            child.parent?.children.Remove(child);
            child.parent = this;
            children.Add(child);
        }

        public void Remove(VisualElement child)
        {
            if (!children.Remove(child))
            {
                throw new ArgumentException("This VisualElement is not my child");
            }
            child.parent = null;
        }

        public void Clear()
        {
            foreach (VisualElement child in children)
            {
                child.parent = null;
            }
            children.Clear();
        }

        public bool Contains(VisualElement child)
        {
            for (VisualElement element = child?.parent; element != null; element = element.parent)
            {
                if (element == this)
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerable<VisualElement> Children()
        {
            return children;
        }

        public void BringToFront()
        {
            parent?.Add(this);
        }

        public void SetEnabled(bool value)
        {
            // Only records the flag, and Dispatch still delivers events to disabled elements,
            // while Unity keeps most input events from them.
            enabledSelf = value;
        }

        public T Q<T>(string name = null) where T : VisualElement
        {
            if (this is T found && (name == null || this.name == name))
            {
                return found;
            }
            return children.Select(child => child.Q<T>(name)).FirstOrDefault(match => match != null);
        }

        public void RegisterCallback<T>(EventCallback<T> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where T : EventBase
        {
            callbacks.Add((typeof(T), callback, useTrickleDown, evt => callback((T)evt)));
        }

        public void UnregisterCallback<T>(EventCallback<T> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where T : EventBase
        {
            callbacks.RemoveAll(c => c.type == typeof(T) && c.phase == useTrickleDown && c.callback.Equals(callback));
        }

        public void CapturePointer(int pointerId)
        {
            captures[pointerId] = this;
        }

        public void ReleasePointer(int pointerId)
        {
            if (captures.TryGetValue(pointerId, out VisualElement element) && element == this)
            {
                captures.Remove(pointerId);
            }
        }

        // Sends the event down from the root to this element, then up through its parents.
        internal void Dispatch(EventBase evt)
        {
            evt.target = this;
            var path = new List<VisualElement>();
            for (VisualElement element = this; element != null; element = element.parent)
            {
                path.Add(element);
            }
            for (int i = path.Count - 1; i >= 0; i--)
            {
                path[i].Invoke(evt, TrickleDown.TrickleDown);
            }
            foreach (VisualElement element in path)
            {
                element.Invoke(evt, TrickleDown.NoTrickleDown);
            }
        }

        private void Invoke(EventBase evt, TrickleDown phase)
        {
            evt.currentTarget = this;
            foreach (var callback in callbacks.Where(c => c.phase == phase && c.type == evt.GetType()).ToList())
            {
                try
                {
                    callback.invoke(evt);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }

    public class TemplateContainer : VisualElement
    {
    }

    public class ScrollView : VisualElement
    {
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; } = "";
    }

    public class Label : TextElement
    {
        public Label()
        {
        }

        public Label(string text)
        {
            this.text = text;
        }
    }

    public class Button : TextElement
    {
        public event Action clicked;

        public Button()
        {
        }

        public Button(Action clickEvent)
        {
            clicked += clickEvent;
        }

        /// <summary>
        /// Calls the clicked handlers directly; unlike a pointer click in Unity, no ClickEvent goes
        /// through the tree.
        /// </summary>
        internal void Click()
        {
            try
            {
                clicked?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    public class TextField : VisualElement
    {
        public string value { get; set; } = "";
        public bool isPasswordField { get; set; }
    }

    public class DropdownField : VisualElement
    {
        public List<string> choices { get; set; } = new List<string>();
        public string value { get; set; }
    }

    public abstract class EventBase
    {
        public VisualElement target { get; internal set; }
        internal VisualElement currentTarget;
    }

    public abstract class PointerEventBase : EventBase
    {
        public int button { get; internal set; }
        public int pointerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public Vector2 localPosition => position - new Vector2(currentTarget.worldBound.x, currentTarget.worldBound.y);
    }

    public class PointerDownEvent : PointerEventBase
    {
    }

    public class PointerUpEvent : PointerEventBase
    {
    }

    public class PointerMoveEvent : PointerEventBase
    {
    }

    public class ClickEvent : EventBase
    {
    }

    public class VisualTreeAsset : Object
    {
        private readonly string file;

        internal VisualTreeAsset(string file)
        {
            this.file = file;
            name = Path.GetFileNameWithoutExtension(file);
        }

        public TemplateContainer Instantiate()
        {
            return CloneTree();
        }

        public TemplateContainer CloneTree()
        {
            var container = new TemplateContainer();
            // Reads the UXML file from disk on every clone, whereas Unity builds from the imported
            // asset.
            foreach (XElement element in XDocument.Load(file).Root.Elements())
            {
                container.Add(Build(element));
            }
            return container;
        }

        private static VisualElement Build(XElement xml)
        {
            // A tag not listed here, including Unity's other controls, becomes a plain
            // VisualElement instead of its own type.
            VisualElement element = xml.Name.LocalName switch
            {
                "Label" => new Label(),
                "Button" => new Button(),
                "TextField" => new TextField(),
                "DropdownField" => new DropdownField(),
                "ScrollView" => new ScrollView(),
                _ => new VisualElement()
            };
            element.name = (string)xml.Attribute("name");
            string text = (string)xml.Attribute("text");
            string value = (string)xml.Attribute("value");
            if (element is TextElement textElement && text != null)
            {
                textElement.text = text;
            }
            if (element is TextField textField && value != null)
            {
                textField.value = value;
            }
            if (element is DropdownField dropdown && value != null)
            {
                dropdown.value = value;
            }
            // Only display:none is taken from the inline style attribute, whereas Unity applies
            // every property there; class attributes and USS are ignored here.
            if (((string)xml.Attribute("style") ?? "").Replace(" ", "").Contains("display:none"))
            {
                element.style.display = DisplayStyle.None;
            }
            foreach (XElement child in xml.Elements())
            {
                element.Add(Build(child));
            }
            return element;
        }
    }

    public class UIDocument : MonoBehaviour
    {
        public VisualTreeAsset visualTreeAsset { get; set; }
        public VisualElement rootVisualElement { get; private set; }

        private void OnEnable()
        {
            rootVisualElement = visualTreeAsset?.CloneTree() ?? new TemplateContainer();
        }
    }
}
