/// <summary>
/// Computes 32-bit FNV-1a over each UTF-16 char of a string, multiplication wrapping on overflow; a
/// null string hashes to 0.
/// </summary>
internal sealed class FnvHashXorFold
{
	internal static uint ComputeStringHash(string s)
	{
		var hash = default(uint);

		if (s != null)
		{
			hash = 2166136261;

			for (int index = 0; index < s.Length; index++)
			{
				hash = (s[index] ^ hash) * 16777619u;
			}
		}

		return hash;
	}
}
