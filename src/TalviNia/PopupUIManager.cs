using UnityEngine;
using TalviNia;
using System.Collections.Generic;
using System.Linq;

namespace TalviNia
{
  /// <summary>
  /// Shows one queued popup at a time from PopupManager, after that popup's delay, while overlays
  /// bypass the queue and can open on top of it.
  /// </summary>
  [AddComponentMenu("Zalbenia/NGUI Helper/PopupUIManager")]
	public class PopupUIManager : MonoBehaviour {

		public GameObject[] popupDialogs;
		/// <summary>
		/// Filled in Start from popupDialogs by GameObject name, so two dialogs with the same name
		/// make Dictionary.Add throw.
		/// </summary>
		private Dictionary<string, GameObject> popupDialogByName = new Dictionary<string, GameObject>();
		private GameObject activePopupDialog;
		public UIButton ShowHistory;
		private bool activatePopupHistory;	
		/// <summary>
		/// Starts at -1 so that the first ActivatePopupHistory call moves it to 0, the newest
		/// history entry.
		/// </summary>
		private int historyIndex = -1;
		
		/// <summary>
		/// Every live manager registers here in Awake and leaves in OnDestroy, so the list only
		/// holds managers that have not been destroyed.
		/// </summary>
		public static List<PopupUIManager> GlobalUIPopupManagers = new List<PopupUIManager>();

		//Delay Popup
		private PopupManager.PopupInfo nextPopupInfo = null;
		/// <summary>
		/// Seconds left before nextPopupInfo is shown. It only counts down while nextPopupInfo is
		/// set.
		/// </summary>
		private float delayPopupTimer = 0;

		// global
		public void Awake()
		{
			GlobalUIPopupManagers.Add(this);
		}

		public void OnDestroy()
		{
			GlobalUIPopupManagers.Remove(this);
		}

		public void Start () {
			foreach (GameObject popup in popupDialogs) {
				if (popup != null) {
					popupDialogByName.Add(popup.name, popup);
					// Dialogs start hidden and only appear through ActivateDialog.
					popup.SetActive (false);
				}
			}
			activatePopupHistory = false;
		}

		public GameObject GetPopupByName(string name)
		{
			GameObject popup = null;
			popupDialogByName.TryGetValue(name, out popup);
			return popup;
		}

		/// <summary>
		/// Determines whether this named popup is active.
		/// Pass null or empty string to check ANY popup
		/// </summary>
		/// <returns>true, if popup active was ised, false otherwise.</returns>
		/// <param name="name">Name.</param>
		public bool IsPopupActive(string name)
		{
			bool isActive = false;
			
			// With no name, the tracked active dialog counts first. Failing that, the first Popup
			// found under any registered dialog decides the answer.
			if (string.IsNullOrEmpty(name))
			{
				if (activePopupDialog != null)
				{ isActive = true; }
				else
				{
					// check all
					foreach (KeyValuePair<string, GameObject> item in popupDialogByName)
					{
						GameObject popup = item.Value;
						if (popup != null)
						{
							Popup p = popup.GetComponentsInChildren<Popup>().FirstOrDefault();
							if (p != null
							    && p.IsActive())
							{
								isActive = true;
								break;
							}
						}
					}
				}
			}
			else
			{
				GameObject popup = null;
				popupDialogByName.TryGetValue(name, out popup);
				if (popup != null)
				{
					// The tracked dialog counts as active without asking its Popup. Overlays are
					// never tracked, so they fall through to the Popup check.
					if (popup == activePopupDialog)
					{ 
						isActive = true; 
					}
					else
					{
						Popup p = popup.GetComponentsInChildren<Popup>().FirstOrDefault();
						if (p != null
						    && p.IsActive())
						{
							isActive = true;
						}
					}
				}
			}
			
			return isActive;
		}

		public bool IsThereAnActivePopup()
		{
			bool	popupActive	= false;
			// This reads activeSelf on the GameObjects, unlike IsPopupActive, which asks the Popup
			// components.
			for (int i = 0; i < popupDialogs.Length; ++i)
			{
				if (popupDialogs[i] != null	&& popupDialogs[i].activeSelf)
				{
					popupActive = true;
					break;
				}
			}
			return popupActive;
		}
		
		public void CloseAllOpenPopups()
		{
			for (int i = 0; i < popupDialogs.Length; ++i)
			{
				if (popupDialogs[i] != null	&& popupDialogs[i].activeSelf)
				{
					// This hides the objects directly without ClosePopupNow, so activePopupDialog
					// is cleared on a later Update only if the Popup then reports inactive.
					popupDialogs[i].SetActive(false);
				}
			}
		}

