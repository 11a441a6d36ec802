/*
 * Manages one XMPP publish-subscribe session for event delivery. Login opens the connection
 * anonymously or as a named user whose name is first encoded. After a successful login, a listener
 * is attached to the per-user node and leftover radio or stream subscriptions held by this full
 * JID are dropped. SetSubscribedNodes then brings the subscription set in line with a requested
 * set by subscribing only the additions and unsubscribing only the removals. Logout detaches the
 * user node listener, clears every subscription and then closes the session. All node events go to
 * the single NodeItemListener supplied at construction.
 */
using System;
using System.Collections.Generic;
using JabberNetWrapper;
using BelsaTra.Utils;

namespace IxroVex.TormeraEvents
{
	internal class TormeraEventsConnection
	{
		private readonly NodeItemListener nodeListener;
		private PubSubXmppConnection xmppConnection;
		private string userNodeName;

		public TormeraEventsConnection(NodeItemListener nodeListener)
		{
			this.nodeListener = nodeListener;
			this.xmppConnection = null;
			this.userNodeName = null;
		}

		public bool Login(LoginData loginData, string tormeraUuid)
		{
			// Each login creates a fresh connection object and replaces the field.
			xmppConnection = new PubSubXmppConnection(loginData.xmppServer, 0, loginData.pubSubService);
			string xmppUser;
			bool success = false;
			if (loginData.isAnonymous)
			{
				xmppUser = null;
				success = xmppConnection.AnonymousLogin(tormeraUuid, 0);
			}
			else
			{
				// Named users log in under the encoded form of their name. The same encoded name
				// also forms the user node "/user_<name>".
				xmppUser = ConvertUsername(loginData.username);
				success = xmppConnection.Login(xmppUser, loginData.password, tormeraUuid, 0);
			}

			if (success)
			{
				AfterLogin(xmppUser);
				Logger.Instance().WriteLog(LogLevels.AND_LOG, String.Format("TormeraEvents - login ok: {0} => jid=[{1}]", loginData, xmppConnection.FullJid));
			}
			else
			{
				Logger.Instance().WriteLog(LogLevels.ERROR_LOG, "TormeraEvents - login failed for: " + loginData);
			}

			return success;
		}

		public bool IsLoggedIn()
		{
			return (this.xmppConnection != null && xmppConnection.IsLoggedIn);
		}

		public void Logout()
		{
			if (IsLoggedIn())
			{
				BeforeLogout();
				Logger.Instance().WriteLog(LogLevels.AND_LOG, "TormeraEvents - logging out: jid=" + xmppConnection.FullJid);
				xmppConnection.Logout();
			}
			// The field is cleared even when no login was active, so IsLoggedIn is false
			// afterwards.
			this.xmppConnection = null;
		}

