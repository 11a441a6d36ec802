using BelsaTra.Utils;

namespace IxroVex.TormeraEvents
{
/// <summary>
/// Login and subscribe requests only set flags here. The worker thread pulls the matching operation
/// through InternalOperationFactory, so the network work runs on that thread only.
/// </summary>
class TormeraEventsWorkQueue
{
	private const int LOGIN_RETRY_MILLIS = 10*1000;		// retry login 10 seconds after we detected that the xmpp connection is dead
													// note: BOSH sends an empty body message every 60 seconds
													// that means that the client detects a dead connection after 60 seconds at earliest

	private readonly TormeraEventsConnection eventsConnection;
	private readonly GenericWorkerThread workerThread;

	private readonly object lockObject;
	private LoginOperation loginOperation;		// only valid as long as we're logged in
	private SubscribeOperation subscribeOperation;	// only valid as long as we're logged in
	private volatile bool loginDirtyFlag;
	private volatile bool subscribeDirtyFlag;

	private volatile int lastLoginRetryOnConnectionDead;

	public TormeraEventsWorkQueue(TormeraEventsConnection eventsConnection)
	{
		this.eventsConnection = eventsConnection;
		this.workerThread = new GenericWorkerThread(InternalOperationFactory);

		this.lockObject = new object();
		this.loginOperation = null;
		this.subscribeOperation = null;
		this.loginDirtyFlag = false;
		this.subscribeDirtyFlag = false;
	}

	public void StartOperations(string tormeraUuid, LoginData initialLoginData)
	{
		Logger.Instance().WriteLog(LogLevels.LogLevelInfo, "TormeraEvents - StartOperations()");

		lock (lockObject)
		{
			// Both operations must exist before TriggerLogin or the subscribe triggers are called,
			// because those use them without a null check.
			loginOperation = new LoginOperation(eventsConnection, tormeraUuid);
			subscribeOperation = new SubscribeOperation(eventsConnection);
			this.loginDirtyFlag = false;
			this.subscribeDirtyFlag = false;
		}

		// The login flag is set before the thread starts, so the first factory call already
		// returns a login.
		TriggerLogin(initialLoginData);

		workerThread.StartThread();
	}

	public void StopOperations()
	{
		Logger.Instance().WriteLog(LogLevels.LogLevelInfo, "TormeraEvents - StopOperations()");

		workerThread.EndThread();
		eventsConnection.Logout();		// logout is asynchronous but will not throw exceptions
	}

	public void TriggerLogin(LoginData loginData)
	{
		// set login data
		loginOperation.SetLoginData(loginData);

		// set dirty flag
		// login will only be done by the worker thread,
		//  and this flag will also trigger subscribe which will occur after login
		lock (lockObject)
		{
			this.loginDirtyFlag = true;
		}

		// note: no explicit Logout() is performed (uneeded because we will automatically be logged out when switching authentication
	}

	public void TriggerSubscribeStreams(System.Collections.Generic.List<int> streamIds)
	{
		// Example: stream ids 3 and 42 become "/stream_3" and "/stream_42".
		var nodeNames = new System.Collections.Generic.List<string>(streamIds.Count);
		foreach (int streamId in streamIds)
		{
			string streamNode = string.Format("/stream_{0}", streamId);
			nodeNames.Add(streamNode);
		}

		TriggerSubscribeNodes(nodeNames);
	}

	public void TriggerUnsubscribeAll()
	{
		// An empty node list replaces the subscribed set with nothing.
		TriggerSubscribeNodes(new System.Collections.Generic.List<string>(1));
	}

	private void TriggerSubscribeNodes(System.Collections.Generic.List<string> nodeNames)
	{
		// set subscribe data
		subscribeOperation.SetSubscribedNodes(nodeNames);

		// set dirty flag
		// subscribe will only be done by the worker thread
		lock (lockObject)
		{
			this.subscribeDirtyFlag = true;
		}
	}

	private WorkOperation InternalOperationFactory()
	{
		string logMessage = null;
		WorkOperation workOperation = null;

		bool isLoggedIn = eventsConnection.IsLoggedIn();

		bool connectionDead = RetryLoginUponXmppConnectionDead();
		
		lock (lockObject)
		{
			if (loginDirtyFlag || connectionDead)
			{
				logMessage = string.Format("loginDirty={0}, connDead={1} => login operation", loginDirtyFlag, connectionDead);

				this.loginDirtyFlag = false;
				// Every login, including a retry for a dead connection, forces a new subscribe, so
				// the subscriptions are sent again on the new session.
				this.subscribeDirtyFlag = true;

				workOperation = loginOperation.PerformLogin;
			}
			else if (subscribeDirtyFlag)
			{
				// While logged out the subscribe flag stays set, and the request is retried on a
				// later call. Returns null when there is nothing to do.
				if (isLoggedIn)
				{
					this.subscribeDirtyFlag = false;

					workOperation = subscribeOperation.PerformSubscribe;
				}
			}
		}

		if (logMessage != null)
			Logger.Instance().WriteLog(LogLevels.LogLevelInfo, "TormeraEvents - InternalOperationFactory(): " + logMessage);

		return workOperation;
	}

	private bool RetryLoginUponXmppConnectionDead()
	{
		if (!eventsConnection.IsLoggedIn())
		{
			// note: BOSH sends an empty body message every 60 seconds
			// that means that the client detects a dead connection after 60 seconds at earliest

			int time = System.Environment.TickCount;
			// The int subtraction stays right across a TickCount wrap in unchecked arithmetic.
			// Example: 5000 - (-2147480000) wraps to a small positive delta.
			int delta = time - lastLoginRetryOnConnectionDead;
			if (delta >= LOGIN_RETRY_MILLIS)
			{
				lastLoginRetryOnConnectionDead = time;

				return true;
			}
		}

		return false;
	}
}
}