		/// <summary>
		/// Toggles history mode. Turning it on also moves one step further back, and turning it off
		/// resets the index to -1.
		/// </summary>
		public void ActivatePopupHistory ()
		{
			if (activatePopupHistory)
			{
				historyIndex = -1;
				activatePopupHistory = false;
			}
			else
			{
				++historyIndex;
				activatePopupHistory = true;
			}
		}

		PopupManager.PopupInfo GetPopup ()
		{
			PopupManager.PopupInfo popupInfo = null;

			// History mode serves only one popup per activation, because the flag is cleared
			// below.
			if (activatePopupHistory)
			{
				popupInfo = PopupManager.Instance.GetPopupHistory(historyIndex);
				
				// Past the end of history, it wraps to entry 0 and shows it at once with no delay.
				if (popupInfo == null)
				{
					historyIndex = -1;
					popupInfo = PopupManager.Instance.GetPopupHistory(0);
					
					if (popupInfo != null)
					{
						popupInfo.delaytime = 0;
					}
				}
				
				activatePopupHistory = false;
			}
			else
			{
				popupInfo = PopupManager.Instance.GetPopup();
			}

			return popupInfo;
		}

		void PlaySoundEffect(PopupManager.PopupInfo popupInfo)
		{
			if (!string.IsNullOrEmpty(popupInfo.sfxName))
			{
				AudioController.Play(popupInfo.sfxName);
			}
		}		

		void UpdateHistoryDialog () {
			// The history button is shown only while PopupManager reports history.
			if (ShowHistory != null) {
				if (PopupManager.Instance.HasHistory ()) {
					if (ShowHistory.gameObject != null) {
						ShowHistory.gameObject.SetActive (true);
					}
				} else {
					if (ShowHistory.gameObject != null) {
						ShowHistory.gameObject.SetActive (false);
					}
				}
			}
		}

		void UpdateActivePopupDialog ()	{
			// This releases the tracked dialog once its Popup reports inactive or has none, which
			// lets the next queued popup be pulled.
			if (activePopupDialog != null) {
				Popup popup = activePopupDialog.GetComponentsInChildren<Popup>().FirstOrDefault();
				if (popup != null) {
					if (!popup.IsActive()) {
						activePopupDialog = null;
					}	
				} else {
					activePopupDialog = null;
				}
			}
		}

		void HidePopupLabel() {
			GameObject popuplabelObject = GameObject.Find("PressToContinue");
			if (popuplabelObject != null) {
				UILabel popupPressToContinueLabel = popuplabelObject.GetComponent<UILabel>();
				if (popupPressToContinueLabel != null) {
					popupPressToContinueLabel.text = string.Empty;
				}
			}
		}

		void ActivateDialog (PopupManager.PopupInfo popupInfo) {
			// Find dialog
			GameObject currentPopupDialog = null;
			// An unknown name leaves currentPopupDialog null, so nothing is shown and nothing is
			// tracked.
			popupDialogByName.TryGetValue(popupInfo.name, out currentPopupDialog);
			
			if (currentPopupDialog != null) {
				// Show it		
				currentPopupDialog.SetActive(true);
				// Passing true includes inactive children, because the Popup component may still
				// be disabled at this point.
				Popup currentPopup = currentPopupDialog.GetComponentsInChildren<Popup>(true).FirstOrDefault();

				if (currentPopup != null) {
          // Pass popup info to popup
          currentPopup.popupInfo = popupInfo;
					// The event fires after popupInfo is assigned, so rules can read it, but
					// before title, buttons and text are filled in.
					currentPopup.RunRuleEvent("popup_activated");

					// Title
					if (currentPopup.Title != null) {
						if (!string.IsNullOrEmpty(popupInfo.title))
						{
              currentPopup.Title.text = StringVariableDecoder.Substitute(popupInfo.title);
						}

            currentPopup.locTitleId = popupInfo.locTitleId;
					}

					// Extra info line
					if (currentPopup.ExtraInfo != null) {
						currentPopup.ExtraInfo.text = popupInfo.extraInfo;
					}

					currentPopup.sfxName = popupInfo.sfxName;
					
					// Description
					currentPopup.SetDescription(popupInfo.description, popupInfo.width, popupInfo.pageLength, popupInfo.typeText);

					// Enable/disable the appropriate buttons
					switch (popupInfo.enabledButtons)
					{
					// OK_CANCEL is the only case that clears the "PressToContinue" label.
					case PopupManager.ButtonsEnabled.OK_CANCEL:
						HidePopupLabel();
						currentPopup.EnableButton(Popup.PopupButtonTypes.OK, true);
						currentPopup.EnableButton(Popup.PopupButtonTypes.CANCEL, true);
						currentPopup.EnableButton(Popup.PopupButtonTypes.CLOSE, false);
						break;

					case PopupManager.ButtonsEnabled.CLOSE:
						currentPopup.EnableButton(Popup.PopupButtonTypes.CLOSE, true);
						currentPopup.EnableButton(Popup.PopupButtonTypes.OK, false);
						currentPopup.EnableButton(Popup.PopupButtonTypes.CANCEL, false);
						break;

					case PopupManager.ButtonsEnabled.NONE:
					default:
						currentPopup.EnableButton(Popup.PopupButtonTypes.OK, false);
						currentPopup.EnableButton(Popup.PopupButtonTypes.CANCEL, false);
						currentPopup.EnableButton(Popup.PopupButtonTypes.CLOSE, false);
						break;
					}

					// Lifetime
					if (popupInfo.lifetime > 0) {
						currentPopup.overrideLifetime = popupInfo.lifetime;
					} else {
						currentPopup.overrideLifetime = -1;
					}

					// Icon
					if (currentPopup.Icon != null && !string.IsNullOrEmpty(popupInfo.icon)) {
            currentPopup.Icon.spriteName = popupInfo.icon;
					}

          // Scale
          if (popupInfo.scale > 0)
          {
            // The scale is uniform on all three axes and is applied only when positive. Otherwise
            // the previous scale carries over to the next reuse.
            Vector3 scale = currentPopup.gameObject.transform.localScale;
            scale.x = popupInfo.scale;
            scale.y = popupInfo.scale;
            scale.z = popupInfo.scale;
            currentPopup.gameObject.transform.localScale = scale;
          }

					// Activate it
					currentPopup.SetActive (true);
					
					// Play sound effect
					// Note this used to be done in the popup component, but decided it's best to have the sound start right when the popup appears, rather than waiting for the pop animation to trigger the sound
					PlaySoundEffect(popupInfo);
				} else {
				}
			} else {
			}
			
			// If we have a dialog, and it's not an overlay, hang onto it and run further processing next Update cycle
			if (currentPopupDialog != null && !popupInfo.isOverlay) {
				activePopupDialog = currentPopupDialog;
			}
		}

