namespace PhysicalTherapyExercises
{
	// The statement keywords that GetKeyword returns
	public enum EnumExerciseKeyWord
	{
		COMMENT = 0,
		REPEAT = 1,
		TITLE = 2,
		GROUP = 3,
		COUNT = 4,
		PAUSE = 5,
		/// <summary>
		/// Values are explicit; no member has 6, so casting 6 gives an unnamed value.
		/// </summary>
		END = 7
	}
}
