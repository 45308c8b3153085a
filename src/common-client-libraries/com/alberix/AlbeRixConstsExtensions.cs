/// <summary>
/// The extension forms of AlbeRixConsts' helpers (value.ToStringInt()).
/// </summary>
public static class AlbeRixConstsExtensions
{
	public static string ToStringInt(this int value) {
		return AlbeRixConsts.ToStringInt(value);
	}
}
