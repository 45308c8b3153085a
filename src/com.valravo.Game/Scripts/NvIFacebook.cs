// The game's Facebook app as the friends scripts name it (NvIFacebook.NvIFacebook.instance.AppId).
namespace NvIFacebook
{
	public class NvIFacebook
	{
		private static NvIFacebook mInstance;

		public static NvIFacebook instance
		{
			// Created on first access.
			get { return mInstance ?? (mInstance = new NvIFacebook()); }
		}

		/// <summary>The Facebook app id the SDK was started with (the settings' "FacebookAppId").</summary>
		public string AppId
		{
			// Falls back to the configured app id, default "0", when the SDK reports none.
			get { return string.IsNullOrEmpty(FB.AppId) ? ConfigAsset.Instance.GetValue<string>(DallaBexFacebook.CONFIGKEY_APP_ID, "0") : FB.AppId; }
		}
	}
}

