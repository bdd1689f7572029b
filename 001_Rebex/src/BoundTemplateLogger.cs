/*
 * Wraps a Serilog logger so that each event it writes gains a fixed prefix template with preset
 * property values. The constructor binds the prefix once; Write joins that prefix to each event's
 * template, puts the bound properties first, and sends a new event to the wrapped logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;
using Serilog.Events;
using Serilog.Parsing;

/// <summary>
/// Represents a logger decorator that applies specified property values
/// to a message template and forwards to the inner logger.
/// </summary>
/// <remarks>Sample usage:
/// <code>
/// Log.Logger = new BoundTemplateLogger(Log.Logger, "{Application}", YourAppName);
/// </code></remarks>
internal class BoundTemplateLogger : ILogger
{
    private readonly ILogger _baseLogger;
    private readonly MessageTemplate _boundTemplate;
    private readonly IEnumerable<LogEventProperty> _boundProperties;

    public BoundTemplateLogger(ILogger baseLogger, string template, params object[] propertyValues)
    {
        if (template == null)
            throw new ArgumentNullException("template");
        if (baseLogger == null)
        {
            throw new ArgumentNullException("baseLogger");
        }
        _baseLogger = baseLogger;
        // A failed bind throws, so no instance exists without a bound template and properties.
        if (!((ILogger)this).BindMessageTemplate(template, propertyValues, out _boundTemplate, out _boundProperties))
            throw new ArgumentException("Unable to bind message template");
    }
    public void Write(LogEvent logEvent)
    {
        var template = CombineTemplates(_boundTemplate, logEvent.MessageTemplate);
        IEnumerable<LogEventProperty> properties = _boundProperties;
        // Bound properties come first, then the event's own properties rebuilt from its key and
        // value pairs.
        properties = properties.Concat(logEvent.Properties.Select((property) => new LogEventProperty(property.Key, property.Value)));
        // Timestamp, level and exception pass through unchanged; only the template and properties
        // differ.
        _baseLogger.Write(new LogEvent(logEvent.Timestamp, logEvent.Level, logEvent.Exception, template, properties));
    }
    /// <summary>
    /// Gets new instance of MessageTemplate one combining two others.
    /// </summary>
    /// <param name="template1">The first template.</param>
    /// <param name="template2">The second template.</param>
    private static MessageTemplate CombineTemplates(MessageTemplate template1, MessageTemplate template2)
    {
        // Tokens of the second template are shifted by the first template's length, so they still
        // point into the joined text. For example, with the prefix "{Application} " (14
        // characters), a token at StartIndex 0 moves to 14.
        int offset = template1.Text.Length;
        var tokens = template1.Tokens.Concat(template2.Tokens.Select<MessageTemplateToken, MessageTemplateToken>((token) =>
        {
            TextToken textToken = token as TextToken;
            if (textToken != null)
            {
                return new TextToken(textToken.Text, offset + textToken.StartIndex);
            }
            PropertyToken propertyToken = token as PropertyToken;
            if (propertyToken != null)
            {
                return new PropertyToken(propertyToken.PropertyName, propertyToken.ToString(), propertyToken.Format, propertyToken.Alignment, propertyToken.Destructuring, propertyToken.StartIndex + offset);
            }
            // Only text and property tokens are rebuilt; any other token type makes Write throw.
            throw new NotSupportedException($"Token type {token.GetType().FullName} is not supported");
        }));
        return new MessageTemplate(template1.Text + template2.Text, tokens);
    }
}
