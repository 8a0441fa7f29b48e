/*
 * Builds a read-only screen of version and device details, once, in the constructor, as fixed text
 * lines. It shows the game version and build numbers, the build date and machine, the engine
 * version and the analytics device ID, then a blank separator and a list of UnityEngine.SystemInfo
 * values. Every value is turned into text when the screen is constructed, so nothing is refreshed
 * while the screen stays open.
 */
using Rebar.Sauron;
using UnityEngine;

public class DesignConsoleVersionScreen : DesignConsoleScreen {

    public DesignConsoleVersionScreen()
        : base("Version Information") {
        AddText("Telratra v. " + TelratraSaveManager.TelratraVersionNumberKeyCast + " (build " + TelratraSaveManager.TelratraBuildNumberKeyCast + ")");
        // The build name is a fixed literal, not read from build data.
        AddText("Build name: google");
        AddText("Built on " + BuildInfo.BuildDate + " by " + BuildInfo.BuildComputer);
        AddText("Engine Version: " + Application.unityVersion);
        // Shows the ID of the device UID returned by GetCachedDeviceUID.
        AddText("Analytics device ID: " + DeviceUID.GetCachedDeviceUID().ID);

        AddText(string.Empty);

        AddText("System Info:");

        // Each SystemInfo line is a label followed directly by its value with no space after the
        // colon. Enum and bool values print through their ToString, for example
        // supportsShadows:True.
        AddText("deviceModel:" + SystemInfo.deviceModel);
        AddText("deviceName:" + SystemInfo.deviceName);
        AddText("deviceType:" + SystemInfo.deviceType);
        AddText("graphicsDeviceID:" + SystemInfo.graphicsDeviceID);
        AddText("graphicsDeviceName:" + SystemInfo.graphicsDeviceName);
        AddText("graphicsDeviceVendor:" + SystemInfo.graphicsDeviceVendor);
        AddText("graphicsDeviceVendorID:" + SystemInfo.graphicsDeviceVendorID);
        AddText("graphicsDeviceVersion:" + SystemInfo.graphicsDeviceVersion);
        AddText("graphicsMemorySize:" + SystemInfo.graphicsMemorySize);
        AddText("graphicsShaderLevel:" + SystemInfo.graphicsShaderLevel);
        AddText("maxTextureSize:" + SystemInfo.maxTextureSize);
        AddText("npotSupport:" + SystemInfo.npotSupport);
        AddText("operatingSystem:" + SystemInfo.operatingSystem);
        AddText("processorCount:" + SystemInfo.processorCount);
        AddText("processorType:" + SystemInfo.processorType);
        AddText("supportedRenderTargetCount:" + SystemInfo.supportedRenderTargetCount);
        AddText("supports3DTextures:" + SystemInfo.supports3DTextures);
        AddText("supportsAccelerometer:" + SystemInfo.supportsAccelerometer);
        AddText("supportsComputeShaders:" + SystemInfo.supportsComputeShaders);
        AddText("supportsGyroscope:" + SystemInfo.supportsGyroscope);
        AddText("supportsImageEffects:" + SystemInfo.supportsImageEffects);
        AddText("supportsInstancing:" + SystemInfo.supportsInstancing);
        AddText("supportsLocationService:" + SystemInfo.supportsLocationService);
        AddText("supportsRenderTextures:" + SystemInfo.supportsRenderTextures);
        AddText("supportsRenderToCubemap:" + SystemInfo.supportsRenderToCubemap);
        AddText("supportsShadows:" + SystemInfo.supportsShadows);
        AddText("supportsSparseTextures:" + SystemInfo.supportsSparseTextures);
        AddText("supportsStencil:" + SystemInfo.supportsStencil);
        AddText("supportsVibration:" + SystemInfo.supportsVibration);
        AddText("systemMemorySize:" + SystemInfo.systemMemorySize);
    }
}
