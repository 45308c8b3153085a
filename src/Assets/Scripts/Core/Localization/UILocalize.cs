using UnityEngine;

namespace CyteTecGUI.Localization
{
	/// <summary>
	/// Keeps the text of its object's UILabel as the current language's text for key, formatted with
	/// parameters; it localizes again when the key, the parameters or the language change. Disabled,
	/// it leaves the label alone.
	/// </summary>
	public class UILocalize : MonoBehaviour
	{
		private string mKey;
		private string[] mParameters;
		private bool started;

		public string key
		{
			get { return mKey; }
			set { mKey = value; Localize(); }
		}

		public string[] parameters
		{
			get { return mParameters; }
			set { mParameters = value; Localize(); }
		}

		void Start()
		{
			started = true;
			Localize();
		}

		void OnEnable()
		{
			CyteTec.Localization.Localization.onLanguagesChanged += Localize;
			Localize();
		}

		void OnDisable()
		{
			CyteTec.Localization.Localization.onLanguagesChanged -= Localize;
		}

		/// <summary>
		/// The text localized as this component does it (with its parameters).
		/// </summary>
		public string LocalizeText(string text)
		{
			return string.IsNullOrEmpty(text) ? text : CyteTec.Localization.Localization.Localize(text, mParameters);
		}

		private void Localize()
		{
			UILabel label = started && enabled && gameObject.activeInHierarchy && !string.IsNullOrEmpty(mKey) ? GetComponent<UILabel>() : null;
			if (null != label)
			{
				label.text = LocalizeText(mKey);
			}
		}
	}
}