		public void SetSubscribedNodes(ICollection<string> newNodes)
		{
			if (!IsLoggedIn())
			{
				Logger.Instance().WriteLog(LogLevels.DEBUG_LOG, "TormeraEvents.SetSubscribedNodes - XMPP connection is DISCONNECTED!");
				return;
			}

			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "TormeraEvents.SetSubscribedNodes: input.cnt = " + newNodes.Count);
			// The HashSet collapses duplicate requested nodes. Only the differences from the
			// server's current set are acted on, so nodes already subscribed are left alone.
			HashSet<string> nextSet = new HashSet<string>(newNodes);
			HashSet<string> currentSet = xmppConnection.Subscriber.GetSubscribedNodes();
			ICollection<string> removed = new List<string>();
			ICollection<string> added = new List<string>();
			foreach (string nn in nextSet)
			{
				if (!currentSet.Contains(nn))
				{
					added.Add(nn);
				}
			}
			foreach (string cc in currentSet)
			{
				if (!nextSet.Contains(cc))
				{
					removed.Add(cc);
				}
			}
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "TormeraEvents.SetSubscribedNodes: current.cnt = " + currentSet.Count);
			// Listeners for dropped nodes are detached before the unsubscribe request. Listeners
			// for new nodes are attached after the subscribe request. WaitOperations is called
			// after each batch, once between them and once at the end.
			foreach (string r in removed)
			{
				xmppConnection.RemoveListener(r, nodeListener);
			}
			xmppConnection.Subscriber.Unsubscribe(removed);
			xmppConnection.Subscriber.WaitOperations();
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "TormeraEvents.SetSubscribedNodes => unsubscribed.cnt = " + removed.Count);
			xmppConnection.Subscriber.Subscribe(added);
			foreach (string a in added)
			{
				xmppConnection.AddListener(a, nodeListener);
			}
			xmppConnection.Subscriber.WaitOperations();
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "TormeraEvents.SetSubscribedNodes => subscribed.cnt = " + added.Count);
		}

		private void AfterLogin(string xmppUserName)
		{
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, String.Format("TormeraEvents - after login: xmpp.user=[{0}]", xmppUserName));
			// Anonymous sessions pass a null user name and get no user node.
			if (xmppUserName != null)
			{
				this.userNodeName = String.Format("/user_{0}", xmppUserName);
				this.xmppConnection.AddListener(this.userNodeName, nodeListener);
			}
			else
			{
				this.userNodeName = null;
			}
			// Leftover radio or stream subscriptions for this JID are removed at every login.
			UnsubscribeLeftoverSubscriptions();
		}

		private void BeforeLogout()
		{
			Logger.Instance().WriteLog(LogLevels.ALL_LOG, "TormeraEvents - before logout: xmpp.user.node=" + this.userNodeName);
			if (this.userNodeName != null)
			{
				this.xmppConnection.RemoveListener(this.userNodeName, nodeListener);
				this.userNodeName = null;
			}
			// Passing an empty set makes SetSubscribedNodes unsubscribe every current node. This
			// runs while the session is still logged in, before Logout is called.
			List<String> reset = new List<string>(1);
			SetSubscribedNodes(reset);
		}

		private static string ConvertUsername(string tormeraUsername)
		{
			byte[] b = System.Text.Encoding.UTF8.GetBytes(tormeraUsername);
			// Every 5 input bytes become 8 output characters, so capacity is the byte count times
			// 8/5 rounded up, with a minimum of 1.
			int capacity = Math.Max((int)Math.Ceiling(b.Length * 8.0 / 5.0), 1);
			var ret = new System.Text.StringBuilder(capacity);
			byte[] padding_byte_buffer = new byte[8];
			byte[] byte_buffer = new byte[8];
			for (int i = 0; i < b.Length; i += 5)
			{
				int loop_size = Math.Min(b.Length - i, 5);
				Array.Copy(padding_byte_buffer, byte_buffer, padding_byte_buffer.Length);
				// Up to 5 bytes are copied into a zeroed 8-byte buffer and the buffer is reversed.
				// ToUInt64 then holds the first byte in bits 40–47 when the chunk is full, with
				// the low 8 bits zero.
				Array.Copy(b, i, byte_buffer, byte_buffer.Length - (loop_size + 1), loop_size);
				Array.Reverse(byte_buffer);
				ulong buffer = BitConverter.ToUInt64(byte_buffer, 0);
				// Each step takes one 5-bit group from the top down. A full 5-byte chunk yields 8
				// characters (bits 43 down to 8), and a 1-byte chunk yields 2 characters,
				// zero-filled at the end. For example, "a" (0x61) gives groups 12 and 4, which
				// become "ME" and then "me". No '=' padding is added.
				for (int j = (loop_size + 1) * 8 - 5; j > 3; j -= 5)
				{
					ret.Append("ABCDEFGHIJKLMNOPQRSTUVWXYZ234567"[(int)((buffer >> j) & 0x1f)]);
				}
			}
			return ret.ToString().ToLower();
		}

		private void UnsubscribeLeftoverSubscriptions()
		{
			if (this.xmppConnection != null)
			{
				List<Subscription> ss = xmppConnection.GetAllSubscriptions();
				if (ss == null)
				{
					Logger.Instance().WriteLog(LogLevels.DEBUG_LOG, "TormeraEvents.UnsubscribeLeftovers - failed to get subscriptions");
					return;
				}
				Logger.Instance().WriteLog(LogLevels.AND_LOG, "TormeraEvents.UnsubscribeLeftovers - total subscriptions: cnt=" + ss.Count);
				List<Subscription> unwanted = new List<Subscription>();
				String fullJid = xmppConnection.FullJid;
				foreach (Subscription s in ss)
				{
					if (IsRadioSubscription(s, fullJid))
					{
						unwanted.Add(s);
					}
				}
				Logger.Instance().WriteLog(LogLevels.AND_LOG, "TormeraEvents.UnsubscribeLeftovers - radio subscriptions: cnt=" + unwanted.Count);
				int start = Environment.TickCount;
				xmppConnection.Subscriber.Unsubscribe(unwanted);
				xmppConnection.Subscriber.WaitOperations();
				int duration = Environment.TickCount - start;
				Logger.Instance().WriteLog(LogLevels.AND_LOG, "TormeraEvents.UnsubscribeLeftovers - removed leftovers, duration(ms) = " + duration);
				return;
			}
		}

		private static bool IsRadioSubscription(Subscription sub, String fullJid)
		{
			// A subscription counts only if it belongs to this exact full JID and its node name
			// contains "stream_" or "radio_".
			return sub != null &&
			sub.Jid.Equals(fullJid) &&
			(sub.NodeName.Contains("stream_") || sub.NodeName.Contains("radio_"));
		}
	}
}
