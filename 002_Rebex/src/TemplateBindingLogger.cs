/*
 * Wraps a Serilog logger so that each event it writes is prefixed with a message template bound
 * once at construction. The constructor parses and binds the prefix with its values. Write then
 * joins the prefix template to the event's template, puts the bound properties before the event's
 * own, and forwards the result to the wrapped logger.
 */
using System;
using System.Linq;
using Serilog;
using Serilog.Events;
using Serilog.Parsing;

internal class TemplateBindingLogger : ILogger
{
    private readonly ILogger innerLogger;
    private readonly MessageTemplate boundTemplate;
    private readonly IEnumerable<LogEventProperty> boundProperties;

    public TemplateBindingLogger(ILogger baseLogger, string template, params object[] propertyValues)
    {
        if (template == null)
        {
            throw new ArgumentNullException("template");
        }

        if (baseLogger == null)
        {
            throw new ArgumentNullException("baseLogger");
        }

        innerLogger = baseLogger;
        // Binding goes through the ILogger interface on this instance. A failed bind aborts
        // construction, so Write never uses an unbound prefix.
        if (!((ILogger)this).BindMessageTemplate(template, propertyValues, out boundTemplate, out boundProperties))
        {
            throw new ArgumentException("Unable to bind message template");
        }
    }

    public void Write(LogEvent logEvent)
    {
        MessageTemplate template = CombineTemplates(boundTemplate, logEvent.MessageTemplate);
        var properties = boundProperties.Concat(logEvent.Properties.Select(property => new LogEventProperty(property.Key, property.Value)));
        innerLogger.Write(new LogEvent(logEvent.Timestamp, logEvent.Level, logEvent.Exception, template, properties));
    }

    private static MessageTemplate CombineTemplates(MessageTemplate first, MessageTemplate second)
    {
        // Tokens of the second template are moved past the first template's text. For example, the
        // prefix "[{Id}] " has length 7, so a token starting at 0 now starts at 7.
        int offset = first.Text.Length;

        MessageTemplateToken ShiftToken(MessageTemplateToken token)
        {
            if (token is TextToken textToken)
            {
                return new TextToken(textToken.Text, offset + textToken.StartIndex);
            }

            if (token is PropertyToken propertyToken)
            {
                return new PropertyToken(propertyToken.PropertyName, propertyToken.ToString(), propertyToken.Format, propertyToken.Alignment, propertyToken.Destructuring, propertyToken.StartIndex + offset);
            }

            throw new NotSupportedException("Token type " + token.GetType().FullName + " is not supported");
        }

        var tokens = first.Tokens.Concat(second.Tokens.Select(ShiftToken));
        return new MessageTemplate(first.Text + second.Text, tokens);
    }
}
