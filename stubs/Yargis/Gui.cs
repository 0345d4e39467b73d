// Stand-in for the Yargis game's XEL GUI: controls, styles, events and the selector, without drawing.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace XEL.GUI
{
    public delegate void ControlEventHandler(Control control);

    public enum VerticalAlign
    {
        Top,
        Middle,
        Bottom
    }

    /// <summary>
    /// A length: a part of the parent's size plus an offset in pixels.
    /// </summary>
    public struct Scalar
    {
        public static readonly Scalar _25 = Pct(0.25f);
        public static readonly Scalar _50 = Pct(0.5f);
        public static readonly Scalar _75 = Pct(0.75f);

        public Scalar(float percent, float offset)
            : this()
        {
            Percent = percent;
            Offset = offset;
        }

        public float Percent { get; set; }

        public float Offset { get; set; }

        public static Scalar Pct(float percent)
        {
            return new Scalar(percent, 0);
        }

        public static implicit operator Scalar(float offset)
        {
            return new Scalar(0, offset);
        }
    }

    public struct Scalar2
    {
        public Scalar2(Scalar x, Scalar y)
            : this()
        {
            X = x;
            Y = y;
        }

        public Scalar X { get; set; }

        public Scalar Y { get; set; }
    }

    public struct HSL
    {
        public static readonly HSL White = new HSL(0, 0, 1);
        public static readonly HSL Red = new HSL(0, 1, 0.5f);

        private readonly float h, s, l;

        public HSL(float h, float s, float l)
        {
            this.h = h;
            this.s = s;
            this.l = l;
        }

        public static bool operator ==(HSL a, HSL b)
        {
            return a.h == b.h && a.s == b.s && a.l == b.l;
        }

        public static bool operator !=(HSL a, HSL b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is HSL && this == (HSL)obj;
        }

        public override int GetHashCode()
        {
            return h.GetHashCode() ^ s.GetHashCode() ^ l.GetHashCode();
        }
    }

    public class Style
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Scalar2 Location { get; set; }

        public Scalar2 Size { get; set; }

        public Scalar Y
        {
            get { return Location.Y; }
            set { Location = new Scalar2(Location.X, value); }
        }

        public float FontSize { get; set; }

        public VerticalAlign TextAlignVert { get; set; }

        public bool TextWrap { get; set; }

        public string TextValue { get; set; }

        public HSL TextColor { get; set; }

        /// <summary>
        /// The pixel offsets of Location and Size.
        /// </summary>
        public Rectangle Rectangle
        {
            get { return new Rectangle((int)Location.X.Offset, (int)Location.Y.Offset, (int)Size.X.Offset, (int)Size.Y.Offset); }
        }

        /// <summary>
        /// A named style value, default(T) when unset.
        /// </summary>
        public T GetAs<T>(string name)
        {
            object value;
            return values.TryGetValue(name, out value) ? (T)value : default(T);
        }

        public void Set(string name, object value)
        {
            values[name] = value;
        }
    }

    public class ControlEvents
    {
        public event ControlEventHandler OnUpdate;
        public event ControlEventHandler OnLeftClick;
        public event ControlEventHandler OnCheckChanged;
        public event ControlEventHandler OnDialogResponse;

        /// <summary>
        /// Raises the event of that name: Update, MouseLeftClick, CheckChanged or DialogResponse.
        /// </summary>
        public void Invoke(string name, Control control)
        {
            ControlEventHandler handler = null;
            switch (name)
            {
                case "Update": handler = OnUpdate; break;
                case "MouseLeftClick": handler = OnLeftClick; break;
                case "CheckChanged": handler = OnCheckChanged; break;
                case "DialogResponse": handler = OnDialogResponse; break;
            }
            if (handler != null) handler(control);
        }
    }

    public class Control
    {
        public Control()
        {
            Style = new Style();
            Events = new ControlEvents();
            Children = new List<Control>();
            Visible = true;
        }

        public string Name { get; set; }

        public string Group { get; set; }

        public string Text
        {
            get { return Style.TextValue; }
            set { Style.TextValue = value; }
        }

        public bool Visible { get; set; }

        public Style Style { get; set; }

        /// <summary>
        /// The style in force: without style sheets, the control's own.
        /// </summary>
        public Style CascadedStyle
        {
            get { return Style; }
        }

        public ControlEvents Events { get; private set; }

        public List<Control> Children { get; private set; }

        public void Add(Control child)
        {
            Children.Add(child);
        }

        /// <summary>
        /// Raises OnUpdate on this control and every control under it.
        /// </summary>
        public void Update()
        {
            Events.Invoke("Update", this);
            foreach (var child in Children.ToArray()) child.Update();
        }
    }

    public class Screen : Control
    {
    }

    public class GUIManager
    {
        public Screen Screen { get; set; }
    }

    /// <summary>
    /// Finds a control by "#name".
    /// </summary>
    public class ControlSelector
    {
        private string name;

        public static ControlSelector Parse(string selector)
        {
            return new ControlSelector() { name = selector.Substring(1) };
        }

        /// <summary>
        /// The control of that name in root's tree, or null.
        /// </summary>
        public Control Get(Control root)
        {
            if (root.Name == name) return root;
            foreach (var child in root.Children)
            {
                var found = Get(child);
                if (found != null) return found;
            }
            return null;
        }
    }
}

namespace XEL.GUI.Controls
{
    public class Label : Control
    {
    }

    public class Button : Control
    {
    }

    public class TextBox : Control
    {
    }

    public class Window : Control
    {
        public string Title { get; set; }
    }

    public class CheckBox : Control
    {
        public CheckBox()
        {
            Events.OnLeftClick += (ctrl) =>
            {
                IsChecked = !IsChecked;
                Events.Invoke("CheckChanged", this);
            };
        }

        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// A dialog on its parent with an OK button ("dialog-ok"), for a prompt a text box ("dialog-prompt") and Cancel ("dialog-cancel").
    /// A click on OK or Cancel sets ResponseBool, raises OnDialogResponse and takes the dialog away.
    /// </summary>
    public class DialogWindow : Window
    {
        public TextBox PromptBox { get; private set; }

        public bool ResponseBool { get; private set; }

        public static DialogWindow Prompt(Control parent, string title, string text, int width, int height)
        {
            var dialog = Alert(parent, title, text, width, height);
            dialog.PromptBox = new TextBox() { Name = "dialog-prompt" };
            dialog.Add(dialog.PromptBox);
            dialog.AddButton(parent, "dialog-cancel", "Cancel", false);
            return dialog;
        }

        public static DialogWindow Alert(Control parent, string title, string text, int width, int height)
        {
            var dialog = new DialogWindow() { Name = "dialog", Title = title };
            dialog.Style.Size = new Scalar2(width, height);
            dialog.Add(new Label() { Name = "dialog-text", Text = text });
            dialog.AddButton(parent, "dialog-ok", "OK", true);
            parent.Add(dialog);
            return dialog;
        }

        private void AddButton(Control parent, string name, string text, bool response)
        {
            var button = new Button() { Name = name, Text = text };
            button.Events.OnLeftClick += (ctrl) =>
            {
                ResponseBool = response;
                Events.Invoke("DialogResponse", this);
                parent.Children.Remove(this);
            };
            Add(button);
        }
    }
}
