/*
 * Copies length elements starting at index into a new array of that length.
 */
namespace torsaTix.Core.Helpers
{
	using System;

	public static class SubArrayHelper
	{
		public static T[] SubArray<T>(this T[] data, int index, int length)
		{
			T[] result = new T[length];
			Array.Copy(data, index, result, 0, length);
			return result;
		}
	}
}
