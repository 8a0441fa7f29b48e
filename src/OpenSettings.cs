using UnityEngine;

public class OpenSettings : MonoBehaviour
{
	public GameObject SettingsPrefab;
	public Transform SettingsPosition;

	GameObject SettingsInstance;

	/// <summary>
	/// Open and OnClick do nothing for a second open while an instance exists.
	/// </summary>
	public void Open()
	{
		// So, uh, this wasn't a menu before; refactoring to "open" so as not to mess up other stuff
		if (!IsOpen)
		{
			SettingsInstance = (GameObject)Instantiate(SettingsPrefab);
			SettingsInstance.transform.SetParent(SettingsPosition);
		}
	}

	/// <summary>
	/// Close only triggers the closing animation; IsOpen stays true until the instance destroys
	/// itself.
	/// </summary>
	public void Close()
	{
		if (SettingsInstance != null)
		{
			SettingsInstance.GetComponent<Animator>().SetTrigger("close");
		}
	}

	public bool IsOpen
	{
		get
		{
			return (SettingsInstance != null);
		}
	}

	void OnClick()
	{
		if (!IsOpen)
		{
			Open();
		}
		else
		{
			Close();
		}
	}
}
