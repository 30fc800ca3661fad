/*
 * Holds a character's speaker ID, alias, description, gender and English and Spanish voice
 * settings; no property starts null.
 */
namespace PhysicalTherapyExercises
{
	public sealed class ClassCharacterData
	{
		public string SpeakerID { get; set; } = ""; // The character's ID used in the exercise statements
		public string AliasName { get; set; } = "";
		public string Description { get; set; } = "";
		public string Gender { get; set; } = "";

		public ClassVoiceData EnglishVoice { get; set; } = new ClassVoiceData();
		public ClassVoiceData SpanishVoice { get; set; } = new ClassVoiceData();
	}
}
