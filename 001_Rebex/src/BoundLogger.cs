/*
 * Wraps a Serilog logger so that every event written through it gets a fixed message template
 * prefix and the properties bound to that prefix. The constructor binds the prefix once. Write
 * then joins the prefix tokens in front of each incoming event's tokens, shifting the event's
 * token positions by the prefix text length. It puts the bound properties ahead of the event's own
 * properties and forwards the combined event to the base logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Serilog.Events;
using Serilog.Parsing;

internal class BoundLogger : ILogger
{
    private readonly ILogger _baseLogger;
    private readonly MessageTemplate _template;
    private readonly IEnumerable<LogEventProperty> _boundProperties;

    public BoundLogger(ILogger baseLogger, string template, params object[] propertyValues)
    {
        if (template == null)
        {
            throw new ArgumentNullException("template");
        }
        if (baseLogger == null)
        {
            throw new ArgumentNullException("baseLogger");
        }
        _baseLogger = baseLogger;
        // A failed bind throws, so Write can rely on _template and _boundProperties being set.
        if (!((ILogger)this).BindMessageTemplate(template, propertyValues, out _template, out _boundProperties))
        {
            throw new ArgumentException("Unable to bind message template");
        }
    }

    public void Write(LogEvent logEvent)
    {
        MessageTemplate template = CombineTemplates(_template, logEvent.MessageTemplate);
        // The bound properties come first, followed by each of the event's own properties,
        // converted back from their dictionary form.
        IEnumerable<LogEventProperty> properties = _boundProperties.Concat(logEvent.Properties.Select(PropertyMapper.Instance.ToLogEventProperty));
        LogEvent combined = new LogEvent(logEvent.Timestamp, logEvent.Level, logEvent.Exception, template, properties);
        _baseLogger.Write(combined);
    }

    private static MessageTemplate CombineTemplates(MessageTemplate prefix, MessageTemplate template)
    {
        TokenRebaser rebaser = new TokenRebaser();
        // For example, the prefix "[{Id}] " is 7 characters long, so an event token starting at 0
        // moves to 7, which is its position in the joined text.
        rebaser.Offset = prefix.Text.Length;
        IEnumerable<MessageTemplateToken> tokens = prefix.Tokens.Concat(template.Tokens.Select(rebaser.RebaseToken));
        return new MessageTemplate(prefix.Text + template.Text, tokens);
    }

    private sealed class PropertyMapper
    {
        internal static readonly PropertyMapper Instance = new PropertyMapper();

        internal LogEventProperty ToLogEventProperty(KeyValuePair<string, LogEventPropertyValue> property)
            => new LogEventProperty(property.Key, property.Value);
    }

    private sealed class TokenRebaser
    {
        /// <summary>
        /// This is the number of characters that each rebased token's StartIndex is shifted by.
        /// </summary>
        internal int Offset;

        internal MessageTemplateToken RebaseToken(MessageTemplateToken token)
        {
            TextToken textToken = token as TextToken;
            if (textToken != null)
            {
                return new TextToken(textToken.Text, Offset + textToken.StartIndex);
            }

            PropertyToken propertyToken = token as PropertyToken;
            if (propertyToken != null)
            {
                return new PropertyToken(propertyToken.PropertyName, propertyToken.ToString(), propertyToken.Format, propertyToken.Alignment, propertyToken.Destructuring, propertyToken.StartIndex + Offset);
            }

            // Only text and property tokens are handled, so any other token type makes Write
            // throw.
            throw new NotSupportedException("Token type " + token.GetType().FullName + " is not supported");
        }
    }
}
