/*
 * Shows "v" followed by an integer version: the build file's number, or the master client version
 * for developer builds or an empty file.
 */
using UnityEngine;

public class OptionsPopupVersionLabel : MonoBehaviour
{
	public UILabel m_versionLabel;
	
	void Start()
	{
		int versionNumber = (int)DataObjectVersions.MasterLocalClientVersion;
		string myVersionNumber = PlatformInfo.GetVersionFromFile();
		
		if (!string.IsNullOrEmpty(myVersionNumber) && !myVersionNumber.Contains(PlatformInfo.DEVELOPER_BUILD))
		{
			// The parsed value is truncated, e.g. "12.7" shows as v12.
			versionNumber = (int)System.Convert.ToDouble(myVersionNumber);
		}
		
		m_versionLabel.text = "v" + versionNumber.ToString();
	}
}
