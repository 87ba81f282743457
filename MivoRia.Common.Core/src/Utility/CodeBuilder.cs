/*
 * Keeps one SimpleCodeBuilder per class name and routes writing calls to whichever one is current.
 * PushCodeBuilder and PopCodeBuilder manage a stack of class names, so generating one class can
 * nest inside another. Every write method forwards to the builder for the name on top of that
 * stack, so it must run between a push and its matching pop. GetByNamespace gathers the text of
 * all builders grouped by namespace, while imports collected through AddImport are kept separately
 * for GetUsings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MivoRia.Common.Core.Utility
{
	public class CodeBuilder
	{
		/// <summary>
		/// Starts at 1, and Interlocked.Increment returns the new value, so the first id handed out
		/// is 2 and concurrent callers never receive the same id.
		/// </summary>
		private int _uniqueId = 1;

		private Dictionary<string, SimpleCodeBuilder> _dictionary = new Dictionary<string, SimpleCodeBuilder>();
		private HashSet<string> _hashSetUsings = new HashSet<string>();

		private Stack<string> _stack = new Stack<string>();

		/// <summary>
		/// Null before the first push and after the last pop; the forwarding methods below then
		/// throw NullReferenceException.
		/// </summary>
		private SimpleCodeBuilder _currentBuilder;

		public int GetUniqueId()
		{
			return Interlocked.Increment(ref _uniqueId);
		}

		public string[] GetKeys()
		{
			return _dictionary.Keys.ToArray();
		}

		public string[] GetUsings()
		{
			return _hashSetUsings.ToArray();
		}

		public void AddImport(string nameSpace)
		{
			_hashSetUsings.Add(nameSpace);
		}

		public void AddImport(System.Type type)
		{
			AddImport(type.Namespace);

			// Also adds the namespace of each public instance property's type, since generated
			// code may name those types. The HashSet drops duplicates.
			var namespaces = type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public)
				.Select(property => property.PropertyType.Namespace);
			foreach (var ns in namespaces)
			{
				AddImport(ns);
			}
		}

		public SimpleCodeBuilder GetCodeBuilder(string className)
		{
			// Names without a dot are rejected because GetByNamespace splits every key at its last
			// dot into namespace and class.
			if (className.Contains('.') == false)
			{
				throw CodeBuilderException.ClassHasNoNamespace(className);
			}

			SimpleCodeBuilder codeWriter;
			if (_dictionary.TryGetValue(className, out codeWriter) == false)
			{
				codeWriter = new SimpleCodeBuilder();
				_dictionary[className] = codeWriter;
			}

			return codeWriter;
		}

		public Dictionary<string, string[]> GetByNamespace()
		{
			return _dictionary
				.Select(keyValue =>
				{
					// Assume "Namespace.ClassName" is the format
					var name = keyValue.Key;
					var index = name.LastIndexOf('.');
					// "A.B.Person" splits at the last dot into namespace "A.B" and class "Person".
					// Builders sharing a namespace end up in one array of generated texts.
					return (ns: name.Substring(0, index), className: name.Substring(index + 1), builder: keyValue.Value);
				})
				.GroupBy(tuple => tuple.ns)
				.ToDictionary(g => g.Key, g => g.Select(tuple => tuple.builder.ToString()).ToArray());
		}

		// Returns true when its a new builder was created for this class name.
		// I.e. when it needs to be generated to file.
		public bool PushCodeBuilder(string className)
		{
			// Looking up or creating the builder also makes it current, so writes go to it until
			// the matching pop.
			var isNew = _dictionary.TryGetValue(className, out _currentBuilder) == false;
			if (isNew)
			{
				_currentBuilder = new SimpleCodeBuilder();
				_dictionary[className] = _currentBuilder;
			}

			_stack.Push(className);
			return isNew;
		}

		public void PopCodeBuilder(string className)
		{
			// The name is popped before it is compared, so on a mismatch that entry is already
			// gone and the current builder is left as it was when the exception is thrown.
			var theClassName = _stack.Pop();
			if (className != theClassName)
			{
				throw CodeBuilderException.InvalidPop(theClassName, className);
			}

			// Restores the builder of the enclosing class, or none when the outermost class was
			// popped.
			if (_stack.Count > 0)
			{
				_currentBuilder = _dictionary[_stack.Peek()];
			}
			else
			{
				_currentBuilder = null;
			}
		}

		public bool TryAddMethod(string methodName)
		{
			return _currentBuilder.TryAddMethod(methodName);
		}

		public SimpleCodeBuilder IncrementIndent()
		{
			return _currentBuilder.IncrementIndent();
		}

		public SimpleCodeBuilder DecrementIndent()
		{
			return _currentBuilder.DecrementIndent();
		}

		public SimpleCodeBuilder WriteIndent()
		{
			return _currentBuilder.WriteIndent();
		}

		public SimpleCodeBuilder Write(string s)
		{
			return _currentBuilder.Write(s);
		}

		public SimpleCodeBuilder NewLine()
		{
			return _currentBuilder.NewLine();
		}

		public SimpleCodeBuilder WriteLine(string s = null)
		{
			return _currentBuilder.WriteLine(s);
		}

		public SimpleCodeBuilder WriteLines(string s)
		{
			return _currentBuilder.WriteLines(s);
		}

		public SimpleCodeBuilder StartBlock()
		{
			return _currentBuilder.StartBlock();
		}

		public SimpleCodeBuilder EndBlock()
		{
			return _currentBuilder.EndBlock();
		}

		public SimpleCodeBuilder WriteIfThenElse(string ifClause, string thenClause, string elseClause)
		{
			return _currentBuilder.WriteIfThenElse(ifClause, thenClause, elseClause);
		}

		public SimpleCodeBuilder WriteIfThen(string ifClause, string thenClause)
		{
			return _currentBuilder.WriteIfThen(ifClause, thenClause);
		}

		public override string ToString()
		{
			// Returns only the current builder's text; GetByNamespace covers all builders.
			return _currentBuilder.ToString();
		}
	}

	public class CodeBuilderException : System.Exception
	{
		private CodeBuilderException(string message) : base(message)
		{
		}

		public static CodeBuilderException ClassHasNoNamespace(string className)
		{
			return new CodeBuilderException("Error for className=" + className + ". All class names must have a namespace.");
		}

		public static CodeBuilderException InvalidPop(string poppedClassName, string expectedClassName)
		{
			return new CodeBuilderException("The popped class name was not expected: poppped className=" + poppedClassName + ", expected className=" + expectedClassName + ".");
		}
	}
}
