/*
 * Keeps one process-wide hub for advisor messages. It forwards each posted AdvisorMessage to a
 * MessageViewControl and also files it in one of three collections by type. CreateInstance must
 * run before Instance is used, since Instance returns null until then. Calling CreateInstance
 * again replaces the hub and with it all three collections. Every remove and clear call updates
 * the view and the matching collections together.
 */
using System;
using System.Collections.Generic;
using Neurotec.ClusterConfigurator.Controls;
using Neurotec.ClusterConfigurator.InfoObjects;

namespace Neurotec.ClusterConfigurator.Manipulation
{
	public class Messaging
	{
		static Messaging()
		{
		}

		private MessageViewControl _messageView;
		private static Messaging _instance;
		private AdvisorMessageCollection _messages = new AdvisorMessageCollection(); //warning messages
		private AdvisorMessageCollection _log = new AdvisorMessageCollection(); //log messages
		private AdvisorMessageCollection _errors = new AdvisorMessageCollection(); //error messages

		private Messaging(MessageViewControl messageView)
		{
			this._messageView = messageView;
		}

		public static void CreateInstance(MessageViewControl messageView)
		{
			if (messageView == null)
			{
				throw new ArgumentNullException();
			}
			_instance = new Messaging(messageView);
		}

		public static Messaging Instance
		{
			get
			{
				return _instance;
			}
		}

		public AdvisorMessageCollection Log
		{
			get
			{
				return _log;
			}
		}

		public AdvisorMessageCollection Warnings
		{
			get
			{
				return _messages;
			}
		}

		public AdvisorMessageCollection Errors
		{
			get
			{
				return _errors;
			}
		}

		/// <summary>
		/// Shows the message in the view first, then files it. Log and Error types have their own
		/// collections. Warning and any other type go to the warnings collection.
		/// </summary>
		public void PostMessage(AdvisorMessage msg)
		{
			this._messageView.PostMessage(msg);

			if (msg.Type == MessageType.Log)
			{
				_log.Add(msg);
				return;
			}
			if (msg.Type == MessageType.Error)
			{
				_errors.Add(msg);
				return;
			}
			_messages.Add(msg);
		}

		public void PostMessage(string message, MessageType type)
		{
			// The empty Info array creates a message that points at no configuration object.
			AdvisorMessage msg = new AdvisorMessage(type, message, new Info[]{});
			this.PostMessage(msg);
		}

		/// <summary>
		/// Returns the same warnings collection as the Warnings property, not all messages.
		/// </summary>
		public AdvisorMessageCollection GetMessages()
		{
			return _messages;
		}

		/// <summary>
		/// Removes the message from all three collections, so the caller need not say which one
		/// holds it.
		/// </summary>
		public void RemoveMessage(AdvisorMessage message)
		{
			_messageView.RemoveMessage(message);
			_messages.Remove(message);
			_log.Remove(message);
			_errors.Remove(message);
		}

		public void ClearAllMessages()
		{
			_messageView.ClearMessages();
			_messages.Clear();
			_errors.Clear();
			_log.Clear();
		}

		public void ClearErrorMessages()
		{
			_messageView.ClearErrors();
			_errors.Clear();
		}

		public void ClearLogMessages()
		{
			_messageView.ClearLog();
			_log.Clear();
		}

		public void ClearWarnings()
		{
			_messageView.ClearWarning();
			_messages.Clear();
		}
	}
}