		/// <summary>
		/// Pulls and activates the next non-overlay popup if there isn't one currently being shown
		/// </summary>
		private void ActivatePopupDialog ()	{
			// A pending popup blocks pulling a new one until its delay has run out. The countdown
			// is frame-based, so the popup opens on the first frame after the timer reaches zero
			// or below.
			if (nextPopupInfo != null)
			{
				if (delayPopupTimer > 0)
				{
					delayPopupTimer -= Time.deltaTime;
				}
				else
				{
					ActivateDialog(nextPopupInfo);
					nextPopupInfo = null;
				}
			}
			// Only show one at a time
			else if (activePopupDialog == null) {
				// Handle activate popup history first
				// Get popup to activate, activating the delayed popup if we have one
				PopupManager.PopupInfo popupInfo = GetPopup();

				if (popupInfo != null)
				{
					// The popup is only stored here. Showing it waits for a later frame's
					// countdown, even when the delay is zero.
					nextPopupInfo = popupInfo;
					if (nextPopupInfo.delaytime > 0)
					{
						delayPopupTimer = nextPopupInfo.delaytime;
					}
					else
					{
						delayPopupTimer = 0;
					}
				}
			}
		}

		/// <summary>
		/// Pulls and activates the next overlay popup, if there is one
		/// </summary>
		private void ActivateOverlayDialog () {
			PopupManager.PopupInfo popupToActivate = PopupManager.Instance.GetOverlay();
			if (popupToActivate != null) {
				ActivateDialog(popupToActivate);
			}
		}
		
		/// <summary>
		/// Close the specified dialog
		/// </summary>
		/// <param name="name">Name.</param>
		public void ClosePopupDialog (string name)
		{
			GameObject popup = null;
			popupDialogByName.TryGetValue(name, out popup);
			if (popup != null)
			{
				// Closing goes through the Popup itself. activePopupDialog is released later in
				// UpdateActivePopupDialog.
				Popup popupComponent = popup.GetComponentsInChildren<Popup>().FirstOrDefault();
				if (popupComponent != null)
				{
					popupComponent.ClosePopupNow();
				}
			}	
		}
		
		public void CloseActivePopupDialog ()
		{
			if (activePopupDialog != null)
			{
				ClosePopupDialog(activePopupDialog.name);
			}
		}
		
		/// <summary>
		/// Check to see if we need to activate a popup or continue/stop the current one
		/// </summary>
		public void Update ()
		{
			// The order matters: the queue is pulled before the stale dialog is released, so a
			// freed slot is refilled one frame later.
			if (PopupManager.Exists)
			{
				ActivatePopupDialog();
				UpdateActivePopupDialog();
				UpdateHistoryDialog();
				ActivateOverlayDialog();
			}
		}
	}
}
