/*
 * Drag directions are distinct bits, so Top | Left gives 3; ISerialization asks implementers for
 * only a Save method.
 */
using System.Windows;
using System.Runtime.Serialization.Json;

namespace ArtHistoryFlashcards
{
	public enum DragDirection
	{
		Top = 1,
		Left = 2,
		Right = 4,
		Bottom = 8
	}
	public interface ISerialization
    {        
        void Save();
    }
}
