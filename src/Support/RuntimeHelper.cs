/*
 * An internal class with empty instance and static constructors and an empty static Initialize
 * method, each marked so the JIT will not inline it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Browser;

namespace ArtHistoryFlashcards.Support
{
	internal class RuntimeHelper
	{
		private static bool initialized;
		
		/// <summary>
		/// NoInlining keeps each call to Initialize a real call even though its body does nothing.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
		}

		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public RuntimeHelper()
		{
		}

		/// <summary>
		/// The runtime calls the static constructor once, before the type is first used.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static RuntimeHelper()
		{
		}
	}
}
