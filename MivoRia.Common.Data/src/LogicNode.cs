/*
 * Turns an expression string such as a == 1 && b =~ /x/i into a tree of LogicNode objects, binds
 * values to the tree's leaf operands and evaluates the tree to a boolean or an object. Parsing is
 * a recursive character scanner in which every level shares one input position by reference. It
 * builds operand leaves with CreateOperand and operator nodes with CreateOperator, and then
 * MinimizeOperands collapses wrapper nodes and folds simple two-leaf operations into single nodes.
 * Callers then fill variable operands through one of the Apply*Data walks and call IsTrue or
 * GetValue. Both evaluate children first, cache their values per node and fold them left to right
 * through GetComparisonOperationValue. Named functions resolve case-insensitively from a built-in
 * table plus an optional caller dictionary, and two static macro helpers reuse the same
 * parse-and-evaluate path for conditional and switch macros.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;
using Newtonsoft.Json;

namespace MivoRia.Common.Data
{
    /// <summary>
    ///   A class used to adapt a logical string into a structured set of nodes for evaluation and execution.
    /// </summary>
    [Serializable]
    public class LogicNode : ICloneable
    {
        #region Public Nested Types
        /// <summary>
        ///   A method signature used for <see cref="LogicNode.ApplyAssociatedObjectData" /> for processing return variable
        ///   name values from a specific object type.
        /// </summary>
        /// <param name="associatedObject">
        ///   An object containing known variables or values for the logic node returning the value
        ///   for a variable name if known.
        /// </param>
        /// <returns> An object value representing the value for the processed variable name. </returns>
        public delegate object LogicNodeAssociatedObjectDeterminationDelegate(object associatedObject);


        /// <summary>
        ///   A method signature used for <see cref="LogicNode.LogicNodeFunction" /> delegate method calls.
        /// </summary>
        /// <param name="parameters">
        ///   An array of parameters only represented by operands, not child logic nodes (except in the
        ///   case of the previous operand, when found).
        /// </param>
        /// <returns> An object value representing the evaluation of the function. </returns>
        public delegate object LogicNodeFunction(object[] parameters);


        /// <summary>
        ///   A method signature used for <see cref="LogicNode.ApplyDelegateData" /> for processing return variable name values.
        /// </summary>
        /// <param name="variableName"> The name of the variable who's value is desired. </param>
        /// <returns> An object value representing the value for the variable name. </returns>
        public delegate object LogicNodeVariableDeterminationDelegate(string variableName);


        /// <summary>
        ///   An enumeration of the binary logic operator types.
        /// </summary>
        public enum BinaryOperatorType
        {
            /// <summary>
            ///   No operator type.
            /// </summary>
            None,

            /// <summary>
            ///   Boolean AND &amp;&amp;.
            /// </summary>
            BooleanAnd,

            /// <summary>
            ///   Boolean OR ||.
            /// </summary>
            BooleanOr,

            /// <summary>
            ///   Boolean equal-to ==.
            /// </summary>
            BooleanEqualTo,

            /// <summary>
            ///   Boolean not-equal-to !=.
            /// </summary>
            BooleanNotEqualTo,

            /// <summary>
            ///   Boolean less-than &lt;.
            /// </summary>
            BooleanLessThan,

            /// <summary>
            ///   Boolean less-than-or-equal-to &lt;=.
            /// </summary>
            BooleanLessThanOrEqualTo,

            /// <summary>
            ///   Boolean greater-than &gt;.
            /// </summary>
            BooleanGreaterThan,

            /// <summary>
            ///   Boolean greater-than-or-equal-to &gt;=.
            /// </summary>
            BooleanGreaterThanOrEqualTo,

            /// <summary>
            ///   Mathematical add +.
            /// </summary>
            MathAdd,

            /// <summary>
            ///   Mathematical subtract -.
            /// </summary>
            MathSubtract,

            /// <summary>
            ///   Mathematical multiply *.
            /// </summary>
            MathMultiply,

            /// <summary>
            ///   Mathematical divide /.
            /// </summary>
            MathDivide,

            /// <summary>
            ///   Mathematical modulo %.
            /// </summary>
            MathModulo,

            /// <summary>
            ///   Bitwise AND &amp;.
            /// </summary>
            BitwiseAnd,

            /// <summary>
            ///   Bitwise OR |.
            /// </summary>
            BitwiseOr,

            /// <summary>
            ///   Bitwise XOR ^.
            /// </summary>
            BitwiseXor,

            /// <summary>
            ///   Bitwise shift left &lt;&lt;.
            /// </summary>
            BitwiseShiftLeft,

            /// <summary>
            ///   Bitwise shift right &gt;&gt;.
            /// </summary>
            BitwiseShiftRight,

            /// <summary>
            ///   Regular Expression Match =~.
            /// </summary>
            RegexMatch
        }


        /// <summary>
        ///   An enumeration of the ternary logic operator types.
        /// </summary>
        public enum TernaryOperatorType
        {
            /// <summary>
            ///   No operator type.
            /// </summary>
            None,

            /// <summary>
            ///   If IfOperand ? ThenOperand : ElseOperand.
            /// </summary>
            If,

            /// <summary>
            ///   Else IfOperand ? ThenOperand : ElseOperand.
            /// </summary>
            Else
        }


        /// <summary>
        ///   An enumeration of the unary logic operator types.
        /// </summary>
        public enum UnaryOperatorType
        {
            /// <summary>
            ///   No operator type.
            /// </summary>
            None,

            /// <summary>
            ///   Boolean Not !.
            /// </summary>
            BooleanNegate,

            /// <summary>
            ///   Bitwise complement ~.
            /// </summary>
            BitwiseComplement,

            /// <summary>
            ///   Mathematical negation -.
            /// </summary>
            MathNegate
        }
        #endregion

        // LOGIC NODE
        // Supports:    ( child_node | operand operator operand ) [operator (child_node | operand operator operand )]...
        //              Determination of substring start and end positions
        // Presently does not accept:
        //              Multiple-operator groups at once


        #region Private Enumerations
        private enum NodeType
        {
            /// <summary>
            /// Root is the outermost parse, where neither a closing parenthesis nor a finished
            /// group ends the loop. FirstChild is a nested parse for a group, a function argument
            /// or an operator's right side when no operand text was pending. SecondChild is a right
            /// side that follows a just-created operand, and it returns as soon as one operand is
            /// complete.
            /// </summary>
            Root,
            FirstChild,
            SecondChild
        }


        /// <summary>
        /// Records what the scanner's text buffer currently holds. It decides whether the next
        /// character is appended as text or read as an operator, and how CreateOperand converts the
        /// collected text. CreateOperand resets it to None after each operand.
        /// </summary>
        private enum OperandType
        {
            None,
            FixedNumeric,
            FixedString,
            VariableName,
            RegexMatch
        }
        #endregion


        #region Constructors
        /// <summary>
        ///   Default constructor.
        /// </summary>
        public LogicNode() { }


        /// <summary>
        ///   Copy constructor.
        /// </summary>
        /// <param name="copyFrom"> Another logic node from which to copy member data. </param>
        public LogicNode(LogicNode copyFrom)
        {
            // Operator settings and the null-acceptance flag are copied as values, the function
            // delegate and its name are assigned from the source, and each operand is rebuilt
            // through the LogicNodeOperand copy constructor.
            _acceptNullOperandsDuringEvaluations = copyFrom._acceptNullOperandsDuringEvaluations;

            _function = copyFrom._function;
            _functionName = copyFrom._functionName;

            _operatorBinary = copyFrom._operatorBinary;
            _operatorTernary = copyFrom._operatorTernary;
            _operatorUnary = copyFrom._operatorUnary;

            if (copyFrom._operandLeft != null)
            {
                _operandLeft = new LogicNodeOperand(copyFrom._operandLeft);
            }

            if (copyFrom._operandRight != null)
            {
                _operandRight = new LogicNodeOperand(copyFrom._operandRight);
            }

            // Children are counted with null treated as zero, so a source without children leaves
            // _childNodes null here too, which is the empty state that CountChildNodes and every
            // evaluation path expect.
            var countChildNodes = copyFrom._childNodes?.Count ?? 0;

            if (0 < countChildNodes)
            {
                _childNodes = new List<LogicNode>(countChildNodes);

                foreach (var child in copyFrom._childNodes)
                {
                    // Each child is deep-copied recursively and attached through AddChildNode, so
                    // every copied child's ParentNode points at this new node and not at the
                    // source. This node's own parent link stays null until it is added somewhere,
                    // and _values starts empty so the first evaluation sizes it afresh.
                    AddChildNode(new LogicNode(child));
                }
            }
        }


        /// <summary>
        ///   Constructor for this object with simple boolean negation.
        /// </summary>
        /// <param name="isNegated">
        ///   Indicates whether result of this node's logic operator evaluation is to be negated using boolean
        ///   negation. If evaluation is boolean (e.g. boolean is operator type), evaluation returns the negation of
        ///   the normal result. If evaluation is not boolean (e.g. all other result expressions), any non-null result
        ///   is returned as the enum value False and any null result is returned as true.
        /// </param>
        public LogicNode(bool isNegated)
        {
            // The IsBooleanNegated setter acts only when no unary operator is set, which always
            // holds on a new node, so true yields BooleanNegate and false leaves None.
            IsBooleanNegated = isNegated;
        }


        /// <summary>
        ///   Constructor for this object with simple unary operator option.
        /// </summary>
        /// <param name="operatorUnary"> The operator to apply unconditionally to the result either before or after any
        ///                              internal processing based on the unary operator type and the type if internally processed
        ///                              data.</param>
        public LogicNode(UnaryOperatorType operatorUnary)
        {
            // Stores the unary operator directly, so unlike the Is*Negated setters this can set
            // any of the three unary kinds, and GetValue applies it to the node's final result.
            _operatorUnary = operatorUnary;
        }


        /// <summary>
        ///   Constructor for this object with simple binary operator option.
        /// </summary>
        /// <param name="operatorBinary"> The binary operator type for the logic node. </param>
        public LogicNode(BinaryOperatorType operatorBinary)
        {
            // A node built with only a binary operator has no operands or children yet;
            // CreateOperator creates such nodes and then adds the left node and the parsed right
            // side as children.
            _operatorBinary = operatorBinary;
        }


        /// <summary>
        ///   Constructor for this object with simple ternary operator option.
        /// </summary>
        /// <param name="operatorTernary"> The ternary operator type for the logic node. </param>
        public LogicNode(TernaryOperatorType operatorTernary)
        {
            // CreateOperator builds its ternary If and Else nodes through this constructor when it
            // meets ? or :, leaving the binary operator at None.
            _operatorTernary = operatorTernary;
        }


        /// <summary>
        ///   Constructor for this object formed to evaluate the operands using the specified comparison
        ///   operator.
        /// </summary>
        /// <param name="operandLeft"> The first operand expression. </param>
        /// <param name="operatorBinary"> The binary operator type of the operation to perform. </param>
        /// <param name="operandRight"> The second operand expression. </param>
        public LogicNode(LogicNodeOperand operandLeft, BinaryOperatorType operatorBinary, LogicNodeOperand operandRight) : this(operandLeft, operatorBinary, operandRight, false) { }


        /// <summary>
        ///   Constructor for this object formed to evaluate the operands using the specified comparison
        ///   operator and to negate the result if requested.
        /// </summary>
        /// <param name="operandLeft"> The first operand expression. </param>
        /// <param name="operatorBinary"> The binary operator type of the operation to perform. </param>
        /// <param name="operandRight"> The second operand expression. </param>
        /// <param name="isNegated">
        ///   Indicates whether result of this node's logic operator evaluation is to be negated using boolean
        ///   negation. If evaluation is boolean (e.g. boolean is operator type), evaluation returns the negation of
        ///   the normal result. If evaluation is not boolean (e.g. all other result expressions), any non-null result
        ///   is returned as the enum value False and any null result is returned as true.
        /// </param>
        public LogicNode(LogicNodeOperand operandLeft, BinaryOperatorType operatorBinary, LogicNodeOperand operandRight, bool isNegated)
        {
            _operandLeft = operandLeft;
            _operatorBinary = operatorBinary;
            _operandRight = operandRight;
            // Negation is applied last; since a fresh node has no unary operator, true here always
            // becomes BooleanNegate, while false leaves the unary operator at None.
            IsBooleanNegated = isNegated;
        }


        /// <summary>
        ///   Constructor for this object formed to evaluate the operands using the specified logical or
        ///   conditional boolean operator.
        /// </summary>
        /// <param name="nodeLeft"> The first operand. </param>
        /// <param name="isAnded">
        ///   If logical, indicates if an and or or is to be used. If conditional, the operator is and.
        /// </param>
        /// <param name="nodeRight"> The second operand. </param>
        public LogicNode(LogicNode nodeLeft, bool isAnded, LogicNode nodeRight) : this(nodeLeft, isAnded, nodeRight, false) { }


        /// <summary>
        ///   Constructor for this object formed to evaluate the operands using the specified logical or
        ///   conditional boolean operator and to negate the result if requested.
        /// </summary>
        /// <param name="nodeLeft"> The first operand. </param>
        /// <param name="isAnded">
        ///   If logical, indicates if an and or or is to be used. If conditional, the operator is and.
        /// </param>
        /// <param name="nodeRight"> The second operand. </param>
        /// <param name="isNegated">
        ///   Indicates whether result of this node's logic operator evaluation is to be negated using boolean
        ///   negation. If evaluation is boolean (e.g. boolean is operator type), evaluation returns the negation of
        ///   the normal result. If evaluation is not boolean (e.g. all other result expressions), any non-null result
        ///   is returned as the enum value False and any null result is returned as true.
        /// </param>
        public LogicNode(LogicNode nodeLeft, bool isAnded, LogicNode nodeRight, bool isNegated)
        {
            // The flag maps to BooleanAnd or BooleanOr. The children are added in order through
            // AddChildNode, so their parent links are set and evaluation folds left before right;
            // with BooleanAnd, IsTrue stops at the first child that is not true.
            _operatorBinary = isAnded ? BinaryOperatorType.BooleanAnd : BinaryOperatorType.BooleanOr;
            IsBooleanNegated = isNegated;
            AddChildNode(nodeLeft);
            AddChildNode(nodeRight);
        }


        /// <summary>
        ///   Constructor for this object formed to evaluate the operands using the specified binary comparison
        ///   operator.
        /// </summary>
        /// <param name="nodeLeft"> The first operand. </param>
        /// <param name="operatorBinary"> The binary operator type of the operation to perform. </param>
        /// <param name="nodeRight"> The second operand. </param>
        /// <param name="operatorUnary"> The unary operator to apply after the main operation is to be performed </param>
        public LogicNode(LogicNode nodeLeft, BinaryOperatorType operatorBinary, LogicNode nodeRight, UnaryOperatorType operatorUnary = UnaryOperatorType.None)
        {
            // Any unary operator can be given here; GetValue applies it after the two children's
            // values have been combined by the binary operator.
            _operatorBinary = operatorBinary;
            _operatorUnary = operatorUnary;
            AddChildNode(nodeLeft);
            AddChildNode(nodeRight);
        }


        /// <summary>
        ///   Constructor for this object formed to evaluate an implied series of operands using the
        ///   specified logical or conditional boolean operator.
        /// </summary>
        /// <param name="childNodes"> A list of child nodes of this expression. </param>
        /// <param name="isAnded">
        ///   If logical, indicates if an and or or is to be used. If conditional, the operator is and.
        /// </param>
        public LogicNode(List<LogicNode> childNodes, bool isAnded) : this(childNodes, isAnded, false) { }


        /// <summary>
        ///   Constructor for this object formed to evaluate an implied series of operands using the
        ///   specified logical or conditional boolean operator and to negate the result if requested.
        /// </summary>
        /// <param name="childNodes"> A list of child nodes of this expression. </param>
        /// <param name="isAnded">
        ///   If logical, indicates if an and or or is to be used. If conditional, the operator is and.
        /// </param>
        /// <param name="isNegated">
        ///   Indicates whether result of this node's logic operator evaluation is to be negated using boolean
        ///   negation. If evaluation is boolean (e.g. boolean is operator type), evaluation returns the negation of
        ///   the normal result. If evaluation is not boolean (e.g. all other result expressions), any non-null result
        ///   is returned as the enum value False and any null result is returned as true.
        /// </param>
        public LogicNode(List<LogicNode> childNodes, bool isAnded, bool isNegated)
        {
            _operatorBinary = isAnded ? BinaryOperatorType.BooleanAnd : BinaryOperatorType.BooleanOr;
            IsBooleanNegated = isNegated;
            // The caller's list instance becomes the child list itself, so later changes the
            // caller makes to that list are seen by this node; its members are not passed through
            // AddChildNode.
            _childNodes = childNodes;
        }


        /// <summary>
        ///   Constructor for this object formed to evaluate an implied series of operands using the
        ///   specified binary comparison operator.
        /// </summary>
        /// <param name="childNodes"> A list of child nodes of this expression. </param>
        /// <param name="binaryOperator"> The binary comparison operator type to evaluate. </param>
        /// <param name="unaryOperator"> The unary operator to apply after the main operation is to be performed </param>
        public LogicNode(List<LogicNode> childNodes, BinaryOperatorType binaryOperator, UnaryOperatorType unaryOperator = UnaryOperatorType.None)
        {
            _operatorBinary = binaryOperator;
            _operatorUnary = unaryOperator;
            // The caller's list instance is adopted in the same way. The unary operator is stored
            // as given and applied after the children are folded left to right under the binary
            // operator.
            _childNodes = childNodes;
        }


        /// <summary>
        ///   Constructor for this object formed to evaluate the operands using the specified named function.
        /// </summary>
        /// <param name="childNodes"> A list of child nodes of this expression. </param>
        /// <param name="functionName">
        ///   The name of the function to evaluate (if not found, no function is assigned).
        /// </param>
        /// <param name="dictionaryAdditionalFunctions"> Any additional functions passed in by the caller. </param>
        public LogicNode(List<LogicNode> childNodes, string functionName, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions = null)
        {
            _functionName = functionName;
            // The name is looked up lowercased, built-in functions first. When neither table knows
            // the name, _function stays null and HasFunction is false, so the node is then
            // evaluated and minimized as an ordinary node and not as a call.
            _function = GetFunctionDelegate(functionName, dictionaryAdditionalFunctions);
            _childNodes = childNodes;
        }
        #endregion


        #region Public Properties
        /// <summary>
        /// Gets or sets whether to accept null operands during evaluations or not.  This is only used in 
        /// certain cases and attempts to prevent possibly deadlocking evaluations.
        /// </summary>
        public bool AcceptNullOperandsDuringEvaluations
        {
            get => _acceptNullOperandsDuringEvaluations;

            set
            {
                _acceptNullOperandsDuringEvaluations = value;

                var countChildNodes = CountChildNodes;

                for (var index = 0; index < countChildNodes; ++index)
                {
                    // Setting the flag reaches every existing descendant, because each child's
                    // setter runs this same loop over its own children; nodes attached later keep
                    // whatever flag they already had.
                    _childNodes[index].AcceptNullOperandsDuringEvaluations = _acceptNullOperandsDuringEvaluations;
                }
            }
        }


        /// <summary>
        ///   Returns a list of child nodes or null if no child nodes exist.
        /// </summary>
        public List<LogicNode> ChildNodes
        {
            // Reads return null when no child has been added, so callers that need a count should
            // use CountChildNodes, which treats null as zero.
            get { return _childNodes; }

            set { _childNodes = value; }
        }


        /// <summary>
        ///   Returns the count of child nodes this expression contains.
        /// </summary>
        public int CountChildNodes { get { return _childNodes?.Count ?? 0; } }


        /// <summary>
        ///   Indicates if this node's expression containst a bitwise compliment operator.
        /// </summary>
        public bool IsBitwiseComplimented
        {
            get { return UnaryOperatorType.BitwiseComplement == _operatorUnary; }

            // The setter only ever turns the complement on, and only when no other unary operator
            // is present; assigning false, or true over an existing negation, leaves
            // _operatorUnary unchanged.
            set { if (value && !HasOperatorUnary) _operatorUnary = UnaryOperatorType.BitwiseComplement; }
        }


        /// <summary>
        ///   Indicates if this node's result value is negated.
        /// </summary>
        public bool IsBooleanNegated
        {
            get { return UnaryOperatorType.BooleanNegate == _operatorUnary; }

            set
            {
                if (value)
                {
                    if (!HasOperatorUnary) _operatorUnary = UnaryOperatorType.BooleanNegate;
                }
                else
                {
                    // Assigning false clears whatever unary operator is set, not only
                    // BooleanNegate, while assigning true never replaces another unary operator.
                    // The parser relies on the clearing when it turns a leading ! followed by =
                    // into a not-equal operator.
                    if (HasOperatorUnary) _operatorUnary = UnaryOperatorType.None;
                }
            }
        }


        /// <summary>
        ///   Indicates if this node's result value is math negated.
        /// </summary>
        public bool IsMathNegated
        {
            get { return UnaryOperatorType.MathNegate == _operatorUnary; }

            // Like IsBitwiseComplimented, this only turns MathNegate on when no unary operator
            // exists. The parser uses it for a leading minus such as -5, which GetValue turns into
            // the double -5.0.
            set { if (value && !HasOperatorUnary) _operatorUnary = UnaryOperatorType.MathNegate; }
        }


        /// <summary>
        ///   Indicates if this node is an operator with or without operands.
        /// </summary>
        public bool IsOperator { get { return BinaryOperatorType.None != _operatorBinary; } }


        /// <summary>
        ///   Gets or sets the first operand for this logic node.
        /// </summary>
        public LogicNodeOperand OperandLeft
        {
            get { return _operandLeft; }

            set { _operandLeft = value; }
        }


        /// <summary>
        ///   Gets or sets the second operand for this logic node.
        /// </summary>
        public LogicNodeOperand OperandRight
        {
            get { return _operandRight; }

            set { _operandRight = value; }
        }


        /// <summary>
        ///   Gets or sets the operator type to use for this node when evaluating this node.
        /// </summary>
        public BinaryOperatorType OperatorBinary
        {
            get { return _operatorBinary; }

            set { _operatorBinary = value; }
        }


        /// <summary>
        ///   Gets or sets the operator type to use for this node when evaluating this node.
        /// </summary>
        public TernaryOperatorType OperatorTernary
        {
            get { return _operatorTernary; }

            set { _operatorTernary = value; }
        }


        /// <summary>
        ///   Gets or sets the operator type to use for this node when evaluating this node.
        /// </summary>
        public UnaryOperatorType OperatorUnary
        {
            get { return _operatorUnary; }

            set { _operatorUnary = value; }
        }


        /// <summary>
        ///   The parent node any child node may have; null otherwise.
        /// </summary>
        public LogicNode ParentNode { get { return _parentNode; } }
        #endregion


        #region Private Properties
        private bool HasFunction { get { return null != _function; } }
        private bool HasOperandLeft { get { return null != _operandLeft; } }
        /// <summary>
        /// True for a leaf that holds exactly one value. MinimizeOperands uses it to find a left
        /// child still waiting for its right value, and CreateOperator uses it to decide whether a
        /// new operand belongs to the parent operator.
        /// </summary>
        private bool HasOperandLeftNoOperandRight { get { return HasOperandLeft && !HasOperandRight; } }
        private bool HasOperandRight { get { return null != _operandRight; } }
        private bool HasOperatorBinary { get { return BinaryOperatorType.None != _operatorBinary; } }
        private bool HasOperatorTernary { get { return TernaryOperatorType.None != _operatorTernary; } }
        /// <summary>
        /// All three unary kinds count here, which is why the Is*Negated setters refuse to stack a
        /// second prefix and the parser throws on inputs such as !-a or !~a.
        /// </summary>
        private bool HasOperatorUnary { get { return UnaryOperatorType.None != _operatorUnary; } }
        #endregion


        #region Static Methods
        /// <summary>
        ///   Parses the specified logic for functions, structures and simple logic which the object model
        ///   can then use to accomplish logical simplification and reduction goals, including on boolean operations.
        /// </summary>
        /// <exception cref="LogicNodeException">
        ///   Thrown if an issue with logic arises.
        /// </exception>
        /// <param name="logic"> The logic to parse. </param>
        /// <param name="dictionaryAdditionalFunctions"> Any additional functions passed in by the caller. </param>
        /// <param name="useLegacyParsing"> Indicates to utilize the original parsing algorithm. </param>
        /// <returns> A logic node root on which data can be applied and from which a result value can be returned. </returns>
        public static LogicNode Parse(string logic, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions = null, bool useLegacyParsing = true)
        {
            // Delegates to LegacyParse, which returns null for null or blank input and otherwise
            // the minimized tree, so callers must check for null before applying data or
            // evaluating.
            return LegacyParse(logic, dictionaryAdditionalFunctions);
        }


        /// <summary>
        ///   Parses the incoming logic to construct a logic node tree.
        /// </summary>
        /// <param name="logic"> The logic to parse. </param>
        /// <param name="dictionaryAdditionalFunctions"> Any additional functions passed in by the caller. </param>
        /// <returns> A logic node tree root element. </returns>
        protected static LogicNode LegacyParse(string logic, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions = null)
        {
            var index = 0;
            LogicNode node = null;

            if (null != logic)
            {
                // Trimming lets surrounding whitespace pass; text made only of whitespace then has
                // zero length, and the method returns null without parsing anything.
                logic = logic.Trim();

                if (0 < logic.Length)
                {
                    bool isDoneViaGroup;

                    // Parsing starts at position 0 as the Root level, where finishing a group does
                    // not end the loop, so the scan goes on to the end of the string; the group
                    // flag is not needed at this level.
                    node = Parse(null, logic, ref index, NodeType.Root, out isDoneViaGroup, dictionaryAdditionalFunctions);

                    // Minimizing may replace the root itself. For example, the one-child wrapper
                    // built for (a == 1) is replaced by its == node, which is why the node is
                    // passed by ref.
                    MinimizeOperands(ref node);
                }
            }

            return node;
        }


        /// <summary>
        ///   Performs a unary operator (such as math or bitwise negate or boolean not) on the provided
        ///   object returning the resulting object data.
        /// </summary>
        /// <param name="value"> The value to operate against. </param>
        /// <param name="unaryOperator"> The operator to apply. </param>
        /// <returns> The resulting object after performing the operation. </returns>
        public static object GetUnaryOperatorValue(object value, UnaryOperatorType unaryOperator)
        {
            var result = value;

            if (null != value)
            {
                // Each operator converts the value through its string form, so only text that
                // parses as the target type changes. BooleanNegate turns True into false but
                // leaves 5 as 5; BitwiseComplement turns 5 into the long -6; MathNegate turns the
                // long 3 into the double -3.0. Null and unparsable values are returned unchanged.
                switch (unaryOperator)
                {
                    case UnaryOperatorType.BooleanNegate:
                        if (bool.TryParse(value.ToString(), out var boolValue)) result = !boolValue;
                        break;

                    case UnaryOperatorType.BitwiseComplement:
                        if (long.TryParse(value.ToString(), out var longValue)) result = ~longValue;
                        break;

                    case UnaryOperatorType.MathNegate:
                        if (double.TryParse(value.ToString(), out var doubleValue)) result = -doubleValue;
                        break;
                }
            }

            return result;
        }


        private static object ConvertVariableNameToValue(string variableName)
        {
            // HandleMacroUsingIf hands this to ApplyDelegateData so that every variable that
            // remains after macro expansion takes its own name as its value; a bare word in a
            // condition therefore stands for its own text.
            return variableName;
        }


        /// <summary>
        ///   For the current delegate, handles the conditional logic macro implemented as '${IfSpr: CONDITION-1? VALUE-1: CONDITION-2? VALUE-2... CONDITION-N? VALUE-N: VALUE-NOT_MATCHED}' 
        ///   where 'VALUE-X' can also be a variable or macro expression needing execution.
        /// </summary>
        /// <param name="parameters"> The parsed parameter array representing the code structure. </param>
        /// <param name="delMacro"> The macro callback to use to perform any macros in the values portion of the definition. </param>
        /// <param name="allowReturnOfNull"> Indicates whether the result of this function may be null or not. </param>
        /// <param name="acceptNullOperands"> Whether to accept null operands when an operation is being performed. </param>
        /// <returns> The result of the processing on success; otherwise null. </returns>
        public static string HandleMacroUsingIf(string[] parameters, StringUtility.MacroDelegate delMacro, bool allowReturnOfNull = false, bool acceptNullOperands = false)
        {
            var result = (string)null;
            // Parameters come as condition and value pairs with an optional trailing default. A
            // single parameter is instead evaluated as an expression and its value returned as
            // text.
            var countParameters = parameters?.Length ?? 0;

            if (0 < countParameters)
            {
                var index0 = 0;

                if (null != delMacro)
                {
                    for (; index0 < countParameters; ++index0)
                    {
                        var parameter = parameters[index0];

                        // Macro expansion writes back into the caller's array, so the caller sees
                        // the expanded entries afterwards, and the debug log below prints expanded
                        // rather than original text.
                        parameters[index0] = StringUtility.ComposeMacroData(parameter, delMacro);
                    }
                }

                try
                {
                    if (1 < countParameters)
                    {
                        // Conditions sit at even positions and their values at the following odd
                        // ones; stopping one short of the count keeps a trailing default out of
                        // the loop. With [c1, A, c2, B, C], if c1 evaluates false and c2 true, B
                        // is returned and C is never looked at.
                        for (index0 = 0; index0 < countParameters - 1; index0 += 2)
                        {
                            var node = Parse(parameters[index0]);

                            // Indicate whether to allow nulls or not in conditional logic.  The default is to not allow
                            // nulls to be handled because it's not mathematical.  (e.g. Where we would accept a value of false
                            // and known otherwise, we'd reject a value of no value being passed.
                            node.AcceptNullOperandsDuringEvaluations = acceptNullOperands;
                            // Data is applied after the flag is set and before IsTrue runs, so
                            // every leaf variable holds its own name as its value during
                            // evaluation. The flag setter reaches all nodes because the tree is
                            // already complete here.
                            node.ApplyDelegateData(ConvertVariableNameToValue);

                            if (node.IsTrue())
                            {
                                result = parameters[index0 + 1];
                                break;
                            }
                        }

                        // An odd count means a trailing default exists. With [c1, A, c2, B, C] and
                        // no true condition, C is returned, while [c1, A, c2, B] leaves the result
                        // null.
                        if ((result == null) && (countParameters % 2 != 0))
                        {
                            result = parameters[countParameters - 1];
                        }
                    }
                    else
                    {
                        var node = Parse(parameters[0]);

                        // Indicate whether to allow nulls or not in conditional logic.  The default is to not allow
                        // nulls to be handled because it's not mathematical.  (e.g. Where we would accept a value of false
                        // and known otherwise, we'd reject a value of no value being passed.
                        node.AcceptNullOperandsDuringEvaluations = acceptNullOperands;
                        node.ApplyDelegateData(ConvertVariableNameToValue);

                        // GetValue rather than IsTrue, so the single-parameter form yields
                        // whatever the expression computes; the MathAdd path produces a double, so
                        // 1 + 2 comes back as the text of 3.0.
                        var value = node.GetValue();

                        if (value != null)
                        {
                            result = value.ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from parsing or evaluating is caught here and only logged at
                    // debug level. The result then stays null and the empty-string fallback below
                    // applies; the trailing default is skipped because it is chosen inside the
                    // try.
                    var iLog = LoggerSingleton.ILog;

                    if (iLog?.AllowDebug == true)
                    {
                        iLog.Debug("LogicNode.HandleMacroUsingIf - {0} - {1}\r\nParameters:  {2}",
                            ex.GetType().Name,
                            ex.Message,
                            string.Join(", ", parameters));
                    }
                }
            }

            // Null becomes the empty string unless the caller asked to receive null, which lets
            // such callers tell no match apart from an empty value.
            if (!allowReturnOfNull && (result == null))
            {
                result = string.Empty;
            }

            return result;
        }


        /// <summary>
        ///   Handles switch macros where the value of the first parameter is matched against the following
        ///   name and value pairs, with an optional trailing default value.
        /// </summary>
        /// <param name="parameters"> The value to match followed by the assumed name and value pairs. </param>
        /// <param name="delMacro"> The macro method delegate. </param>
        /// <param name="treatFirstParameterAsMacro"> Whether to treat the first parameter as a simple value or a macro. </param>
        /// <param name="allowReturnOfNull"> Whether to allow return value to be null or convert it to empty instead. </param>
        /// <returns> The true replaced value OR empty string where the macro could not be resolved. </returns>
        public static string HandleMacroUsingSwitch(string[] parameters, StringUtility.MacroDelegate delMacro, bool treatFirstParameterAsMacro = false, bool allowReturnOfNull = false)
        {
            var result = (string)null;
            var countParameters = parameters?.Length ?? 0;

            // At least three entries are needed: the value to match plus one name and value pair.
            // Shorter arrays give the empty string, or null when the caller allows it.
            if (2 < countParameters)
            {
                var name = parameters[0];
                string valueName;

                if (null == delMacro)
                {
                    valueName = name;
                }
                else if (!treatFirstParameterAsMacro || (name.StartsWith(@"${") && name.EndsWith("}")))
                {
                    valueName = StringUtility.ComposeMacroData(name, delMacro);
                }
                else
                {
                    delMacro(name, null, out valueName);
                }

                if (null != valueName)
                {
                    // Names sit at odd positions with their values right after them, and stopping
                    // one short of the count leaves a lone trailing entry out. For [b, a, 1, b, 2,
                    // z], the names a and b are compared in turn, b matches and 2 is chosen.
                    for (var index0 = 1; index0 < countParameters - 1; index0 += 2)
                    {
                        name = parameters[index0];

                        // string.Equals here is ordinal and case-sensitive, so a name B does not
                        // match the value b.
                        if (string.Equals(valueName, name))
                        {
                            result = parameters[index0 + 1];
                            break;
                        }
                    }

                    if (null == result)
                    {
                        // An even count leaves one unpaired entry at the end, which serves as the
                        // default: [b, a, 1, c, 2, z] yields z, while [b, a, 1, c, 2] yields the
                        // empty string.
                        result = (0 == countParameters % 2) ? parameters[countParameters - 1] : string.Empty;
                    }

                    if (!string.IsNullOrEmpty(result))
                    {
                        // The chosen value is macro-expanded only after selection, so only the
                        // winning branch's macros run; an empty choice is left as it is.
                        result = StringUtility.ComposeMacroData(result, delMacro);
                    }
                }
                else
                {
                    // A first entry that expands to null resolves to the empty string, whatever
                    // allowReturnOfNull says.
                    result = string.Empty;
                }
            }
            else if (!allowReturnOfNull)
            {
                result = string.Empty;
            }

            return result;
        }


        private static LogicNode Parse(LogicNode nodeParent, string logic, ref int index, NodeType nodeType, out bool isDoneViaGroup, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions = null)
        {
            // Starts with an empty parenthesis stack. The stack is then passed by ref into every
            // nested call, so all levels share one record of which open parentheses belong to
            // function calls.
            var stackIsFunctionParentheses = new Stack<bool>();

            return Parse(nodeParent, logic, ref index, nodeType, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions);
        }


        /// <summary>
        /// Reads characters from index, which every nested call shares by ref, so a nested parse
        /// leaves its caller positioned just after what it consumed. Text for the current operand
        /// collects in sb while operandType decides how each character is read. An operator
        /// character finishes that operand and hands the rest to CreateOperator, which parses the
        /// right side recursively and replaces nodeNew with the operator node. isDone ends this
        /// level, and isDoneViaGroup tells the caller that a closing parenthesis ended it.
        /// </summary>
        private static LogicNode Parse(LogicNode nodeParent, string logic, ref int index, NodeType nodeType, out bool isDoneViaGroup, ref Stack<bool> stackIsFunctionParentheses, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions = null, string parsedFunctionName = null)
        {
            var nodeNew = new LogicNode();
            var newOpType = BinaryOperatorType.None;
            var isDecimal = false;
            var isDone = false;
            var isFunctionName = false;
            var isQuotedInVariable = false;
            var nextChar = '\0';
            var prevChar = nextChar;
            var quote = nextChar;
            var openParenMatchedCount = 0;
            var logicLen = logic.Length;
            var operandType = OperandType.None;
            var regexPattern = (string)null;
            var sb = new StringBuilder();
            // When the parent is a =~ node, this right side is read as a regular expression
            // pattern rather than as an ordinary operand.
            var isRegexMatchCheckMode = nodeParent?.OperatorBinary == BinaryOperatorType.RegexMatch;
            var isContainedAlready = false;
            var regexOpenCount = 0;

            isDoneViaGroup = false;
            stackIsFunctionParentheses = stackIsFunctionParentheses ?? new Stack<bool>();

            while (!isDone && (index < logicLen))
            {
                prevChar = nextChar;
                nextChar = logic[index++];

                // In pattern mode, leading whitespace is skipped and the first other character
                // starts the pattern. A leading slash opens a delimited pattern, and its count
                // keeps whitespace and ) inside the pattern until the closing slash is seen. Later
                // characters go through the switch with operandType RegexMatch, which appends most
                // of them.
                if (isRegexMatchCheckMode && (0 == sb.Length))
                {
                    if (!char.IsWhiteSpace(nextChar))
                    {
                        operandType = OperandType.RegexMatch;

                        sb.Append(nextChar);

                        if ('/' == nextChar)
                        {
                            ++regexOpenCount;
                        }
                    }
                }
                else switch (nextChar)
                {
                    #region Handle Logical &&, & and Logical Any Char &
                    // && needs a following & and skips it with an extra increment of one;
                    // IsReadyForOperator has already guaranteed that logic[index] is within the
                    // string. A single & becomes BitwiseAnd when no closed operand precedes it, as
                    // in a&b. Inside a quoted string or a pattern the character is literal, and an
                    // & at the very end of the input is appended to a variable name.
                    case '&':
                        if (IsReadyForOperator(isContainedAlready, operandType, index, logicLen) && logic[index].Equals('&'))
                        {
                            CreateOperator(nodeParent, ref nodeNew, BinaryOperatorType.BooleanAnd, 1, sb, ref isContainedAlready, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, TernaryOperatorType.None, dictionaryAdditionalFunctions);

                            // When a non-root level's operator had its right side ended by ), this
                            // group is finished too. In (a == 1 && b), the ) that ends b also ends
                            // the group level, so it is not read a second time.
                            if ((NodeType.Root != nodeType) && isDoneViaGroup)
                            {
                                isDone = true;
                            }
                        }
                        else if (!isContainedAlready && IsReadyForOperator(isContainedAlready, operandType, index, logicLen))
                        {
                            CreateOperator(nodeParent, ref nodeNew, BinaryOperatorType.BitwiseAnd, 0, sb, ref isContainedAlready, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, TernaryOperatorType.None, dictionaryAdditionalFunctions);

                            if ((NodeType.Root != nodeType) && isDoneViaGroup)
                            {
                                isDone = true;
                            }
                        }
                        else if (!isContainedAlready && IsOperandTypeFixedStringOrVariableName(operandType))
                        {
                            sb.Append(nextChar);
                        }
                        else
                        {
                            throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                        }

                        break;
                    #endregion


                    #region Handle Logical AND and Any Char A, a
                    case 'A':
                    case 'a':
                        // A letter a inside string or variable text is plain text, which is how a
                        // name such as data keeps its a; the keyword and is only considered when
                        // no such text is open.
                        if (!isContainedAlready && IsOperandTypeFixedStringOrVariableName(operandType))
                        {
                            sb.Append(nextChar);
                        }
                        else
                        {
                            if (IsReadyForOperator(isContainedAlready, operandType, index, logicLen))
                            {
                                // The keyword is and in any letter case followed by whitespace,
                                // all within the input, and the increment of three skips n, d and
                                // that whitespace. For x and y, the space closes x, and is
                                // matched, and y is parsed as the right side.
                                if ((index + 2 < logicLen) &&
                                    (logic[index].Equals('n') || logic[index].Equals('N')) &&
                                    (logic[index + 1].Equals('d') || logic[index + 1].Equals('D')) &&
                                    (char.IsWhiteSpace(logic[index + 2])))
                                {
                                    CreateOperator(nodeParent, ref nodeNew, BinaryOperatorType.BooleanAnd, 3, sb, ref isContainedAlready, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, TernaryOperatorType.None, dictionaryAdditionalFunctions);

                                    if ((NodeType.Root != nodeType) && isDoneViaGroup)
                                    {
                                        isDone = true;
                                    }
                                }
                                else if (!isContainedAlready && (OperandType.None == operandType))
                                {
                                    operandType = OperandType.VariableName;

                                    sb.Append(nextChar);
                                }
                                else
                                {
                                    throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                                }
                            }
                            else if (!isContainedAlready && (OperandType.None == operandType))
                            {
                                operandType = OperandType.VariableName;

                                sb.Append(nextChar);
                            }
                            else
                            {
                                throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                            }
                        }

                        break;
                    #endregion


                    #region Handle Logical OR ||, | and Logical Any Char O, o, or |
                    case '|':
                        // || skips its second | with an extra increment of one. Unlike &, a single
                        // | right after open variable text is appended to it, so a|b is one
                        // variable name. A single | becomes BitwiseOr only when no operand text is
                        // pending, as after a group in (a) | b.
                        if (IsReadyForOperator(isContainedAlready, operandType, index, logicLen) && logic[index].Equals('|'))
                        {
                            CreateOperator(nodeParent, ref nodeNew, BinaryOperatorType.BooleanOr, 1, sb, ref isContainedAlready, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, TernaryOperatorType.None, dictionaryAdditionalFunctions);

                            if ((NodeType.Root != nodeType) && isDoneViaGroup)
                            {
                                isDone = true;
                            }
                        }
                        else if (!isContainedAlready && IsOperandTypeFixedStringOrVariableName(operandType))
                        {
                            sb.Append(nextChar);
                        }
                        else if (!isContainedAlready && IsReadyForOperator(isContainedAlready, operandType, index, logicLen))
                        {
                            CreateOperator(nodeParent, ref nodeNew, BinaryOperatorType.BitwiseOr, 0, sb, ref isContainedAlready, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, TernaryOperatorType.None, dictionaryAdditionalFunctions);

                            if ((NodeType.Root != nodeType) && isDoneViaGroup)
                            {
                                isDone = true;
                            }
                        }
                        else
                        {
                            throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                        }

                        break;
                    #endregion


                    #region Handle Logical OR and Any Char O, o
                    case 'O':
                    case 'o':
                        // Inside string or variable text an o is plain text; the keyword or is
                        // only considered when no such text is open.
                        if (!isContainedAlready && IsOperandTypeFixedStringOrVariableName(operandType))
                        {
                            sb.Append(nextChar);
                        }
                        else
                        {
                            if (IsReadyForOperator(isContainedAlready, operandType, index, logicLen))
                            {
                                // The keyword is or in any letter case followed by whitespace, and
                                // the increment of two skips r and that whitespace. A name such as
                                // order fails the whitespace test and begins as a variable.
                                if ((index + 1 < logicLen) &&
                                    (logic[index].Equals('r') || logic[index].Equals('R')) &&
                                    (char.IsWhiteSpace(logic[index + 1])))
                                {
                                    CreateOperator(nodeParent, ref nodeNew, BinaryOperatorType.BooleanOr, 2, sb, ref isContainedAlready, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, TernaryOperatorType.None, dictionaryAdditionalFunctions);

                                    if ((NodeType.Root != nodeType) && isDoneViaGroup)
                                    {
                                        isDone = true;
                                    }
                                }
                                else if (!isContainedAlready && (OperandType.None == operandType))
                                {
                                    operandType = OperandType.VariableName;

                                    sb.Append(nextChar);
                                }
                                else
                                {
                                    throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                                }
                            }
                            else if (!isContainedAlready && (OperandType.None == operandType))
                            {
                                operandType = OperandType.VariableName;

                                sb.Append(nextChar);
                            }
                            else
                            {
                                throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                            }
                        }

                        break;
                    #endregion


                    #region Handle ! !=, <, <<, <=, = ==, =~, >, >>, and >=
                    case '!':
                    case '<':
                    case '=':
                    case '>':
                        // A ! before any operand text negates this node as a whole. A second unary
                        // prefix on the same node throws, so !!a is rejected.
                        if (nextChar.Equals('!') && (0 == sb.Length) && (OperandType.FixedString != operandType))
                        {
                            if (!nodeNew.HasOperatorUnary)
                            {
                                nodeNew.IsBooleanNegated = true;
                            }
                            else
                            {
                                throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                            }
                        }
                        else if (IsReadyForOperator(isContainedAlready, operandType, index, logicLen))
                        {
                            switch (nextChar)
                            {
                                case '!':
                                    // != must be complete: the post-increment consumes the
                                    // character after !, and anything other than = in that
                                    // position throws.
                                    if (logic[index++].Equals('='))
                                    {
                                        newOpType = BinaryOperatorType.BooleanNotEqualTo;
                                    }
                                    else
                                    {
                                        throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                                    }

                                    break;

                                case '<':
                                    // The two-character forms <= and << consume their second
                                    // character, while a bare < leaves index on the next
                                    // character.
                                    if (logic[index].Equals('='))
                                    {
                                        newOpType = BinaryOperatorType.BooleanLessThanOrEqualTo;

                                        ++index;
                                    }
                                    else if (logic[index].Equals('<'))
                                    {
                                        newOpType = BinaryOperatorType.BitwiseShiftLeft;

                                        ++index;
                                    }
                                    else
                                    {
                                        newOpType = BinaryOperatorType.BooleanLessThan;
                                    }

                                    break;

                                case '=':
                                    // A lone decimal point read as a number, as in . == x, is
                                    // relabelled as a variable name, so CreateOperand stores it as
                                    // a name rather than parsing it as a number.
                                    if (isDecimal && (OperandType.FixedNumeric == operandType) && (1 == sb.Length))
                                    {
                                        operandType = OperandType.VariableName;
                                    }

                                    // When the node already carries a leading ! and no operand
                                    // text is pending, this = completes a not-equal written after
                                    // a group. In (a) != b the ! was first taken as negation, so
                                    // here the negation is cleared and BooleanNotEqualTo is used.
                                    // Otherwise == consumes its second =, =~ becomes RegexMatch
                                    // and consumes the ~, and a single = also means equality.
                                    if (!nodeNew.IsBooleanNegated || (0 < sb.Length))
                                    {
                                        newOpType = BinaryOperatorType.BooleanEqualTo;

                                        if (logic[index].Equals('='))
                                        {
                                            ++index;
                                        }
                                        else if (logic[index].Equals('~'))
                                        {
                                            newOpType = BinaryOperatorType.RegexMatch;

                                            ++index;
                                        }
                                    }
                                    else
                                    {
                                        newOpType = BinaryOperatorType.BooleanNotEqualTo;
                                        nodeNew.IsBooleanNegated = false;
                                    }

                                    break;
                                
                                case '>':
                                    // Mirrors the < handling: >= and >> consume their second
                                    // character, and a bare > leaves index where it is.
                                    if (logic[index].Equals('='))
                                    {
                                        newOpType = BinaryOperatorType.BooleanGreaterThanOrEqualTo;

                                        ++index;
                                    }
                                    else if (logic[index].Equals('>'))
                                    {
                                        newOpType = BinaryOperatorType.BitwiseShiftRight;

                                        ++index;
                                    }
                                    else
                                    {
                                        newOpType = BinaryOperatorType.BooleanGreaterThan;
                                    }

                                    break;
                            }

                            // index already sits past the whole operator, so no extra increment is
                            // passed.
                            CreateOperator(nodeParent, ref nodeNew, newOpType, 0, sb, ref isContainedAlready, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, TernaryOperatorType.None, dictionaryAdditionalFunctions);

                            if ((NodeType.Root != nodeType) && isDoneViaGroup)
                            {
                                isDone = true;
                            }
                        }
                        else if (!isContainedAlready && IsOperandTypeFixedStringOrVariableName(operandType))
                        {
                            sb.Append(nextChar);
                        }
                        else
                        {
                            throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                        }

                        break;
                    #endregion


                    #region
                    case '%':
                    case '*':
                    case '+':
                    case '-':
                    case '/':
                    case '^':
                        // A - before any operand text is a unary minus on this node, as in -5 or
                        // -(a + b); otherwise it is subtraction. In 3-2 the peek after the digit 3
                        // closes the number, so the - arrives with text pending and becomes
                        // MathSubtract.
                        if (nextChar.Equals('-') && (0 == sb.Length) && (OperandType.FixedString != operandType))
                        {
                            if (!nodeNew.HasOperatorUnary)
                            {
                                nodeNew.IsMathNegated = true;
                            }
                            else
                            {
                                throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                            }
                        }
                        else if (IsReadyForOperator(isContainedAlready, operandType, index, logicLen))
                        {
                            // The operator is chosen from the character: +, -, * and / are
                            // evaluated on doubles, % on truncated longs, and ^ is bitwise XOR
                            // rather than a power.
                            switch (nextChar)
                            {
                                case '%':
                                    newOpType = BinaryOperatorType.MathModulo;
                                    break;

                                case '*':
                                    newOpType = BinaryOperatorType.MathMultiply;
                                    break;

                                case '+':
                                case ',':
                                case '.':
                                    newOpType = BinaryOperatorType.MathAdd;
                                    break;

                                case '-':
                                    newOpType = BinaryOperatorType.MathSubtract;
                                    break;

                                case '/':
                                    newOpType = BinaryOperatorType.MathDivide;
                                    break;

                                case '^':
                                    newOpType = BinaryOperatorType.BitwiseXor;
                                    break;
                            }

                            CreateOperator(nodeParent, ref nodeNew, newOpType, 0, sb, ref isContainedAlready, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, TernaryOperatorType.None, dictionaryAdditionalFunctions);

                            if ((NodeType.Root != nodeType) && isDoneViaGroup)
                            {
                                isDone = true;
                            }
                        }
                        else if (!isContainedAlready && IsOperandTypeFixedStringOrVariableName(operandType))
                        {
                            // Inside a pattern opened by a slash, a slash not preceded by a
                            // backslash closes the delimiter, so the next whitespace or ) ends the
                            // pattern; an escaped slash stays part of the text.
                            if ((nextChar == '/') && (0 < regexOpenCount) && (prevChar != '\\'))
                            {
                                regexOpenCount = 0;
                            }

                            sb.Append(nextChar);
                        }
                        else
                        {
                            throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                        }

                        break;
                    #endregion


                    #region
                    // ~ is literal inside text. Before any operand text it sets bitwise complement
                    // on this node, so ~5 evaluates to the long -6, and it throws after a closed
                    // operand or a second prefix.
                    case '~':
                        if (!isContainedAlready && IsOperandTypeFixedStringOrVariableName(operandType))
                        {
                            sb.Append(nextChar);
                        }
                        else if ((0 == sb.Length) && !nodeNew.HasOperatorUnary)
                        {
                            nodeNew.IsBitwiseComplimented = true;
                        }
                        else
                        {
                            throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                        }

                        break;
                    #endregion


                    #region
                    case '?':
                        if (IsReadyForOperator(isContainedAlready, operandType, index, logicLen))
                        {
                            // ? starts a ternary with everything parsed so far as its condition.
                            // The rest, including the : branch, is parsed as the right side, and
                            // MinimizeOperands later flattens If[c, Else[a, b]] into one node with
                            // the children c, a and b.
                            CreateOperator(nodeParent, ref nodeNew, BinaryOperatorType.None, 0, sb, ref isContainedAlready, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, TernaryOperatorType.If, dictionaryAdditionalFunctions);

                            if ((NodeType.Root != nodeType) && isDoneViaGroup)
                            {
                                isDone = true;
                            }
                        }
                        else if (!isContainedAlready && IsOperandTypeFixedStringOrVariableName(operandType))
                        {
                            sb.Append(nextChar);
                        }
                        else
                        {
                            throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                        }

                        break;
                    #endregion


                    #region
                    case ':':
                        if (IsReadyForOperator(isContainedAlready, operandType, index, logicLen))
                        {
                            // : builds an Else node that holds the then-value as its first child
                            // and the else-value as its second, which is the shape the ternary
                            // flattening in MinimizeOperands expects.
                            CreateOperator(nodeParent, ref nodeNew, BinaryOperatorType.None, 0, sb, ref isContainedAlready, ref operandType, logic, ref index, out isDoneViaGroup, ref stackIsFunctionParentheses, TernaryOperatorType.Else, dictionaryAdditionalFunctions);

                            if ((NodeType.Root != nodeType) && isDoneViaGroup)
                            {
                                isDone = true;
                            }
                        }
                        else if (!isContainedAlready && IsOperandTypeFixedStringOrVariableName(operandType))
                        {
                            sb.Append(nextChar);
                        }
                        else
                        {
                            throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                        }

                        break;
                    #endregion


                    #region Handle Strings as Operands
                    case '"':
                    case '\'':
                        if (!isContainedAlready)
                        {
                            // A quote with no text pending starts a fixed string and records which
                            // quote character opened it. The same character closes the string
                            // later, while the other quote character inside is kept as text, so
                            // "it's" keeps its apostrophe.
                            if ((0 == sb.Length) && ('\0' == quote))
                            {
                                operandType = OperandType.FixedString;
                                quote = nextChar;
                            }
                            else if (OperandType.FixedString == operandType)
                            {
                                if (nextChar.Equals(quote))
                                {
                                    isContainedAlready = true;
                                }
                                else
                                {
                                    sb.Append(nextChar);
                                }
                            }
                            else if (OperandType.VariableName == operandType)
                            {
                                // Inside parentheses that belong to variable text, quotes are kept
                                // as text and tracked: a quote right after ( or , opens a quoted
                                // span and the matching quote closes it, so parentheses inside
                                // that span leave the parenthesis count unchanged.
                                if (0 < openParenMatchedCount)
                                {
                                    sb.Append(nextChar);

                                    if (!isQuotedInVariable)
                                    {
                                        if (prevChar.Equals('(') || prevChar.Equals(','))
                                        {
                                            isQuotedInVariable = true;
                                            quote = nextChar;
                                        }
                                        else if (prevChar.Equals(quote))
                                        {
                                            isQuotedInVariable = true;
                                        }
                                    }
                                    else if (nextChar.Equals(quote))
                                    {
                                        isQuotedInVariable = false;
                                    }
                                }
                                else
                                {
                                    throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                                }
                            }
                            else if (operandType == OperandType.RegexMatch)
                            {
                                sb.Append(nextChar);
                            }
                            else
                            {
                                throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                            }
                        }
                        else if (prevChar.Equals(quote) && (OperandType.FixedString == operandType))
                        {
                            sb.Append(nextChar);

                            isContainedAlready = false;
                        }
                        else
                        {
                            throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                        }

                        break;
                    #endregion


                    #region Handle Functions + Parentheses + Precedence
                    case '(':
                        if (!isContainedAlready)
                        {
                            // A function-name parse begins with the name already known and nothing
                            // in sb, so this ( is that function's opening parenthesis. Otherwise
                            // the variable text read so far is checked case-insensitively against
                            // the built-in and caller functions.
                            var isFuncPassed = (null != parsedFunctionName) && (0 == sb.Length);
                            var parsedFunc = isFuncPassed ? parsedFunctionName : sb.ToString().Trim();
                            var isValidFunc = isFuncPassed || ((OperandType.VariableName == operandType) && IsValidFunction(parsedFunc, dictionaryAdditionalFunctions));

                            isFunctionName = isValidFunc;

                            if (isValidFunc)
                            {
                                regexPattern = parsedFunc;

                                if (!isFuncPassed)
                                {
                                    // For a recognized name, the scanner steps back onto ( and
                                    // recurses with the name. The nested call then takes the
                                    // isFuncPassed path, collects the arguments and returns the
                                    // function node that replaces nodeNew.
                                    index = index - 1; // Roll back to the opening parenthesis.

                                    nodeNew = Parse(nodeNew, logic, ref index, NodeType.FirstChild, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions, regexPattern);
                                    isFunctionName = false;
                                }
                                else
                                {
                                    // true on the stack marks a function parenthesis, which lets a
                                    // , end an argument and lets the function's own ) be told
                                    // apart from a grouping one.
                                    stackIsFunctionParentheses.Push(true);

                                    // Each argument is parsed by its own call without a parent; it
                                    // stops at a , or at a ) and leaves index just after that
                                    // character.
                                    var parenFuncNode = Parse(null, logic, ref index, NodeType.FirstChild, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions, null);
                                    var prevParsedChar = ((index > 0) ? logic[index - 1] : '\0');

                                    // Stepping back one puts the , or the function-closing ) under
                                    // the scanner again, so this loop handles it: a , parses the
                                    // next argument and the ) completes the function.
                                    if ((prevParsedChar == ',') || ((prevParsedChar == ')') && stackIsFunctionParentheses.Peek()))
                                    {
                                        --index;
                                    }

                                    // An empty argument list such as f() produces an argument node
                                    // with no children and no operand, which is not added, so the
                                    // function is later invoked with a null parameter array.
                                    if ((0 < parenFuncNode.CountChildNodes) || (null != parenFuncNode._operandLeft))
                                    {
                                        nodeNew.AddChildNode(parenFuncNode);

                                        isDoneViaGroup = false;
                                    }
                                }
                            }
                            else if (!IsOperandTypeFixedStringOrVariableName(operandType))
                            {
                                // A ( with no operand text opens a group, marked false on the
                                // stack. The group is parsed as one child of nodeNew, and the
                                // group flag is cleared so this level keeps scanning after the
                                // group.
                                stackIsFunctionParentheses.Push(false);

                                nodeNew.AddChildNode(Parse(null, logic, ref index, NodeType.FirstChild, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions, null));

                                isDoneViaGroup = false;
                            }
                            else
                            {
                                // A ( in the middle of string or variable text is kept as text.
                                // For unquoted variable text its depth is counted so that the
                                // matching ) is kept too, which makes foo(x) a single variable
                                // name when foo is not a function.
                                sb.Append(nextChar);

                                stackIsFunctionParentheses.Push(false);

                                if ((OperandType.VariableName == operandType) && !isQuotedInVariable)
                                {
                                    ++openParenMatchedCount;
                                }
                            }
                        }
                        else
                        {
                            throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                        }

                        break;
                    #endregion


                    #region Handle first and second child lists
                    case ',':
                        // Inside a function node, each , starts the next argument, which is parsed
                        // and added in order; the same step-back hands a following , or the
                        // function's ) back to this loop.
                        if (isFunctionName)
                        {
                            var parenNode = Parse(null, logic, ref index, NodeType.SecondChild, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions);
                            var prevParsedChar = ((index > 0) ? logic[index - 1] : '\0');

                            if ((prevParsedChar == ',') || ((prevParsedChar == ')') && stackIsFunctionParentheses.Peek()))
                            {
                                --index;
                            }

                            nodeNew.AddChildNode(parenNode);
                            isDoneViaGroup = false;
                        }
                        else if (   ((OperandType.FixedString == operandType) && !isContainedAlready) ||
                                    (OperandType.RegexMatch == operandType) ||
                                    (
                                        (OperandType.VariableName == operandType) &&
                                        (0 < stackIsFunctionParentheses.Count) &&
                                        !stackIsFunctionParentheses.Peek()))
                        {
                            // A comma inside quoted text, inside a pattern, or inside variable
                            // text within its own grouping parentheses is literal.
                            sb.Append(nextChar);
                        }
                        else if (0 < stackIsFunctionParentheses.Count)
                        {
                            // Any other comma while a parenthesis is open ends this level, usually
                            // a function argument, and the calling level sees the comma as the
                            // last character consumed.
                            isDone = true;
                        }
                        else
                        {
                            throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                        }

                        break;
                    #endregion


                    #region
                    case ')':
                        if (isFunctionName)
                        {
                            // The function's own ) must find true on top of the stack. Popping it
                            // and only now assigning the delegate turns nodeNew into a function
                            // node that holds all argument children, and a non-root function parse
                            // then returns with the group flag set.
                            if (stackIsFunctionParentheses.Peek())
                            {
                                stackIsFunctionParentheses.Pop();

                                nodeNew._functionName = regexPattern;
                                nodeNew._function = GetFunctionDelegate(regexPattern, dictionaryAdditionalFunctions);
                                isFunctionName = false;

                                if (NodeType.Root != nodeType)
                                {
                                    isDone = true;
                                    isDoneViaGroup = true;
                                }
                            }
                            else
                            {
                                throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                            }
                        }
                        else if (IsReadyForOperator(isContainedAlready, operandType, 0, logicLen) && ((OperandType.VariableName != operandType) || (0 == openParenMatchedCount)) ||
                                (OperandType.RegexMatch == operandType) && (0 == regexOpenCount))
                        {
                            // This ) ends an operand or a group. A non-root level stops here,
                            // throws when no parenthesis is open, and pops only a grouping entry;
                            // a function's entry stays for that function's level, which re-reads
                            // the same ) after stepping back. Variable text that still has an open
                            // parenthesis, or an unclosed pattern, does not reach this branch.
                            if (NodeType.Root != nodeType)
                            {
                                isDone = true;
                                isDoneViaGroup = true;

                                if (0 == stackIsFunctionParentheses.Count)
                                {
                                    throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                                }

                                if (!stackIsFunctionParentheses.Peek())
                                {
                                    stackIsFunctionParentheses.Pop();
                                }
                            }
                        }
                        else if (!isContainedAlready && IsOperandTypeFixedStringOrVariableName(operandType))
                        {
                            // A ) that closes a parenthesis inside variable or string text is kept
                            // as text and pops its grouping entry, and one with nothing open
                            // throws.
                            if (0 == stackIsFunctionParentheses.Count)
                            {
                                throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                            }

                            if (!stackIsFunctionParentheses.Peek())
                            {
                                stackIsFunctionParentheses.Pop();
                            }

                            sb.Append(nextChar);

                            if ((OperandType.VariableName == operandType) && !isQuotedInVariable)
                            {
                                --openParenMatchedCount;
                            }
                        }
                        else if (nodeNew.IsOperator)
                        {
                            // After an operator has been built at this level, the ) ends a
                            // non-root parse.
                            if (NodeType.Root != nodeType)
                            {
                                isDone = true;
                            }
                        }
                        else
                        {
                            throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                        }

                        break;
                    #endregion


                    default:
                        // A digit outside string or variable text starts or extends a number;
                        // inside such text it is part of the name, as in x1.
                        if (char.IsDigit(nextChar))
                        {
                            if (!isContainedAlready)
                            {
                                if (!IsOperandTypeFixedStringOrVariableName(operandType))
                                {
                                    if (0 == sb.Length)
                                    {
                                        operandType = OperandType.FixedNumeric;
                                    }

                                    sb.Append(nextChar);

                                    // The next character is peeked without consuming it, to decide
                                    // whether the number has ended.
                                    if (index < logicLen)
                                    {
                                        nextChar = logic[index];

                                        // Because | binds tighter than &&, the number ends when
                                        // the next character is not a digit and either is not a
                                        // point or a point was already read. For 12.5+1, the 2 is
                                        // followed by . and continues, and the 5 is followed by +
                                        // and closes. For 1.2.3, the 2 closes on the second point,
                                        // which then throws as a character after a closed operand.
                                        if (!char.IsDigit(nextChar) && !nextChar.Equals('.') | isDecimal)
                                        {
                                            isContainedAlready = true;

                                            // For an operand or operator (2nd child node), we are done and return.
                                            if (NodeType.SecondChild == nodeType)
                                            {
                                                // A right-hand operand is complete once its number
                                                // ends, so a SecondChild parse returns right here
                                                // and the calling level continues with the next
                                                // operator.
                                                isDone = true;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    sb.Append(nextChar);
                                }
                            }
                            else
                            {
                                throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                            }
                        }
                        else if (char.IsWhiteSpace(nextChar))
                        {
                            // Whitespace before any text is skipped. After text, it ends a number,
                            // a variable name or an undelimited pattern, and ends a SecondChild
                            // parse. It is kept inside strings, inside open parentheses of
                            // variable text and inside a slash-delimited pattern, and it is
                            // ignored after a known function name, so len (x) is still a call.
                            if ((0 < sb.Length) && !isContainedAlready && (OperandType.None != operandType))
                            {
                                if (OperandType.FixedString == operandType)
                                {
                                    sb.Append(nextChar);
                                }
                                else if ((OperandType.VariableName == operandType) && (0 < openParenMatchedCount))
                                {
                                    sb.Append(nextChar);
                                }
                                else if ((OperandType.VariableName == operandType) && IsValidFunction(sb.ToString().Trim(), dictionaryAdditionalFunctions))
                                {
                                    // Do nothing.
                                }
                                else
                                {
                                    if ((OperandType.RegexMatch == operandType) && (0 < regexOpenCount))
                                    {
                                        sb.Append(nextChar);
                                    }
                                    else
                                    {
                                        isContainedAlready = true;

                                        // For an operand or operator (2nd child node), we are done and return.
                                        if (NodeType.SecondChild == nodeType)
                                        {
                                            isDone = true;
                                        }
                                    }
                                }
                            }
                        }
                        else if (nextChar.Equals('.'))
                        {
                            // A point is a decimal point once per number, a leading point starts a
                            // number such as .5, and inside names it is text, as in a.b; any other
                            // point throws.
                            if (!isContainedAlready)
                            {
                                if (0 < sb.Length)
                                {
                                    if ((OperandType.FixedNumeric == operandType) && !isDecimal)
                                    {
                                        isDecimal = true;

                                        sb.Append(nextChar);
                                    }
                                    else if (IsOperandTypeFixedStringOrVariableName(operandType))
                                    {
                                        sb.Append(nextChar);
                                    }
                                    else
                                    {
                                        throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                                    }
                                }
                                else
                                {
                                    isDecimal = true;

                                    operandType = OperandType.FixedNumeric;

                                    sb.Append(nextChar);
                                }
                            }
                            else
                            {
                                throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                            }
                        }
                        else if (!isContainedAlready)
                        {
                            // Any other character starts a variable name when nothing is pending
                            // and extends string or variable text; after a closed operand, as in x
                            // y, it throws.
                            if (OperandType.None == operandType)
                            {
                                operandType = OperandType.VariableName;
                            }

                            if (IsOperandTypeFixedStringOrVariableName(operandType))
                            {
                                sb.Append(nextChar);
                            }
                            else
                            {
                                throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                            }
                        }
                        else
                        {
                            throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                        }

                        break;
                }
            }

            // Text still pending at the end becomes this node's operand. A quoted empty string
            // counts even though sb is empty, so '' becomes an empty fixed string, and function
            // nodes take no operand here.
            if (!nodeNew.HasFunction && ((0 < sb.Length) || (operandType == OperandType.FixedString)))
            {
                if ((BinaryOperatorType.None != nodeNew._operatorBinary) || (OperandType.None != operandType))
                {
                    CreateOperand(nodeNew, sb, ref operandType);
                }
                else
                {
                    throw new LogicNodeException(GetExceptionMessage(nextChar, index));
                }
            }

            return nodeNew;
        }


        /// <summary>
        ///   Restructure the logic tree to remove uncessessary child nodes and binary operators.
        /// </summary>
        /// <param name="node"> A node to optimize. </param>
        private static void MinimizeOperands(ref LogicNode node)
        {
            var countChildNodes = node.CountChildNodes;

            // A function node keeps its shape, because each child is one parameter; only its
            // arguments are minimized in place.
            if (node.HasFunction)
            {
                for (var index = 0; index < countChildNodes; ++index)
                {
                    var child = node._childNodes[index];

                    MinimizeOperands(ref child);

                    node._childNodes[index] = child;
                }
            }
            else if (0 < countChildNodes)
            {
                // A single child is a wrapper left by parentheses, and the node is replaced by its
                // minimized child. A unary operator on the wrapper moves onto the child and
                // replaces any the child had, so !(a == b) becomes one negated == node.
                if (1 == countChildNodes)
                {
                    var unaryOperator = node._operatorUnary;
                    var child = node._childNodes[0];

                    MinimizeOperands(ref child);

                    node = child;

                    if (UnaryOperatorType.None != unaryOperator)
                    {
                        node._operatorUnary = unaryOperator;
                    }
                }
                else if (2 == countChildNodes)
                {
                    var node0 = node._childNodes[0];
                    var node1 = node._childNodes[1];
                    // First fold: an operator node without operands whose two children are bare
                    // single-value leaves becomes one leaf operation. a == 1 parses as ==[leaf a,
                    // leaf 1] and ends as a node with the operands a and 1 and no children, which
                    // then evaluates through IsComparisonOperationTrue.
                    var isOperatorNodeHasOperands = node.HasOperatorBinary && !node.HasOperandLeft && !node.HasOperandRight;
                    var isNode0ChildLeftValue = !node0.HasOperatorBinary && !node0.HasOperatorUnary && !node0.HasFunction && node0.HasOperandLeft && !node0.HasOperandRight;
                    var isNode1ChildLeftValue = !node1.HasOperatorBinary && !node1.HasOperatorUnary && !node1.HasFunction && node1.HasOperandLeft && !node1.HasOperandRight;

                    if (isOperatorNodeHasOperands &&
                        isNode0ChildLeftValue &&
                        isNode1ChildLeftValue)
                    {
                        node._operandLeft = node0._operandLeft;
                        node._operandRight = node1._operandLeft;
                        node._childNodes = null;
                        return;
                    }

                    // Second fold: a left child that has an operator and only its left operand
                    // takes the right sibling's value as its right operand. The sibling is
                    // removed, so this node is left with one child.
                    if (node0.HasOperatorBinary && node0.HasOperandLeftNoOperandRight &&
                        !node1.HasOperatorBinary && node1.HasOperandLeftNoOperandRight)
                    {
                        node0._operandRight = node1._operandLeft;

                        node._childNodes.RemoveAt(1);

                        MinimizeOperands(ref node0);

                        node._childNodes[0] = node0;
                        return;
                    }

                    // Otherwise both children are minimized and written back, because minimizing
                    // can replace a child with a different node.
                    MinimizeOperands(ref node0);
                    MinimizeOperands(ref node1);

                    node._childNodes[0] = node0;
                    node._childNodes[1] = node1;

                    // Ternary flattening: c ? a : b parses as If[c, Else[a, b]]. Because that
                    // condition has fewer than two children, the last branch below splices the
                    // Else node's two children in, giving If[c, a, b], the shape IsTrue and
                    // GetValue expect.
                    if (node.HasOperatorTernary)
                    {
                        if (2 <= node0.CountChildNodes)
                        {
                            if ((2 == node0.CountChildNodes) &&
                                (TernaryOperatorType.If == node._operatorTernary) &&
                                (2 == node1.CountChildNodes))
                            {
                                // When the condition itself has two children and the second child
                                // is a two-child node, the same splice applies.
                                node._childNodes.RemoveAt(1);

                                node.AddChildNode(node1._childNodes[0]);
                                node.AddChildNode(node1._childNodes[1]);
                            }
                            else if ((node0.HasOperatorTernary) && (2 == node0.CountChildNodes))
                            {
                                // A condition that is itself a two-child ternary takes the sibling
                                // as its third child and then replaces this node.
                                node._childNodes.RemoveAt(1);

                                node0.AddChildNode(node1);
                                node = node0;
                            }
                            else if ((2 < node0.CountChildNodes) && (TernaryOperatorType.If == node._parentNode?._operatorTernary) && (2 == node._parentNode?.CountChildNodes))
                            {
                                // A first child with more than two children under a two-child If
                                // parent hands the sibling up to that parent.
                                node._childNodes.RemoveAt(1);

                                node._parentNode.AddChildNode(node1);
                            }
                        }
                        else if ((TernaryOperatorType.If == node._operatorTernary) &&
                            (2 == node1.CountChildNodes))
                        {
                            node._childNodes.RemoveAt(1);

                            node.AddChildNode(node1._childNodes[0]);
                            node.AddChildNode(node1._childNodes[1]);
                        }
                    }
                }
                else
                {
                    // Three or more children, as built by the list constructors or by ternary
                    // splicing, are minimized one by one in place.
                    for (var index = 0; index < countChildNodes; ++index)
                    {
                        var child = node._childNodes[index];

                        MinimizeOperands(ref child);

                        node._childNodes[index] = child;
                    }
                }
            }
        }


        private static string GetExceptionMessage(char c, int index)
        {
            // The reported position is one before index because the scanner has already advanced
            // past the character it just read.
            return string.Format(CultureInfo.InvariantCulture, InvalidParsedCharacterFormat, c, index - 1);
        }


        private static bool IsOperandTypeFixedStringOrVariableName(OperandType operandType)
        {
            // Pattern text is grouped with strings and names here, so characters that would
            // otherwise be operators are appended to it.
            return (OperandType.FixedString == operandType) ||
                (OperandType.VariableName == operandType) ||
                (OperandType.RegexMatch == operandType);
        }


        private static bool IsReadyForOperator(bool isOperandDone, OperandType operandType, int index, int len)
        {
            // An operator may follow a closed operand, no operand at all, or an open number or
            // variable name, which lets a==1 split without spaces; it may not follow a string or
            // pattern still being read. The index check means an operator character at the very
            // end is never taken as an operator and that logic[index] can be read safely by
            // callers.
            return (
                isOperandDone ||
                (OperandType.None == operandType) || (OperandType.FixedNumeric == operandType) || (OperandType.VariableName == operandType)
                ) &&
                (index < len);
        }


        private static void CreateOperator(LogicNode nodeParent, ref LogicNode node, BinaryOperatorType newOpType, int extraIndexIncrement, StringBuilder s, ref bool isOperandDone, ref OperandType operandType, string logic, ref int index, out bool isDoneViaGroup, ref Stack<bool> stackIsFunctionParentheses, TernaryOperatorType newOpTypeTrinary = TernaryOperatorType.None, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions = null)
        {
            // Pending text in s becomes the left operand first; isNewOperand also makes the right
            // side parse as SecondChild, which returns as soon as its single operand is complete.
            var isNewOperand = OperandType.None != operandType;
            var isUsingNewOperand = false;
            // ? and : arrive with BinaryOperatorType.None and a ternary type; for them the left
            // operand is never handed to a parent operator, so each ternary part stays under its
            // own node.
            var isTrinary = (BinaryOperatorType.None == newOpType) && (TernaryOperatorType.None != newOpTypeTrinary);

            if (isNewOperand)
            {
                // When this call runs inside the right side of a parent operator whose only child
                // is a leaf with just a left operand, the new operand becomes the parent's second
                // child instead, which keeps chained operators left-associative.
                isUsingNewOperand = (null != nodeParent) && !isTrinary && (1 == nodeParent.CountChildNodes) && nodeParent._childNodes[0].HasOperandLeftNoOperandRight;

                CreateOperand(node, s, ref operandType);

                // The operand has been consumed, so the closed flag is cleared for whatever
                // follows.
                isOperandDone = false;
            }

            var newNode = !isTrinary ? new LogicNode(newOpType) : new LogicNode(newOpTypeTrinary);

            // Skips the remaining characters of multi-character tokens, such as the second & of &&
            // or the nd and whitespace of and.
            index += extraIndexIncrement;

            if (!isUsingNewOperand)
            {
                newNode.AddChildNode(node);
            }
            else
            {
                nodeParent.AddChildNode(node);
            }

            var child = Parse(newNode, logic, ref index, isNewOperand ? NodeType.SecondChild : NodeType.FirstChild, out isDoneViaGroup, ref stackIsFunctionParentheses, dictionaryAdditionalFunctions);

            // If parsing the right side gave newNode a second child, newNode already holds a
            // complete left operation, and it is wrapped in a new node with the right side's
            // operator. For a+b-c the inner call sees -, hands b to the + node and returns -[c];
            // here + holds [a, b], so the result is -[+[a, b], -[c]], which minimizes to (a + b) -
            // c.
            if (2 == newNode.CountChildNodes)
            {
                var tempNode = new LogicNode(child.OperatorBinary);

                tempNode.AddChildNode(newNode);

                newNode = tempNode;
            }

            // Otherwise the right side becomes newNode's next child beside the left node, and
            // newNode replaces the caller's node.
            newNode.AddChildNode(child);

            node = newNode;
        }


        private static void CreateOperand(LogicNode node, StringBuilder operandValueOrVariableName, ref OperandType operandType)
        {
            var operandValue = operandValueOrVariableName.ToString();
            var operand = new LogicNodeOperand();

            // Numbers with a point parse as double and others as long, both with the invariant
            // culture, so 42 is stored as a long and 1.5 as a double.
            if (OperandType.FixedNumeric == operandType)
            {
                if (0 <= operandValue.IndexOf('.'))
                {
                    operand.Value = double.Parse(operandValue, CultureInfo.InvariantCulture);
                }
                else
                {
                    operand.Value = long.Parse(operandValue, CultureInfo.InvariantCulture);
                }
            }
            else if (OperandType.FixedString == operandType)
            {
                operand.Value = operandValue;
            }
            else if (OperandType.RegexMatch == operandType)
            {
                var regexPattern = operandValue;
                var options = RegexOptions.None;
                // A pattern written as /pattern/flags keeps the text between the outer slashes and
                // turns on IgnoreCase when the flags contain i in either case; a quoted pattern
                // loses its quotes, and any other text is used as written.
                var match = RegexPatternMatchWithSlashes.Match(operandValue);

                if (match.Success)
                {
                    regexPattern = match.Groups[1].ToString();
                    options = (match.Groups[2].ToString().IndexOf("i", StringComparison.InvariantCultureIgnoreCase) < 0) ? RegexOptions.None : RegexOptions.IgnoreCase;
                }
                else
                {
                    match = RegexPatternMatchWithQuotes.Match(operandValue);

                    if (match.Success)
                    {
                        regexPattern = match.Groups[1].ToString();
                    }
                }

                // The stored value is whatever OptimizeRegularExpression returns;
                // GetComparisonOperationValue later expects the regex wrapper type in the right
                // operand and yields false for anything else.
                operand.Value = StringUtility.OptimizeRegularExpression(regexPattern, options, false);
            }
            else if (operandValue.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                // Unquoted true and false in any letter case become booleans, while a quoted
                // 'true' stays a string because fixed strings are handled above.
                operand.Value = true;
            }
            else if (operandValue.Equals("false", StringComparison.OrdinalIgnoreCase))
            {
                operand.Value = false;
            }
            else
            {
                // Any other text is a variable name whose value is filled in later by one of the
                // Apply*Data walks.
                operand.VariableName = operandValue;
            }

            // Clearing the buffer and resetting operandType let the scanner start the next operand
            // fresh.
            operandValueOrVariableName.Length = 0;

            // The first operand goes to the left slot and a later one to the right slot of the
            // same node.
            if (null == node._operandLeft)
            {
                node._operandLeft = operand;
            }
            else
            {
                node._operandRight = operand;
            }

            operandType = OperandType.None;
        }


        private static bool IsTrue(object value)
        {
            bool isTrue = false;

            // Truthiness by text: null or empty is false, and True and False parse as booleans. A
            // number is true unless it equals zero, so 0 and 0.0 are false and -2 is true, and any
            // other text, such as no, is true.
            if (null != value)
            {
                var stringValue = value.ToString();

                if (!string.IsNullOrEmpty(stringValue))
                {
                    if (bool.TryParse(stringValue, out var boolValue))
                    {
                        isTrue = boolValue;
                    }
                    else if (double.TryParse(stringValue, out var doubleValue))
                    {
                        isTrue = !(0 == doubleValue);
                    }
                    else
                    {
                        isTrue = true;
                    }
                }
            }

            return isTrue;
        }


        private static bool IsValidFunction(string functionName, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions)
        {
            // The name is lowercased before lookup. Built-in keys are lowercase, and the caller's
            // dictionary is queried with the lowercased name, so caller entries containing
            // uppercase letters are found only if that dictionary's comparer ignores case.
            var name = functionName.ToLowerInvariant();

            return DictionaryStringToFunctionDelegate.ContainsKey(name) ||
                (dictionaryAdditionalFunctions?.ContainsKey(name) == true);
        }


        private static LogicNodeFunction GetFunctionDelegate(string functionName, Dictionary<string, LogicNodeFunction> dictionaryAdditionalFunctions)
        {
            var name = functionName.ToLowerInvariant();

            // Built-in functions take precedence over caller entries of the same name; when
            // neither table has the name, null is returned.
            if (!DictionaryStringToFunctionDelegate.TryGetValue(name, out var del))
            {
                dictionaryAdditionalFunctions?.TryGetValue(name, out del);
            }

            return del;
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Clones the present object using a unique copy constructor utilizing deep copies of child
        /// nodes to form a completely unique set of objects as returned in this clone.
        /// </summary>
        /// <returns>
        /// An instance of a cloned copy of these properties, of a new instance of this class.
        /// </returns>
        public object Clone()
        {
            // Deep copy through the copy constructor, so the clone has its own child nodes and can
            // be given data or evaluated independently of this tree.
            return new LogicNode(this);
        }


        /// <summary>
        ///   Outputs a string representation of the logic node tree.
        /// </summary>
        /// <returns> A string representation of the logic node. </returns>
        public override string ToString()
        {
            var s = new StringBuilder();
            var countChildNodes = CountChildNodes;
            var childCounter = 0;
            LogicNode child = null;

            // A leaf with an operator prints as left op right and is wrapped in parentheses behind
            // a unary prefix when it has one, so a negated a == 1 prints as !(a == 1); a leaf with
            // a single operand prints the prefix directly before it.
            if (0 == countChildNodes)
            {
                var hasMultipleOperands = BinaryOperatorType.None != _operatorBinary;

                GetUnaryOperatorPrefixSuffix(hasMultipleOperands, out var unaryPrefix, out var unarySuffix);

                if (hasMultipleOperands)
                {
                    s.AppendFormat(
                        CultureInfo.InvariantCulture,
                        "{0}{1} {2} {3}{4}",
                        unaryPrefix,
                        _operandLeft.ToString(),
                        BinaryOperatorTypeStrings[(int)_operatorBinary],
                        _operandRight.ToString(),
                        unarySuffix);
                }
                else if (null != _operandLeft)
                {
                    s.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}", unaryPrefix, _operandLeft.ToString());
                }
            }
            else if (HasOperatorBinary)
            {
                var hasMultipleOperands = 1 < countChildNodes;

                GetUnaryOperatorPrefixSuffix(hasMultipleOperands, out var unaryPrefix, out var unarySuffix);

                s.Append(unaryPrefix);

                while (childCounter < countChildNodes)
                {
                    if (0 < childCounter)
                    {
                        s.AppendFormat(CultureInfo.InvariantCulture, " {0} ", BinaryOperatorTypeStrings[(int)_operatorBinary]);
                    }

                    child = _childNodes[childCounter++];

                    // Children are joined with the operator symbol, and any child that has several
                    // children or a right operand is put in parentheses unless it is a function
                    // node, so the printed text keeps the tree's grouping.
                    if ((child.CountChildNodes > 1) || (null != child._operandRight))
                    {
                        if (!child.HasFunction)
                        {
                            s.AppendFormat(CultureInfo.InvariantCulture, "({0})", child.ToString());

                            continue;
                        }
                    }

                    s.Append(child.ToString());
                }

                s.Append(unarySuffix);
            }
            else if (HasOperatorTernary)
            {
                var hasMultipleOperands = true;

                GetUnaryOperatorPrefixSuffix(hasMultipleOperands, out var unaryPrefix, out var unarySuffix);

                s.Append(unaryPrefix);

                while (childCounter < countChildNodes)
                {
                    if (0 < childCounter)
                    {
                        // Separators alternate, ? before odd positions and : before even ones, so
                        // the children [c, a, b] print as c ? a : b.
                        s.AppendFormat(CultureInfo.InvariantCulture, " {0} ", ((0 == (childCounter % 2)) ? ':' : '?').ToString());
                    }

                    child = _childNodes[childCounter++];

                    if ((child.CountChildNodes > 1) || (null != child._operandRight))
                    {
                        s.AppendFormat(CultureInfo.InvariantCulture, "({0})", child.ToString());
                    }
                    else
                    {
                        s.Append(child.ToString());
                    }
                }

                s.Append(unarySuffix);
            }
            else if (HasFunction)
            {
                // A function prints as its stored name followed by the arguments in parentheses,
                // separated by commas.
                s.Append(_functionName);

                while (childCounter < countChildNodes)
                {
                    s.Append((0 == childCounter) ? "(" : ", ");

                    s.Append(_childNodes[childCounter++]);
                }

                s.Append(")");
            }
            else if (1 == countChildNodes)
            {
                // A bare one-child wrapper prints its child in parentheses.
                return string.Format("({0})", _childNodes[0]);
            }

            return s.ToString();
        }


        /// <summary>
        ///   Adds a child node to this instance.
        /// </summary>
        /// <param name="node"> A child node to add. </param>
        public void AddChildNode(LogicNode node)
        {
            if (null == _childNodes)
            {
                _childNodes = new List<LogicNode>();
            }

            _childNodes.Add(node);

            // The list is created on first use, and the child's parent link is overwritten, so a
            // node added under two parents reports only the last one.
            node._parentNode = this;
        }


        /// <summary>
        ///   Walks the logic graph applying the specified external object and the delegate instance to
        ///   process it and to fill in any determinable variables as delegate based object data instances
        ///   for the logic node exposed operand objects.
        /// </summary>
        /// <param name="del"> The delegate instance to use to determine the values. </param>
        public void ApplyAssociatedObjectData(LogicNodeAssociatedObjectDeterminationDelegate del)
        {
            int count = CountChildNodes;

            // Values are pushed down to the leaves: a leaf with a left operand applies the
            // delegate to it and, if present, to its right operand, while a node with children
            // passes the call on to each child and leaves its own operand slots alone.
            if (0 == count)
            {
                if (null != _operandLeft)
                {
                    _operandLeft.ApplyAssociatedObjectData(del);
                    _operandRight?.ApplyAssociatedObjectData(del);
                }
            }
            else
            {
                for (var index = 0; index < count; ++index)
                {
                    _childNodes[index].ApplyAssociatedObjectData(del);
                }
            }
        }


        /// <summary>
        ///   Walks the logic graph applying the specified delegate instance to fill in any determinable variables as
        ///   delegate based object data instances for the logic node exposed operand objects.
        /// </summary>
        /// <param name="del"> The delegate instance to use to determine the values. </param>
        public void ApplyDelegateData(LogicNodeVariableDeterminationDelegate del)
        {
            int count = CountChildNodes;

            // Same walk as ApplyAssociatedObjectData, giving the variable-name delegate to each
            // leaf operand.
            if (0 == count)
            {
                if (null != _operandLeft)
                {
                    _operandLeft.ApplyDelegateData(del);
                    _operandRight?.ApplyDelegateData(del);
                }
            }
            else
            {
                for (var index = 0; index < count; ++index)
                {
                    _childNodes[index].ApplyDelegateData(del);
                }
            }
        }


        /// <summary>
        ///   Walks the logic graph applying the specified metadata and data to process it and to fill in any determinable variables as metadata
        ///   data instances for the logic node exposed operand objects.
        /// </summary>
        /// <param name="fields"> The fields to use to determine values. </param>
        /// <param name="data"> The data to use to determine fields.</param>
        public void ApplyMetaData(DataFieldCollection fields, DataRecord data)
        {
            int count = CountChildNodes;

            // Same walk, handing the field collection and the record to each leaf operand.
            if (0 == count)
            {
                if (null != _operandLeft)
                {
                    _operandLeft.ApplyMetaData(fields, data);
                    _operandRight?.ApplyMetaData(fields, data);
                }
            }
            else
            {
                for (var index = 0; index < count; ++index)
                {
                    _childNodes[index].ApplyMetaData(fields, data);
                }
            }
        }


        /// <summary>
        ///   Walks the logic graph applying the specified object to process it and to fill in any determinable variables as reflection
        ///   data instances for the logic node exposed operand objects.
        /// </summary>
        /// <param name="data"> The object instance to use as a source for determining the values. </param>
        public void ApplyReflectionData(object data)
        {
            int count = CountChildNodes;

            // Same walk, handing the given object to each leaf operand.
            if (0 == count)
            {
                if (null != _operandLeft)
                {
                    _operandLeft.ApplyReflectionData(data);
                    _operandRight?.ApplyReflectionData(data);
                }
            }
            else
            {
                for (var index = 0; index < count; ++index)
                {
                    _childNodes[index].ApplyReflectionData(data);
                }
            }
        }


        /// <summary>
        ///   Returns a value indicating if the result of the evaluation of this node as null or boolean
        ///   false as not true otherwise.
        /// </summary>
        /// <returns> A value indicating if the result of the evaluation is null and this node is not the
        ///           comparison equal-to operator, or the result of the evaluation is a false boolean; otherwise,
        ///           the node evalutes to true. </returns>
        public bool IsTrue()
        {
            var isTrue = false;
            var countChildNodes = CountChildNodes;

            // A leaf evaluates either its function with a null parameter array or its own
            // operands. Only a boolean true from a function counts as true, so a function
            // returning 1 or the text True is false here.
            if (0 == countChildNodes)
            {
                if (HasFunction)
                {
                    isTrue = IsObjectTrue(_function.Invoke(null));
                }
                else
                {
                    isTrue = IsComparisonOperationTrue();
                }
            }
            else
            {
                // The children's values are computed with GetValue and stored in _values, an array
                // created at the first evaluation and reused on later ones.
                if (null == _values)
                {
                    _values = new object[countChildNodes];
                }

                var childNodeCounter = 0;

                for (; childNodeCounter < countChildNodes; ++childNodeCounter)
                {
                    _values[childNodeCounter] = _childNodes[childNodeCounter].GetValue();
                }

                if (HasFunction)
                {
                    isTrue = IsObjectTrue(_function.Invoke(_values));
                }
                else if (1 < countChildNodes)
                {
                    if (!HasOperatorTernary)
                    {
                        switch (_operatorBinary)
                        {
                            // AND stops at the first child whose value is not truthy; OR checks at
                            // least one child and stops at the first truthy one. Truthiness
                            // follows the static IsTrue, so a child value of 0 is false and any
                            // non-numeric text is true.
                            case BinaryOperatorType.BooleanAnd:
                                isTrue = true;
                                childNodeCounter = 0;

                                while (isTrue && (childNodeCounter < countChildNodes))
                                {
                                    isTrue = IsTrue(_values[childNodeCounter]);
                                    childNodeCounter++;
                                }

                                break;

                            case BinaryOperatorType.BooleanOr:
                                childNodeCounter = 0;

                                do
                                {
                                    isTrue = IsTrue(_values[childNodeCounter]);
                                    childNodeCounter++;
                                } while ((!isTrue) && (childNodeCounter < countChildNodes));

                                break;

                            default:
                                // Other operators fold the values left to right and test the final
                                // value; for example, + over 2, 3 and -5 gives 0.0, which is
                                // false.
                                var value = _values[0];

                                for (childNodeCounter = 1; childNodeCounter < countChildNodes; ++childNodeCounter)
                                {
                                    value = GetComparisonOperationValue(value, _values[childNodeCounter]);
                                }

                                isTrue = IsTrue(value);
                                break;
                        }
                    }
                    else if (3 <= countChildNodes)
                    {
                        // A flattened ternary tests the condition's value and returns the
                        // truthiness of the chosen branch.
                        isTrue = IsTrue(_values[0]) ? IsTrue(_values[1]) : IsTrue(_values[2]);
                    }
                }
                else
                {
                    isTrue = IsTrue(_values[0]);
                }
            }

            // Only BooleanNegate affects IsTrue; math negation and complement are applied only by
            // GetValue.
            if (IsBooleanNegated)
            {
                isTrue = !isTrue;
            }

            return isTrue;
        }


        /// <summary>
        ///   Returns the result of the evaluation as an object.
        /// </summary>
        /// <returns> The result of the evaluation as an object. </returns>
        public object GetValue()
        {
            object value = null;
            var countChildNodes = CountChildNodes;

            // A leaf returns its function's result for a null parameter array, or its operand's
            // value, or its leaf operation's value.
            if (0 == countChildNodes)
            {
                if (HasFunction)
                {
                    value = _function.Invoke(null);
                }
                else
                {
                    value = GetComparisonOperationValue();
                }
            }
            else
            {
                if (null == _values)
                {
                    _values = new object[countChildNodes];
                }

                var index = 0;

                for (; index < countChildNodes; ++index)
                {
                    _values[index] = _childNodes[index].GetValue();
                }

                if (HasFunction)
                {
                    value = _function.Invoke(_values);
                }
                else if (!HasOperatorTernary)
                {
                    value = _values[0];

                    // The fold starts only when the first value is present, the operator is OR, or
                    // nulls are accepted, and it stops at the first null result; so with nulls
                    // rejected, a + b is null whenever a is null.
                    if ((null != value) || (BinaryOperatorType.BooleanOr == _operatorBinary) || _acceptNullOperandsDuringEvaluations)
                    {
                        if (1 < countChildNodes)
                        {
                            for (index = 1; index < countChildNodes; ++index)
                            {
                                value = GetComparisonOperationValue(value, _values[index]);

                                if (null == value)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (3 <= countChildNodes)
                {
                    // A flattened ternary returns the value of the branch chosen by the
                    // condition's truthiness, not that branch's truthiness.
                    value = IsTrue(_values[0]) ? _values[1] : _values[2];
                }
                else if (1 == countChildNodes)
                {
                    value = _values[0];
                }
            }

            // The node's unary operator is applied last to whatever was produced; for example,
            // MathNegate turns a child sum of 5.0 into -5.0.
            return GetUnaryOperatorValue(value, _operatorUnary);
        }

        #endregion


        #region Private Methods
        private void GetUnaryOperatorPrefixSuffix(bool hasMultipleOperands, out string prefix, out string suffix)
        {
            prefix = string.Empty;
            suffix = string.Empty;

            if (HasOperatorUnary)
            {
                // The symbol is taken from UnaryOperatorTypeStrings by the enum's numeric value;
                // for multi-operand nodes the prefix opens a parenthesis that the suffix closes.
                prefix = UnaryOperatorTypeStrings[(int)_operatorUnary];

                if (hasMultipleOperands)
                {
                    prefix = prefix + "(";
                    suffix = ")";
                }
            }
        }


        private bool IsComparisonOperationTrue()
        {
            var isTrue = false;

            if (null != _operandLeft)
            {
                if (null != _operandRight)
                {
                    object opCompareValue;

                    // For a leaf with two operands, AND and OR use the operands' own truthiness;
                    // math and bitwise operations are true when their result parses as a non-zero
                    // number, so operands 5 and 5 under subtraction give false, and 6 and 3 under
                    // BitwiseAnd give 2, which is true.
                    switch (_operatorBinary)
                    {
                        case BinaryOperatorType.BooleanAnd:
                            isTrue = _operandLeft.IsTrue() && _operandRight.IsTrue();
                            break;

                        case BinaryOperatorType.BooleanOr:
                            isTrue = _operandLeft.IsTrue() || _operandRight.IsTrue();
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
                            opCompareValue = GetComparisonOperationValue(_operandLeft.Value, _operandRight.Value);
                            isTrue = (null != opCompareValue) && double.TryParse(opCompareValue.ToString(), out var valueDouble) && !(0 == valueDouble);
                            break;

                        case BinaryOperatorType.RegexMatch:
                            opCompareValue = GetComparisonOperationValue(_operandLeft.Value, _operandRight.Value);
                            // A regex match is true only for an actual boolean true.
                            isTrue = (null != opCompareValue) && (opCompareValue is bool bTrue) && bTrue;
                            break;

                        default:
                            // The remaining comparison operators rely on the operands' own
                            // CompareTo, whose sign IsComparisonOperationTrue(int) maps onto the
                            // operator.
                            isTrue = IsComparisonOperationTrue(_operandLeft.CompareTo(_operandRight));
                            break;
                    }
                }
                else
                {
                    // A lone left operand is judged by its own truthiness.
                    isTrue = _operandLeft.IsTrue();
                }
            }
            else if (BinaryOperatorType.BooleanEqualTo == _operatorBinary)
            {
                // With no left operand, only BooleanEqualTo yields true; every other operator
                // yields false.
                isTrue = true;
            }

            return isTrue;
        }


        private bool IsComparisonOperationTrue(int compare)
        {
            // Maps the comparison sign onto the operator: a negative value makes < and <= true,
            // zero makes ==, <= and >= true, and operators that are not comparisons are true for
            // any non-zero sign.
            switch (_operatorBinary)
            {
                case BinaryOperatorType.BooleanEqualTo:
                    return (0 == compare);

                case BinaryOperatorType.BooleanNotEqualTo:
                    return (0 != compare);

                case BinaryOperatorType.BooleanGreaterThan:
                    return (0 < compare);

                case BinaryOperatorType.BooleanGreaterThanOrEqualTo:
                    return (0 <= compare);

                case BinaryOperatorType.BooleanLessThan:
                    return (0 > compare);

                case BinaryOperatorType.BooleanLessThanOrEqualTo:
                    return (0 >= compare);

                default:
                    return (0 != compare);
            }
        }


        private object GetComparisonOperationValue()
        {
            object value = null;

            if (null != _operandLeft)
            {
                // A leaf with two operands combines their values; with only a left operand its
                // value is returned as it is, and with neither the result is null.
                if (null != _operandRight)
                {
                    value = GetComparisonOperationValue(_operandLeft.Value, _operandRight.Value);
                }
                else
                {
                    value = _operandLeft.Value;
                }
            }

            return value;
        }


        private object GetComparisonOperationValue(object value1, object value2)
        {
            var isValue1Present = null != value1;
            var isValue2Present = null != value2;

            // A missing value makes the result null unless the operator is OR or the node accepts
            // nulls; under OR, a null side simply counts as false in the static IsTrue.
            if (!isValue1Present || !isValue2Present)
            {
                if ((BinaryOperatorType.BooleanOr != _operatorBinary) && !_acceptNullOperandsDuringEvaluations)
                {
                    return null;
                }
            }

            object value = null;
            double double1, double2;
            long long1, long2;
            byte bit;
            string string1, string2;
            bool isDouble1, isDouble2, isLong1, isLong2, isBit;

            switch (_operatorBinary)
            {
                case BinaryOperatorType.BooleanAnd:
                    // AND and OR combine the truthiness of both values, as judged by the static
                    // IsTrue, and return a boolean.
                    value = IsTrue(value1) && IsTrue(value2);
                    break;

                case BinaryOperatorType.BooleanOr:
                    value = IsTrue(value1) || IsTrue(value2);
                    break;

                case BinaryOperatorType.BooleanEqualTo:
                    if (isValue1Present && isValue2Present)
                    {
                        // Two present values are equal numerically when both parse as doubles, so
                        // 1 and 1.0 match; otherwise their text is compared ordinally and
                        // case-sensitively, so A and a differ. When nulls are accepted, two nulls
                        // are equal and a single null is unequal to anything.
                        if (double.TryParse(value1.ToString(), out double1) && double.TryParse(value2.ToString(), out double2))
                        {
                            value = (double1 == double2);
                        }
                        else
                        {
                            value = string.Equals(value1.ToString(), value2.ToString());
                        }
                    }
                    else
                    {
                        value = isValue1Present == isValue2Present;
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
                    // Both sides are parsed as doubles, and a failed parse leaves 0. With nulls
                    // accepted, a missing left side counts as the number 0 when the right side is
                    // numeric, and a missing right side always counts as 0.
                    double1 = 0d;
                    double2 = 0d;
                    string1 = isValue1Present ? value1.ToString() : null;
                    string2 = isValue2Present ? value2.ToString() : null;
                    isDouble1 = isValue1Present && double.TryParse(string1, out double1);
                    isDouble2 = isValue2Present && double.TryParse(string2, out double2);

                    if (_acceptNullOperandsDuringEvaluations)
                    {
                        if (!isValue1Present)
                        {
                            if (isDouble2)
                            {
                                isDouble1 = true;
                            }
                        }
                        else if (!isValue2Present)
                        {
                            isDouble2 = true;
                        }
                    }

                    switch (_operatorBinary)
                    {
                        case BinaryOperatorType.BooleanNotEqualTo:
                            if (isDouble1 && isDouble2)
                            {
                                value = double1 != double2;
                            }
                            else
                            {
                                // Without two numbers the comparisons fall back to text: not-equal
                                // uses ordinal equality, and the ordering operators use
                                // string.Compare, which is culture-sensitive and orders null
                                // before any text.
                                value = !string.Equals(string1, string2);
                            }

                            break;

                        case BinaryOperatorType.BooleanGreaterThan:
                            if (isDouble1 && isDouble2)
                            {
                                value = (double1 > double2);
                            }
                            else
                            {
                                value = (0 < string.Compare(string1, string2));
                            }

                            break;

                        case BinaryOperatorType.BooleanGreaterThanOrEqualTo:
                            if (isDouble1 && isDouble2)
                            {
                                value = (double1 >= double2);
                            }
                            else
                            {
                                value = (0 <= string.Compare(string1, string2));
                            }

                            break;

                        case BinaryOperatorType.BooleanLessThan:
                            if (isDouble1 && isDouble2)
                            {
                                value = (double1 < double2);
                            }
                            else
                            {
                                value = (0 > string.Compare(string1, string2));
                            }

                            break;

                        case BinaryOperatorType.BooleanLessThanOrEqualTo:
                            if (isDouble1 && isDouble2)
                            {
                                value = (double1 <= double2);
                            }
                            else
                            {
                                value = (0 >= string.Compare(string1, string2));
                            }

                            break;

                        case BinaryOperatorType.MathAdd:
                            if (isDouble1 && isDouble2)
                            {
                                // Two numbers add as doubles, so 2 + 3 is 5.0; otherwise the two
                                // texts are concatenated with missing sides as empty, so a + 1 is
                                // a1.
                                value = (double1 + double2);
                            }
                            else
                            {
                                value = (string1 ?? string.Empty) + (string2 ?? string.Empty);
                            }

                            break;

                        case BinaryOperatorType.MathDivide:
                            // Division requires a non-zero divisor, whether parsed or left at 0,
                            // so 7 / 2 is 3.5 and 7 / 0 is null.
                            if (0 != double2)
                            {
                                value = (double1 / double2);
                            }

                            break;

                        case BinaryOperatorType.MathModulo:
                            // Modulo needs a divisor that stays positive after truncation, and both
                            // sides are truncated to long first. 7.9 % 3 is 7 % 3, which is 1. The
                            // result is a long, not a double.
                            if (0 < (long)double2)
                            {
                                value = ((long)double1 % (long)double2);
                            }

                            break;

                        case BinaryOperatorType.MathMultiply:
                            // Multiplication and subtraction need only one numeric side; the other
                            // side contributes the 0 left by its failed parse.
                            if (isDouble1 || isDouble2)
                            {
                                value = (double1 * double2);
                            }

                            break;

                        case BinaryOperatorType.MathSubtract:
                            if (isDouble1 || isDouble2)
                            {
                                value = (double1 - double2);
                            }

                            break;
                    }

                    break;

                case BinaryOperatorType.BitwiseAnd:
                case BinaryOperatorType.BitwiseOr:
                case BinaryOperatorType.BitwiseXor:
                    // Bitwise operators parse both sides as long, and with nulls accepted a failed
                    // parse counts as success with 0. 6 & 3 is 2, 6 | 3 is 7 and 6 ^ 3 is 5, while
                    // an unparsed side without null acceptance gives null.
                    isLong1 = long.TryParse(value1?.ToString(), out long1) || _acceptNullOperandsDuringEvaluations;
                    isLong2 = long.TryParse(value2?.ToString(), out long2) || _acceptNullOperandsDuringEvaluations;

                    switch (_operatorBinary)
                    {
                        case BinaryOperatorType.BitwiseAnd:
                            if (isLong1 && isLong2)
                            {
                                value = (long1 & long2);
                            }

                            break;

                        case BinaryOperatorType.BitwiseOr:
                            if (isLong1 && isLong2)
                            {
                                value = (long1 | long2);
                            }

                            break;

                        case BinaryOperatorType.BitwiseXor:
                            if (isLong1 && isLong2)
                            {
                                value = (long1 ^ long2);
                            }

                            break;
                    }

                    break;

                case BinaryOperatorType.BitwiseShiftLeft:
                case BinaryOperatorType.BitwiseShiftRight:
                    isLong1 = long.TryParse(value1?.ToString(), out long1) || _acceptNullOperandsDuringEvaluations;
                    // The shift count must parse as a byte, 0 to 255, and C# uses only its low six
                    // bits when shifting a long, so 1 << 3 is 8 and 1 << 64 is 1.
                    isBit = byte.TryParse(value2?.ToString(), out bit) || _acceptNullOperandsDuringEvaluations;

                    switch (_operatorBinary)
                    {
                        case BinaryOperatorType.BitwiseShiftLeft:
                            if (isLong1 && isBit)
                            {
                                value = (long1 << bit);
                            }

                            break;

                        case BinaryOperatorType.BitwiseShiftRight:
                            if (isLong1 && isBit)
                            {
                                value = (long1 >> bit);
                            }

                            break;
                    }

                    break;

                case BinaryOperatorType.RegexMatch:
                    // The right value must be the regex wrapper that CreateOperand produced; the
                    // left value's text, or the empty string for null, is matched and the boolean
                    // success is returned. Any other right value gives false.
                    var regexValue = value2 as MivoRia.Common.Shared.SafeRegex.Regex;

                    value = null != regexValue ? regexValue.Match(value1?.ToString() ?? string.Empty).Success : false;
                    break;
            }

            // Operators not handled above, including None, leave the result null.
            return value;
        }


        private bool IsObjectTrue(object o)
        {
            // Only a boxed boolean counts, so the text True or the number 1 is false here, unlike
            // in the static IsTrue.
            if (o is bool b)
            {
                return b;
            }

            return false;
        }
        #endregion


        #region Private Methods: Function Delegate Implementations
        private static object LogicNodeFunctionContains(object[] parameters)
        {
            // Needs at least two parameters with non-null text, and extra parameters are ignored;
            // string.Contains is ordinal, so contains('abc', 'b') is true and contains('abc', 'B')
            // is false.
            if (TwoStringFunctionPrepare(parameters, out var string1, out var string2) &&
                    (null != string1) && (null != string2))
            {
                return string1.Contains(string2);
            }

            return false;
        }


        private static object LogicNodeFunctionIndexOf(object[] parameters)
        {
            if (TwoStringFunctionPrepare(parameters, out var string1, out var string2) &&
                    (null != string1) && (null != string2))
            {
                // IndexOf with a string argument compares using the current culture and returns
                // the zero-based position, so indexof('abcb', 'b') is 1; it returns -1 when the
                // text is not found or an input is missing.
                return string1.IndexOf(string2);
            }

            return -1;
        }


        private static object LogicNodeFunctionIsNull(object[] parameters)
        {
            var parameterCount = parameters?.Length ?? 0;
            // Returns the first parameter, or the second when the first is null and a second
            // exists; a null or empty parameter array gives null.
            var value = (0 < parameterCount) ? parameters[0] : null;

            if ((1 < parameterCount) && (null == value))
            {
                value = parameters[1];
            }

            return value;
        }


        private static object LogicNodeFunctionLastIndexOf(object[] parameters)
        {
            if (TwoStringFunctionPrepare(parameters, out var string1, out var string2) &&
                    (null != string1) && (null != string2))
            {
                // Gives the last position instead, so lastindexof('abcb', 'b') is 3, again using
                // the current culture and -1 when not found.
                return string1.LastIndexOf(string2);
            }

            return -1;
        }


        private static bool TwoStringFunctionPrepare(object[] parameters, out string string1, out string string2)
        {
            var parameterCount = parameters?.Length ?? 0;
            var isYes = false;

            string1 = null;
            string2 = null;

            // Success only means that two parameters exist; either string may still be null, which
            // is why every caller checks both.
            if (2 <= parameterCount)
            {
                string1 = parameters[0]?.ToString();
                string2 = parameters[1]?.ToString();

                isYes = true;
            }

            return isYes;
        }


        private static object LogicNodeFunctionSubstring(object[] parameters)
        {
            var parameterCount = parameters?.Length ?? 0;
            var result = (object)null;

            // A single parameter is returned unchanged, without being converted to text.
            if (1 == parameterCount)
            {
                result = parameters[0];
            }
            else if (1 < parameterCount)
            {
                var text = parameters[0]?.ToString();
                var index = -1;
                var length = text?.Length ?? 0;

                if (0 < length)
                {
                    try
                    {
                        // The start index is clamped to at least 0 and the length to between 0 and
                        // what remains, so ('hello', 1, 3) gives ell, ('hello', 3, 10) gives lo
                        // and ('hello', -2) gives hello. A start at or past the end, empty or null
                        // text, or a value Convert.ToInt32 rejects gives null.
                        index = Math.Max(0, Convert.ToInt32(parameters[1]));

                        if (index < length)
                        {
                            var bufferLength = length - index;

                            if (3 <= parameterCount)
                            {
                                bufferLength = Math.Min(bufferLength, Math.Max(0, Convert.ToInt32(parameters[2])));
                            }

                            result = text.Substring(index, bufferLength);
                        }
                    }
                    catch { }
                }
            }

            return result;
        }

        private static object LogicNodeFunctionAsLong(object[] parameters)
        {
            if (0 < (parameters?.Length ?? 0) &&
                ConversionUtility.TryConvertObjectToLong(parameters[0], out var longValue))
            {
                // Returns the converted long boxed, or null when the first parameter is missing or
                // cannot be converted.
                return (long?)longValue;
            }

            return (long?)null;
        }

        private static object LogicNodeFunctionConcat(object[] parameters)
        {
            var parameterCount = parameters?.Length ?? 0;
            object result = (object)null;

            if (0 < parameterCount)
            {
                var sb = new StringBuilder();

                for (var index = 0; index < parameterCount; ++index) 
                {
                    // Null parameters add nothing, so ('a', null, 3) gives a3; an empty parameter
                    // array gives null instead of an empty string.
                    sb.Append(parameters[index]?.ToString() ?? string.Empty);
                }

                result = sb.ToString();
            }
            
            return result;
        }

        private static object LogicNodeFunctionAsDateTime(object[] parameters)
        {
            return null;
        }
        private static object LogicNodeFunctionLength(object[] parameters)
        {
            var parameterCount = parameters?.Length ?? 0;
            var result = (object)null;

            if (0 < parameterCount)
            {
                // Gives the length of the first parameter's text, so 123 gives 3, a null first
                // parameter gives 0, and no parameters give null.
                result = parameters[0]?.ToString()?.Length ?? 0;
            }

            return result;
        }


        private static object LogicNodeCeiling(object[] parameters)
        {
            return LogicNodeCeilingRoundOrFloor(parameters, true, false);
        }


        private static object LogicNodeFloor(object[] parameters)
        {
            return LogicNodeCeilingRoundOrFloor(parameters, false, false);
        }


        private static object LogicNodeRound(object[] parameters)
        {
            return LogicNodeCeilingRoundOrFloor(parameters, false, true);
        }


        private static object LogicNodeCeilingRoundOrFloor(object[] parameters, bool isCeiling, bool isRound)
        {
            // The first parameter must convert to a double, otherwise the result is null; ceiling,
            // round and floor all return a double.
            if ((parameters?.Length ?? 0) < 1 || !ConversionUtility.TryConvertToDouble(parameters[0], out var doubleInput))
            {
                return null;
            }

            if (isCeiling)
            {
                return Math.Ceiling(doubleInput);
            }

            if (isRound)
            {
                // Math.Round without a mode rounds halves to the even neighbour, so 2.5 gives 2
                // and 3.5 gives 4.
                return Math.Round(doubleInput);
            }

            return Math.Floor(doubleInput);
        }


        private static object LogicNodeCoalesce(object[] parameters)
        {
            if (null == parameters)
            {
                return null;
            }

            // Returns the first non-null parameter in order, or null when every parameter is null.
            foreach (var parameter in parameters)
            {
                if (null != parameter)
                {
                    return parameter;
                }
            }

            return null;
        }


        private static object LogicNodeMax(object[] parameters)
        {
            return LogicNodeMinOrMax(parameters, true);
        }


        private static object LogicNodeMin(object[] parameters)
        {
            return LogicNodeMinOrMax(parameters, false);
        }


        private static object LogicNodeMinOrMax(object[] parameters, bool isMax)
        {
            var countParameters = parameters?.Length ?? 0;

            if (0 == countParameters)
            {
                return null;
            }

            // A single parameter is returned unchanged without conversion. With more, parameters
            // that do not convert to a double are skipped and the result is a double, so max over
            // 3, 7 and 5 is 7.0; when none convert, the result is null.
            if (1 == countParameters)
            {
                return parameters[0];
            }

            double value = 0;
            var isValid = false;

            for (var index = 0; index < countParameters; ++index)
            {
                if (ConversionUtility.TryConvertToDouble(parameters[index], out var doubleInput))
                {
                    if (!isValid)
                    {
                        value = doubleInput;
                        isValid = true;
                    }
                    else if (isMax)
                    {
                        if (doubleInput > value)
                        {
                            value = doubleInput;
                        }
                    }
                    else if (doubleInput < value)
                    {
                        value = doubleInput;
                    }
                }
            }

            if (!isValid)
            {
                return null;
            }

            return value;
        }


        private static object LogicNodeMaxDate(object[] parameters)
        {
            return LogicNodeMinOrMaxDate(parameters, true);
        }


        private static object LogicNodeMinDate(object[] parameters)
        {
            return LogicNodeMinOrMaxDate(parameters, false);
        }


        private static object LogicNodeMinOrMaxDate(object[] parameters, bool isMax)
        {
            return null;
        }


        private static object LogicNodeIfThenElse(object[] parameters)
        {
            var countParameters = parameters?.Length ?? 0;
            var value = (object)null;

            if (3 > countParameters)
            {
                return value;
            }

            var oIf = parameters[0];

            if (null != oIf)
            {
                // Needs three parameters, and a null condition gives null. Otherwise
                // Convert.ToBoolean decides between the second and third parameters, and the
                // chosen one is returned unchanged.
                var isTrue = Convert.ToBoolean(oIf);

                return isTrue ? parameters[1] : parameters[2];
            }

            return value;
        }


        private static object LogicNodeFunctionAverage(object[] parameters)
        {
            var countParameters = parameters?.Length ?? 0;

            if (0 == countParameters)
            {
                return null;
            }

            // A single parameter is returned unchanged; otherwise the result is the mean of the
            // parameters that convert to a double, so 2, 4 and 9 give 5.0, and null when none
            // convert.
            if (1 == countParameters)
            {
                return parameters[0];
            }

            double value = 0;
            int countValids = 0;

            for (var index = 0; index < countParameters; ++index)
            {
                if (ConversionUtility.TryConvertToDouble(parameters[index], out var doubleInput))
                {
                    value += doubleInput;
                    countValids++;
                }
            }

            return (countValids > 0) ? (double?)(value / countValids) : null;
        }


        private static object LogicNodeFunctionAddMinutes(object[] parameters)
        {
            return null;
        }


        private static object LogicNodeFunctionRangeMinutes(object[] parameters)
        {
            return null;
        }


        private static object LogicNodeDateToString(object[] parameters)
        {
            return null;
        }
        #endregion


        #region Serialized Fields
        /// <summary>
        /// Pushed down to children by the property setter; when set, a null operand no longer cuts
        /// evaluation short and missing numbers count as 0.
        /// </summary>
        private bool _acceptNullOperandsDuringEvaluations;
        private BinaryOperatorType _operatorBinary;
        /// <summary>
        /// Null until the first child is added; readers go through CountChildNodes or check for
        /// null.
        /// </summary>
        private List<LogicNode> _childNodes = null;
        /// <summary>
        /// Set only by AddChildNode; MinimizeOperands reads it to move a ternary branch up to the
        /// parent.
        /// </summary>
        private LogicNode _parentNode = null;
        /// <summary>
        /// When set, the node is a function call: evaluation passes the children's values as
        /// parameters, and minimization keeps the node's children as they are.
        /// </summary>
        private LogicNodeFunction _function;
        private LogicNodeOperand _operandLeft;
        private LogicNodeOperand _operandRight;
        /// <summary>
        /// Per-node cache of the children's values, sized at the first evaluation and reused on
        /// later ones.
        /// </summary>
        private object[] _values = null;
        private string _functionName = null;
        private TernaryOperatorType _operatorTernary;
        private UnaryOperatorType _operatorUnary;
        #endregion


        #region Static Fields
        /// <summary>
        /// Indexed by the BinaryOperatorType value, so the order must match the enum exactly;
        /// ToString prints operators through it.
        /// </summary>
        private static readonly string[] BinaryOperatorTypeStrings = new string[] { string.Empty, "&&", "||", "==", "!=", "<", "<=", ">", ">=", "+", "-", "*", "/", "%", "&", "|", "^", "<<", ">>", "=~" };
        /// <summary>
        /// Indexed by the UnaryOperatorType value in the same way, so its order must match that
        /// enum too.
        /// </summary>
        private static readonly string[] UnaryOperatorTypeStrings = new string[] { string.Empty, "!", "~", "-" };
        private const string InvalidParsedCharacterFormat = "An invalid character '{0}' was found at character position {1} during 'LogicNode.LegacyParse' call.";
        /// <summary>
        /// The capture is greedy, so the pattern runs to the last slash: /a/b/i gives the pattern
        /// a/b and the flags i.
        /// </summary>
        private static readonly MivoRia.Common.Shared.SafeRegex.Regex RegexPatternMatchWithSlashes = new MivoRia.Common.Shared.SafeRegex.Regex(@"^\/(.+)\/(\S*)$", RegexOptions.Compiled);
        /// <summary>
        /// Either quote character may appear at each end, and the two ends are not required to
        /// match.
        /// </summary>
        private static readonly MivoRia.Common.Shared.SafeRegex.Regex RegexPatternMatchWithQuotes = new MivoRia.Common.Shared.SafeRegex.Regex("^['\"](.+)['\"]$", RegexOptions.Compiled);
        /// <summary>
        /// Keys are lowercase because every lookup lowercases the name first, so these functions
        /// can be written in any letter case; caller-supplied functions are consulted only for
        /// names not listed here.
        /// </summary>
        private static readonly Dictionary<string, LogicNodeFunction> DictionaryStringToFunctionDelegate = new Dictionary<string, LogicNodeFunction>(29)
        {
            {"asdatetime", LogicNodeFunctionAsDateTime},
            {"aslong", LogicNodeFunctionAsLong},
            {"addminutes", LogicNodeFunctionAddMinutes},
            {"average", LogicNodeFunctionAverage},
            {"ceiling", LogicNodeCeiling},
            {"coalesce", LogicNodeCoalesce},
            {"concat", LogicNodeFunctionConcat},
            {"contains", LogicNodeFunctionContains},
            {"datetostring", LogicNodeDateToString},
            {"floor", LogicNodeFloor},
            {"ifthenelse", LogicNodeIfThenElse},
            {"indexof", LogicNodeFunctionIndexOf},
            {"isnull", LogicNodeFunctionIsNull},
            {"lastindexof", LogicNodeFunctionLastIndexOf},
            {"length", LogicNodeFunctionLength},
            {"max", LogicNodeMax},
            {"maxdate", LogicNodeMaxDate},
            {"min", LogicNodeMin},
            {"mindate", LogicNodeMinDate},
            {"rangeminutes", LogicNodeFunctionRangeMinutes},
            {"round", LogicNodeRound},
            {"substring", LogicNodeFunctionSubstring},
        };

        #endregion
    }
}
