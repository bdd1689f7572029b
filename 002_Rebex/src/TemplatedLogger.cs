/*
 * Wraps a Serilog logger so each event it writes gets a prefix template, bound once with its
 * values at construction. Write joins the prefix and the event's template, shifts the event's
 * token positions, merges both property sets and forwards the result to the wrapped logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Serilog;
using Serilog.Events;
using Serilog.Parsing;

class TemplatedLogger : ILogger
{
	readonly ILogger baseLogger;
	readonly MessageTemplate boundTemplate;
	readonly IEnumerable<LogEventProperty> boundProperties;

	public TemplatedLogger(ILogger baseLogger, string template, params object[] propertyValues)
	{
		if (template == null)
			throw new ArgumentNullException(nameof(template));
		if (baseLogger == null)
			throw new ArgumentNullException(nameof(baseLogger));
		this.baseLogger = baseLogger;

		// The cast reaches the interface's own binding method, which this class does not define;
		// failing to bind rejects construction.
		if (!((ILogger)this).BindMessageTemplate(template, propertyValues, out boundTemplate, out boundProperties))
			throw new ArgumentException("Unable to bind message template");
	}

	public void Write(LogEvent logEvent)
	{
		var newTemplate = PrependMessageTemplate(boundTemplate, logEvent.MessageTemplate);
		// Bound properties come first, followed by copies of the event's properties.
		var allProperties = boundProperties.Concat(logEvent.Properties.Select(q => new LogEventProperty(q.Key, q.Value)));
		var newLogEvent = new LogEvent(logEvent.Timestamp, logEvent.Level, logEvent.Exception, newTemplate, allProperties);
		baseLogger.Write(newLogEvent);
	}

	static MessageTemplate PrependMessageTemplate(MessageTemplate prefix, MessageTemplate template)
	{
		// With prefix "[{Id}] " (7 characters), an event token starting at 0 moves to 7.
		int offset = prefix.Text.Length;

		var newTokens = prefix.Tokens
				.Concat(template.Tokens.Select<MessageTemplateToken, MessageTemplateToken>(token =>
				{
					if (token is TextToken textToken)
					{
						return new TextToken(textToken.Text, offset + textToken.StartIndex);
					}
					else if (token is PropertyToken propertyToken)
					{
						return new PropertyToken(propertyToken.PropertyName, propertyToken.ToString(), propertyToken.Format, propertyToken.Alignment, propertyToken.Destructuring,
								propertyToken.StartIndex + offset);
					}
					else
					{
						// Only text and property tokens are carried over; any other kind makes
						// Write throw.
						throw new NotSupportedException($"Token type {token.GetType().FullName} is not supported");
					}
				}));
		// The prefix's tokens keep their positions because its text comes first.
		return new MessageTemplate(prefix.Text + template.Text, newTokens);
	}
}
