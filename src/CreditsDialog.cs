using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using Rebar;
using Rebar.Sauron;
using Rebar.Ui;

/// <summary>
/// Hidden credits screen; on test devices, ten taps on the logo open a code prompt that toggles the
/// design console.
/// </summary>
public class CreditsDialog : DialogOld
{
	public Camera ClippingCamera;
	public TextBox VersionText;
	private SecureValue ClickCount = 0;

	//
	// MonoBehaviour
	//

	protected override void Start()
	{
		base.Start();
		// Present the app version, build number, build timestamp and store in the version label.
		VersionText.Text = string.Format("Version {0} (Build {1} {2} {3}) {4}", 
			"1.6.3", 839, 
			BuildInfo.BuildDate.ToShortDateString(), BuildInfo.BuildDate.ToShortTimeString(),
			"google");
	}

	public override void Update()
	{
		base.Update();

		// Force the camera to stay where it's supposed to be so that the credits text clips properly
		var camPos = ClippingCamera.transform.position;
		camPos.z = -10;
		ClippingCamera.transform.position = camPos;
	}

	//
	// CreditsDialog
	//

	// Pressing on the logo a certain number of times brings up the code prompt for the design console
	private void LogoClick()
	{
		// Only show DCON option on internal devices.
		if (!Rebar.Analytics.TestDevice.IsTestDevice())
		{
			return;
		}

        // The count only grows while the device is a test device, so other devices never reach the
        // prompt.
        ClickCount += 1;

		// Equality, not a threshold: the prompt opens exactly on the tenth tap, and taps after
		// that do nothing until a Yes resets the count.
		if (ClickCount == 10)
		{
			// Declared before assignment so the callback lambda can read the prompt it belongs to.
			GUIDialog d = null;
			d = GUIDialog.ShowTextPrompt(
				gameObject,
				"Enter code",
				String.Empty,
				-1,
				"Alert",
				"OK",
            	"Cancel", 
				(Dialog dialog, Dialog.Result result) => 
				{
					if (d != null)
					{
						if (result == Dialog.Result.Yes)
						{
							// Reset on any confirmed entry, even empty, so another ten taps are
							// needed to retry.
							ClickCount = 0;
							if (String.IsNullOrEmpty(d.InputText))
							{
								return;
							}

							var c = "PREFIX_SALT_PLACEHOLDER" + d.InputText + "SUFFIX_SALT_PLACEHOLDER";
							HashAlgorithm algorithm = SHA512.Create();
							// The code is wrapped in fixed text on both sides before hashing; only
							// the digest is compared, never the code itself.
							byte[] hash = algorithm.ComputeHash(System.Text.Encoding.ASCII.GetBytes(c));

							// SHA-512 yields 64 bytes, matching the table, so this only returns
							// when the two differ in size.
							if (hash.Length != CorrectResults.Length)
							{
								return;
							}

							for (int i = 0; i < hash.Length; ++i)
							{
								if (hash[i] != CorrectResults[i])
								{
									MessageQueue.SystemMessages.QueueMessage(new DialogMessage("Invalid Code", "Alert", "OK", null, null));
									return;
								}
							}

							// Each valid entry flips the console state, so the same code both
							// enables and disables it.
							DesignConsoleToggler.DesignConsoleEnabled = !DesignConsoleToggler.DesignConsoleEnabled;
							Dismiss();
							MessageQueue.SystemMessages.QueueMessage(new DialogMessage("Console " + (DesignConsoleToggler.DesignConsoleEnabled ? "enabled." : "disabled"), "Alert", "OK", null, null));
						}
					}
				});
		}
	}

	private static readonly byte[] CorrectResults = new byte[] {
		0xf0, 0xc2, 0x7e, 0xa7, 0x2d, 0xee, 0x57, 0xb0, 0x5, 0x7e, 0x9f, 0xc0, 0xad, 0x1e, 0x25, 0xb4, 
		0x52, 0x49, 0xf9, 0xcc, 0x17, 0x9d, 0x23, 0xce, 0x7b, 0xe4, 0xc8, 0x71, 0x32, 0x2a, 0x7a, 0xa5, 
		0x50, 0x42, 0xa0, 0xfa, 0x1d, 0x21, 0x85, 0x4d, 0x7, 0xe2, 0xa2, 0xa2, 0x91, 0x32, 0xda, 0x4b, 
		0xba, 0x70, 0xee, 0x2f, 0x6e, 0xc5, 0xd7, 0xa6, 0x7a, 0x54, 0x5e, 0x24, 0x3, 0x64, 0x49, 0x9e
	};
}
