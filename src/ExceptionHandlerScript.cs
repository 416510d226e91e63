/*
 * In test mode, turns each logged exception into an alert panel carrying the platform and bundle
 * identifier, showing each distinct message only once. Messages are remembered by their MD5 hash,
 * and developer reports share that same list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ExceptionHandlerScript : Singleton<ExceptionHandlerScript> {

	/// <summary>
	/// Hashes of every message already reported, checked before an alert is raised.
	/// </summary>
	List<string> messageHashes = new List<string>();

	void Start() {
		if (GameModel.isTestMode) {
			Application.RegisterLogCallback(HandleException);
		}
	}

	private void HandleException(string condition, string stackTrace, LogType type) {

		if (type == LogType.Exception) {
			string message = condition + ": \n" + GetDeviceInfoString() + "\n" + stackTrace;
			if (message.Contains("Language") && LocalizationModel.instance != null) {
				// Messages that mention language also get the current language appended, which
				// changes their hash.
				message += "\n" + LocalizationModel.currentLanguage;
			}
			
			string hash = GHEncryption.Md5Sum(message);
			
			if (!messageHashes.Contains(hash)) {
				messageHashes.Add(hash);
			}
			else {
				return;
			}

			PanelModel.instance.CreateAlertPanel(message, "Exception");
		}
	}

	public void ReportDevException(string iTitle, string iAdditionalInfo, bool iNeedToCrashGame) {

		string message = "DevException:" + iTitle + "\n" + GetDeviceInfoString() + "\n" + iAdditionalInfo;
		string hash = GHEncryption.Md5Sum(message);

		if (!messageHashes.Contains(hash)) {
			// Only records the hash, so a later identical report returns early.
			messageHashes.Add(hash);
		}
		else {
			return;
		}
	}

	private IEnumerator CrashSoon() {
		yield return new WaitForSeconds(10f);
		Application.Quit();
	}

	public static string GetDeviceInfoString() {
		string info = Application.platform.ToString();
		info += "\n" + GHPlugin.GetBundleIdentifier();

		if (GameModel.isAmazonAppStore) {
			// On the Amazon store the platform and bundle text is replaced entirely, not appended
			// to.
			info = "AmazonAndroid";
		}

		return info;
	}
}
