// Stand-in for the host IDE's message service: not the real one. It holds only the members the Trace
// plug-in calls; instead of message boxes it records each message and raises Shown for the host start.
using System;
using System.Collections.Generic;
using System.Globalization;
using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.Core
{
	/// <summary>The engine's plain message service.</summary>
	public interface IMessageService
	{
		void Error(string stMessage);
	}

	/// <summary>
	/// Message boxes identified by a key (the key lets the user suppress a message); the arguments,
	/// if any, are formatted into the message.
	/// </summary>
	public interface IMessageServiceWithKeys
	{
		void Information(string stMessage, string stMessageKey);

		void Error(string stMessage, string stMessageKey, params object[] messageArguments);

		PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stMessageKey);
	}

	public enum PromptChoice
	{
		YesNo
	}

	/// <summary>No is the other answer of PromptChoice.YesNo.</summary>
	public enum PromptResult
	{
		Yes,
		No
	}

	/// <summary>A message the plug-in had shown, or a question it asked with the answer it got.</summary>
	public class ShownMessage
	{
		public ShownMessage(string stText, string stKey, Severity severity, PromptChoice? choice, PromptResult? answer)
		{
			Text = stText;
			Key = stKey;
			Severity = severity;
			Choice = choice;
			Answer = answer;
		}

		public string Text { get; }

		/// <summary>Null for a message of the engine's plain message service.</summary>
		public string Key { get; }

		public Severity Severity { get; }

		/// <summary>The answers offered; null when the message is no question.</summary>
		public PromptChoice? Choice { get; }

		/// <summary>The answer given; null when the message is no question.</summary>
		public PromptResult? Answer { get; }
	}

	public class MessageShownEventArgs : EventArgs
	{
		public MessageShownEventArgs(ShownMessage message)
		{
			Message = message;
		}

		public ShownMessage Message { get; }
	}

	/// <summary>Records the messages; thread-safe, Shown is raised on the calling thread.</summary>
	public class MessageService : IMessageService
	{
		private readonly List<ShownMessage> _messages = new List<ShownMessage>();

		/// <summary>All messages in the order they were shown.</summary>
		public ShownMessage[] Messages
		{
			get
			{
				lock (_messages)
				{
					return _messages.ToArray();
				}
			}
		}

		public event EventHandler<MessageShownEventArgs> Shown;

		public void Error(string stMessage)
		{
			Record(new ShownMessage(stMessage, null, Severity.Error, null, null));
		}

		protected void Record(ShownMessage message)
		{
			lock (_messages)
			{
				_messages.Add(message);
			}
			Shown?.Invoke(this, new MessageShownEventArgs(message));
		}
	}

	/// <summary>Records the messages as its base does; questions are answered with PromptAnswer.</summary>
	public class MessageServiceWithKeys : MessageService, IMessageServiceWithKeys
	{
		/// <summary>The answer to every question; null answers with the default result of the question.</summary>
		public PromptResult? PromptAnswer { get; set; }

		/// <summary>
		/// Asks the user a question (text, default result) when PromptAnswer is null, as the main
		/// window's message box does; null answers with the default result.
		/// </summary>
		public Func<string, PromptResult, PromptResult> AskUser { get; set; }

		public void Information(string stMessage, string stMessageKey)
		{
			Record(new ShownMessage(stMessage, stMessageKey, Severity.Information, null, null));
		}

		public void Error(string stMessage, string stMessageKey, params object[] messageArguments)
		{
			string stText = messageArguments != null && messageArguments.Length > 0 && stMessage != null
				? string.Format(CultureInfo.CurrentCulture, stMessage, messageArguments)
				: stMessage;
			Record(new ShownMessage(stText, stMessageKey, Severity.Error, null, null));
		}

		public PromptResult Prompt(string stMessage, PromptChoice choice, PromptResult defaultResult, string stMessageKey)
		{
			PromptResult answer = PromptAnswer ?? AskUser?.Invoke(stMessage, defaultResult) ?? defaultResult;
			Record(new ShownMessage(stMessage, stMessageKey, Severity.Information, choice, answer));
			return answer;
		}
	}
}
