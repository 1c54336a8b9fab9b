public static class ArrayExtensions
{
	/// <summary>Shuffles the array in place, every order equally likely.</summary>
	public static void Randomize<T>(this T[] array)
	{
		for (int i = array.Length - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T swap = array[i];
			array[i] = array[j];
			array[j] = swap;
		}
	}
}
