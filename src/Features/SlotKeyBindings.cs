/*
 * Returns the display text of the key currently bound to one of the four hotkey slots. The key is
 * read from the HotFixesInputs actions, and all InputSystem types stay inside this class. It
 * returns null when there is no input instance, the slot is out of range or the action has no
 * bindings, and "-" when the binding is unbound.
 */
using System.Runtime.CompilerServices;
using UnityEngine.InputSystem;

namespace ZalleZa.Features
{
    // Lê UnityEngine.InputSystem em uma classe à parte.
    internal static class SlotKeyBindings
    {
        private const string UnboundMarker = "Not-Bound";

        /// <summary>O efetivo, nunca o padrão: mostra a tecla que manda na tela.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Display(int slot)
        {
            HotFixesInputs inputs = HotFixesInputs.Instance;
            if (inputs == null)
            {
                return null;
            }

            // Slots 0 to 3 map to Slot1 to Slot4, and any other value yields null.
            InputAction action = slot switch
            {
                0 => inputs.Slot1,
                1 => inputs.Slot2,
                2 => inputs.Slot3,
                3 => inputs.Slot4,
                _ => null,
            };
            if (action == null || action.bindings.Count == 0)
            {
                return null;
            }

            // Only the first binding is read. effectivePath includes any user override, which is
            // why the rebound key is shown.
            string path = action.bindings[0].effectivePath;
            if (path.Contains(UnboundMarker))
            {
                return "-";
            }

            return action.GetBindingDisplayString(0);
        }
    }
}
