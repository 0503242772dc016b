/*
 * Shows the localized text for LocalizationKey in the attached TextMeshProUGUI, refreshing it
 * whenever LocalizationManager raises LocalizationChanged.
 */
using TMPro;
using UnityEngine;

namespace Assets.SimpleLocalization
{
	/// <summary>
	/// Localized TextMeshPro component.
	/// </summary>
	public class LocalizedTextMeshPro : MonoBehaviour
    {
		/// <summary>
		/// Localization key.
		/// </summary>
		public string LocalizationKey;

		public void Start()
		{
			Localize();
			LocalizationManager.LocalizationChanged += Localize;
		}

		public void OnDestroy()
		{
			// Keeps the static event from calling into this component after it is destroyed.
			LocalizationManager.LocalizationChanged -= Localize;
		}

		private void Localize()
		{
			this.GetComponent<TextMeshProUGUI>().text = LocalizationManager.Localize(LocalizationKey);
		}
	}
}
