/*
 * Holds the flags, integers and text for one exercise entry as plain settable properties, with
 * both strings starting empty rather than null.
 */
namespace PhysicalTherapyExercises
{
	public sealed class ClassExerciseData
	{
		public bool IsRepeat { get; set;  }
		public bool IsResume { get; set; }
		public bool IsBlock { get; set; }
		public bool IsEnd { get; set; }

		public int IntResume { get; set; }
		public int Int0 { get; set; }
		public int IntN { get; set; }
		public int IntE { get; set; }

		public string Statement { get; set; } = "";
		public string Message { get; set; } = "";
	}
}
