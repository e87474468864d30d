// Stand-in for the host IDE's message storage: not the real one. It holds only the members the Trace
// plug-in calls, those its message classes implement for the host, and what the host's message
// list reads.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PELTELOR.ElreVia.Core.Messages
{
	public enum Severity
	{
		Information,
		Warning,
		Error,
		Fatal
	}

	/// <summary>A message of the message view, pointing at a position in an object.</summary>
	public interface IMessage
	{
		int ProjectHandle { get; }

		Guid ObjectGuid { get; }

		long Position { get; }

		short PositionOffset { get; }

		short Length { get; }

		string Text { get; }

		Severity Severity { get; }
	}

	/// <summary>A category (tab) of the message view.</summary>
	public interface IMessageCategory
	{
		Icon Icon { get; }

		string Text { get; }
	}

	public interface IMessageStorage
	{
		void AddMessage(IMessageCategory category, IMessage message);

		/// <summary>Removes every message of the category.</summary>
		void ClearMessages(IMessageCategory category);
	}

	/// <summary>The messages per category, in the order added. Thread-safe; Changed is raised on the calling thread.</summary>
	public class MessageStorage : IMessageStorage
	{
		private readonly object _lock = new object();
		private readonly List<IMessageCategory> _categories = new List<IMessageCategory>();
		private readonly Dictionary<IMessageCategory, List<IMessage>> _messages = new Dictionary<IMessageCategory, List<IMessage>>();

		/// <summary>Raised after messages of a category were added or cleared.</summary>
		public event EventHandler<MessageCategoryEventArgs> Changed;

		/// <summary>The categories that ever had messages, in the order they first got one.</summary>
		public IMessageCategory[] Categories
		{
			get
			{
				lock (_lock)
				{
					return _categories.ToArray();
				}
			}
		}

		/// <summary>The messages of the category; empty for an unknown one.</summary>
		public IMessage[] GetMessages(IMessageCategory category)
		{
			lock (_lock)
			{
				List<IMessage> messages;
				return category != null && _messages.TryGetValue(category, out messages) ? messages.ToArray() : new IMessage[0];
			}
		}

		public void AddMessage(IMessageCategory category, IMessage message)
		{
			if (category == null)
			{
				throw new ArgumentNullException(nameof(category));
			}
			if (message == null)
			{
				throw new ArgumentNullException(nameof(message));
			}
			lock (_lock)
			{
				List<IMessage> messages;
				if (!_messages.TryGetValue(category, out messages))
				{
					messages = new List<IMessage>();
					_messages.Add(category, messages);
					_categories.Add(category);
				}
				messages.Add(message);
			}
			Changed?.Invoke(this, new MessageCategoryEventArgs(category));
		}

		public void ClearMessages(IMessageCategory category)
		{
			if (category == null)
			{
				throw new ArgumentNullException(nameof(category));
			}
			lock (_lock)
			{
				List<IMessage> messages;
				if (_messages.TryGetValue(category, out messages))
				{
					messages.Clear();
				}
			}
			Changed?.Invoke(this, new MessageCategoryEventArgs(category));
		}
	}

	public class MessageCategoryEventArgs : EventArgs
	{
		public MessageCategoryEventArgs(IMessageCategory category)
		{
			Category = category;
		}

		public IMessageCategory Category { get; }
	}
}
