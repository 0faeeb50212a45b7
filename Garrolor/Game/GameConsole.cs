/*
 * Builds error and exception messages and sends them to Unity's error log, prefixing an optional
 * bracketed context name and capping the length. The cap is kept in PlayerPrefs: OnInitialize
 * loads it if a saved value exists, and otherwise saves the serialized default. LogError and
 * LogException pass their text through ComposeLogMessage and then WriteConsole.
 */
using System;
using System.Text;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{
  public class GameConsole : UnityServiceManager, IConsole
  {
    private const string _truncatedMessage = "...";
    private const string _maxMessageLengthPrefKey = "max_message_length";
    
    [SerializeField]
    private int _maxMessageLength = 256;
    /// <summary>
    /// Shared scratch buffer. ComposeLogMessage empties and refills it on every call, so each
    /// message is built from an empty buffer.
    /// </summary>
    private StringBuilder _text = new StringBuilder(1024);

    public int MaxMessageLength
    {
      get { return _maxMessageLength; }
      // The value is clamped to zero or more and saved at once, so it carries over to the next
      // launch.
      set
      { 
        _maxMessageLength = Math.Max(0, value);
        PlayerPrefs.SetInt(_maxMessageLengthPrefKey, _maxMessageLength);
        PlayerPrefs.Save();
      }
    }
    protected override void OnInitialize()
    {
      base.OnInitialize();
      if (PlayerPrefs.HasKey(_maxMessageLengthPrefKey))
      {
        _maxMessageLength = PlayerPrefs.GetInt(_maxMessageLengthPrefKey);
      }
      else
      {
        // No saved value yet: assigning through the setter clamps the serialized default and
        // writes it to PlayerPrefs, so later launches take the branch above.
        MaxMessageLength = _maxMessageLength;
      }
    }

    private void OnDestroy()
    {

    }

    // IConsole
    public void Log(INamedContext context, string format, params object[] args)
    {
    }

    public void Log(string format, params object[] args)
    {
    }
    
    public void LogWarning(INamedContext context, string format, params object[] args)
    {
    }

    public void LogWarning(string format, params object[] args)
    {
    }

    public void LogError(INamedContext context, string format, params object[] args)
    {
      UnityEngine.Debug.LogError(ComposeLogMessage(context, format, args));
      WriteConsole(PopupMessageTypeId.Error, context, format, args);
    }

    public void LogError(string format, params object[] args)
    {
      UnityEngine.Debug.LogError(ComposeLogMessage(null, format, args));
      WriteConsole(PopupMessageTypeId.Error, null, format, args);
    }

    public void LogException(INamedContext context, Exception e)
    {
      // The exception text goes in as the format with null args, so ComposeLogMessage appends it
      // as is and braces in a stack trace are never parsed as format items.
      UnityEngine.Debug.LogError(ComposeLogMessage(context, e.ToString(), null));
      WriteConsole(PopupMessageTypeId.Error, context, e.ToString(), null);
    }

    public void LogException(Exception e)
    {
      UnityEngine.Debug.LogError(ComposeLogMessage(null, e.ToString(), null));
      WriteConsole(PopupMessageTypeId.Error, null, e.ToString(), null);
    }

    public void LogDebug(string format, params object[] args)
    {
    }

    /// <summary>
    /// With a context named Net, the output reads "[Net]: " followed by the text. The text is
    /// formatted only when args are present. A cap of zero turns truncation off.
    /// </summary>
    private string ComposeLogMessage(INamedContext context, string format, params object[] args)
    {
      _text.Length = 0;
      if (context != null)
      {
        _text.Append('[');
        _text.Append(context.Name);
        _text.Append("]: ");
      }
      if (args != null && args.Length > 0)
      {
        _text.AppendFormat(format, args);
      }
      else
      {
        _text.Append(format);
      }

      if (_maxMessageLength != 0)
      {
        // With a cap of 256 and a 300-character message, the text is cut to 256 characters and
        // "..." is added, giving 259. The cap counts the context prefix, and the suffix can take
        // the result past the cap.
        bool hasTruncated = _text.Length > _maxMessageLength;
        _text.Length = Math.Min(_text.Length, _maxMessageLength);

        if (hasTruncated)
        {
          _text.Append(_truncatedMessage);
        }
      }
      return _text.ToString();
    }

    private void WriteConsole(PopupMessageTypeId messageType, INamedContext context, string format, params object[] args)
    {
    }
  }
}
