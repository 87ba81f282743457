/*
 * Splits a header string into directive key/value pairs. Tokenize trims the header and breaks it
 * into a flat list of tokens and one-character delimiters (',', ';', ' ', '='), rejoining a
 * double-quoted value into one token. GetNext then walks that list with a small state machine and
 * returns one directive per call through its ref arguments. Every state change goes through
 * Transition, which checks it with CanTransition. Once the state reaches STATE_DONE or
 * STATE_ERROR, every later GetNext returns false. For example, max-age=3600, foo="a b" yields
 * max-age/3600 and then foo/a b.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.Log;

namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
    internal class PageSpeedDirectiveEnumerator
    {
        /// <summary>
        /// START waits for a key, CONSUMED_KEY and CONSUMED_EQ track progress through key=value,
        /// and DONE and ERROR are terminal.
        /// </summary>
        private enum State
        {
            STATE_START,
            CONSUMED_KEY,
            CONSUMED_EQ,
            CONSUMED_VALUE,
            STATE_DONE,
            STATE_ERROR,
        }

        /// <summary>
        /// Tokens and delimiters in header order, as built by Tokenize; _indexParts is the read
        /// cursor into this list.
        /// </summary>
        private List<string> _listParts = new List<string>();
        private string _header;
        private int _indexParts;
        /// <summary>
        /// Starts as STATE_START, the enum's first member. Tokenize does not touch it, so a new
        /// tokenization carries on from the current state.
        /// </summary>
        private State _state;

        public bool IsDone { get { return (State.STATE_DONE == _state); } }
        public bool IsError { get { return (State.STATE_ERROR == _state); } }

        public PageSpeedDirectiveEnumerator(string header)
        {
            Tokenize(header);
        }

        /// <summary>
        /// ERROR can be entered from any non-error state, and DONE from any non-terminal state.
        /// Other moves follow the table below, and neither terminal state has any exit.
        /// </summary>
        private static bool CanTransition(State src, State dest)
        {
            if (State.STATE_ERROR == dest)
            {
                return (State.STATE_ERROR != src);
            }
            if (State.STATE_DONE == dest)
            {
                return ((State.STATE_ERROR != src) && (State.STATE_DONE != src));
            }

            switch (src)
            {
                case State.STATE_START:
                    return ((State.CONSUMED_KEY == dest)
                        || (State.STATE_START == dest));
                case State.CONSUMED_KEY:
                    return ((State.CONSUMED_EQ == dest)
                        || (State.STATE_START == dest));
                case State.CONSUMED_EQ:
                    return ((State.CONSUMED_VALUE == dest)
                        || (State.CONSUMED_EQ == dest)
                        || (State.STATE_START == dest));
                case State.CONSUMED_VALUE:
                    return (State.STATE_START == dest);
                case State.STATE_DONE:
                    return false;
                case State.STATE_ERROR:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Returns true with the next key and value. The value stays empty for a bare key: in
        /// no-cache, no-store each key comes back alone. On a parse failure the state becomes
        /// STATE_ERROR and both outputs are cleared.
        /// </summary>
        public bool GetNext(ref string key, ref string value)
        {
            if (IsError || IsDone)
            {
                return false;
            }
            // A successful call always leaves the state at STATE_START, so any other state here is
            // treated as an error.
            if (State.STATE_START != _state)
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
            // Running out of parts with a key pending still returns that last directive. An empty
            // part list returns false.
            if (IsDone)
            {
                return !string.IsNullOrEmpty(key);
            }
            // Reached only after a ',' or ';' has already set STATE_START, so this START-to-START
            // transition succeeds and returns true.
            return IsDone || Transition(State.STATE_START);
        }

        /// <summary>
        /// Rebuilds the part list from header and rewinds the cursor. A null header throws at Trim.
        /// </summary>
        public void Tokenize(string header)
        {
            _header = header.Trim();
            _indexParts = 0;
            _listParts.Clear();
            var length = _header.Length;
            int index;
            int pos = 0;
            bool quote = false;

            while (pos < length)
            {
                index = _header.IndexOfAny(TokenChars, pos);
                if (-1 == index)
                {
                    // No delimiter is left. The rest becomes the last part or, inside an open
                    // quote, is appended to the quoted part with a trailing quote dropped.
                    var last = _header.Substring(pos);
                    if (quote)
                    {
                        _listParts[_listParts.Count - 1] += last.EndsWith("\"") ? last.Substring(0, last.Length - 1) : last;
                    }
                    else
                    {
                        _listParts.Add(last);
                    }
                    return;
                }
                var delim = _header.Substring(index, 1);
                string chunk;
                if (index > pos)
                {
                    chunk = _header.Substring(pos, index - pos);
                }
                else
                {
                    // A delimiter at pos becomes its own chunk. A space trims to empty and is
                    // skipped, while ',', ';' or '=' is kept, so outside quotes a,,b gives the
                    // parts a , , , b.
                    chunk = _header.Substring(pos, 1).Trim();
                }
                pos = index + 1;
                if (0 == chunk.Length)
                {
                    continue;
                }
                if (!quote)
                {
                    if (!chunk[0].Equals('"'))
                    {
                        _listParts.Add(chunk);
                        _listParts.Add(delim);
                    }
                    else if ((chunk.Length > 1) && chunk[chunk.Length - 1].Equals('"'))
                    {
                        // Quoted value opened and closed in one chunk: only the quotes are dropped.
                        if (chunk.Length > 2)
                        {
                            _listParts.Add(chunk.Substring(1, chunk.Length - 2));
                        }
                        _listParts.Add(delim);
                    }
                    else // First quote char
                    {
                        quote = true;
                        // At an opening quote, the text after it plus the delimiter, which lies
                        // inside the quotes, starts the value. Later chunks are appended until one
                        // ends with a quote. Adjacent spaces inside quotes collapse to one,
                        // because empty chunks are skipped.
                        _listParts.Add(chunk.Substring(1) + delim);
                    }
                }
                else // if in quote
                {
                    // A closing quote is stripped and the quoted part ends. Otherwise the chunk
                    // and its delimiter are appended.
                    if (chunk[chunk.Length - 1].Equals('"')) // Last quote char
                    {
                        quote = false;
                        if (chunk.Length > 1)
                        {
                            chunk = chunk.Substring(0, chunk.Length - 1);
                        }
                        else
                        {
                            chunk = string.Empty;
                        }
                    }
                    else
                    {
                        chunk = chunk + delim;
                    }
                    _listParts[_listParts.Count - 1] = _listParts[_listParts.Count - 1] + chunk;
                    if (!quote) // EndChar included, what was considered a delim is not a delim
                    {
                        _listParts.Add(delim);
                    }
                }
            }
        }

        private bool Transition(State dest)
        {
            if (!CanTransition(_state, dest))
            {
                return false;
            }
            _state = dest;
            return true;
        }

        /// <summary>
        /// Consumes parts recursively until a whole directive is read. A ',' or ';' after a key
        /// returns true, the end of the list moves to DONE, and a rejected token returns false. Any
        /// part that OnDelimiter rejects goes to OnToken: an ordinary token, or a delimiter whose
        /// transition is refused.
        /// </summary>
        private bool GetNextInternal(ref string key, ref string value)
        {
            if (IsError || IsDone)
            {
                LoggerSingleton.ILog?.Debug("DirectiveEnumerator.GetNextInternal - Terminal state '{0}'", _state);
                return false;
            }

            if (_indexParts >= _listParts.Count)
            {
                return Transition(State.STATE_DONE);
            }

            var part = GetNextPart();
            if (OnDelimiter(part[0]))
            {
                // A separator before any key, such as a leading comma, just moves on to the next
                // part.
                if (!string.IsNullOrEmpty(key) && (State.STATE_START == _state))
                {
                    return true;
                }
            }
            else
            {
                if (!OnToken(ref key, ref value))
                {
                    return false;
                }
            }
            return GetNextInternal(ref key, ref value);
        }

        /// <summary>
        /// Space parts are accepted without a state change. '=' is allowed only after a key or
        /// another '='.
        /// </summary>
        private bool OnDelimiter(char c)
        {
            switch (c)
            {
                case ',':
                case ';':
                    {
                        return Transition(State.STATE_START);
                    }
                case '=':
                    {
                        return Transition(State.CONSUMED_EQ);
                    }
                case ' ':
                    {
                        return true;
                    }
            }
            return false;
        }

        private string GetNextPart()
        {
            string s = null;
            if (_indexParts < _listParts.Count)
            {
                s = _listParts[_indexParts++];
            }
            return s;
        }

        private bool OnToken(ref string key, ref string value)
        {
            // Steps back so that GetNextPart re-reads the part GetNextInternal already took.
            _indexParts--;
            switch (_state)
            {
                case State.STATE_START:
                    {
                        key = GetNextPart();

                        // A quote inside a key is rejected, which sends GetNext to STATE_ERROR.
                        if (-1 != key.IndexOf('"'))
                        {
                            return false;
                        }
                        return Transition(State.CONSUMED_KEY);
                    }
                // A value is taken only right after '='. A token in CONSUMED_KEY or CONSUMED_VALUE
                // falls through to false, so "a b" with no '=' or ',' between them fails.
                case State.CONSUMED_EQ:
                    {
                        value = GetNextPart();

                        return Transition(State.CONSUMED_VALUE);
                    }
            }

            return false;
        }

        /// <summary>
        /// The only characters Tokenize splits on. Double quotes are handled separately, by
        /// checking the ends of each chunk.
        /// </summary>
        private static readonly char[] TokenChars = new char[4]
        {
            ',', ';', ' ', '=',
        };
    }
}
