/*
 * Splits a directive-style header, such as a cache control value, into key/value pairs. The
 * constructor runs Tokenize, which breaks the trimmed header into a flat list of tokens and
 * single-character delimiters and folds each quoted value into one token. GetNext then walks that
 * list through a small state machine and returns one directive per call until the list runs out.
 * CanTransition decides which state changes Transition accepts, and the error and done states end
 * the enumeration for good.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Log;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
  internal class PageSpeedDirectiveEnumerator
  {
    private string _header;
    /// <summary>
    /// Read cursor into _listParts. GetNextPart advances it and OnToken steps it back.
    /// </summary>
    private int _indexParts;

    /// <summary>
    /// Holds tokens and delimiters in alternation; for "max-age=60, public" it holds max-age, =,
    /// 60, ",", public, and the space after the comma is dropped.
    /// </summary>
    private List<string> _listParts = new List<string>();
    private State _state = State.STATE_START;

    private static readonly char[] TokenChars = new char[] { ',', ';', ' ', '=' };

    private enum State
    {
      STATE_START = 0,
      CONSUMED_KEY = 1,
      CONSUMED_EQ = 2,
      CONSUMED_VALUE = 3,
      STATE_DONE = 4,
      STATE_ERROR = 5,
    }

    public bool IsDone
    {
      get { return _state == State.STATE_DONE; }
    }

    public bool IsError
    {
      get { return _state == State.STATE_ERROR; }
    }

    public PageSpeedDirectiveEnumerator(string header)
    {
      Tokenize(header);
    }

    /// <summary>
    /// ERROR can be reached from any other state, and DONE from any non-terminal one. Otherwise the
    /// path runs START, CONSUMED_KEY, CONSUMED_EQ, CONSUMED_VALUE and back to START, and START and
    /// CONSUMED_EQ may repeat.
    /// </summary>
    private static bool CanTransition(State src, State dest)
    {
      if (dest == State.STATE_ERROR)
        return src != State.STATE_ERROR;
      else if (dest == State.STATE_DONE)
        return src != State.STATE_ERROR && src != State.STATE_DONE;

      switch (src)
      {
        case State.STATE_START:
          return dest == State.CONSUMED_KEY || dest == State.STATE_START;
        case State.CONSUMED_KEY:
          return dest == State.CONSUMED_EQ || dest == State.STATE_START;
        case State.CONSUMED_EQ:
          return dest == State.CONSUMED_VALUE || dest == State.CONSUMED_EQ || dest == State.STATE_START;
        case State.CONSUMED_VALUE:
          return dest == State.STATE_START;
        case State.STATE_DONE:
          return false;
        case State.STATE_ERROR:
          return false;
        default:
          return false;
      }
    }

    /// <summary>
    /// Returns the next directive in key and value, both reset to empty first; a call made outside
    /// START, or a failed parse, moves to ERROR and returns false. For "max-age=60, public" the
    /// first call yields max-age and 60 and returns to START. The second reaches the end, moves to
    /// DONE and returns true for key public with an empty value. A third call returns false.
    /// </summary>
    public bool GetNext(ref string key, ref string value)
    {
      if (IsError || IsDone)
        return false;
      else if (State.STATE_START != _state)
      {
        LoggerSingleton.ILog?.Debug("DirectiveEnumerator.GetNext - Unexpected state '{0}'", _state);
        Transition(State.STATE_ERROR);
        return false;
      }

      key = string.Empty;
      value = string.Empty;
      if (!GetNextInternal(ref key, ref value))
      {
        Transition(State.STATE_ERROR);
        key = string.Empty;
        value = string.Empty;
        return false;
      }
      else if (IsDone)
      {
        return !string.IsNullOrEmpty(key);
      }

      return IsDone || Transition(State.STATE_START);
    }

    /// <summary>
    /// Resets the list and cursor but leaves the state as it is.
    /// </summary>
    public void Tokenize(string header)
    {
      _header = header.Trim();
      _indexParts = 0;
      _listParts.Clear();

      var headerLength = _header.Length;
      var index = 0;
      var next = 0;

      string c;

      var isInQuote = false;
      while (next < headerLength)
      {
        index = _header.IndexOfAny(TokenChars, next);
        if (-1 == index)
        {
          // Write the trailing endless token
          c = _header.Substring(next);
          if (isInQuote)
            _listParts[_listParts.Count - 1] += c.EndsWith("\"") ? c.Substring(0, c.Length - 1) : c;
          else
            _listParts.Add(c);
          return;
        }

        var delimiter = _header.Substring(index, 1);
        // When a delimiter directly follows the previous one, c is that delimiter itself; a space
        // trims to empty and is skipped below.
        if (index > next)
          c = _header.Substring(next, index - next);
        else
          c = _header.Substring(next, 1).Trim();

        next = index + 1;

        if (c.Length == 0)
        {
          continue;
        }

        if (!isInQuote)
        {
          if (!c[0].Equals('\"'))
          {
            // Not a quoted string value.
            _listParts.Add(c);
            _listParts.Add(delimiter);
          }
          else if (c.Length > 1 && c[c.Length - 1].Equals('\"'))
          {
            // A quoted value opened and closed in one token: only the quotes are dropped.
            if (c.Length > 2)
              _listParts.Add(c.Substring(1, c.Length - 2));
            _listParts.Add(delimiter);
          }
          else
          {
            // An opening quote without a closing one: later tokens, with their delimiters, are
            // appended to this part until a token ends in a quote.
            isInQuote = true;
            _listParts.Add(c.Substring(1) + delimiter);
          }
        }
        else
        {
          if (c[c.Length - 1].Equals('\"'))
          {
            isInQuote = false;
            if (c.Length > 1)
              c = c.Substring(0, c.Length - 1);
            else
              c = string.Empty;
          }
          else
          {
            c += delimiter;
          }

          _listParts[_listParts.Count - 1] += c;

          if (!isInQuote)
            _listParts.Add(delimiter);
        }
      }
    }

    private bool Transition(State dest)
    {
      if (!CanTransition(_state, dest))
        return false;
      _state = dest;
      return true;
    }

    /// <summary>
    /// Consumes parts recursively until one of three things happens: a ',' or ';' completes a
    /// directive that has a key, the list ends (DONE), or a token is out of place. For example, a
    /// second token that follows a key with only a space between reaches OnToken in CONSUMED_KEY
    /// and fails.
    /// </summary>
    private bool GetNextInternal(ref string key, ref string value)
    {
      if (IsError || IsDone)
      {
        LoggerSingleton.ILog?.Debug("DirectiveEnumerator.GetNextInternal - Terminal state '{0}'", _state);
        return false;
      }
      else if (_indexParts >= _listParts.Count)
      {
        // consume the end
        return Transition(State.STATE_DONE);
      }

      // Even though for KEY we let the caller access it, we still stay in the START state.
      // A bad possibility:
      // (disabled "no-store, max-age=0", ignore) - ignore is >bad< (or extra) value
      // However, bad data is the responsibility of the interpreter.
      var c = GetNextPart();
      // A delimiter whose transition is refused falls through to OnToken, which reads it as a key
      // or value.
      if (OnDelimiter(c[0]))
      {
        // Directive ended with a key and no value
        if (!string.IsNullOrEmpty(key) && State.STATE_START == _state)
        {
          return true;
        }
      }
      else if (!OnToken(ref key, ref value))
      {
        return false;
      }

      return GetNextInternal(ref key, ref value);
    }

    private bool OnDelimiter(char c)
    {
      switch (c)
      {
        case ' ':
          return true;
        case '=':
          return Transition(State.CONSUMED_EQ);
        case ',':
        case ';':
          return Transition(State.STATE_START);
      }

      return false;
    }

    private string GetNextPart()
    {
      string temp = null;
      if (_indexParts < _listParts.Count)
        temp = _listParts[_indexParts++];

      return temp;
    }

    private bool OnToken(ref string key, ref string value)
    {
      // Steps back so that the part already read is read again as a key or value; any state other
      // than START or CONSUMED_EQ rejects it.
      _indexParts--;
      switch (_state)
      {
        case State.STATE_START:
          key = GetNextPart();
          if (-1 != key.IndexOf('"'))
          {
            return false;
          }
          return Transition(State.CONSUMED_KEY);
        case State.CONSUMED_EQ:
          value = GetNextPart();
          return Transition(State.CONSUMED_VALUE);
      }

      return false;
    }
  }
}
