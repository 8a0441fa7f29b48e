/*
 * Shows the inbox messages from InboxManager as a vertical list inside MessageContainer, alongside
 * a push toggle, external link buttons and a contact button. RefreshMessageList clears the old
 * entries and resets sizes, then the ShowMessageList coroutine places a placeholder or ready
 * content for each message and afterwards downloads missing content one message at a time. Message
 * displayers report back through MessageDisplayed and MessageHidden, which keep the displayers
 * array aligned with messages. Two flags merge refresh requests that arrive while a pass is still
 * running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rebar;
using Rebar.Util;
using Rebar.Ui;

namespace Rebar.Sauron
{
	public class InboxDisplayer : MonoBehaviour
	{
		public const string ContactPressedNotification = "InboxDisplayerContactPressed";

		public GameObject MessageContainer;
		public Renderer MessageLayerBase;
		public ScrollController MainScroller;
		public GameObject LoadingNoActionPrefab;
		public GameObject LoadingActionPrefab;
		public GameObject NoActionPrefab;
		public GameObject ActionPrefab;
		public int DefaultMessageHeight;
		public Button PushNotifications;
		public GameObject SocialLayoutAndroid;
		public GameObject SocialLayoutIOS;

		/// <summary>
		/// Parallel arrays: displayers[i] holds the displayer currently shown for messages[i], or
		/// null.
		/// </summary>
		List<InboxMessage> messages;
		InboxMessageDisplayer[] displayers;
		/// <summary>
		/// loadingMessageList is true while a ShowMessageList pass runs; reloadMessageList records
		/// that another refresh was asked for meanwhile.
		/// </summary>
		bool loadingMessageList;
		bool reloadMessageList;

		void Awake()
		{
			// Falls back to this object as container and its Renderer as the layering base;
			// without a renderer, messages keep their own layer and sorting.
			if (MessageContainer == null) {
				MessageContainer = gameObject;
			}
			if (MessageLayerBase == null) {
				MessageLayerBase = MessageContainer.GetComponent<Renderer>();
				if (MessageLayerBase == null) {
					Debug.LogWarning("No inbox display layer specified. Messages may be layered incorrectly.");
				}
			}
		}

		// Use this for initialization
		void Start ()
		{
			bool isAndroid = Application.platform == RuntimePlatform.Android;
			if(SocialLayoutAndroid) {
				SocialLayoutAndroid.SetActive(isAndroid);
			}
			if(SocialLayoutIOS) {
				SocialLayoutIOS.SetActive(!isAndroid);
			}
			// The observer is tied to InboxManager.Instance as sender, so the list rebuilds on
			// each reload notice; OnDestroy removes it.
			RefreshMessageList();
			NotificationCenter.DefaultCenter.AddObserver(delegate(Notification note) {
				RefreshMessageList();
			}, InboxManager.MessagesReloadedNotification, InboxManager.Instance);

			// After both assignments Selected equals whether pushes are enabled, and false when
			// there is no PushManager.
			PushNotifications.Selected = !(PushManager.Instance != null && PushManager.Instance.ArePushesEnabled());
			PushNotifications.Selected = !PushNotifications.Selected;
		}

		void OnDestroy()
		{
			NotificationCenter.DefaultCenter.RemoveObserver(this);
		}

		void TogglePushNotifications()
		{
			// Cancelling before scheduling debounces: toggles within one second collapse into a
			// single delayed call that reads the final Selected state.
			CancelInvoke("DelayedTogglePushNotifications");
			Invoke("DelayedTogglePushNotifications", 1);
		}

		void DelayedTogglePushNotifications()
		{
			// Requires PushManager.Instance to exist at call time.
			PushManager.Instance.SetPushesEnabled(PushNotifications.Selected);
			PushManager.Instance.UpdateServerStatus ();
		}

		void OpenFacebook()
		{
			Application.OpenURL("https://www.facebook.com/ValdaRel");
		}

		void OpenTwitter()
		{
			Application.OpenURL("https://www.twitter.com/BridaLin");
		}
		
		void OpenGooglePlus()
		{
			Application.OpenURL("https://plus.google.com/+Valdarel1");
		}
		
		void Contact()
		{
			// Observers are notified with this component as sender, then the feedback screen is
			// shown.
			NotificationCenter.DefaultCenter.PostNotification(ContactPressedNotification, this);
			CrashHandler.Instance.ShowFeedback();
		}
		
		private void RefreshMessageList()
		{
			// A refresh during a running pass is deferred: the flag makes ShowMessageList stop its
			// downloads and call back here once it finishes.
			if (loadingMessageList) {
				reloadMessageList = true;
				return;
			}
			reloadMessageList = false;
			loadingMessageList = true;
			
			if (displayers != null) {
				for(int i = 0; i < displayers.Length; i++) {
					if(displayers[i] != null) {
						displayers[i].DismissMessage();
					}
				}
			}
			
			// Page count and container height restart at zero so ShowMessage can grow them again
			// as entries are placed.
			MainScroller.PageCountY = 0;
			SizeBehavior sizeBehavior = MessageContainer.GetComponent<SizeBehavior>();
			sizeBehavior.Size = new Vector2(sizeBehavior.Size.x, 0);
			
			messages = InboxManager.Instance.GetAvailableMessages();
			displayers = new InboxMessageDisplayer[messages.Count];
			
			StartCoroutine(ShowMessageList());
		}
		
		IEnumerator ShowMessageList()
		{
			int messageIndex = 0;
			
			// First, show non-downloaded placeholders for all messages that aren't downloaded
			var needToDownload = new bool[messages.Count];
			// This pass does not yield, so every message gets an entry in the same frame:
			// no-content messages get a plain placeholder, undownloaded ones a loading
			// placeholder, and downloaded ones their content.
			foreach (InboxMessage message in messages) {
				needToDownload[messageIndex] = message.HasContent && !message.IsContentDownloaded;
				if (!message.HasContent || needToDownload[messageIndex]) {
					ShowPlaceholder(message, messageIndex, message.HasContent);
				}
				else {
					var downloadDelegate = new GetContentSimpleDelegate();
					var downloader = message.DownloadContent(downloadDelegate, float.PositiveInfinity);
					// Runs the download enumerator to completion in this frame instead of
					// yielding.
					while (downloader.MoveNext()) {}
					SetupDownloadedMessage(message, downloadDelegate, messageIndex);
				}
				messageIndex++;
			}
			
			// Then, download the messages that weren't already downloaded.
			messageIndex = 0;
			// Each missing download is awaited before the next starts, so messages fill in one by
			// one.
			foreach (InboxMessage message in messages) {
				// If our list gets reloaded while downloading messages, stop downloading immediately.
				if (reloadMessageList) {
					break;
				}
				
				if(needToDownload[messageIndex]) {
					var downloadDelegate = new GetContentSimpleDelegate();
					yield return StartCoroutine(message.DownloadContent(downloadDelegate, float.PositiveInfinity));
					SetupDownloadedMessage(message, downloadDelegate, messageIndex);
				}

				messageIndex++;
			}
			
			// Clamps the scroll target when the rebuilt list has fewer pages than before.
			if (MainScroller.TargetPageY > MainScroller.PageCountY) {
				MainScroller.TargetPageY = MainScroller.PageCountY;
			}
			// Cleared before the recheck so the follow-up RefreshMessageList is not deferred
			// again.
			loadingMessageList = false;
			
			// If our list got reloaded while showing, do another refresh pass.
			if (reloadMessageList) {
				RefreshMessageList();
			}
			yield break;
		}
		
		/// <summary>
		/// On error the current entry is dismissed; a null bundle without error instantiates
		/// nothing. Any slot left empty then gets a non-loading placeholder.
		/// </summary>
		void SetupDownloadedMessage(InboxMessage message, GetContentSimpleDelegate downloadDelegate, int messageIndex)
		{
			if (downloadDelegate.Error != null) {
				Debug.LogError(downloadDelegate.Error);
				
				if (displayers[messageIndex] != null) {
					displayers[messageIndex].DismissMessage();
				}
			}
			else if (downloadDelegate.DownloadedBundle != null) {
				var bundle = Instantiate(downloadDelegate.DownloadedBundle.mainAsset);
				ShowMessage(message, bundle, messageIndex);
			}
			
			if (displayers[messageIndex] == null) {
				ShowPlaceholder(message, messageIndex, false);
			}
		}
		
		/// <summary>
		/// Prefab is picked from two flags, e.g. loading with an AppAction gives
		/// LoadingActionPrefab, not loading without one gives NoActionPrefab.
		/// </summary>
		void ShowPlaceholder(InboxMessage message, int messageIndex, bool loading)
		{
			bool hasAction = !string.IsNullOrEmpty(message.AppAction);
			GameObject placeholderPrefab = loading ? (hasAction ? LoadingActionPrefab : LoadingNoActionPrefab) : (hasAction ? ActionPrefab : NoActionPrefab);
			
			GameObject placeholder = (GameObject)Instantiate(placeholderPrefab);
			ShowMessage(message, placeholder, messageIndex);
		}
		
		/// <summary>
		/// Instantiated assets that are not GameObjects are destroyed instead of shown.
		/// </summary>
		void ShowMessage(InboxMessage message, UnityEngine.Object messageDisplayerObject, int index)
		{
			if (messageDisplayerObject is GameObject) {
				GameObject messageObject = (GameObject)messageDisplayerObject;
				messageObject.transform.parent = MessageContainer.transform;
				// Position depends on the heights of earlier entries, including displayers already
				// registered for them.
				messageObject.transform.localPosition = GetDisplayPositionForIndex(index);
				
				// Copies the container's layer and sorts one order above the base renderer so
				// messages draw over it.
				if (MessageLayerBase != null) {
					messageObject.SetLayerRecursively(MessageContainer.layer);
					messageObject.SetSortingLayerRecursively(MessageLayerBase.sortingLayerName);
					messageObject.AdjustSortingOrderRecursively(MessageLayerBase.sortingOrder + 1);
				}
				
				InboxMessageDisplayer displayer = messageObject.GetComponent<InboxMessageDisplayer>();
				if (displayer != null) {
					displayer.SetInboxMessage(message);
					displayer.DisplayInInbox(this);
				}
				else {
					Debug.Log("Inbox message " + message.Title + "(" + message.ID + ") does not contain displayer!");
				}
				
				SizeBehavior sizeBehavior = MessageContainer.GetComponent<SizeBehavior>();
				SizeBehavior messageSizeBehavior = messageObject.GetComponent<SizeBehavior>();
				float curHeight = sizeBehavior.Size.y;
				// Example: entry at y -150 with height 200 needs 350; with a 300-high scroller,
				// PageCountY becomes 50.
				float neededHeight = Mathf.Abs(messageObject.transform.localPosition.y) + messageSizeBehavior.Size.y;
				
				// If we need to go farther down to fit this message, update the size and pages.
				if (curHeight < neededHeight) {
					float neededPageHeight = neededHeight - MainScroller.GetComponent<SizeBehavior>().Size.y;
					
					MainScroller.PageCountY = Mathf.CeilToInt(Mathf.Max(0, neededPageHeight));
					
					sizeBehavior.Size = new Vector2(sizeBehavior.Size.x, neededHeight);
				}
			}
			else {
				if (messageDisplayerObject != null) {
					Destroy(messageDisplayerObject);
				}
			}
		}

		/// <summary>
		/// Starts half a default height below the origin, then subtracts each earlier message's
		/// MessageHeight when above 0.1, else its displayer's height, else DefaultMessageHeight.
		/// Example: default 100, index 2, first message unsized with no displayer, second
		/// MessageHeight 80 gives -50-100-80 = -230.
		/// </summary>
		public Vector2 GetDisplayPositionForIndex(int index) {
			Vector2 displayPosition = Vector2.zero;
			displayPosition.y -= DefaultMessageHeight / 2f;
			for(int i = 0; i < index; i++) {
				if (messages[i].MessageHeight > 0.1f) {
					displayPosition.y -= messages[i].MessageHeight;
				}
				else if (displayers[i] != null) {
					displayPosition.y -= displayers[i].GetComponent<SizeBehavior>().Size.y;
				}
				else {
					displayPosition.y -= DefaultMessageHeight;
				}
			}
			
			return displayPosition;
		}
		
		public void Close()
		{
			Destroy(gameObject);
		}
		
		void Update()
		{
			// Escape closes the inbox only when SauronBehaviour allows it.
			if (Input.GetKeyUp(KeyCode.Escape) && SauronBehaviour.EscapePressedCanContinue()) {
				Close();
			}
		}

		/// <summary>
		/// The displayer's message must be in the current list, since an index of -1 would throw.
		/// Any earlier displayer in that slot is dismissed and the message is marked read.
		/// </summary>
		public void MessageDisplayed(InboxMessageDisplayer displayer)
		{
			int index = messages.IndexOf(displayer.Message);
			if (displayers[index] != null) {
				displayers[index].DismissMessage();
			}
			displayers[index] = displayer;
			displayer.Message.IsRead = true;
		}

		public void MessageHidden(InboxMessageDisplayer displayer)
		{
			int index = messages.IndexOf(displayer.Message);
			// Clears the slot only if this displayer still owns it, so a replaced displayer
			// reporting late leaves its successor in place.
			if (displayers[index] == displayer) {
				displayers[index] = null;
			}
		}
	}
}
