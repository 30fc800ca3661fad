using Windows.Media.SpeechSynthesis;

namespace PhysicalTherapyExercises
{
	/// <summary>
	/// Settings for one voice of a character; each default is the top of its range.
	/// </summary>
	public sealed class ClassVoiceData
	{
		public VoiceInformation Voice { get; set; } // The installed voice
		public string Text { get; set; } = ""; // The sample text
		public int Volume { get; set; } = 6; // Volume 0 to 6
		public int Pitch { get; set; } = 5; // Pitch 0 to 5
		public int Rate { get; set; } = 3; // Rate 0 to 3
	}
}
