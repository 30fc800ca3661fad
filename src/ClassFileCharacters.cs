using System.Collections.Generic;
using System.Linq;

namespace PhysicalTherapyExercises
  {
  public static class ClassFileCharacters
    {
    // The character IDs of the character voices
    public static List<string> GetItemsSource()
      {
      return ClassCharacterVoices.GetCharacterDataList().Keys.ToList();
      }
    }
  }
