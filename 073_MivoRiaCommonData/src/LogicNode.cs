/*
 * Parses infix logic and arithmetic text into a tree of LogicNode objects and evaluates it. The
 * public Parse trims the text. The recursive private Parse then scans it character by character
 * with one shared cursor and one shared parenthesis stack. CreateOperand turns buffered text into
 * operands, CreateOperator puts a new operator node over what was parsed so far and recurses for
 * its right side, and MinimizeOperands afterwards collapses wrapper nodes and merges ternaries.
 * Callers bind variable operands through one of the Apply methods; IsTrue or GetValue then
 * evaluates each child, combines the values by the node's function, ternary or binary rule, and
 * applies the unary operator last. HandleMacroUsingIf picks among macro-expanded condition and
 * result pairs using parsed conditions, while HandleMacroUsingSwitch picks by plain text equality.
 */
#region using statements

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.System;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

#endregion

namespace MivoRia.Common.Data {
	#region LogicNode

	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	public class LogicNode : ICloneable {

		#region Constructors

		/// <summary>
		/// 
		/// </summary>
		static LogicNode() {
			// Built-in function table keyed by lowercase name. IsValidFunction and
			// GetFunctionDelegate lowercase the name found in the expression with ToLowerInvariant
			// before looking here, so MAX(1, 2) and max(1, 2) both resolve, but a key added with
			// capitals would never match. The caller's extra table is consulted only when the name
			// is missing here, so a built-in name cannot be replaced from outside.
			DictionaryStringToFunctionDelegate = new Dictionary<string, LogicNodeFunction>(29) {
				{ "asdatetime", LogicNodeFunctionAsDateTime },
				{ "aslong", LogicNodeFunctionAsLong },
				{ "addminutes", LogicNodeFunctionAddMinutes },
				{ "average", LogicNodeFunctionAverage },
				{ "ceiling", LogicNodeCeiling },
				{ "coalesce", LogicNodeCoalesce },
				{ "concat", LogicNodeFunctionConcat },
				{ "contains", LogicNodeFunctionContains },
				{ "datetostring", LogicNodeDateToString },
				{ "floor", LogicNodeFloor },
				{ "ifthenelse", LogicNodeIfThenElse },
				{ "indexof", LogicNodeFunctionIndexOf },
				{ "isnull", LogicNodeFunctionIsNull },
				{ "lastindexof", LogicNodeFunctionLastIndexOf },
				{ "length", LogicNodeFunctionLength },
				{ "max", LogicNodeMax },
				{ "maxdate", LogicNodeMaxDate },
				{ "min", LogicNodeMin },
				{ "mindate", LogicNodeMinDate },
				{ "rangeminutes", LogicNodeFunctionRangeMinutes },
				{ "round", LogicNodeRound },
				{ "substring", LogicNodeFunctionSubstring }
			};
		}

		/// <summary>
		/// 
		/// </summary>
		public LogicNode() {
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="copyFrom"></param>
		public LogicNode(LogicNode copyFrom) {

			// Deep copy: scalar fields and the function delegate are copied as they are, operands
			// are rebuilt through the LogicNodeOperand copy constructor, and each child is copied
			// recursively. The evaluation buffer _values and _parentNode are not copied, so the
			// copy starts with a fresh buffer and stays a root until another node adds it.
			_acceptNullOperandsDuringEvaluations = copyFrom._acceptNullOperandsDuringEvaluations;
			_function = copyFrom._function;
			_functionName = copyFrom._functionName;
			_operatorBinary = copyFrom._operatorBinary;
			_operatorTernary = copyFrom._operatorTernary;
			_operatorUnary = copyFrom._operatorUnary;

			if (copyFrom._operandLeft != null)
				_operandLeft = new LogicNodeOperand(copyFrom._operandLeft);

			if (copyFrom._operandRight != null)
				_operandRight = new LogicNodeOperand(copyFrom._operandRight);

			// Children go through AddChildNode so each copied child points back at this new node
			// rather than at the source node; a null or empty source list leaves _childNodes null,
			// as on a leaf.
			var count = (copyFrom._childNodes?.Count ?? 0);
			if (0 < count) {
				_childNodes = new List<LogicNode>(count);
				foreach (var node in copyFrom._childNodes)
					AddChildNode(new LogicNode(node));
			}

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="isNegated"></param>
		public LogicNode(bool isNegated) {
			// The IsBooleanNegated setter only acts on a node without a unary operator; on a new
			// node true sets BooleanNegate and false leaves None.
			IsBooleanNegated = isNegated;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="operatorUnary"></param>
		public LogicNode(UnaryOperatorType operatorUnary) {
			_operatorUnary = operatorUnary;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="operatorBinary"></param>
		public LogicNode(BinaryOperatorType operatorBinary) {
			_operatorBinary = operatorBinary;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="operatorTernary"></param>
		public LogicNode(TernaryOperatorType operatorTernary) {
			// A ternary node carries no binary operator. IsTrue and GetValue check the ternary
			// type before the binary operator, while ToString checks the binary operator first.
			_operatorTernary = operatorTernary;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="operandLeft"></param>
		/// <param name="operatorBinary"></param>
		/// <param name="operandRight"></param>
		public LogicNode(LogicNodeOperand operandLeft, BinaryOperatorType operatorBinary, LogicNodeOperand operandRight)
			: this(operandLeft, operatorBinary, operandRight, false) {
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="operandLeft"></param>
		/// <param name="operatorBinary"></param>
		/// <param name="operandRight"></param>
		/// <param name="isNegated"></param>
		public LogicNode(LogicNodeOperand operandLeft, BinaryOperatorType operatorBinary, LogicNodeOperand operandRight, bool isNegated) {
			// Operands are stored by reference, not copied, so the Apply methods later act on the
			// same LogicNodeOperand objects the caller passed in.
			_operandLeft = operandLeft;
			_operatorBinary = operatorBinary;
			_operandRight = operandRight;
			IsBooleanNegated = isNegated;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nodeLeft"></param>
		/// <param name="isAnded"></param>
		/// <param name="nodeRight"></param>
		public LogicNode(LogicNode nodeLeft, bool isAnded, LogicNode nodeRight)
			: this(nodeLeft, isAnded, nodeRight, false) {
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nodeLeft"></param>
		/// <param name="isAnded"></param>
		/// <param name="nodeRight"></param>
		/// <param name="isNegated"></param>
		public LogicNode(LogicNode nodeLeft, bool isAnded, LogicNode nodeRight, bool isNegated) {

			// isAnded chooses between BooleanAnd and BooleanOr. AddChildNode writes the child's
			// parent pointer, so passing a null node throws NullReferenceException.
			_operatorBinary = (isAnded ? BinaryOperatorType.BooleanAnd : BinaryOperatorType.BooleanOr);
			IsBooleanNegated = isNegated;

			AddChildNode(nodeLeft);
			AddChildNode(nodeRight);

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nodeLeft"></param>
		/// <param name="operatorBinary"></param>
		/// <param name="nodeRight"></param>
		/// <param name="operatorUnary"></param>
		public LogicNode(LogicNode nodeLeft, BinaryOperatorType operatorBinary, LogicNode nodeRight, UnaryOperatorType operatorUnary = UnaryOperatorType.None) {

			_operatorBinary = operatorBinary;
			// The unary operator is stored directly, so any of the three unary kinds can be set
			// here, unlike the IsBooleanNegated setter, which leaves an existing one in place.
			_operatorUnary = operatorUnary;

			AddChildNode(nodeLeft);
			AddChildNode(nodeRight);

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="childNodes"></param>
		/// <param name="isAnded"></param>
		public LogicNode(List<LogicNode> childNodes, bool isAnded)
			: this(childNodes, isAnded, false) {
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="childNodes"></param>
		/// <param name="isAnded"></param>
		/// <param name="isNegated"></param>
		public LogicNode(List<LogicNode> childNodes, bool isAnded, bool isNegated) {
			_operatorBinary = (isAnded ? BinaryOperatorType.BooleanAnd : BinaryOperatorType.BooleanOr);
			IsBooleanNegated = isNegated;
			// The list is kept as given, not copied, and unlike AddChildNode the children's parent
			// pointers are not set; later changes to the caller's list change this node too.
			_childNodes = childNodes;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="childNodes"></param>
		/// <param name="binaryOperator"></param>
		/// <param name="unaryOperator"></param>
		public LogicNode(List<LogicNode> childNodes, BinaryOperatorType binaryOperator, UnaryOperatorType unaryOperator = UnaryOperatorType.None) {
			_operatorBinary = binaryOperator;
			_operatorUnary = unaryOperator;
			_childNodes = childNodes;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="childNodes"></param>
		/// <param name="functionName"></param>
		/// <param name="dictionaryAdditionalFunctions"></param>
		public LogicNode(List<LogicNode> childNodes, string functionName, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions = null) {
			_functionName = functionName;
			// The delegate is resolved once here. An unknown name leaves _function null, so
			// HasFunction is false and the node is evaluated as a plain operator node even though
			// _functionName is kept.
			_function = GetFunctionDelegate(functionName, dictionaryAdditionalFunctions);
			_childNodes = childNodes;
		}

		#endregion

		#region Constant Data

		/// <summary>
		/// 
		/// </summary>
		private const string InvalidParsedCharacterFormat = "An invalid character '{0}' was found at character position {1} during 'LogicNode.LegacyParse' call.";
		/// <summary>
		/// Indexed by (int)BinaryOperatorType in ToString, so the order must follow the enum
		/// exactly, and index 0 (None) prints nothing. Example: BitwiseShiftLeft has the value 17,
		/// which selects "&lt;&lt;".
		/// </summary>
		private static readonly string[] BinaryOperatorTypeStrings = { string.Empty, "&&", "||", "==", "!=", "<", "<=", ">", ">=", "+", "-", "*", "/", "%", "&", "|", "^", "<<", ">>", "=~" };
		/// <summary>
		/// Indexed by (int)UnaryOperatorType: BooleanNegate gives "!", BitwiseComplement gives "~"
		/// and MathNegate gives "-".
		/// </summary>
		private static readonly string[] UnaryOperatorTypeStrings = { string.Empty, "!", "~", "-" };

		/// <summary>
		/// 
		/// </summary>
		private static readonly Regex RegexPatternMatchWithSlashes = new Regex(@"^\/(.+)\/(\S*)$", RegexOptions.Compiled);
		/// <summary>
		/// Used by CreateOperand to strip delimiters from a =~ operand. The slash form captures the
		/// pattern between the first and last slash plus any trailing non-space flags, so /ab+c/i
		/// yields ab+c and i. This quote form accepts either quote character at each end, so 'ab+c'
		/// yields ab+c.
		/// </summary>
		private static readonly Regex RegexPatternMatchWithQuotes = new Regex(@"^['""](.+)['""]$", RegexOptions.Compiled);

		/// <summary>
		/// 
		/// </summary>
		private static readonly Dictionary<string, LogicNodeFunction> DictionaryStringToFunctionDelegate;

		#endregion

		#region Data members - private

		/// <summary>
		/// 
		/// </summary>
		private bool _acceptNullOperandsDuringEvaluations;

		/// <summary>
		/// 
		/// </summary>
		private BinaryOperatorType _operatorBinary;

		/// <summary>
		/// 
		/// </summary>
		private List<LogicNode> _childNodes;

		/// <summary>
		/// 
		/// </summary>
		private LogicNode _parentNode;

		/// <summary>
		/// 
		/// </summary>
		private LogicNodeFunction _function;

		/// <summary>
		/// 
		/// </summary>
		private LogicNodeOperand _operandLeft;

		/// <summary>
		/// 
		/// </summary>
		private LogicNodeOperand _operandRight;

		/// <summary>
		/// 
		/// </summary>
		private object[] _values;

		/// <summary>
		/// 
		/// </summary>
		private string _functionName;

		/// <summary>
		/// 
		/// </summary>
		private TernaryOperatorType _operatorTernary;

		/// <summary>
		/// 
		/// </summary>
		private UnaryOperatorType _operatorUnary;

		#endregion

		#region Data members - public

		/// <summary>
		/// 
		/// </summary>
		public bool AcceptNullOperandsDuringEvaluations {
			get { return _acceptNullOperandsDuringEvaluations; }
			// Setting the flag pushes it down to every existing descendant, because GetValue and
			// GetComparisonOperationValue at each node read that node's own copy. Children added
			// after the assignment keep their own value, so set it once the tree is complete, as
			// HandleMacroUsingIf does right after Parse.
			set {
				_acceptNullOperandsDuringEvaluations = value;

				for (int index = CountChildNodes; index-- > 0;)
					_childNodes[index].AcceptNullOperandsDuringEvaluations = _acceptNullOperandsDuringEvaluations;

			}
		}

		/// <summary>
		/// 
		/// </summary>
		public List<LogicNode> ChildNodes {
			get { return _childNodes; }
			// The setter replaces the list without setting the children's parent pointers. IsTrue
			// and GetValue allocate _values once, sized to the child count at the first
			// evaluation, so the count must not grow after that.
			set { _childNodes = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public int CountChildNodes {
			// Zero when no list exists, which sends evaluation and the Apply methods down their
			// leaf path.
			get { return (_childNodes?.Count ?? 0); }
		}

		/// <summary>
		/// 
		/// </summary>
		private bool HasFunction {
			get { return (_function != null); }
		}

		/// <summary>
		/// 
		/// </summary>
		private bool HasOperandLeft {
			get { return (_operandLeft != null); }
		}

		/// <summary>
		/// 
		/// </summary>
		private bool HasOperandLeftNoOperandRight {
			// True for a leaf holding exactly one operand. CreateOperator uses it to decide
			// whether a just-finished operand should join the pending operator node instead of the
			// new one.
			get { return (HasOperandLeft && !HasOperandRight); }
		}

		/// <summary>
		/// 
		/// </summary>
		private bool HasOperandRight {
			get { return (_operandRight != null); }
		}

		/// <summary>
		/// 
		/// </summary>
		private bool HasOperatorBinary {
			get { return (BinaryOperatorType.None != _operatorBinary); }
		}

		/// <summary>
		/// 
		/// </summary>
		private bool HasOperatorTernary {
			get { return (TernaryOperatorType.None != _operatorTernary); }
		}

		/// <summary>
		/// 
		/// </summary>
		private bool HasOperatorUnary {
			get { return (UnaryOperatorType.None != _operatorUnary); }
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsBitwiseComplimented {
			get { return (UnaryOperatorType.BitwiseComplement == _operatorUnary); }
			set {
				// Sets the complement only when no unary operator exists yet. False never clears
				// anything, so a node keeps at most one unary operator and the first one set wins.
				if (value && !HasOperatorUnary)
					_operatorUnary = UnaryOperatorType.BitwiseComplement;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsBooleanNegated {
			get { return (UnaryOperatorType.BooleanNegate == _operatorUnary); }
			set {

				// True only sets BooleanNegate on a node without a unary operator, but false
				// clears any unary operator, including a bitwise complement or a math negation.
				// The parser relies on the clearing when it turns a prefix '!' followed by '='
				// into not-equal.
				if (value) {
					if (!HasOperatorUnary)
						_operatorUnary = UnaryOperatorType.BooleanNegate;
				}
				else if (HasOperatorUnary) {
					_operatorUnary = UnaryOperatorType.None;
				}

			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsMathNegated {
			get { return (UnaryOperatorType.MathNegate == _operatorUnary); }
			set {
				// Same rule as IsBitwiseComplimented: it sets the value only when no unary
				// operator exists, and false is ignored.
				if (value && !HasOperatorUnary)
					_operatorUnary = UnaryOperatorType.MathNegate;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public bool IsOperator {
			// Same test as HasOperatorBinary; a ternary or function node without a binary operator
			// reports false.
			get { return (BinaryOperatorType.None != _operatorBinary); }
		}

		/// <summary>
		/// 
		/// </summary>
		public LogicNodeOperand OperandLeft {
			get { return _operandLeft; }
			set { _operandLeft = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public LogicNodeOperand OperandRight {
			get { return _operandRight; }
			set { _operandRight = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public BinaryOperatorType OperatorBinary {
			get { return _operatorBinary; }
			set { _operatorBinary = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public TernaryOperatorType OperatorTernary {
			get { return _operatorTernary; }
			set { _operatorTernary = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public UnaryOperatorType OperatorUnary {
			get { return _operatorUnary; }
			set { _operatorUnary = value; }
		}

		/// <summary>
		/// 
		/// </summary>
		public LogicNode ParentNode {
			// Set only by AddChildNode. Nodes given through a list constructor or the ChildNodes
			// setter keep whatever parent they had. MinimizeOperands reads it when regrouping
			// ternaries.
			get { return _parentNode; }
		}

		#endregion

		#region Types

		/// <summary>
		/// 
		/// </summary>
		/// <param name="associatedObject"></param>
		/// <returns></returns>
		public delegate object LogicNodeAssociatedObjectDeterminationDelegate(object associatedObject);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public delegate object LogicNodeFunction(object[] parameters);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="variableName"></param>
		/// <returns></returns>
		public delegate object LogicNodeVariableDeterminationDelegate(string variableName);

		/// <summary>
		/// 
		/// </summary>
		public enum BinaryOperatorType {
			/// <summary>
			/// The numeric values index BinaryOperatorTypeStrings, so a new member must be added in
			/// step with that array.
			/// </summary>
			None,
			BooleanAnd,
			BooleanOr,
			BooleanEqualTo,
			BooleanNotEqualTo,
			BooleanLessThan,
			BooleanLessThanOrEqualTo,
			BooleanGreaterThan,
			BooleanGreaterThanOrEqualTo,
			MathAdd,
			MathSubtract,
			MathMultiply,
			MathDivide,
			MathModulo,
			BitwiseAnd,
			BitwiseOr,
			BitwiseXor,
			BitwiseShiftLeft,
			BitwiseShiftRight,
			RegexMatch
		}

		/// <summary>
		/// 
		/// </summary>
		private enum NodeType {
			/// <summary>
			/// Tells a recursive Parse call when to stop. Root does not stop at a closing
			/// parenthesis. FirstChild parses to the end of its group or text. SecondChild, used
			/// for a right-hand side right after a finished operand, stops as soon as one number or
			/// whitespace-terminated operand is complete.
			/// </summary>
			Root,
			FirstChild,
			SecondChild
		}

		/// <summary>
		/// 
		/// </summary>
		private enum OperandType {
			/// <summary>
			/// Tells what the scanner is building in sbOperandString, which CreateOperand turns
			/// into a value. FixedString, VariableName and RegexMatch keep appending characters
			/// that would otherwise be operators.
			/// </summary>
			None,
			FixedNumeric,
			FixedString,
			VariableName,
			RegexMatch
		}

		/// <summary>
		/// 
		/// </summary>
		public enum TernaryOperatorType {
			/// <summary>
			/// If marks a node built at '?' and Else marks one built at ':'. MinimizeOperands
			/// merges them into one If node with condition, then and else children.
			/// </summary>
			None,
			If,
			Else
		}

		/// <summary>
		/// 
		/// </summary>
		public enum UnaryOperatorType {
			/// <summary>
			/// The values index UnaryOperatorTypeStrings.
			/// </summary>
			None,
			BooleanNegate,
			BitwiseComplement,
			MathNegate
		}

		#endregion

		#region Methods - Static

		/// <summary>
		/// 
		/// </summary>
		/// <param name="logic"></param>
		/// <param name="dictionaryAdditionalFunctions"></param>
		/// <param name="useLegacyParsing"></param>
		/// <returns></returns>
		public static LogicNode Parse(string logic, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions = null, bool useLegacyParsing = true) {
			// Passes the text and the extra function table to LegacyParse, which returns null for
			// null or whitespace-only text.
			return LegacyParse(logic, dictionaryAdditionalFunctions);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="logic"></param>
		/// <param name="dictionaryAdditionalFunctions"></param>
		/// <returns></returns>
		protected static LogicNode LegacyParse(string logic, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions = null) {

			// tokenIndex is the cursor into the text. It is passed by reference through every
			// recursive Parse and CreateOperator call, so each continues where the last one
			// stopped.
			int tokenIndex = 0;
			LogicNode tokenRootResult = null;

			if (logic != null) {

				// Trimming first means whitespace-only input yields null instead of an empty node,
				// and leading spaces never reach the scanner.
				logic = logic.Trim();

				var count = logic.Length;
				if (0 < count) {
					bool tokenIsDoneViaGroup;
					tokenRootResult = Parse(null, logic, ref tokenIndex, NodeType.Root, out tokenIsDoneViaGroup, dictionaryAdditionalFunctions);
					// Passed by reference because minimization can replace the root. For (a == 1)
					// the root is a wrapper with one child, and that child becomes the new root.
					MinimizeOperands(ref tokenRootResult);
				}

			}

			return tokenRootResult;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="value"></param>
		/// <param name="unaryOperator"></param>
		/// <returns></returns>
		public static object GetUnaryOperatorValue(object value, UnaryOperatorType unaryOperator) {

			// Applies a unary operator by round-tripping the value through ToString and TryParse.
			// Text that does not parse comes back unchanged, null stays null, and the type can
			// change: MathNegate on the long 5 gives the double -5, BitwiseComplement on 5 gives
			// the long -6, and BooleanNegate on true gives false.
			var result = value;

			if (value != null && UnaryOperatorType.None != unaryOperator) {
				switch (unaryOperator) {
					case UnaryOperatorType.BooleanNegate:
						if (bool.TryParse(value.ToString(), out var data))
							result = !data;
						break;
					case UnaryOperatorType.BitwiseComplement:
						if (long.TryParse(value.ToString(), out long data1))
							result = ~data1;
						break;
					case UnaryOperatorType.MathNegate:
						// This double.TryParse overload uses the current culture, which matches
						// the culture double.ToString used to produce the text.
						if (double.TryParse(value.ToString(), out double data2))
							result = -data2;
						break;
				}
			}

			return result;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="variableName"></param>
		/// <returns></returns>
		private static object ConvertVariableNameToValue(string variableName) {
			// Used as the variable delegate in HandleMacroUsingIf; it returns the name itself as
			// the value.
			return variableName;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="delMacro"></param>
		/// <param name="allowReturnOfNull"></param>
		/// <param name="acceptNullOperands"></param>
		/// <returns></returns>
		public static string HandleMacroUsingIf(string[] parameters, StringUtility.MacroDelegate delMacro, bool allowReturnOfNull = false, bool acceptNullOperands = false) {

			// Parameters are condition and result pairs with an optional trailing default, e.g. [x
			// > 1, big, x > 0, small, none]; the first true condition selects its result. A single
			// parameter instead returns the value of its expression as text.
			string text = null;
			int count = (parameters != null ? parameters.Length : 0);

			if (0 < count) {

				List<LogicNode> nodes = new(count);
				LogicNode node;

				// Macro Check

				if (delMacro != null) {
					// Macros are expanded in place, so the caller's array holds the expanded
					// strings afterwards. Expansion comes before parsing so the conditions see the
					// substituted values.
					for (int index = 0; index < count; index++) {
						parameters[index] = StringUtility.ComposeMacroData(parameters[index], delMacro);
					}
				}

				try {

					if (1 < count) {

						// Steps through pairs, and the bound count - 1 guarantees that index + 1
						// exists. With five parameters, indices 0 and 2 are tested and index 4 is
						// left for the default.
						for (int index = 0; index < count - 1; index += 2) {

							// A blank condition makes Parse return null, so the next line throws.
							// The catch then ends the whole loop, so later pairs and the default
							// are not reached.
							node = Parse(parameters[index], null);
							node.AcceptNullOperandsDuringEvaluations = acceptNullOperands;
							// The tree is configured before evaluation: the null-operand flag
							// first, then variables are bound through ConvertVariableNameToValue.
							node.ApplyDelegateData(ConvertVariableNameToValue);

							if (node.IsTrue()) {
								text = parameters[index + 1];
								break;
							}

						}

						// An odd count means there is a trailing default. With four parameters and
						// no true condition the result stays null; with five it becomes the fifth
						// parameter.
						if (null == text && 0 != (count % 2))
							text = parameters[count - 1];

					}
					else {

						// With a single parameter GetValue is used rather than IsTrue, so 1 + 2
						// yields the double 3 and its text.
						node = Parse(parameters[0], null);
						node.AcceptNullOperandsDuringEvaluations = acceptNullOperands;
						node.ApplyDelegateData(ConvertVariableNameToValue);

						var o = node.GetValue();
						if (o != null)
							text = o.ToString();

					}

				}
				catch (Exception ex) {

					// Parse and evaluation failures are swallowed and only logged when the logger
					// allows debug output; the result then falls back as for a non-match.
					var logger = LoggerSingleton.ILog;
					if (logger?.AllowDebug ?? false) {
						logger.Debug("LogicNode.HandleMacroUsingIf - {0} - {1}\r\nParameters:  {2}", ex.GetType().Name, ex.Message, string.Join(", ", parameters));					
					}

				}

			}

			// Null becomes empty text unless the caller asked to see null.
			if (!allowReturnOfNull && null == text)
				text = string.Empty;

			return text;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="delMacro"></param>
		/// <param name="treatFirstParameterAsMacro"></param>
		/// <param name="allowReturnOfNull"></param>
		/// <returns></returns>
		public static string HandleMacroUsingSwitch(string[] parameters, StringUtility.MacroDelegate delMacro, bool treatFirstParameterAsMacro = false, bool allowReturnOfNull = false) {

			// parameters[0] is the value to test, followed by value and result pairs, then an
			// optional default when the count is even. Example: [${x}, a, A, b, B, Z] with x
			// expanding to b yields B, and any other value yields Z.
			string text = null;
			int count = (parameters != null ? parameters.Length : 0);

			if (2 < count) {

				var test = parameters[0];
				string testLookup;

				if (delMacro != null) {
					// With treatFirstParameterAsMacro, bare text is passed to delMacro as a macro
					// name itself; text already written in the ${...} form is expanded the normal
					// way instead.
					if (treatFirstParameterAsMacro && (!test.StartsWith("${") || !test.EndsWith("}"))) {
						delMacro(test, null, out testLookup);
					}
					else {
						testLookup = StringUtility.ComposeMacroData(test, delMacro);
					}
				}
				else {
					testLookup = test;
				}

				if (testLookup != null) {

					// Cases start at index 1 in steps of two. Matching is exact, case-sensitive
					// ordinal equality, and the first match wins.
					for (int index = 1; index < count - 1; index += 2) {
						test = parameters[index];
						if (string.Equals(testLookup, test)) {
							text = parameters[index + 1];
							break;
						}
					}

					// An even count leaves the last parameter unpaired as the default. An odd
					// count means no default, so with [t, a, A, b, B] a miss gives empty text.
					if (text == null) text = (count % 2 == 0) ? parameters[count - 1] : string.Empty;
					// Only the chosen result has its macros expanded; results that are not
					// selected are never expanded.
					if (!string.IsNullOrEmpty(text))
						text = StringUtility.ComposeMacroData(text, delMacro);

				}
				else {
					
					// A test value that resolves to null gives empty text even when
					// allowReturnOfNull is set.
					text = string.Empty;

				}

			}
			else if (!allowReturnOfNull) {

				// Fewer than three parameters cannot hold both a test and a case, so the result is
				// empty text, or null when that is allowed.
				text = string.Empty;

			}

			return text;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nodeParent"></param>
		/// <param name="logic"></param>
		/// <param name="index"></param>
		/// <param name="nodeType"></param>
		/// <param name="isDoneViaGroup"></param>
		/// <param name="dictionaryAdditionalFunctions"></param>
		/// <returns></returns>
		private static LogicNode Parse(LogicNode nodeParent, string logic, ref int index, NodeType nodeType, out bool isDoneViaGroup, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions = null) {

			// Each entry stands for an open '(' still waiting for its ')': true when it opened a
			// function's argument list, false for a plain group or a parenthesis inside a name.
			// The stack is shared by reference across the recursion so that a ')' in a nested call
			// can tell which kind it closes.
			Stack<bool> stackIsFunctionParentheses = new();

			return Parse(
				nodeParent,
				logic,
				ref index,
				nodeType,
				out isDoneViaGroup,
				ref stackIsFunctionParentheses,
				dictionaryAdditionalFunctions
			);

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nodeParent"></param>
		/// <param name="logic"></param>
		/// <param name="index"></param>
		/// <param name="nodeType"></param>
		/// <param name="isDoneViaGroup"></param>
		/// <param name="stackIsFunctionParentheses"></param>
		/// <param name="dictionaryAdditionalFunctions"></param>
		/// <param name="parsedFunctionName"></param>
		/// <returns></returns>
		private static LogicNode Parse(
			LogicNode nodeParent,
			string logic,
			ref int index,
			NodeType nodeType,
			out bool isDoneViaGroup,
			ref Stack<bool> stackIsFunctionParentheses,
			Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions = null,
			string parsedFunctionName = null
		) {

			// Scans characters from index until the text ends or the call decides its part is
			// complete. node holds what has been built so far; CreateOperator replaces it with a
			// new operator node that owns it, so the node returned is the top of everything this
			// call parsed.
			LogicNode node = new();
			BinaryOperatorType nextOperator = BinaryOperatorType.None;
			// Allows one '.' per numeric literal; a second one throws.
			bool hasDecimal = false;
			bool isDone = false;
			bool hasFunction = false;
			// Set while inside a quoted argument within a name that has parentheses, so
			// parentheses between those quotes are not counted.
			bool isInFunctionStringTerminator = false;
			// True once the current operand is complete (a closing quote, the end of a number, or
			// whitespace after a name); after that only an operator may follow.
			bool isDoneViaOperand = false;
			char c = '\0';
			char last = c;
			char openQuote = '\0';
			// Counts '(' inside a name that is not a known function. While it is above zero,
			// whitespace and ')' stay part of the name.
			int numVariableParentheses = 0;
			// Holds 1 while inside a /.../ regex literal, which keeps whitespace and ')' inside
			// the pattern. An unescaped closing slash clears it.
			int indexVariableRegexMatchSlash = 0;
			int logicLength = logic.Length;
			OperandType operandType = OperandType.None;
			string functionName = null;
			StringBuilder sbOperandString = new StringBuilder();

			// When the parent is a =~ node, this call is parsing its right side, which is taken as
			// a regex operand whatever characters it contains.
			bool isRegexMatchSlash = (nodeParent?.OperatorBinary == BinaryOperatorType.RegexMatch);

			isDoneViaGroup = false;

			if (stackIsFunctionParentheses == null)
				stackIsFunctionParentheses = new();

			while ((!isDone) && (index < logicLength)) {

				last = c;
				// index is advanced before the switch, so inside every case logic[index] is the
				// character after c. The two-character operator checks read it as a lookahead.
				c = logic[index++];

				// On a =~ right side, leading whitespace is skipped and the first other character
				// begins the pattern even if it is an operator character; a leading '/' switches
				// on the slash tracking.
				if (isRegexMatchSlash && sbOperandString.Length == 0) {

					if (!char.IsWhiteSpace(c)) {

						operandType = OperandType.RegexMatch;
						sbOperandString.Append(c);

						if (c == '/') indexVariableRegexMatchSlash = 1;

					}

					continue;

				}

				switch (c) {

					case '&':

						// && needs a ready operand and a second '&'. IsReadyForOperator also
						// checks index < length, which keeps the lookahead in range, and the extra
						// increment of 1 skips the second '&'.
						if (IsReadyForOperator(isDoneViaOperand, operandType, index, logicLength) && logic[index].Equals('&')) {
							CreateOperator(nodeParent, ref node, BinaryOperatorType.BooleanAnd, 1, sbOperandString, ref isDoneViaOperand, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions: dictionaryAdditionalFunctions);
							// In a nested call, when the right-hand parse ended by closing a
							// group, this call ends too so the caller sees the end of the group.
							if (NodeType.Root != nodeType && isDoneViaGroup)
								isDone = true;

						}
						else if (!isDoneViaOperand && IsReadyForOperator(isDoneViaOperand, operandType, index, logicLength)) {
							// A single '&' is bitwise AND only while the current operand is still
							// open, as in a&b. Once whitespace or the end of a number has closed
							// the operand, this branch does not apply.
							CreateOperator(nodeParent, ref node, BinaryOperatorType.BitwiseAnd, 0, sbOperandString, ref isDoneViaOperand, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions: dictionaryAdditionalFunctions);
							if (NodeType.Root != nodeType && isDoneViaGroup)
								isDone = true;
						}
						else if (!isDoneViaOperand && IsOperandTypeFixedStringOrVariableName(operandType)) {
							sbOperandString.Append(c);
						}
						else {
							throw new LogicNodeException(GetExceptionMessage(c, index));
						}


						break;

					case 'A':
					case 'a':

						// We check to see whether we are in the process of composing a fixed string or variable name.  If we are then all characters encountered at 
						// this point should be appended to our operand value string, otherwise we need to check to see if we encounted an operator.  If we move forward
						// and check the following two characters of our logic string in the 'if' below we can determine if the next two characters are ND and that 
						// they are either followed by a white space character.  Only in that case will a logical 'AND' operator be set.  This avoids the case of having 
						// a fixed string or variable name that contains these characters from being interpretted as an operator.

						if (!isDoneViaOperand && IsOperandTypeFixedStringOrVariableName(operandType)) {

							sbOperandString.Append(c);

						}
						else if (
							IsReadyForOperator(isDoneViaOperand, operandType, index, logicLength) &&
							((index + 2) < logicLength) &&
							(logic[index].Equals('n') || logic[index].Equals('N')) &&
							(logic[index + 1].Equals('d') || logic[index + 1].Equals('D')) &&
							char.IsWhiteSpace(logic[index + 2])
						) {
							// and needs an 'n' or 'N', then a 'd' or 'D', then a whitespace
							// character. The extra increment of 3 skips nd and that whitespace; in
							// x and y, index points at n after the a is read and moves on to y.
							CreateOperator(nodeParent, ref node, BinaryOperatorType.BooleanAnd, 3, sbOperandString, ref isDoneViaOperand, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions: dictionaryAdditionalFunctions);
							if (NodeType.Root != nodeType && isDoneViaGroup)
								isDone = true;

						}
						else if (!isDoneViaOperand && OperandType.None == operandType) {

							// An 'a' with nothing pending starts a name, so andy is read as a
							// variable rather than as and followed by y.
							operandType = OperandType.VariableName;
							sbOperandString.Append(c);

						}
						else {
							throw new LogicNodeException(GetExceptionMessage(c, index));
						}

						break;

					case '|':

						if (IsReadyForOperator(isDoneViaOperand, operandType, index, logicLength) && logic[index].Equals('|')) {
							// || mirrors && with the same lookahead and an increment of 1.
							CreateOperator(nodeParent, ref node, BinaryOperatorType.BooleanOr, 1, sbOperandString, ref isDoneViaOperand, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions: dictionaryAdditionalFunctions);
							if (NodeType.Root != nodeType && isDoneViaGroup)
								isDone = true;

						}
						else if (!isDoneViaOperand && IsOperandTypeFixedStringOrVariableName(operandType)) {

							// In certain cases character will be inappropriately interpretted as the operator.  In the case of things like ':'
							// an error will be thrown at a later point inside the parsing call, but for certain other characters like '|'
							// we preemptively check for things like now being inside an "operand", building a finished operand, etc.
							sbOperandString.Append(c);

						}
						else if (!isDoneViaOperand && IsReadyForOperator(isDoneViaOperand, operandType, index, logicLength)) {
							// A lone '|' is bitwise OR under the same open-operand rule as a lone
							// '&'.
							CreateOperator(nodeParent, ref node, BinaryOperatorType.BitwiseOr, 0, sbOperandString, ref isDoneViaOperand, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions: dictionaryAdditionalFunctions);
							if (NodeType.Root != nodeType && isDoneViaGroup)
								isDone = true;
						}
						else {
							throw new LogicNodeException(GetExceptionMessage(c, index));
						}

						break;

					case 'O': 
					case 'o':

						// See similar notes above for the OperandType.None != operandType checking.  Here we use the same principle, but check for two specific
						// characters in sequence to create the "OR" operator type in particular.

						if (!isDoneViaOperand && IsOperandTypeFixedStringOrVariableName(operandType)) {

							sbOperandString.Append(c);

						}
						else if (
							IsReadyForOperator(isDoneViaOperand, operandType, index, logicLength) &&
							(index + 1) < logicLength &&
							(logic[index].Equals('r') || logic[index].Equals('R')) &&
							char.IsWhiteSpace(logic[index + 1])
						) {
							// or needs an 'r' or 'R' followed by whitespace; the increment of 2
							// skips the r and that whitespace.
							CreateOperator(nodeParent, ref node, BinaryOperatorType.BooleanOr, 2, sbOperandString, ref isDoneViaOperand, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions: dictionaryAdditionalFunctions);
							if (NodeType.Root != nodeType && isDoneViaGroup)
								isDone = true;

						}
						else if (!isDoneViaOperand && OperandType.None == operandType) {

							// An 'o' with nothing pending starts a name such as order.
							operandType = OperandType.VariableName;
							sbOperandString.Append(c);

						}
						else {
							throw new LogicNodeException(GetExceptionMessage(c, index));
						}

						break;

					// Conditional operators these are | -- !=,  <,  <=,  =,  >,  >=

					case '!':
					case '<':
					case '=':
					case '>':
						// A '!' before any text, outside a string, negates this node, as in !a or
						// !(a == b). After text it begins !=.
						if (c.Equals('!') && sbOperandString.Length == 0 && !(operandType == OperandType.FixedString)) {
							if (!node.HasOperatorUnary) {
								node.IsBooleanNegated = true;
							}
							else {
								// Only one unary prefix is allowed per node, so !!a and -!a throw.
								throw new LogicNodeException(GetExceptionMessage(c, index));
							}
						}
						else if (IsReadyForOperator(isDoneViaOperand, operandType, index, logicLength)) {

							switch (c) {

								case '<':

									// The lookahead decides between <, <= and <<; index++ consumes
									// the second character of a two-character operator.
									if (logic[index].Equals('=')) {
										nextOperator = BinaryOperatorType.BooleanLessThanOrEqualTo;
										index++;
									}
									else if (logic[index].Equals('<')) {
										nextOperator = BinaryOperatorType.BitwiseShiftLeft;
										index++;
									}
									else {
										nextOperator = BinaryOperatorType.BooleanLessThan;
									}

									break;

								case '>':

									if (logic[index].Equals('=')) {
										nextOperator = BinaryOperatorType.BooleanGreaterThanOrEqualTo;
										index++;
									}
									else if (logic[index].Equals('>')) {
										nextOperator = BinaryOperatorType.BitwiseShiftRight;
										index++;
									}
									else {
										nextOperator = BinaryOperatorType.BooleanGreaterThan;
									}

									break;

								case '!':

									// After an operand, '!' must be followed by '='. index++
									// consumes the next character whatever it is, so a! b throws.
									if (logic[index++].Equals('='))
										nextOperator = BinaryOperatorType.BooleanNotEqualTo;
									else
										throw new LogicNodeException(GetExceptionMessage(c, index));

									break;

								case '=':

									// A lone '.' read as a number cannot be parsed as one, so it
									// is retyped as a name before CreateOperand; otherwise
									// double.Parse would throw on it.
									if (hasDecimal && OperandType.FixedNumeric == operandType && 1 == sbOperandString.Length)
										operandType = OperandType.VariableName;

									// A prefix '!' with nothing buffered, as after the group in
									// (a) != b, is turned into not-equal here and the prefix is
									// cleared. Otherwise = and == both mean equality, and =~ means
									// a regex match.
									if (!node.IsBooleanNegated || sbOperandString.Length > 0) {

										nextOperator = BinaryOperatorType.BooleanEqualTo;

										if (logic[index].Equals('=')) {
											index++;
										}
										else if (logic[index].Equals('~')) {
											nextOperator = BinaryOperatorType.RegexMatch;
											index++;
										}

									}
									else {

										nextOperator = BinaryOperatorType.BooleanNotEqualTo;
										node.IsBooleanNegated = false;

									}

									break;

							}

							// Every branch above either sets nextOperator or throws before this
							// call, so a value from an earlier loop iteration is never reused.
							CreateOperator(nodeParent, ref node, nextOperator, 0, sbOperandString, ref isDoneViaOperand, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions: dictionaryAdditionalFunctions);
							if (NodeType.Root != nodeType && isDoneViaGroup)
								isDone = true;

						}
						else if (!isDoneViaOperand && IsOperandTypeFixedStringOrVariableName(operandType)) {
							
							sbOperandString.Append(c);
						
						}
						else {
							throw new LogicNodeException(GetExceptionMessage(c, index));
						}

						break;

					case '%':
					case '*':
					case '+':
					case '-':
					case '/':
					case '^':

						// A '-' before any text is unary minus on this node, so 5 - -3 parses as 5
						// minus negated 3 and evaluates to 8. After text, '-' is subtraction.
						if (c.Equals('-') && sbOperandString.Length == 0 && OperandType.FixedString != operandType) {

							if (!node.HasOperatorUnary) {
								node.IsMathNegated = true;
							}
							else {
								throw new LogicNodeException(GetExceptionMessage(c, index));
							}

						}
						else if (IsReadyForOperator(isDoneViaOperand, operandType, index, logicLength)) {

							switch (c) {

								case '%':
									nextOperator = BinaryOperatorType.MathModulo;
									break;
								case '*':
									nextOperator = BinaryOperatorType.MathMultiply;
									break;
								case '-':
									nextOperator = BinaryOperatorType.MathSubtract;
									break;
								case '/':
									nextOperator = BinaryOperatorType.MathDivide;
									break;
								// '^' is bitwise XOR, not a power.
								case '^':
									nextOperator = BinaryOperatorType.BitwiseXor;
									break;
								default:
									nextOperator = BinaryOperatorType.MathAdd;
									break;

							}

							// Resulting grouping: 1 + 23 * 2 builds (1 + 23) * 2, and 1 + 2 * 3 -
							// 4 builds (1 + 2) * (3 - 4). There is no precedence between * and +.
							CreateOperator(nodeParent, ref node, nextOperator, 0, sbOperandString, ref isDoneViaOperand, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions: dictionaryAdditionalFunctions);
							if (NodeType.Root != nodeType && isDoneViaGroup)
								isDone = true;

						}
						else if (!isDoneViaOperand && IsOperandTypeFixedStringOrVariableName(operandType)) {
							
							// Inside a regex literal an unescaped '/' ends the slashed part. In
							// a\/b the escaped slash keeps the region open, while the final slash
							// of /ab/i closes it.
							if (c == '/' && 0 < indexVariableRegexMatchSlash && last != '\\')
								indexVariableRegexMatchSlash = 0;
							
							sbOperandString.Append(c);
						
						}
						else {
							throw new LogicNodeException(GetExceptionMessage(c, index));
						}

						break;

					case '~': // Bitwise complement

						if (!isDoneViaOperand && IsOperandTypeFixedStringOrVariableName(operandType)) {

							sbOperandString.Append(c);

						}
						else if (0 == sbOperandString.Length && !node.HasOperatorUnary) {
							// '~' is a prefix bitwise complement only before any text and only
							// when the node has no unary operator yet.
							node.IsBitwiseComplimented = true;
						}
						else {
							throw new LogicNodeException(GetExceptionMessage(c, index));
						}

						break;

					case '?': // if conditional operator
					case ':': // else conditional operator

						if (IsReadyForOperator(isDoneViaOperand, operandType, index, logicLength)) {

							// '?' and ':' build ternary nodes with no binary operator. For c ? x :
							// y this yields an Else node over an If node over c and x, which
							// MinimizeOperands merges into one If node with children c, x and y.
							CreateOperator(
								nodeParent,
								ref node,
								BinaryOperatorType.None,
								0,
								sbOperandString,
								ref isDoneViaOperand,
								ref operandType,
								logic,
								ref index,
								out isDoneViaGroup,
								ref stackIsFunctionParentheses,
								newOpTypeTrinary: (c == '?' ? TernaryOperatorType.If : TernaryOperatorType.Else),
								dictionaryAdditionalFunctions: dictionaryAdditionalFunctions
							);

							if (NodeType.Root != nodeType && isDoneViaGroup)
								isDone = true;

						}
						else if (!isDoneViaOperand && IsOperandTypeFixedStringOrVariableName(operandType)) {
							
							// In certain cases character will be inappropriately interpretted as the operator.  In the case of things like ':'
							// an error will be thrown at a later point inside the parsing call, but for certain other characters like '|'
							// we preemptively check for things like now being inside an "operand", building a finished operand, etc.
							sbOperandString.Append(c);
						
						}
						else {
							throw new LogicNodeException(GetExceptionMessage(c, index));
						}

						break;

					// Fixed string delimiting characters: ' and "
					// Areas of natural consolidation, but we need to consider the following rule set
					//
					// 1. If the character is encountered while not in a fixed string or variable name encapsulation
					//    we should move into a fixed string and treat the character as a string delimiter.
					//
					// 2. If we are already in a filed string and encounter the same delimiter we are already using,
					//    we should close off the fixed string encapsulation and look for an operator.
					//
					// 3. If we are already in a fixed string and encounter the other type of delimiter, we should
					//    treat it as a regular character and append it to our current fixed string.
					//
					// 4. If we are NOT in a fixed string and hit a quote character that is embedded in a variable name,
					//    handle it as a regular character and append it to the variable name, and make sure that character
					//    is increased for appropriate breaking of the :, and ? characters at appropriate function parsing spots.

					case '"':
					case '\'':

						if (!isDoneViaOperand) {

							// A quote with nothing buffered and no quote seen yet opens a fixed
							// string and records which delimiter will close it.
							if (0 == sbOperandString.Length && 0 == openQuote) {

								operandType = OperandType.FixedString;
								openQuote = c;

							}
							else if (OperandType.FixedString == operandType) {

								// The matching delimiter completes the string and the other quote
								// character is kept as text, so 'say "hi"' holds say "hi".
								if (c.Equals(openQuote))
									isDoneViaOperand = true;
								else
									sbOperandString.Append(c);

							}
							else if (OperandType.VariableName == operandType && 0 < numVariableParentheses) {
								// Quotes inside a parenthesised name are kept as text. A quote
								// right after '(' or ',' opens a quoted argument and records its
								// delimiter, and the same delimiter closes it, so parentheses
								// between them are not counted.
								sbOperandString.Append(c);

								if (!isInFunctionStringTerminator) {

									if (last.Equals('(') || last.Equals(',')) {
										isInFunctionStringTerminator = true;
										openQuote = c;
									}
									else if (last.Equals(openQuote)) {
										isInFunctionStringTerminator = true;
									}

								}
								else if (c.Equals(openQuote)) {
									isInFunctionStringTerminator = false;
								}

							}
							else if (OperandType.RegexMatch == operandType) {
								sbOperandString.Append(c);
							}
							else {
								throw new LogicNodeException(GetExceptionMessage(c, index));
							}

						}
						else if (last.Equals(openQuote) && OperandType.FixedString == operandType) {

							// A doubled delimiter inside a fixed string acts as an escaped quote:
							// after 'it' closes, the next quote reopens the string and is kept, so
							// 'it''s' holds it's.
							sbOperandString.Append(c);
							isDoneViaOperand = false;

						}
						else {
							throw new LogicNodeException(GetExceptionMessage(c, index));
						}

						break;

					// Begin grouping or possible function parameters

					case '(':

						if (!isDoneViaOperand) {

							// A '(' after a known function name is handled in two passes. On the
							// first pass the name is still buffered, so index steps back and a
							// nested call is made with parsedFunctionName. That call meets the
							// same '(' with an empty buffer, pushes true, and parses the arguments
							// as its children.
							var usingPreParsedFunctionName = (parsedFunctionName != null && 0 == sbOperandString.Length);
							var functionNameTrimmed = usingPreParsedFunctionName ? parsedFunctionName : sbOperandString.ToString().Trim();

							hasFunction = (usingPreParsedFunctionName || (OperandType.VariableName == operandType && IsValidFunction(functionNameTrimmed, dictionaryAdditionalFunctions)));

							if (hasFunction) {

								functionName = functionNameTrimmed;

								if (!usingPreParsedFunctionName) {

									index = index - 1;
									// The nested call consumes the whole argument list up to the
									// function's ')', so hasFunction is cleared here, and the
									// function node it returns replaces node.
									node = Parse(node, logic, ref index, NodeType.FirstChild, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions: dictionaryAdditionalFunctions, parsedFunctionName: functionName);
									hasFunction = false;

								}
								else {

									stackIsFunctionParentheses.Push(true);

									LogicNode childNode = Parse(null, logic, ref index, NodeType.FirstChild, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions: dictionaryAdditionalFunctions);
									// This is the character the argument parse stopped on. If it
									// was a ',' or the function's own ')', index steps back so
									// this loop reads it again and either starts the next argument
									// or closes the function. In max(a, b) the last argument stops
									// on ')', which this loop then reads to pop the true entry.
									char childNodeEndChar = (index > 0 ? logic[index - 1] : '\0');

									if (',' == childNodeEndChar || (')' == childNodeEndChar && stackIsFunctionParentheses.Peek()))
										index--;

									// An empty argument list such as f() adds no child, so the
									// function is later called with null parameters.
									if (childNode.CountChildNodes > 0 || childNode._operandLeft != null) {
										node.AddChildNode(childNode);
										isDoneViaGroup = false;
									}

								}

							}
							else {

								if (IsOperandTypeFixedStringOrVariableName(operandType)) {

									// c = '('
									sbOperandString.Append(c);
									// A '(' inside a name or string that is not a function call is
									// text. false is pushed so that a later ')' can pop it.
									stackIsFunctionParentheses.Push(false);

									if (OperandType.VariableName == operandType && !isInFunctionStringTerminator)
										numVariableParentheses++;

								}
								else {

									stackIsFunctionParentheses.Push(false);
									// A plain group: false is pushed and the inner expression
									// becomes a child. isDoneViaGroup is reset so this level
									// continues after the group closes.
									node.AddChildNode(Parse(null, logic, ref index, NodeType.FirstChild, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions: dictionaryAdditionalFunctions));
									isDoneViaGroup = false;

								}

							}

						}
						else {
							throw new LogicNodeException(GetExceptionMessage(c, index));
						}

						break;

					// Next operand in our function's parameter list... so we recursively call Parse
					// Or we might encounter a ',' and not be in a function when we're in a variable name or fixed string.  So we need to test for that.

					case ',':

						if (hasFunction) {

							// Each further argument is parsed as SecondChild, so it stops after
							// one complete operand, a comma or the closing ')', with the same step
							// back as for the first argument.
							LogicNode childNode = Parse(null, logic, ref index, NodeType.SecondChild, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions: dictionaryAdditionalFunctions);
							char childNodeEndChar = (index > 0 ? logic[index - 1] : '\0');

							if (',' == childNodeEndChar || (')' == childNodeEndChar && stackIsFunctionParentheses.Peek()))
								index--;

							
							node.AddChildNode(childNode);
							isDoneViaGroup = false;

						}
						else if (operandType == OperandType.FixedString && !isDoneViaOperand || operandType == OperandType.RegexMatch || (operandType == OperandType.VariableName && 0 < stackIsFunctionParentheses.Count && !stackIsFunctionParentheses.Peek())) {
							
							// A comma is text inside an open fixed string, in a regex, or in a
							// name inside non-function parentheses.
							sbOperandString.Append(c);
						
						}
						else if (0 < stackIsFunctionParentheses.Count) {

							// We were looking at a fixed string and the character above is a closing parentheses if we 
							// didn't terminate properly then we've run into a problem.  In that case we should close the 
							// operand and head back up the stack, and see if that's the end of the operand's ability to parse.

							isDone = true;

						}
						else {
							// A comma outside any parenthesis and outside text has no meaning here
							// and throws.
							throw new LogicNodeException(GetExceptionMessage(c, index));
						}
						break;

					// End grouping or possible function parameters

					case ')':

						if (hasFunction) {

							// The function's ')' must match a function entry on the stack; a
							// plain-group entry on top means the parentheses do not pair up.
							if (!stackIsFunctionParentheses.Peek())
								throw new LogicNodeException(GetExceptionMessage(c, index));

							stackIsFunctionParentheses.Pop();

							node._functionName = functionName;
							// The delegate is assigned when the list closes. At the root the call
							// keeps scanning; elsewhere it ends and reports that a group closed.
							node._function = GetFunctionDelegate(functionName, dictionaryAdditionalFunctions);
							hasFunction = false;

							if (nodeType != NodeType.Root) {
								isDone = true;
								isDoneViaGroup = true;
							}

						}
						else {

							// A ')' ends a group when the operand is complete or is a plain name
							// with no open inner parentheses, or when a regex operand has left its
							// slashes. 0 is passed as the index so the bound check in
							// IsReadyForOperator passes even at the end of the text. At the root
							// such a ')' is passed over.
							if (IsReadyForOperator(isDoneViaOperand, operandType, 0, logicLength) && (operandType != OperandType.VariableName || 0 == numVariableParentheses) || (operandType == OperandType.RegexMatch && 0 == indexVariableRegexMatchSlash)) {

								if (nodeType != NodeType.Root) {

									isDone = true;
									isDoneViaGroup = true;

									if (0 == stackIsFunctionParentheses.Count)
										throw new LogicNodeException(GetExceptionMessage(c, index));

									// Only a plain-group entry is popped; a function entry is left
									// for the function level, which steps back and reads this ')'
									// again.
									if (!stackIsFunctionParentheses.Peek())
										stackIsFunctionParentheses.Pop();

								}

							}
							else if (!isDoneViaOperand && IsOperandTypeFixedStringOrVariableName(operandType)) {

								// c = ')'
								if (0 == stackIsFunctionParentheses.Count)
									throw new LogicNodeException(GetExceptionMessage(c, index));

								// A ')' inside a name or string closes an inner parenthesis: a
								// plain-group entry is popped and, outside quoted arguments, the
								// name's open count drops. An empty stack has already thrown.
								if (!stackIsFunctionParentheses.Peek())
									stackIsFunctionParentheses.Pop();

								sbOperandString.Append(c);

								if (OperandType.VariableName == operandType && !isInFunctionStringTerminator)
									numVariableParentheses--;

							}
							else if (node.IsOperator) {

								// A ')' reached after an operator node has been built ends a
								// nested call; no stack entry is popped here.
								if (nodeType != NodeType.Root)
									isDone = true;

							}
							else {
								throw new LogicNodeException(GetExceptionMessage(c, index));
							}

						}

						break;

					case '.':

						// A first '.' inside a number makes it decimal and a second one throws. A
						// leading '.' starts a number, so .5 parses as 0.5, and inside names and
						// strings '.' is text.
						if (!isDoneViaOperand) {
							if (0 < sbOperandString.Length) {
								if (operandType == OperandType.FixedNumeric && !hasDecimal) {
									hasDecimal = true;
									sbOperandString.Append(c);
								}
								else if (IsOperandTypeFixedStringOrVariableName(operandType)) {
									sbOperandString.Append(c);
								}
								else {
									throw new LogicNodeException(GetExceptionMessage(c, index));
								}
							}
							else {
								hasDecimal = true;
								operandType = OperandType.FixedNumeric;
								sbOperandString.Append(c);
							}
						}
						else {
							throw new LogicNodeException(GetExceptionMessage(c, index));
						}

						break;

					default: // digits, white space, variable names and non-standard fixed string null accepted values

						if (char.IsDigit(c)) {

							// We can legitimately get to a point where we are in the middle of composing a variable name (i.e. the user has variables, and they are part of the logic test, and
							// they are base 0 and there is a decimal in the name as well) so we just need to allow this.

							if (!isDoneViaOperand) {

								// Digits outside names and strings build a number. The lookahead
								// marks it complete at the first character that is neither a digit
								// nor an allowed '.', and in SecondChild mode that also ends the
								// call. Inside names digits are text, so item2 stays a name.
								if (!IsOperandTypeFixedStringOrVariableName(operandType)) {

									if (0 == sbOperandString.Length)
										operandType = OperandType.FixedNumeric;

									sbOperandString.Append(c);

									if (index < logicLength) {
										c = logic[index];
										if (!char.IsDigit(c) && (!c.Equals('.') || hasDecimal)) {
											isDoneViaOperand = true;

											if (nodeType == NodeType.SecondChild)
												isDone = true;
										}
									}

								}
								else {
									sbOperandString.Append(c);
								}

							}
							else {
								throw new LogicNodeException(GetExceptionMessage(c, index));
							}

						}
						else if (char.IsWhiteSpace(c)) {

							// Whitespace ends an open number or name, and ends a SecondChild call,
							// except inside fixed strings, parenthesised names and regex slashes,
							// where it is kept. A known function name stays open so that max (1,
							// 2) still finds its '('.
							if (0 < sbOperandString.Length && !isDoneViaOperand && OperandType.None != operandType) {

								if (operandType == OperandType.FixedString || (operandType == OperandType.VariableName && 0 < numVariableParentheses) || (operandType == OperandType.RegexMatch && 0 < indexVariableRegexMatchSlash)) {
									
									sbOperandString.Append(c);
								
								}
								else if (operandType != OperandType.VariableName || !IsValidFunction(sbOperandString.ToString().Trim(), dictionaryAdditionalFunctions)) {
								
									isDoneViaOperand = true;

									if (nodeType == NodeType.SecondChild)
										isDone = true;

								}

							}

						}
						else if (!isDoneViaOperand) {

							// Non-standard fixed string default case
							// If we don't currently have a variable name, string, or numeric in our operand values then we know it's a string
							if (OperandType.None == operandType)
								operandType = OperandType.VariableName;

							// Variable name or string composition\continuation
							if (IsOperandTypeFixedStringOrVariableName(operandType))
								sbOperandString.Append(c);
							else
								throw new LogicNodeException(GetExceptionMessage(c, index));

						}
						else {
							// Reached for any other character after a finished operand. 5x throws
							// here because the lookahead closed the 5 before the x was read.
							throw new LogicNodeException(GetExceptionMessage(c, index));
						}

						break;

				}
			}

			// Leftover buffered text becomes an operand of node. A closed pair of quotes with
			// nothing between them still creates an empty-string operand, because the FixedString
			// type alone is enough. Function nodes take no operand here.
			if (!node.HasFunction && (0 < sbOperandString.Length || OperandType.FixedString == operandType)) {
				if (!(BinaryOperatorType.None == node._operatorBinary && OperandType.None == operandType))
					CreateOperand(node, sbOperandString, ref operandType);
				else
					throw new LogicNodeException(GetExceptionMessage(c, index));
			}

			return node;

		}

		/// <summary>
		/// We perform a minimization on our logic tree on first parse into it to remove redundant 
		/// branches that may be cluttering our tree.
		/// </summary>
		/// <param name="node"></param>
		private static void MinimizeOperands(ref LogicNode node) {

			// Collapses the raw parse tree. Any call can replace node, so each caller writes the
			// result back into its child list.
			int count = node.CountChildNodes;

			LogicNode childNode;
			LogicNode rightChildNode;
			LogicNode leftChildNode;

			// Function children are parameters, so each is minimized in place but never merged or
			// removed, and the argument count stays as parsed.
			if (node.HasFunction) {
				for (int index = 0; index < count; index++) {
					childNode = node._childNodes[index];
					MinimizeOperands(ref childNode);
					node._childNodes[index] = childNode;
				}
			}
			else if (0 == count) {
				return;
			}
			else if (1 == count) {
				// A node with one child is replaced by that child after the child is minimized. A
				// unary operator on the wrapper replaces the child's, so !(a == 1) becomes the ==
				// node itself, negated.
				var replaceOperatorUnary = node._operatorUnary;
				childNode = node._childNodes[0];
				MinimizeOperands(ref childNode);
				node = childNode;
				if (UnaryOperatorType.None != replaceOperatorUnary)
					node._operatorUnary = replaceOperatorUnary;
			}
			else if (2 == count) {

				leftChildNode = node._childNodes[0];
				rightChildNode = node._childNodes[1];

				// Example: a == 1 parses as an == node over two one-operand leaves. It ends as a
				// single node with a on the left, 1 on the right and no children, which
				// IsComparisonOperationTrue evaluates directly.
				if (node.HasOperatorBinary && !node.HasOperandLeft && !node.HasOperandRight &&
					!leftChildNode.HasOperatorBinary && !leftChildNode.HasOperatorUnary && !leftChildNode.HasFunction && leftChildNode.HasOperandLeft && !leftChildNode.HasOperandRight &&
					!rightChildNode.HasOperatorBinary && !rightChildNode.HasOperatorUnary && !rightChildNode.HasFunction && rightChildNode.HasOperandLeft && !rightChildNode.HasOperandRight
				) {
					// if are both leaf nodes then roll them up
					node._operandLeft = leftChildNode._operandLeft;
					node._operandRight = rightChildNode._operandLeft;
					node._childNodes = null;
				}
				else if ((leftChildNode.HasOperatorBinary) && (leftChildNode.HasOperandLeft && !leftChildNode.HasOperandRight) &&
					(!rightChildNode.HasOperatorBinary) && (rightChildNode.HasOperandLeft && !rightChildNode.HasOperandRight)) {
					// if our left child is binary, and our right is a leaf, then pull the leaf into the left child's right
					leftChildNode._operandRight = rightChildNode._operandLeft;
					node._childNodes.RemoveAt(1);
					MinimizeOperands(ref leftChildNode);
					node._childNodes[0] = leftChildNode;
				}
				else {

					MinimizeOperands(ref leftChildNode);
					MinimizeOperands(ref rightChildNode);
					node._childNodes[0] = leftChildNode;
					node._childNodes[1] = rightChildNode;

					// Ternary regrouping. The parser produces Else over If over the condition and
					// the then part, or If over the condition and an Else pair. Both end as one If
					// node with condition, then and else children, which IsTrue and GetValue
					// require before they act.
					if (node.HasOperatorTernary) {

						if (2 > leftChildNode.CountChildNodes) {

							// An If over a condition and an Else pair: the pair's two children
							// replace the pair, leaving If with three children.
							if (TernaryOperatorType.If == node._operatorTernary && 2 == rightChildNode.CountChildNodes) {
								node._childNodes.RemoveAt(1);
								node.AddChildNode(rightChildNode._childNodes[0]); // TRUE
								node.AddChildNode(rightChildNode._childNodes[1]); // FALSE
							}

						}
						else if (2 == leftChildNode.CountChildNodes) {

							bool leftChildIsHasOperatorTernary = leftChildNode.HasOperatorTernary;

							if (TernaryOperatorType.If == node._operatorTernary && 2 == rightChildNode.CountChildNodes) {
								node._childNodes.RemoveAt(1);
								node.AddChildNode(rightChildNode._childNodes[0]); // TRUE
								node.AddChildNode(rightChildNode._childNodes[1]); // FALSE
							}
							else if (leftChildIsHasOperatorTernary) {
								// Else over a two-child If, as produced by c ? x : y. The else
								// part is appended to the If node, which then replaces this node;
								// AddChildNode repoints the appended node's parent.
								node._childNodes.RemoveAt(1);
								leftChildNode.AddChildNode(rightChildNode);
								node = leftChildNode;
							}

						}
						else {

							// A left side with more than two children: when this node's parent is
							// a two-child If, the right child is appended to that parent as its
							// third child.
							if ((node._parentNode?.OperatorTernary ?? TernaryOperatorType.None) == TernaryOperatorType.If && (node._parentNode?.CountChildNodes ?? 0) == 2) {
								node._childNodes.RemoveAt(1);
								node._parentNode.AddChildNode(rightChildNode);
							}

						}

					}

				}

			}
			else {
				// Three or more children are minimized one by one and written back.
				for (int index = 0; index < count; index++) {
					childNode = node._childNodes[index];
					MinimizeOperands(ref childNode);
					node._childNodes[index] = childNode;
				}
			}

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="c"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		private static string GetExceptionMessage(char c, int index) {
			// The scanner has already moved past c, so index - 1 is its position in most cases.
			return string.Format(CultureInfo.InvariantCulture, InvalidParsedCharacterFormat, c, index - 1);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="o"></param>
		/// <returns></returns>
		private static bool IsObjectTrue(object o) {
			// Only a real bool counts, so the text true or the number 1 is false here, unlike in
			// the static IsTrue(object). Function results pass through this in IsTrue.
			if (o is bool value)
				return value;
			else
				return false;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="operandType"></param>
		/// <returns></returns>
		private static bool IsOperandTypeFixedStringOrVariableName(OperandType operandType) {
			// RegexMatch is grouped with strings and names so its characters, including operator
			// characters, are appended.
			return operandType switch {
				OperandType.FixedString or OperandType.VariableName or OperandType.RegexMatch => true,
				_ => false,
			};
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="isOperandDone"></param>
		/// <param name="operandType"></param>
		/// <param name="index"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		private static bool IsReadyForOperator(bool isOperandDone, OperandType operandType, int index, int len) {
			// Ready when the operand is complete, when nothing is pending, or when a number or
			// name is open, since an operator closes it; an open fixed string or regex is not
			// ready. index < len keeps the lookahead logic[index] in range, so an operator
			// character at the very end never counts as one.
			return (
				(isOperandDone || OperandType.None == operandType || OperandType.FixedNumeric == operandType || OperandType.VariableName == operandType)
				&& index < len
			);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="functionName"></param>
		/// <param name="dictionaryAdditionalFunctions"></param>
		/// <returns></returns>
		private static bool IsValidFunction(string functionName, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions) {
			// Case-insensitive because the name is lowercased and the built-in keys are lowercase;
			// keys in the extra table must be lowercase as well to be found.
			string key = functionName.ToLowerInvariant();
			return DictionaryStringToFunctionDelegate.ContainsKey(key) || (dictionaryAdditionalFunctions?.ContainsKey(key) ?? false);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="functionName"></param>
		/// <param name="dictionaryAdditionalFunctions"></param>
		/// <returns></returns>
		private static LogicNodeFunction GetFunctionDelegate(string functionName, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions) {
			string key = functionName.ToLowerInvariant();
			// Built-ins are tried first and the extra table only on a miss; an unknown name
			// returns null.
			if (!DictionaryStringToFunctionDelegate.TryGetValue(key, out LogicNodeFunction function) && dictionaryAdditionalFunctions != null)
				dictionaryAdditionalFunctions.TryGetValue(key, out function);
			return function;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="nodeParent"></param>
		/// <param name="node"></param>
		/// <param name="newOpType"></param>
		/// <param name="extraIndexIncrement"></param>
		/// <param name="s"></param>
		/// <param name="isOperandDone"></param>
		/// <param name="operandType"></param>
		/// <param name="logic"></param>
		/// <param name="index"></param>
		/// <param name="isDoneViaGroup"></param>
		/// <param name="stackIsFunctionParentheses"></param>
		/// <param name="newOpTypeTrinary"></param>
		/// <param name="dictionaryAdditionalFunctions"></param>
		private static void CreateOperator(
			LogicNode nodeParent,
			ref LogicNode node,
			BinaryOperatorType newOpType,
			int extraIndexIncrement,
			StringBuilder s,
			ref bool isOperandDone,
			ref OperandType operandType,
			string logic,
			ref int index,
			out bool isDoneViaGroup,
			ref Stack<bool> stackIsFunctionParentheses,
			TernaryOperatorType newOpTypeTrinary = TernaryOperatorType.None,
			Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions = null
		) {

			// opExists means text is buffered for the left operand. It is turned into an operand
			// on node before node is placed under the new operator.
			bool opExists = (OperandType.None != operandType);
			bool useParentNodeAsParent = false;
			bool isTernary = (BinaryOperatorType.None == newOpType && TernaryOperatorType.None != newOpTypeTrinary);

			if (opExists) {

				// When a nested right-hand call meets an operator before any whitespace, as in
				// a&&b==c, the pending parent still holds only a. The finished operand b then
				// joins that parent instead of the new node, and the outer call wraps the parent,
				// so the result is (a && b) == c.
				useParentNodeAsParent = ((nodeParent != null) && !isTernary && 1 == nodeParent.CountChildNodes && nodeParent._childNodes[0].HasOperandLeftNoOperandRight);

				CreateOperand(node, s, ref operandType);
				// Reset so the next operand can begin.
				isOperandDone = false;

			}

			// A call with BinaryOperatorType.None and a ternary type builds a ternary node instead
			// of a binary one.
			LogicNode newOpNode = (!isTernary ? new LogicNode(newOpType) : new LogicNode(newOpTypeTrinary));

			// Skips the rest of a multi-character operator, such as the second '&' or the nd of
			// and.
			index += extraIndexIncrement;

			if (!useParentNodeAsParent)
				newOpNode.AddChildNode(node);
			else
				nodeParent.AddChildNode(node);

			// The right side is parsed as SecondChild when an operand was just finished, so it
			// stops after one operand. After a group or an operator node it is parsed as
			// FirstChild and runs to the end of its group.
			LogicNode newOpNodeRH = Parse(
				newOpNode,
				logic,
				ref index,
				(opExists ? NodeType.SecondChild : NodeType.FirstChild),
				out isDoneViaGroup,
				ref stackIsFunctionParentheses,
				dictionaryAdditionalFunctions: dictionaryAdditionalFunctions
			);

			// The parent received the left operand above and already holds two children. It is
			// wrapped in a node carrying the operator of the right-hand result so the chain keeps
			// its left-to-right order.
			if (2 == newOpNode.CountChildNodes) {
				var temp = new LogicNode(newOpNodeRH.OperatorBinary);
				temp.AddChildNode(newOpNode);
				newOpNode = temp;
			}

			newOpNode.AddChildNode(newOpNodeRH);
			// node now refers to the new operator node, which the caller keeps building on.
			node = newOpNode;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="node"></param>
		/// <param name="operandValueOrVariableName"></param>
		/// <param name="operandType"></param>
		private static void CreateOperand(LogicNode node, StringBuilder operandValueOrVariableName, ref OperandType operandType) {

			// Turns the buffered text into a LogicNodeOperand. Whole numbers become long and
			// decimals become double, both parsed with invariant culture, so 12 is 12L and 1.5 is
			// 1.5; a whole number beyond the long range makes long.Parse throw OverflowException.
			string text = operandValueOrVariableName.ToString();

			LogicNodeOperand operand = new LogicNodeOperand();

			if (OperandType.FixedNumeric == operandType) {
				if (0 > text.IndexOf('.')) // This is an integer
					operand.Value = long.Parse(text, CultureInfo.InvariantCulture);
				else
					operand.Value = double.Parse(text, CultureInfo.InvariantCulture);
			}
			else if (OperandType.FixedString == operandType) {
				operand.Value = text;
			}
			else if (OperandType.RegexMatch == operandType) {

				string pattern = text;
				RegexOptions options = RegexOptions.None;

				// A regex operand may be /pattern/flags, where an i anywhere in the flags sets
				// IgnoreCase and other flags are ignored; a quoted pattern; or bare text used as
				// is. /^ab/I gives ^ab matched case-insensitively.
				var regexMatch = RegexPatternMatchWithSlashes.Match(text);
				if (regexMatch.Success) {
					pattern = regexMatch.Groups[1].ToString();
					options = regexMatch.Groups[2].ToString().IndexOf("i", StringComparison.InvariantCultureIgnoreCase) >= 0 ? RegexOptions.IgnoreCase : RegexOptions.None;
				}
				else {

					regexMatch = RegexPatternMatchWithQuotes.Match(text);

					if (regexMatch.Success) {
						pattern = regexMatch.Groups[1].ToString();
					}

				}

				// The result becomes the operand value; =~ evaluation matches only when that value
				// is a Regex.
				operand.Value = StringUtility.OptimizeRegularExpression(pattern, options, false);

			}
			else if (text.Equals("true", StringComparison.OrdinalIgnoreCase)) {
				operand.Value = true;
			}
			else if (text.Equals("false", StringComparison.OrdinalIgnoreCase)) {
				operand.Value = false;
			}
			else {
				operand.VariableName = text;
			}

			// The buffer is cleared so the scanner can reuse it for the next operand.
			operandValueOrVariableName.Length = 0;

			// The first operand fills the left slot and the second fills the right.
			if (null == node._operandLeft)
				node._operandLeft = operand;
			else
				node._operandRight = operand;

			// Reset so the scanner treats the next character as the start of a new operand.
			operandType = OperandType.None;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeFunctionContains(object[] parameters) {

			// Needs two non-null parameters compared as text with string.Contains, which is
			// ordinal and case-sensitive; any other input gives false.
			if (TwoStringFunctionPrepare(parameters, out string string1, out string string2) && ((string1 != null) && (string2 != null))) {
				return string1.Contains(string2);
			}
			else {
				return false;
			}

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static bool IsTrue(object value) {

			// Truth through text: bool text parses as itself, numeric text is true unless it is
			// zero, other non-empty text is true, and null or empty text is false. So "0" is
			// false, "abc" is true and 2.5 is true.
			if (value == null) return false;

			bool result = false;
			string s = value.ToString();

			if (!string.IsNullOrEmpty(s)) {

				if (bool.TryParse(s, out bool b))
					result = b;
				else if (double.TryParse(s, out double number))
					result = (0.0 != number);
				else
					result = true;

			}

			return result;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeFunctionIndexOf(object[] parameters) {

			// Position of the second text in the first, or -1 when either is missing;
			// string.IndexOf(string) compares using the current culture.
			if (TwoStringFunctionPrepare(parameters, out string string1, out string string2) && ((string1 != null) && (string2 != null))) {
				return string1.IndexOf(string2);
			}
			else {
				return -1;
			}

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeFunctionIsNull(object[] parameters) {

			// Returns the first parameter, or the second when the first is null. Further
			// parameters are ignored, and no parameters give null.
			int length = parameters != null ? parameters.Length : 0;

			object o = (0 < length ? parameters[0] : null);

			if (1 < length && o == null)
				o = parameters[1];

			return o;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeFunctionLastIndexOf(object[] parameters) {

			if (TwoStringFunctionPrepare(parameters, out string string1, out string string2) && ((string1 != null) && (string2 != null))) {
				// Last position of the second text in the first, or -1 when either is missing.
				return string1.LastIndexOf(string2);
			}
			else {
				return -1;
			}

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeFunctionSubstring(object[] parameters) {

			// A single parameter is returned unchanged. Otherwise the start is clamped to 0, a
			// start at or past the end gives null, and the optional length is clamped to what
			// remains: substring(hello, 1, 3) gives ell, substring(hello, -2, 2) gives he, and
			// substring(hello, 9) gives null. Conversion errors are swallowed and give null.
			int length = (parameters != null ? parameters.Length : 0);
			object result = null;

			if (length == 1) {

				result = parameters[0];

			}
			else if (length > 1) {

				var text = parameters[0]?.ToString();
				int startOffset = 0;
				int maxLength = text?.Length ?? 0;

				if (0 < maxLength) {
					try {

						startOffset = Math.Max(0, Convert.ToInt32(parameters[1]));

						if (startOffset < maxLength) {

							int calcLength = (maxLength - startOffset);

							if (length >= 3)
								calcLength = Math.Min(calcLength, Math.Max(0, Convert.ToInt32(parameters[2])));

							result = text.Substring(startOffset, calcLength);

						}

					}
					catch {
					}
				}

			}

			return result;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeFunctionAsLong(object[] parameters) {
			// Null when there is no parameter or ConversionUtility cannot convert it; otherwise
			// the boxed long.
			return ((((parameters?.Length ?? 0) <= 0) || !ConversionUtility.TryConvertObjectToLong(parameters[0], out long l)) ? default(long?) : l);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeFunctionConcat(object[] parameters) {

			// Joins all parameters as text, with null counted as empty. No parameters give null
			// rather than empty text.
			int length = (parameters != null ? parameters.Length : 0);
			object result = null;

			if (0 < length) {

				var sb = new StringBuilder();

				for (int index = 0; index < length; index++) {
					sb.Append(parameters[index]?.ToString() ?? string.Empty);
				}

				result = sb.ToString();

			}

			return result;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeFunctionAsDateTime(object[] parameters) {
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeFunctionLength(object[] parameters) {

			// Text length of the first parameter, so length(12345) is 5. A null first parameter
			// gives 0, and no parameters give null.
			int length = (parameters != null ? parameters.Length : 0);
			object result = null;

			if (0 < length)
				result = parameters[0]?.ToString()?.Length ?? 0;

			return result;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeCeiling(object[] parameters) {
			return LogicNodeCeilingRoundOrFloor(parameters, true, false);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeFloor(object[] parameters) {
			return LogicNodeCeilingRoundOrFloor(parameters, false, false);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeRound(object[] parameters) {
			return LogicNodeCeilingRoundOrFloor(parameters, false, true);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="isCeiling"></param>
		/// <param name="isRound"></param>
		/// <returns></returns>
		private static object LogicNodeCeilingRoundOrFloor(object[] parameters, bool isCeiling, bool isRound) {

			// Null when the first parameter is missing or cannot be converted to double; otherwise
			// the result is a double.
			int length = (parameters != null ? parameters.Length : 0);

			if (length < 1 || !ConversionUtility.TryConvertToDouble(parameters[0], out double value))
				return null;

			// Math.Round uses banker's rounding by default, so round(2.5) is 2 and round(3.5) is
			// 4.
			if (isCeiling)
				return Math.Ceiling(value);
			else if (isRound)
				return Math.Round(value);
			else
				return Math.Floor(value);

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeCoalesce(object[] parameters) {

			// Returns the first non-null parameter, or null.
			if (parameters == null) return null;

			foreach (var o in parameters) {
				if (o != null)
					return o;
			}

			return null;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeMax(object[] parameters) {
			return LogicNodeMinOrMax(parameters, true);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeMin(object[] parameters) {
			return LogicNodeMinOrMax(parameters, false);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="isMax"></param>
		/// <returns></returns>
		private static object LogicNodeMinOrMax(object[] parameters, bool isMax) {

			// A single parameter is returned unchanged even when it is not numeric. With more,
			// unconvertible values are skipped and the result is a double, so max(3, 'x', 7) gives
			// 7.0; if none convert, the result is null.
			int length = (parameters != null ? parameters.Length : 0);

			if (0 == length)
				return null;
			else if (1 == length)
				return parameters[0];

			double value = 0.0;
			bool valueFound = false;

			for (int index = 0; index < length; index++) {

				if (!ConversionUtility.TryConvertToDouble(parameters[index], out double val))
					continue;

				if (!valueFound) {
					value = val;
					valueFound = true;
				}
				else if (isMax && val > value) {
					value = val;
				}
				else if (!isMax && val < value) {
					value = val;
				}

			}

			return valueFound ? value : null;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeMaxDate(object[] parameters) => LogicNodeMinOrMaxDate(parameters, true);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeMinDate(object[] parameters) => LogicNodeMinOrMaxDate(parameters, false);

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="isMax"></param>
		/// <returns></returns>
		private static object LogicNodeMinOrMaxDate(object[] parameters, bool isMax) {
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeIfThenElse(object[] parameters) {

			// Needs three parameters, and a null condition gives null. Convert.ToBoolean accepts
			// bools, numbers (non-zero is true) and the text true or false, and throws
			// FormatException for other text.
			int length = (parameters != null ? parameters.Length : 0);
			object result = null;

			if (length < 3)
				return result;

			object o = parameters[0];

			if (o != null) {
				if (Convert.ToBoolean(o))
					return parameters[1];
				else
					return parameters[2];
			}
			else {
				return result;
			}

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeFunctionAverage(object[] parameters) {

			// A single parameter is returned unchanged. Otherwise unconvertible values are skipped
			// and the rest are averaged, so average(2, 'x', 4) gives 3.0; if none convert, the
			// result is null.
			int length = (parameters != null ? parameters.Length : 0);

			if (0 == length)
				return null;

			if (1 == length)
				return parameters[0];

			double sum = 0.0;
			int count = 0;

			for (int i = 0; i < length; i++) {

				if (!ConversionUtility.TryConvertToDouble(parameters[i], out double val))
					continue;

				sum += val;

				count++;

			}

			return count <= 0 ? default(double?) : sum / count;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeFunctionAddMinutes(object[] parameters) {
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeFunctionRangeMinutes(object[] parameters) {
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		private static object LogicNodeDateToString(object[] parameters) {
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="string1"></param>
		/// <param name="string2"></param>
		/// <returns></returns>
		private static bool TwoStringFunctionPrepare(object[] parameters, out string string1, out string string2) {

			// Returns true whenever two or more parameters exist, even if they are null; callers
			// check the strings for null themselves.
			int length = (parameters != null ? parameters.Length : 0);
			var result = false;
			string1 = null;
			string2 = null;

			if (length >= 2) {
				string1 = parameters[0]?.ToString();
				string2 = parameters[1]?.ToString();
				result = true;
			}

			return result;

		}

		#endregion

		#region Methods - Instance

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public object Clone() => new LogicNode(this);

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override string ToString() {

			// Rebuilds expression text from the tree. A child that has several children or a right
			// operand is wrapped in parentheses, so a product whose left side is a sum prints that
			// sum in parentheses.
			StringBuilder sbResult = new();
			int count = CountChildNodes;
			int currentIndex = 0;
			LogicNode nextNode = null;
			string prefix;
			string suffix;
			bool hasOperands;

			if (0 == count) {

				// A leaf with a binary operator prints its left operand, the operator and its
				// right operand; a unary operator then wraps the whole in parentheses after its
				// symbol.
				hasOperands = (BinaryOperatorType.None != _operatorBinary);
				GetUnaryOperatorPrefixSuffix(hasOperands, out prefix, out suffix);

				if (hasOperands) {

					sbResult.AppendFormat(
						CultureInfo.InvariantCulture,
						"{0}{1} {2} {3}{4}",
						prefix,
						_operandLeft.ToString(),
						BinaryOperatorTypeStrings[(int)_operatorBinary],
						_operandRight.ToString(),
						suffix
					);

				}
				else if (_operandLeft != null) {

					sbResult.AppendFormat(
						CultureInfo.InvariantCulture,
						"{0}{1}",
						prefix,
						_operandLeft.ToString()
					);

				}

			}
			else if (HasOperatorBinary) {

				// A count > 1 means there are operands added to these operators
				hasOperands = (1 < count);
				// On an operator node with children, the unary symbol wraps its parentheses around
				// the joined children only when there is more than one child.
				GetUnaryOperatorPrefixSuffix(hasOperands, out prefix, out suffix);

				sbResult.Append(prefix);

				while (currentIndex < count) {

					if (0 < currentIndex)
						sbResult.AppendFormat(CultureInfo.InvariantCulture, " {0} ", BinaryOperatorTypeStrings[(int)_operatorBinary]);

					nextNode = _childNodes[currentIndex++];

					// Function children are not wrapped because they print their own parentheses.
					if ((nextNode.CountChildNodes > 1 || nextNode._operandRight != null) && !nextNode.HasFunction)
						sbResult.AppendFormat(CultureInfo.InvariantCulture, "({0})", nextNode.ToString());
					else
						sbResult.Append(nextNode.ToString());

				}

				sbResult.Append(suffix);

			}
			else if (HasOperatorTernary) {

				hasOperands = true;
				GetUnaryOperatorPrefixSuffix(hasOperands, out prefix, out suffix);

				sbResult.Append(prefix);

				while (currentIndex < count) {

					// Separators alternate by position, ? before the second child and : before the
					// third, so an If node with condition, then and else children prints as c ? x
					// : y.
					if (0 < currentIndex)
						sbResult.AppendFormat(CultureInfo.InvariantCulture, " {0} ", (((currentIndex % 2) == 1) ? "?" : ":"));

					nextNode = _childNodes[currentIndex++];

					if (nextNode.CountChildNodes > 1 || nextNode._operandRight != null)
						sbResult.AppendFormat(CultureInfo.InvariantCulture, "({0})", nextNode.ToString());
					else
						sbResult.Append(nextNode.ToString());

				}

				sbResult.Append(suffix);

			}
			else if (HasFunction) {

				// The function name is printed as it was written in the source text, followed by
				// each child's ToString as an argument.
				sbResult.Append(_functionName);

				while (currentIndex < count) {
					sbResult.Append((0 == currentIndex) ? "(" : ", ");
					sbResult.Append(_childNodes[currentIndex++]);
				}

				sbResult.Append(")");

			}
			else if ((1 == count)) {
				// A node with one child and no operator or function is a group and prints its
				// child in parentheses.
				return $"({_childNodes[0]})";
			}

			return sbResult.ToString();

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="node"></param>
		public void AddChildNode(LogicNode node) {
			// Creates the list on first use and sets the child's parent pointer; the child is not
			// removed from any earlier parent's list.
			if (_childNodes == null)
				_childNodes = new List<LogicNode>();

			_childNodes.Add(node);
			node._parentNode = this;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="del"></param>
		public void ApplyAssociatedObjectData(LogicNodeAssociatedObjectDeterminationDelegate del) {

			// Binding walks down to the leaves. Only nodes without children pass the delegate to
			// their operands, and a right operand is visited only when a left one exists. Call it
			// after parsing and before IsTrue or GetValue.
			int count = CountChildNodes;

			if (0 == count) {
				if (_operandLeft != null) {
					_operandLeft.ApplyAssociatedObjectData(del);
					_operandRight?.ApplyAssociatedObjectData(del);
				}
			}
			else {
				for (int index = 0; index < count; index++) {
					_childNodes[index].ApplyAssociatedObjectData(del);
				}
			}

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="del"></param>
		public void ApplyDelegateData(LogicNodeVariableDeterminationDelegate del) {

			// Same walk as ApplyAssociatedObjectData, passing a variable delegate to each leaf
			// operand; HandleMacroUsingIf uses it with ConvertVariableNameToValue.
			int count = CountChildNodes;

			if (0 == count) {
				if (_operandLeft != null) {
					_operandLeft.ApplyDelegateData(del);
					_operandRight?.ApplyDelegateData(del);
				}
			}
			else {
				for (int index = 0; index < count; index++) {
					_childNodes[index].ApplyDelegateData(del);
				}
			}

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="fields"></param>
		/// <param name="data"></param>
		public void ApplyMetaData(DataFieldCollection fields, DataRecord data) {

			// Same leaf walk, passing the field collection and the record to each operand.
			int count = CountChildNodes;

			if (0 == count) {
				if (_operandLeft != null) {
					_operandLeft.ApplyMetaData(fields, data);
					_operandRight?.ApplyMetaData(fields, data);
				}
			}
			else {
				for (int index = 0; index < count; index++) {
					_childNodes[index].ApplyMetaData(fields, data);
				}
			}

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		public void ApplyReflectionData(object data) {

			// Same leaf walk, passing one object to each operand.
			int count = CountChildNodes;

			if (0 == count) {
				if (_operandLeft != null) {
					_operandLeft.ApplyReflectionData(data);
					_operandRight?.ApplyReflectionData(data);
				}
			}
			else {
				for (int index = 0; index < count; index++) {
					_childNodes[index].ApplyReflectionData(data);
				}
			}

		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public bool IsTrue() {

			// Truth of the subtree. A leaf calls its function with null parameters or tests its
			// operands; otherwise each child is evaluated with GetValue first and the values are
			// then combined.
			bool result = false;
			int count = CountChildNodes;

			if (0 == count) {

				if (HasFunction)
					result = IsObjectTrue(_function(null));
				else
					result = IsComparisonOperationTrue();

			}
			else {

				// The buffer is allocated once per node and refilled on each evaluation, so the
				// values from the previous run are overwritten.
				if (_values == null)
					_values = new object[count];

				int index = 0;

				for (; index < count; index++) {
					_values[index] = _childNodes[index].GetValue();
				}

				if (HasFunction) {

					result = IsObjectTrue(_function(_values));

				}
				else if (1 < count) {

					if (!HasOperatorTernary) {

						switch (_operatorBinary) {

							// And and Or stop scanning the already computed values early, but
							// every child was evaluated above.
							case BinaryOperatorType.BooleanAnd:
								result = true;
								for (index = 0; result && index < count; index++) {
									result = IsTrue(_values[index]);
								}
								break;

							case BinaryOperatorType.BooleanOr:
								for (index = 0; !result && index < count; index++) {
									result = IsTrue(_values[index]);
								}
								break;

							default:
								// Other binary operators fold the values left to right through
								// GetComparisonOperationValue and then take the truth of the
								// result. Example: (1 + 2) == 3 compares 3.0 with 3 and is true,
								// because both parse as the same double.
								var last = _values[0];
								for (index = 1; index < count; index++) {
									last = GetComparisonOperationValue(last, _values[index]);
								}
								result = IsTrue(last);
								break;
						}

					}
					else if (3 <= count) {

						// A merged ternary node chooses by the truth of its first value; a ternary
						// node with only two children gives false.
						result = IsTrue(_values[0]) ? IsTrue(_values[1]) : IsTrue(_values[2]);

					}

				}
				else {

					result = IsTrue(_values[0]);

				}
			}

			// Only BooleanNegate is applied here, so a math or bitwise unary operator on this node
			// does not change its truth. The children's unary operators already took effect in
			// their GetValue.
			if (IsBooleanNegated)
				result = !result;

			return result;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public object GetValue() {

			// Value of the subtree, used by parents during evaluation and by HandleMacroUsingIf
			// for a single expression.
			object result = null;
			int count = CountChildNodes;

			if (0 == count) {

				if (HasFunction)
					result = _function(null);
				else
					result = GetComparisonOperationValue();

			}
			else {

				if (_values == null)
					_values = new object[count];

				int index = 0;

				for (; index < count; index++) {
					_values[index] = _childNodes[index].GetValue();
				}

				if (HasFunction) {
				
					result = _function(_values);
				
				}
				else if (!HasOperatorTernary) {
				
					// The fold starts from the first child's value, and when that value is null it
					// only runs for Or or when null operands are accepted. Example: a + node over
					// 2 and 3 gives the double 5.
					result = _values[0];
				
					// Fold left to right. Once a step yields null, that null is the result.
					if ((result != null || BinaryOperatorType.BooleanOr == _operatorBinary || _acceptNullOperandsDuringEvaluations) && 1 < count) {
						for (index = 1; index < count; index++) {
							result = GetComparisonOperationValue(result, _values[index]);
							if (null == result) {
								break;
							}
						}
					}
				
				}
				else {
					
					// A ternary node returns the chosen child's value itself, not its truth; with
					// exactly two children the result is null.
					if (3 <= count)
						result = IsTrue(_values[0]) ? _values[1] : _values[2];
					else if (1 == count)
						result = _values[0];
				
				}
			}

			// The node's own unary operator applies last, so -(2 + 3) gives -5.0.
			return GetUnaryOperatorValue(result, _operatorUnary);

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="hasMultipleOperands"></param>
		/// <param name="prefix"></param>
		/// <param name="suffix"></param>
		private void GetUnaryOperatorPrefixSuffix(bool hasMultipleOperands, out string prefix, out string suffix) {
			// The prefix is the unary symbol; parentheses are added only when the operator covers
			// more than one operand.
			prefix = string.Empty;
			suffix = string.Empty;

			if (HasOperatorUnary) {
				prefix = UnaryOperatorTypeStrings[(int)_operatorUnary];
				if (hasMultipleOperands) {
					prefix += "(";
					suffix = ")";
				}
			}

		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		private bool IsComparisonOperationTrue() {

			// Leaf truth: And and Or use the operands' own truth, arithmetic and bitwise results
			// are true when non-zero, =~ needs a true bool, and comparisons use
			// LogicNodeOperand.CompareTo rather than the parsing rules of
			// GetComparisonOperationValue that GetValue uses.
			bool result = false;

			if (_operandLeft != null) {

				if (_operandRight != null) {

					switch (_operatorBinary) {

						case BinaryOperatorType.BooleanAnd:
							result = (_operandLeft.IsTrue() && _operandRight.IsTrue());
							break;
						case BinaryOperatorType.BooleanOr:
							result = (_operandLeft.IsTrue() || _operandRight.IsTrue());
							break;
						case BinaryOperatorType.MathAdd:
						case BinaryOperatorType.MathSubtract:
						case BinaryOperatorType.MathMultiply:
						case BinaryOperatorType.MathDivide:
						case BinaryOperatorType.MathModulo:
						case BinaryOperatorType.BitwiseAnd:
						case BinaryOperatorType.BitwiseOr:
						case BinaryOperatorType.BitwiseXor:
						case BinaryOperatorType.BitwiseShiftLeft:
						case BinaryOperatorType.BitwiseShiftRight:
							// Example: a leaf 5 - 5 computes 0.0 and is false, while 5 % 3
							// computes 2 and is true.
							object o = GetComparisonOperationValue(_operandLeft.Value, _operandRight.Value);
							result = (o != null && double.TryParse(o.ToString(), out double d) && 0 != d);
							break;
						case BinaryOperatorType.RegexMatch:
							o = GetComparisonOperationValue(_operandLeft.Value, _operandRight.Value);
							result = (o != null && o is bool b && b == true);
							break;
						default:
							result = IsComparisonOperationTrue(_operandLeft.CompareTo(_operandRight));
							break;
					}

				}
				else {

					// A single-operand leaf takes the operand's own truth.
					result = _operandLeft.IsTrue();

				}

			}
			else if (_operatorBinary == BinaryOperatorType.BooleanEqualTo) {
				// A leaf with no operands is false, except that an equality operator with nothing
				// on either side counts as true.
				result = true;
			}

			return result;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="compare"></param>
		/// <returns></returns>
		private bool IsComparisonOperationTrue(int compare) {

			// Maps the sign of CompareTo to the operator. The default arm serves BooleanNotEqualTo
			// and any other operator as not-equal; its position among the cases does not matter in
			// C#.
			switch (_operatorBinary) {

				case BinaryOperatorType.BooleanEqualTo:
					return compare == 0;

				default:
					return compare != 0;

				case BinaryOperatorType.BooleanGreaterThan:
					return 0 < compare;

				case BinaryOperatorType.BooleanGreaterThanOrEqualTo:
					return 0 <= compare;

				case BinaryOperatorType.BooleanLessThan:
					return 0 > compare;

				case BinaryOperatorType.BooleanLessThanOrEqualTo:
					return 0 >= compare;

			}

		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		private object GetComparisonOperationValue() {

			// Leaf value: the computed result with two operands, the raw value with one, and null
			// with none.
			object result = null;

			if (_operandLeft != null) {
				if (_operandRight != null)
					result = GetComparisonOperationValue(_operandLeft.Value, _operandRight.Value);
				else
					result = _operandLeft.Value;
			}

			return result;

		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="value1"></param>
		/// <param name="value2"></param>
		/// <returns></returns>
		private object GetComparisonOperationValue(object value1, object value2) {

			bool value1Set = (value1 != null);
			bool value2Set = (value2 != null);

			// We only allow null operands for the Boolean Or, we need to test if one has been given and handle it immediately here

			if ((!value1Set || !value2Set) && BinaryOperatorType.BooleanOr != _operatorBinary && !_acceptNullOperandsDuringEvaluations) {
				// Example: a > node over null and 5 gives null, which IsTrue treats as false,
				// unless the operator is Or or null operands are accepted.
				return null;
			}

			object result = null;

			switch (_operatorBinary) {
				
				case BinaryOperatorType.BooleanAnd:
					result = IsTrue(value1) && IsTrue(value2);
					break;

				case BinaryOperatorType.BooleanOr:
					result = IsTrue(value1) || IsTrue(value2);
					break;

				case BinaryOperatorType.BooleanEqualTo:
					// Equal when both sides parse as doubles with the same value, so 1 and 1.0
					// match; otherwise the texts must match exactly, case included. A null side,
					// reachable only with the accept flag, is equal only when both sides are null.
					if (value1Set && value2Set) {
						if (double.TryParse(value1.ToString(), out double value1Number) && double.TryParse(value2.ToString(), out double value2Number))
							result = (value1Number == value2Number);
						else
							result = string.Equals(value1.ToString(), value2.ToString());
					}
					else {
						result = (value1Set == value2Set);
					}
					break;

				case BinaryOperatorType.BooleanNotEqualTo:
				case BinaryOperatorType.BooleanLessThan:
				case BinaryOperatorType.BooleanLessThanOrEqualTo:
				case BinaryOperatorType.BooleanGreaterThan:
				case BinaryOperatorType.BooleanGreaterThanOrEqualTo:
				case BinaryOperatorType.MathAdd:
				case BinaryOperatorType.MathSubtract:
				case BinaryOperatorType.MathMultiply:
				case BinaryOperatorType.MathDivide:
				case BinaryOperatorType.MathModulo:

					double value1Double = 0.0;
					double value2Double = 0.0;

					// Comparisons are numeric when both sides parse as doubles, so 10 > 9 is true;
					// otherwise they use string.Compare, which is culture-sensitive, so 10 > 9x
					// compares as text.
					var value1Text = (value1Set ? value1.ToString() : null);
					var value2Text = (value2Set ? value2.ToString() : null);

					bool parsedAsDoubleNonNull1 = value1Set && double.TryParse(value1Text, out value1Double);
					bool parsedAsDoubleNonNull2 = value2Set && double.TryParse(value2Text, out value2Double);

					// With null operands accepted, a null left side counts as 0.0 when the right
					// side is numeric, while a null right side is treated as numeric 0.0 by
					// itself; so 3 > null is true.
					if (_acceptNullOperandsDuringEvaluations) {
						if (!value1Set) {
							if (parsedAsDoubleNonNull2)
								parsedAsDoubleNonNull1 = true;
						}
						else if (!value2Set) {
							parsedAsDoubleNonNull2 = true;
						}
					}

					switch (_operatorBinary) {
						case BinaryOperatorType.BooleanNotEqualTo:
							if (parsedAsDoubleNonNull1 && parsedAsDoubleNonNull2)
								result = !(value1Double == value2Double);
							else
								result = !string.Equals(value1Text, value2Text);
							break;
						case BinaryOperatorType.BooleanGreaterThan:
							if (parsedAsDoubleNonNull1 && parsedAsDoubleNonNull2)
								result = (value1Double > value2Double);
							else
								result = (0 < string.Compare(value1Text, value2Text));
							break;
						case BinaryOperatorType.BooleanGreaterThanOrEqualTo:
							if (parsedAsDoubleNonNull1 && parsedAsDoubleNonNull2)
								result = (value1Double >= value2Double);
							else
								result = (0 <= string.Compare(value1Text, value2Text));
							break;
						case BinaryOperatorType.BooleanLessThan:
							if (parsedAsDoubleNonNull1 && parsedAsDoubleNonNull2)
								result = (value1Double < value2Double);
							else
								result = (0 > string.Compare(value1Text, value2Text));
							break;
						case BinaryOperatorType.BooleanLessThanOrEqualTo:
							if (parsedAsDoubleNonNull1 && parsedAsDoubleNonNull2)
								result = (value1Double <= value2Double);
							else
								result = (0 >= string.Compare(value1Text, value2Text));
							break;

						// Addition sums two numbers and otherwise concatenates text, so 1 + 2
						// gives 3.0 and a + 1 gives a1.
						case BinaryOperatorType.MathAdd:
							if (parsedAsDoubleNonNull1 && parsedAsDoubleNonNull2)
								result = value1Double + value2Double;
							else
								result = (value1Text ?? string.Empty) + (value2Text ?? string.Empty);
							break;
						// Division uses the parsed numbers whether or not parsing succeeded. A
						// divisor of 0.0, including one that did not parse, gives null, and 7 / 2
						// gives 3.5.
						case BinaryOperatorType.MathDivide:
							if (0.0 != value2Double)
								result = value1Double / value2Double;
							break;
						case BinaryOperatorType.MathModulo:
							// Modulo needs a divisor that stays positive after truncation to long,
							// and truncates both sides first. For example, 7.9 % 3 is 7 % 3 = 1.
							if (0 < (long)value2Double)
								result = (long)value1Double % (long)value2Double;
							break;
						// Multiplication and subtraction need at least one numeric side, and the
						// other side counts as 0.0, so 'x' * 3 is 0.0 and 5 - 'x' is 5.0.
						case BinaryOperatorType.MathMultiply:
							if (parsedAsDoubleNonNull1 || parsedAsDoubleNonNull2)
								result = value1Double * value2Double;
							break;
						case BinaryOperatorType.MathSubtract:
							if (parsedAsDoubleNonNull1 || parsedAsDoubleNonNull2)
								result = value1Double - value2Double;
							break;
					}

					break;

				case BinaryOperatorType.BitwiseAnd:
				case BinaryOperatorType.BitwiseOr:
				case BinaryOperatorType.BitwiseXor:
					// Bitwise operators need whole numbers that fit a long; decimal text such as
					// 2.5 does not parse and gives null. With null operands accepted, an unparsed
					// side counts as 0. Example: 6 & 3 gives the long 2.
					bool parsedAsIntNonNull1 = long.TryParse(value1?.ToString(), out long intValue1) || _acceptNullOperandsDuringEvaluations;
					bool parsedAsIntNonNull2 = long.TryParse(value2?.ToString(), out long intValue2) || _acceptNullOperandsDuringEvaluations;
					switch (_operatorBinary) {
						case BinaryOperatorType.BitwiseAnd:
							if (parsedAsIntNonNull1 && parsedAsIntNonNull2)
								result = intValue1 & intValue2;
							break;
						case BinaryOperatorType.BitwiseOr:
							if (parsedAsIntNonNull1 && parsedAsIntNonNull2)
								result = intValue1 | intValue2;
							break;
						case BinaryOperatorType.BitwiseXor:
							if (parsedAsIntNonNull1 && parsedAsIntNonNull2)
								result = intValue1 ^ intValue2;
							break;
					}
					break;

				case BinaryOperatorType.BitwiseShiftLeft:
				case BinaryOperatorType.BitwiseShiftRight:
					// The shift count must parse as a byte, 0 to 255, and C# uses only its low six
					// bits when shifting a long, so 1 << 3 is 8 and 1 << 64 is 1.
					bool parsedAsByteNonNull2 = byte.TryParse(value2?.ToString(), out byte byteValue) || _acceptNullOperandsDuringEvaluations;
					bool parsedAsLongNonNull1 = long.TryParse(value1?.ToString(), out long longValue) || _acceptNullOperandsDuringEvaluations;
					switch (_operatorBinary) {
						case BinaryOperatorType.BitwiseShiftLeft:
							if (parsedAsLongNonNull1 && parsedAsByteNonNull2)
								result = longValue << byteValue;
							break;
						case BinaryOperatorType.BitwiseShiftRight:
							if (parsedAsLongNonNull1 && parsedAsByteNonNull2)
								result = longValue >> byteValue;
							break;
					}
					break;

				case BinaryOperatorType.RegexMatch:

					// The right value must be a Regex or the result is false. A null left side,
					// possible only when null operands are accepted, is matched as empty text.
					result = value2 is Regex regexResult && regexResult.Match(value1?.ToString() ?? string.Empty).Success;

					break;
			}

			return result;

		}

		#endregion

	}

	#endregion

}
