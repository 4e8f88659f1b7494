/*
 * Tests whether every modifier in a flag combination is held; for Control|Shift, only Control down
 * gives false, while extra held modifiers are ignored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace ArtHistoryFlashcards
{
    public static class KeyboardTools
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsKeyDown(ModifierKeys modifier)
        {
            return (Keyboard.Modifiers & modifier) == modifier;
        }
    }
}
