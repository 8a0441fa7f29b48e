/*
 * Declares an enumeration with two values, numbered zero and one in order.
 */
namespace NativeDialogModes {
	public enum eModes {
		WEBVIEW_DIALOG_MODE,
		FAST_APP_SWITCH_SHARE_DIALOG
	};
}
