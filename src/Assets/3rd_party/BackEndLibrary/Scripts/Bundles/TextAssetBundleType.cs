namespace CalmeZa.Apis
{
	/// <summary>
	/// Kinds of cached text bundles.
	/// </summary>
	public enum TextAssetBundleType { language }
}
