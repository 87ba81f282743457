/*
 * Accumulates generated source text in one StringBuilder, tracking an indent level that every
 * write consults; each writing method returns the same builder so calls can be chained.
 * Indentation is added only when a write begins a line, so several Write calls share one indented
 * line. StartBlock and EndBlock each move the level by one and must be paired. A separate name set
 * lets callers emit each method once.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MivoRia.Common.Core.Utility
    {
    public class SimpleCodeBuilder
        {
        private HashSet<string> _methods = new HashSet<string>();
        private StringBuilder   _builder = new StringBuilder();

        private const string Indent = "    ";

        public int Indents
            {
            get;
            private set;
            }

        /// <summary>
        /// HashSet.Add returns false when the name is already present, so a second call with the
        /// same name reports false and the caller can skip that method.
        /// </summary>
        public bool TryAddMethod(string methodName) => _methods.Add(methodName);

        public SimpleCodeBuilder IncrementIndent()
            {
            Indents++;
            return this;
            }

        public SimpleCodeBuilder DecrementIndent()
            {
            Indents--;

            return this;
            }

        /// <summary>
        /// When Indents is zero or below, the loop appends nothing, so an unmatched DecrementIndent
        /// yields unindented text rather than an error.
        /// </summary>
        public SimpleCodeBuilder WriteIndent()
            {
            // Indents only at the start of a line, so text written after Write goes on the same line.
            if (_builder.Length == 0 || _builder[_builder.Length - 1] == '\n')
                for (int i = 0; i < Indents; i++)
                    _builder.Append(Indent);

            return this;
            }

        public SimpleCodeBuilder Write(string s)
            {
            WriteIndent();
            _builder.Append(s);
            return this;
            }

        /// <summary>
        /// Ends the line without writing an indent; the next write indents because the buffer then
        /// ends with '\n'.
        /// </summary>
        public SimpleCodeBuilder NewLine()
            {
            _builder.AppendLine(string.Empty);

            return this;
            }

        public SimpleCodeBuilder WriteLine(string s = null)
            {
            if (s != null)
                {
                WriteIndent();
                _builder.AppendLine(s);
                }
            else
                _builder.AppendLine(string.Empty);

            return this;
            }

        public SimpleCodeBuilder WriteLines(string s)
            {
            // For example, "a\r\nb\n" splits into "a\r", "b" and "". TrimEnd strips the '\r', and
            // the trailing empty piece still becomes an indented blank line.
            var lines = s.Split('\n');
            foreach (var line in lines)
                WriteLine(line.TrimEnd());

            return this;
            }

        public SimpleCodeBuilder StartBlock()
            {
            WriteLine("{");
            IncrementIndent();

            return this;
            }

        public SimpleCodeBuilder EndBlock()
            {
            DecrementIndent();
            WriteLine("}");

            return this;
            }
        /// <summary>
        /// Each clause is written as one line, one level deeper than the if line, and no braces are
        /// added.
        /// </summary>
        public SimpleCodeBuilder WriteIfThenElse(string ifClause, string thenClause, string elseClause)
            {
            WriteLine(ifClause);
            IncrementIndent();
            WriteLine(thenClause);
            DecrementIndent();

            WriteLine("else");
            IncrementIndent();
            WriteLine(elseClause);
            DecrementIndent();

            return this;
            }

        public SimpleCodeBuilder WriteIfThen(string ifClause, string thenClause)
            {
            WriteLine(ifClause);
            IncrementIndent();
            WriteLine(thenClause);
            DecrementIndent();

            return this;
            }

        public override string ToString()
            {
            return _builder.ToString();
            }
        }
    }
