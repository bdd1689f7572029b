/*
 * Wraps a Serilog logger so that each event passed to Write gets a fixed message template, bound
 * once at construction, put in front of its own. The constructor turns the template and its values
 * into a parsed template and a property list. Write joins that template to the event's template,
 * shifting the event's token positions, and forwards a new event to the base logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog.Events;
using Serilog.Parsing;

internal class TemplateBoundLogger : Serilog.ILogger
{
  private readonly Serilog.ILogger _baseLogger;
  private readonly MessageTemplate _template;
  private readonly IEnumerable<LogEventProperty> _boundProperties;

  public TemplateBoundLogger(Serilog.ILogger baseLogger, string template, params object[] propertyValues)
  {
    if (template == null) throw new ArgumentNullException("template");
    if (baseLogger == null)
    {
      throw new ArgumentNullException("baseLogger");
    }
    _baseLogger = baseLogger;
    // Binding runs only after _baseLogger is set, and a failed bind throws ArgumentException
    // instead of leaving a half-built logger.
    if (!((Serilog.ILogger)this).BindMessageTemplate(template, propertyValues, out _template, out _boundProperties))
    {
      throw new ArgumentException("Unable to bind message template");
    }
  }

  public void Write(LogEvent logEvent)
  {
    MessageTemplate template = CombineTemplates(_template, logEvent.MessageTemplate);
    // The bound properties come first in the sequence, ahead of the event's own properties.
    var properties = _boundProperties.Concat(logEvent.Properties.Select(PropertyFactory.Instance.CreateProperty));
    var combined = new LogEvent(logEvent.Timestamp, logEvent.Level, logEvent.Exception, template, properties);
    _baseLogger.Write(combined);
  }

  private static MessageTemplate CombineTemplates(MessageTemplate first, MessageTemplate second)
  {
    TokenRebaser rebaser = new TokenRebaser();
    // Tokens of the second template shift by the length of the first text. For example, with a
    // first text of 9 characters, a token at index 0 moves to index 9.
    rebaser.Offset = first.Text.Length;
    IEnumerable<MessageTemplateToken> tokens = first.Tokens.Concat(second.Tokens.Select(rebaser.RebaseToken));
    return new MessageTemplate(first.Text + second.Text, tokens);
  }

  [Serializable]
  private sealed class PropertyFactory
  {
    internal static readonly PropertyFactory Instance;

    static PropertyFactory() => Instance = new PropertyFactory();

    internal LogEventProperty CreateProperty(KeyValuePair<string, LogEventPropertyValue> property) => new LogEventProperty(property.Key, property.Value);
  }

  private sealed class TokenRebaser
  {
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
        // The token's ToString output is passed as its raw text, and only its start index changes.
        return new PropertyToken(propertyToken.PropertyName, propertyToken.ToString(), propertyToken.Format, propertyToken.Alignment, propertyToken.Destructuring, propertyToken.StartIndex + Offset);
      }
      // Only text and property tokens can be rebased, so any other token type makes Write throw.
      throw new NotSupportedException("Token type " + token.GetType().FullName + " is not supported");
    }
  }
}
