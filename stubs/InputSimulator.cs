// Stand-in for InputSimulator (WindowsInput): keys and text are sent with xdotool on $DISPLAY;
// a call throws when xdotool cannot send them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using WindowsInput.Native;

namespace WindowsInput.Native
{
    /// <summary>
    /// The Windows virtual key codes that the code names.
    /// </summary>
    public enum VirtualKeyCode
    {
        /// <summary>
        /// The stub defines only these codes, while WindowsInput's VirtualKeyCode has many more,
        /// such as the left-hand modifier keys.
        /// </summary>
        TAB = 0x09, SPACE = 0x20, PRIOR = 0x21, NEXT = 0x22, END = 0x23, HOME = 0x24,
        LEFT = 0x25, UP = 0x26, RIGHT = 0x27, DOWN = 0x28,
        VK_0 = 0x30, VK_1, VK_2, VK_3, VK_4, VK_5, VK_6, VK_7, VK_8, VK_9,
        VK_A = 0x41, VK_B, VK_C, VK_D, VK_E, VK_F, VK_G, VK_H, VK_I, VK_J, VK_K, VK_L, VK_M,
        VK_N, VK_O, VK_P, VK_Q, VK_R, VK_S, VK_T, VK_U, VK_V, VK_W, VK_X, VK_Y, VK_Z,
        RWIN = 0x5C,
        MULTIPLY = 0x6A, ADD = 0x6B, SEPARATOR = 0x6C, SUBTRACT = 0x6D, DECIMAL = 0x6E, DIVIDE = 0x6F,
        RSHIFT = 0xA1, RCONTROL = 0xA3, RMENU = 0xA5,
        VOLUME_DOWN = 0xAE, VOLUME_UP = 0xAF
    }
}

namespace WindowsInput
{
    public interface IKeyboardSimulator
    {
        IKeyboardSimulator TextEntry(string text);
        IKeyboardSimulator KeyPress(VirtualKeyCode keyCode);
        IKeyboardSimulator ModifiedKeyStroke(IEnumerable<VirtualKeyCode> modifierKeyCodes, VirtualKeyCode keyCode);
    }

    public class InputSimulator
    {
        public IKeyboardSimulator Keyboard { get; } = new XdotoolKeyboard();

        private class XdotoolKeyboard : IKeyboardSimulator
        {
            private static readonly Dictionary<VirtualKeyCode, string> _names = new Dictionary<VirtualKeyCode, string>
            {
                { VirtualKeyCode.TAB, "Tab" }, { VirtualKeyCode.SPACE, "space" }, { VirtualKeyCode.PRIOR, "Prior" },
                { VirtualKeyCode.NEXT, "Next" }, { VirtualKeyCode.END, "End" }, { VirtualKeyCode.HOME, "Home" },
                { VirtualKeyCode.LEFT, "Left" }, { VirtualKeyCode.UP, "Up" }, { VirtualKeyCode.RIGHT, "Right" },
                { VirtualKeyCode.DOWN, "Down" }, { VirtualKeyCode.RWIN, "Super_R" },
                { VirtualKeyCode.MULTIPLY, "KP_Multiply" }, { VirtualKeyCode.ADD, "KP_Add" },
                { VirtualKeyCode.SEPARATOR, "KP_Separator" }, { VirtualKeyCode.SUBTRACT, "KP_Subtract" },
                { VirtualKeyCode.DECIMAL, "KP_Decimal" }, { VirtualKeyCode.DIVIDE, "KP_Divide" },
                { VirtualKeyCode.RSHIFT, "Shift_R" }, { VirtualKeyCode.RCONTROL, "Control_R" }, { VirtualKeyCode.RMENU, "Alt_R" },
                { VirtualKeyCode.VOLUME_DOWN, "XF86AudioLowerVolume" }, { VirtualKeyCode.VOLUME_UP, "XF86AudioRaiseVolume" }
            };

            private static string Name(VirtualKeyCode key)
            {
                // Digits and letters are named by their own character.
                return _names.TryGetValue(key, out var name) ? name : ((char)key).ToString().ToLowerInvariant();
            }

            private IKeyboardSimulator Run(params string[] args)
            {
                // WindowsInput sends input through the Windows input API and makes no such check;
                // here a call with DISPLAY unset or empty throws before xdotool runs.
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                    throw new InvalidOperationException("No display to send input to");
                var psi = new ProcessStartInfo("xdotool") { UseShellExecute = false, RedirectStandardError = true };
                foreach (var a in args)
                    psi.ArgumentList.Add(a);
                var p = Process.Start(psi);
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException("xdotool failed: " + error);
                return this;
            }

            public IKeyboardSimulator TextEntry(string text)
            {
                return Run("type", "--", text);
            }

            public IKeyboardSimulator KeyPress(VirtualKeyCode keyCode)
            {
                return Run("key", Name(keyCode));
            }

            public IKeyboardSimulator ModifiedKeyStroke(IEnumerable<VirtualKeyCode> modifierKeyCodes, VirtualKeyCode keyCode)
            {
                // WindowsInput holds the modifiers down, presses the key and releases them; here
                // one chord goes to xdotool, e.g. RSHIFT with VK_A gives "Shift_R+a".
                return Run("key", string.Join("+", modifierKeyCodes.Select(Name).Concat(new[] { Name(keyCode) })));
            }
        }
    }
}
