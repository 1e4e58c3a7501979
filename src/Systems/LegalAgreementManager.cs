/*
 * Gates startup on legal acceptance. If the terms are not yet accepted it shows the agreement view
 * and waits; otherwise it finishes at once. Finishing enables tracking, stores the accepted flag
 * and runs the caller's callback once. Two cheat signals, subscribed in the constructor and
 * released in Shutdown, can reshow the view or delete the flag.
 */
using Network;
using System;
using System.IO;

using Game;
using Systems;

using cyteria.bellevo.framework;

namespace Systems {
	public class LegalAgreementManager : Singleton<LegalAgreementManager> {
		Action _finishAction;

		public LegalAgreementManager() {
			Singleton<CheatsSignals>.Instance.CheatShowLegalPopup.AddListener(ForceShowLegalPopup);
			Singleton<CheatsSignals>.Instance.CheatResetLegalProgressPopup.AddListener(ResetProgress);
		}

		public override void Shutdown() {
			Singleton<CheatsSignals>.Instance.CheatShowLegalPopup.RemoveListener(ForceShowLegalPopup);
			Singleton<CheatsSignals>.Instance.CheatResetLegalProgressPopup.RemoveListener(ResetProgress);
		}

		public void StartLegalAgreementProcess(Action finishAction = null) {
			_finishAction = finishAction;

			if (!HasAcceptedTerms()) {
				RiverManager.Instance.DisableAppLoadingTimeEvent();
				ShowLegalAgreementView();
			}
			else {
				Finallize();
			}
		}

		void ForceShowLegalPopup() {
			ShowLegalAgreementView();
		}

		/// <summary>
		/// Only the accepted flag is deleted, so a stored true "CoppaValidated" value still counts
		/// as accepted afterwards.
		/// </summary>
		void ResetProgress() {
			SaveManager.Instance.DeleteKey("LegalAgreementLegalsAccepted", true);
		}

		void ShowLegalAgreementView() {
			LegalAgreementView agreementViewInst = LegalAgreementView.Create();
			agreementViewInst.LegalAgreementPopupHandler.AcceptAction = delegate () { Finallize(); };
			agreementViewInst.LegalAgreementPopupHandler.UserAgreementAction = delegate () { LaunchUrl(GetUserAgreement()); };
			agreementViewInst.LegalAgreementPopupHandler.PPAction = delegate () { LaunchUrl(GetPPUrl()); };
		}

		/// <summary>
		/// Presence of the accepted key is enough and its value is not read. Without it, a stored
		/// "CoppaValidated" bool decides, defaulting to false.
		/// </summary>
		public bool HasAcceptedTerms() {
			bool accepted = false;

			if (SaveManager.Instance.HasKey("LegalAgreementLegalsAccepted"))
			{
				accepted = true;
			}
			else if (SaveManager.Instance.HasKey("CoppaValidated"))
			{
				accepted = SaveManager.Instance.GetBool("CoppaValidated", false);
			}

			return accepted;
		}

		private string GetUserAgreement() {
			return StringManager.Instance.Localize("LNK_TXT_UA_STRID");
		}

		private string GetPPUrl() {
			return StringManager.Instance.Localize("LNK_TXT_PRVCYPLCY_STRID");
		}

		private void LaunchUrl(string url) {
			UnityEngine.Application.OpenURL(url);
		}

		/// <summary>
		/// Clearing the callback after calling it keeps a later accept, such as from the cheat
		/// popup, from running it again.
		/// </summary>
		void Finallize() {
			NimbleBridge_Tracking.GetComponent().SetEnabled(true);
			SaveManager.Instance.SetBool("LegalAgreementLegalsAccepted", true, true);
			if (_finishAction != null) {
				_finishAction();
			}
			_finishAction = null;
		}
	}
}
