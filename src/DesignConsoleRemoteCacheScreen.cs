/*
 * Shows cache disk usage and persistent data paths, and lets a tester clear the cache or check
 * whether a file can be written under several base paths. The cache figures are read only once,
 * when the screen is built, so clearing the cache rebuilds the screen. Write tests report into a
 * text control added last.
 */
using System.IO;
using UnityEngine;
using Rebar.Util;

class DesignConsoleRemoteCacheScreen : DesignConsoleScreen {
    private DesignConsoleTextControl TestResults;

    public DesignConsoleRemoteCacheScreen() : base("Remote Content Cache") {
        AddText("Maximum available disk space: " + Caching.maximumAvailableDiskSpace);
        AddText("Space free: " + Caching.spaceFree);
        AddText("Space occupied: " + Caching.spaceOccupied);
        // Popping this screen and pushing a new instance reads the cache figures again, since each
        // text line is fixed at construction.
        AddButton("Clear Cache", (DesignConsoleButtonControl.ButtonClickParameters parameters) => {
            Caching.CleanCache();
            // Update UI
            parameters.Displayer.PopScreen();
            parameters.Displayer.PushScreen(new DesignConsoleRemoteCacheScreen());
        });
        AddText("Persistent Data Path: " + Application.persistentDataPath);
        AddText("AppUtils persist path: " + ApplicationUtils.PersistentDataPath);

        AddButton("Test Write Access (persistentDataPath)", delegate {
	        TestWriteAccess(Application.persistentDataPath);
        });
        AddButton("Test Write Access (AppUtils)", delegate {
	        TestWriteAccess(ApplicationUtils.PersistentDataPath);
        });
        AddButton("Test Write Access (/data/data)", delegate {
	        TestWriteAccess("/data/data/com.valdarel.telratra/files");
        });

        TestResults = new DesignConsoleTextControl("No Test Results");
        AddControl(TestResults);
    }

    /// <summary>
    /// Writes a small file named testFile under basePath, creating its directory first if needed,
    /// then shows success or the full exception with the target path. Exceptions are logged and
    /// caught here, so a failed test never escapes the button handler.
    /// </summary>
    void TestWriteAccess(string basePath)
    {
	    string fp = Path.Combine(basePath, "testFile");

	    try {
		    string dirPath = Path.GetDirectoryName(fp);
		    if(!Directory.Exists(dirPath)) {
			    Directory.CreateDirectory(dirPath);
		    }

		    File.WriteAllText(fp, "Hello, file!");

		    TestResults.Text = "Success! Wrote to " + fp;
	    }
	    catch(System.Exception ex) {
		    Debug.LogException(ex);
		    TestResults.Text = "Caught exception: " + ex + "\nWhile writing to path: " + fp;
	    }
    }
}
