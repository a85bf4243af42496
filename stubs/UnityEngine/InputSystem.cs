// Stand-in for Unity's Input System package (UnityEngine.InputSystem), not its code: the devices and controls the
// scripts read. The host sets their state (Host.Press/Hold/Release/MouseMove/Scroll); each frame starts
// by latching what was pressed or released since the last frame. There is no touchscreen.
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private bool _down, _wentDown, _pressedThisFrame;

        /// <summary>Set by the host; a release and a new press between two frames still count as a press.</summary>
        internal bool Down
        {
            get => _down;
            set
            {
                if (value && !_down) _wentDown = true;
                _down = value;
            }
        }

        public bool isPressed => _down;
        public bool wasPressedThisFrame => _pressedThisFrame;
        internal void Latch()
        {
            _pressedThisFrame = _wentDown;
            _wentDown = false;
        }
    }

    public class AxisControl
    {
        internal float Value;
        public float ReadValue() => Value;
    }

    public class Vector2Control
    {
        public readonly AxisControl x = new AxisControl(), y = new AxisControl();
        public Vector2 ReadValue() => new Vector2(x.Value, y.Value);
    }

    public class TouchControl
    {
        public readonly ButtonControl press = new ButtonControl();
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        internal readonly Dictionary<string, ButtonControl> Keys = new Dictionary<string, ButtonControl>();
        private readonly ButtonControl _anyKey = new ButtonControl();

        public ButtonControl anyKey => _anyKey;
        public ButtonControl sKey => Key("s");
        public ButtonControl mKey => Key("m");
        public ButtonControl wKey => Key("w");
        public ButtonControl aKey => Key("a");
        public ButtonControl dKey => Key("d");
        public ButtonControl f1Key => Key("f1");
        public ButtonControl f2Key => Key("f2");

        /// <summary>Any key name the host presses (letters, f1, escape, space...) has a control.</summary>
        internal ButtonControl Key(string name)
        {
            name = name.ToLowerInvariant();
            if (!Keys.TryGetValue(name, out var control)) Keys[name] = control = new ButtonControl();
            return control;
        }

        internal void Latch()
        {
            bool any = false;
            foreach (var key in Keys.Values) { key.Latch(); any |= key.isPressed; }
            _anyKey.Down = any;
            _anyKey.Latch();
        }
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public readonly Vector2Control position = new Vector2Control();
        public readonly Vector2Control scroll = new Vector2Control();
        public readonly ButtonControl leftButton = new ButtonControl();

        /// <summary>The pointer starts at the middle of the screen, not at a corner (where edge scrolling would take it).</summary>
        private Mouse()
        {
            position.x.Value = Screen.width / 2f;
            position.y.Value = Screen.height / 2f;
        }

        internal void Latch() => leftButton.Latch();
    }

    public class Touchscreen
    {
        public static Touchscreen current => null;
        public readonly TouchControl primaryTouch = new TouchControl();
    }
}
