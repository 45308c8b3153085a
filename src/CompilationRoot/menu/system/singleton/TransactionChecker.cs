/*
 * Polls the backend for the status of purchase transactions and credits the account when one
 * completes. The first instance stays as the singleton; on login or after TransactionCompleted it
 * fetches the user's transactions and passes each id to AddTransaction. Each new id gets a
 * TransactionConsultant that runs ConsultTransaction on a repeating task loop until the backend
 * reports success or an error. It then shows a message popup whose accept action notifies the
 * backend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CyteTec.Concurrent;
using CyteTec.Localization;

public class TransactionChecker : MonoBehaviour
{
	// Singleton
	static private TransactionChecker _instance = null;
	static public TransactionChecker Instance
	{
		get { return TransactionChecker._instance; }
		private set { TransactionChecker._instance = value; }
		
	}
	/* FIN SINGLETON*/
	public int repetitions;
	/// <summary>
	/// Passed, together with repetitions, to each consultant's loop as its period and repeat count.
	/// </summary>
	public int periodMilliseconds = 1000;

	private TaskQueue checkerQueue;
	/// <summary>
	/// Ids are never removed, so each transaction id is consulted at most once while this component
	/// lives, even if later fetches list it again.
	/// </summary>
	private HashSet<string> consulted = new HashSet<string>();

	//** CALLBACKS **//
	public void onLogIn(System.Object sender, EventArgs args) {
		CheckForTransactions();
	}

	public void TransactionCompleted() {
		CheckForTransactions();
	}
	/*  FIN DE CALLBACKS */

	void Awake() {
		// A second instance destroys its own game object and leaves the singleton unchanged.
		if(TransactionChecker._instance == null) {
			TransactionChecker._instance = this;
		}
		else if(TransactionChecker._instance != this) {
			Destroy(gameObject);
		}
	}

	void Start () {
		checkerQueue = PerpetuousObjectBehaviour.Instance.NotificationsQueue.taskQueue;
		// Each login triggers a fresh transaction fetch through onLogIn.
		PerpetuousObjectBehaviour.Instance.SFSClient.SfsClient.onLogin += onLogIn;
	}

	public void AddTransaction(string transactionId, int status = 0) {
		if(!consulted.Add(transactionId)) return; // ya se esta consultando
		// The consultant is not stored here; the loop it creates holds its ConsultTransaction and
		// condition delegates.
		new TransactionConsultant(checkerQueue, new Dictionary<string, object>(){
			{"transactionId", transactionId},
			{"userId", PerpetuousObjectBehaviour.Instance.Account.UserId}
		}, repetitions, periodMilliseconds, status);
	}

	protected void CheckForTransactions() {
		
		BackendMethods.ConsultTransactions(PerpetuousObjectBehaviour.Instance.Account.UserId, delegate(bool ok, BackendResponse message) {
			if(ok) {
				// Each list entry must be a dictionary with a string id and an int status; the
				// status is passed on so the consultant can tell whether the backend already
				// reported the transaction as completed.
				List<object> transactions = (List<object>)message.Response["transactions"];
				foreach (object trans in transactions) {
					Dictionary<string, object> transdic = (Dictionary<string, object>)trans;
					string transactionId = (string)transdic["id"];
					int status = (int)transdic["status"];
					AddTransaction(transactionId, status);
				}
			}
			else {
				Debug.LogError(Backend.instance.lastError);
			}
		});
	}
	/// <summary>
	/// Tracks one transaction; the loop reads doLoop and doWork through LoopCondition and
	/// DoCondition.
	/// </summary>
	private class TransactionConsultant
	{

		private string transactionId;
		private int userId;
		private int status;
		private bool doLoop;
		private bool doWork;
		private bool addAmount;

		private UTaskActionAutoLoop uAutoLoop;

		public TransactionConsultant (TaskQueue taskQueue, Dictionary<string, object> parameters,
		                              int repetitions = 0, long periodMilliseconds = 0, int status = 0) {
			transactionId = (string)parameters["transactionId"];
			userId = (int)parameters["userId"];
			this.status = status;
			doLoop = true;
			doWork = true;
			addAmount = addAmount;

			TaskActionAutoLoop taskActionAutoLoop = new TaskActionAutoLoop(taskQueue,
			                                            new TaskAction(ConsultTransaction),
			                                            repetitions, periodMilliseconds, null,
			                                            LoopCondition, DoCondition);

			uAutoLoop = UTaskActionAutoLoop.NewInsance(taskActionAutoLoop);
			uAutoLoop.transform.parent = PerpetuousObjectBehaviour.Instance.transform;
		}

		private void ConsultTransaction(Dictionary<string, object> parameters) {
			// Cleared while the request is in flight so DoCondition reports false until the
			// response decides whether to try again.
			doWork = false;
			Backend backendInstance = Backend.instance;
			Dictionary<string, string> urlParameters = new Dictionary<string, string> ();
			urlParameters.Add ("action", "ConsultTransaction");
			urlParameters.Add ("transactionId", transactionId);
			urlParameters.Add ("userId", userId.ToString());
			backendInstance.InvokeBackend (urlParameters, delegate(BackendResponse result) {
				string poptype = null;
				string popText = null;
				if(result.Result){
					Dictionary<string,object> response = result.Response;
					if(response.ContainsKey ("status")) {
						int consultStatus = (int)response["status"];
						float consultAmount = (float)response["amount"];
						// Status 1 means completed and any negative status an error, and both stop
						// the loop; other values leave poptype null, so doWork goes back to true
						// and a later tick consults again.
						if(consultStatus == 1 || consultStatus < 0){
							doLoop = false;
							if(consultStatus == 1){
								// Credits are added only if the status known when polling began
								// was not already 1, so a transaction listed as completed is not
								// credited twice; the float amount is truncated, so 12.9 adds 12.
								if(status != consultStatus) {
									PerpetuousObjectBehaviour.Instance.Account.Credits += (int) consultAmount;
								}
								poptype = "success";
								popText = Localization.Localize("buy_toros_ok");
							}else{
								poptype = "worker";
								popText = Localization.Localize("Transaction {0}, error {1}", transactionId, consultStatus);
							}
						}
					}
				}
				if(poptype != null){
					doLoop = false;
					doWork = false;
					// The backend is notified only when the user presses the popup's accept
					// button, not when the status arrives.
					GameObject popup = PerpetuousObjectBehaviour.Instance.MenuController.GoToPopup ("MessagePopup");
					popup.GetComponent<MessagePopupBehaviour> ().ShowTask (poptype, popText,
						new TaskAction (delegate(Dictionary<string, object> parametersNotification) {
							BackendMethods.NotifyTransaction (userId, transactionId);
						}), "Aceptar");
				}else{
					doWork = true;
				}
				// Called after every response, whether or not it settled the transaction.
				uAutoLoop.autoLoop.Finished ();
			});

		}


		
		private bool LoopCondition ()
		{
			return doLoop;
		}
		
		private bool DoCondition ()
		{
			return doWork;
		}

		private void OnLoggedOut(System.Object sender, EventArgs args) {
			doLoop = false;
		}
	}
}
