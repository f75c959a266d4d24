/*
 * Evaluates arithmetic text with +, -, *, / and ^ or E as power. It can first substitute [name]
 * tokens from a context dictionary. Solve repeatedly takes the innermost parenthesised part,
 * evaluates it with SolveEquationSimplified and splices the number back into the text until no '('
 * remains. SolveEquationSimplified turns bracket-free text into parallel lists of values,
 * operators and piece kinds. Equation then collapses those lists one operator at a time by
 * precedence until a single value is left. ReplaceTokens, GetTokenList and ReplaceString do the
 * text substitution that SolveText and the context overload of Solve perform first.
 */
using System;
using System.Collections.Generic;


namespace SyvaZa.WarehouseInsight.Portable.MathSolver
{
    /// <summary>
    /// Holds a bracket-free expression as three lists and changes them in place. Values and
    /// operators alternate, so operator i sits between values i and i+1, and types records the same
    /// sequence as Value, Operator, Value and so on. The constructor stores the caller's list
    /// references, so solving consumes the caller's lists.
    /// </summary>
    internal class Equation
    {
        private List<PieceType> types;
        private List<float> values;
        private List<OperatorType> operators;
        /// <summary>
        /// Union of every operator still in the list, rebuilt by Check; None means no operator is
        /// left and values[0] is the result.
        /// </summary>
        private OperatorType flags;

        /// <summary>
        /// Masks that let Solve test for either operator of one precedence level in a single check.
        /// </summary>
        private const OperatorType MultOrDiv = OperatorType.Multiplication | OperatorType.Division;
        private const OperatorType AddOrSub = OperatorType.Addition | OperatorType.Subtraction;

        public Equation(List<PieceType> types, List<float> values, List<OperatorType> operators)
        {
            this.types = types;
            this.values = values;
            this.operators = operators;
        }

        private void Check()
        {
            flags = OperatorType.None;
            foreach (var op in operators)
            {
                flags |= op;
            }
        }

        /// <summary>
        /// Each pass applies at most one exponent. It then applies either one multiplication or
        /// division, or, only when neither is present, one addition or subtraction. Each time it
        /// takes the leftmost operator of that level, so equal-precedence operators run left to
        /// right. Example 8-2*3^2: pass one does 3^2 and then 2*9, giving 8-18; pass two does the
        /// subtraction, giving -10.
        /// </summary>
        public float Solve()
        {
            Check();
            while (flags != OperatorType.None)
            {
                // flags still holds the state from before this pass, so the tests below see it
                // unchanged. Removing an exponent never removes a multiplication or an addition,
                // so the operators they look up are still there. The leftmost exponent goes first,
                // so 2^3^2 evaluates as (2^3)^2 = 64.
                if ((flags & OperatorType.Exponent) != 0)
                {
                    Calculate(operators.IndexOf(OperatorType.Exponent));
                }

                if ((flags & MultOrDiv) != 0)
                {
                    var m = operators.IndexOf(OperatorType.Multiplication);
                    var d = operators.IndexOf(OperatorType.Division);

                    // IndexOf gives -1 for an absent operator, so when only one kind is present it
                    // is applied directly; otherwise the smaller index wins.
                    if (m == -1)
                    {
                        Calculate(d);
                    }
                    else if (d == -1)
                    {
                        Calculate(m);
                    }
                    else if (m < d)
                    {
                        Calculate(m);
                    }
                    else
                    {
                        Calculate(d);
                    }
                }
                else if ((flags & AddOrSub) != 0)
                {
                    var a = operators.IndexOf(OperatorType.Addition);
                    var s = operators.IndexOf(OperatorType.Subtraction);

                    if (a == -1)
                    {
                        Calculate(s);
                    }
                    else if (s == -1)
                    {
                        Calculate(a);
                    }
                    else if (a < s)
                    {
                        Calculate(a);
                    }
                    else
                    {
                        Calculate(s);
                    }
                }

                // Recomputing flags after the operators list shrank is what ends the loop once
                // only one value remains.
                Check();
            }
            // Text that yielded no numbers leaves values empty, and this index then throws
            // ArgumentOutOfRangeException.
            return values[0];
        }

        /// <summary>
        /// Folds the operator at operatorIndex and its two neighbouring values into one value.
        /// Example: values [8,2,9], operators [-,*], operatorIndex 1. currentIndex is 3 in the
        /// types sequence, the operands are at value indexes 1 and 2, and the answer is 18. The
        /// lists become [8,18] and [-].
        /// </summary>
        private void Calculate(int operatorIndex)
        {
            var currentOp = operators[operatorIndex];
            var currentIndex = OperatorIndexToIndex(operatorIndex);

            // Integer division maps the type positions on either side back to value indexes:
            // (currentIndex-1)/2 equals operatorIndex and (currentIndex+1)/2 equals
            // operatorIndex+1.
            var lhsValueIndex = IndexToValueIndex(currentIndex - 1);
            var rhsValueIndex = IndexToValueIndex(currentIndex + 1);

            // A trailing operator with no right operand, as in "2+", makes rhsValueIndex equal
            // values.Count, and this read throws.
            var lhsValue = values[lhsValueIndex];
            var rhsValue = values[rhsValueIndex];

            float answer;
            switch (currentOp)
            {
                case OperatorType.Addition:
                    answer = lhsValue + rhsValue;
                    break;
                case OperatorType.Subtraction:
                    answer = lhsValue - rhsValue;
                    break;
                case OperatorType.Multiplication:
                    answer = lhsValue * rhsValue;
                    break;
                case OperatorType.Division:
                    answer = lhsValue / rhsValue;
                    break;
                case OperatorType.Exponent:
                    answer = (float)Math.Pow(lhsValue, rhsValue);
                    break;
                // An operator value outside the five cases above yields NaN rather than an
                // exception.
                default:
                    answer = float.NaN;
                    break;
            }
            var newValue = new EquationValue(answer, 0);
            // Removes both operands, the operator, and the type entries of the operator and the
            // right operand. The left Value entry in types then stands for the result, so the
            // three lists stay aligned.
            values.RemoveRange(lhsValueIndex, 2);
            operators.RemoveAt(operatorIndex);
            types.RemoveRange(currentIndex, 2);

            // The result takes the left operand's slot, between the operators that surrounded the
            // pair.
            values.Insert(lhsValueIndex, answer);
        }

        /// <summary>
        /// Maps an operator's position in operators to its position in the alternating types
        /// sequence: 0→1, 1→3, 2→5.
        /// </summary>
        public int OperatorIndexToIndex(int opi) => opi * 2 + 1;
        public int IndexToValueIndex(int i) => i / 2;
    }

    internal class EquationBracket
    {
        private BracketType type;
        public EquationBracket(BracketType type)
        {
            this.type = type;
        }

        public static bool IsOpen(char c)
        {
            return c == '(';
        }

        public static bool IsClose(char c)
        {
            return c == ')';
        }
    }

    internal class EquationOperator
    {
        private OperatorType type;

        public EquationOperator(OperatorType type)
        {
            this.type = type;
        }

        /// <summary>
        /// Looks only at the first character, so callers pass the unread rest of the input and
        /// advance one character on a match. Null, empty or any other first character returns null.
        /// </summary>
        public static OperatorType? ParseOperator(string input)
        {
            if (input == null || input.Length < 1)
            {
                return null;
            }

            switch (input[0])
            {
                case '+':
                    return OperatorType.Addition;
                case '-':
                    return OperatorType.Subtraction;
                case '*':
                    return OperatorType.Multiplication;
                case '/':
                    return OperatorType.Division;
                case '^':
                // An uppercase 'E' is the power operator just as '^' is; a lowercase 'e' is not
                // matched here.
                case 'E':
                    return OperatorType.Exponent;
                default:
                    return null;
            }
        }
    }

    public static class EquationSolver
    {
        // Bracket results are written back in plain digits: "E" is the power operator here, so
        // "1E+11" would read as 1^11.
        private const string PlainNumberFormat = "0.#############################################";

        /// <summary>
        /// Replaces each [name] token in input, ignoring case, with the context value for name. If
        /// the exact name is missing it uses the lower-case form, and a token found under neither
        /// key becomes an empty string. A null context returns input unchanged. Example: "Qty
        /// [Count]" with Count = 5 becomes "Qty 5".
        /// </summary>
        public static string ReplaceTokens(string input, Dictionary<string, object> context)
        {
            List<string> tokens = GetTokenList(input);
            if (context != null)
            {
                foreach (string s in tokens)
                {
                    string valueStr = "";
                    if (context.ContainsKey(s))
                    {
                        valueStr = Convert.ToString(context[s]);
                    }
                    else if (context.ContainsKey(s.ToLower()))
                    {
                        valueStr = Convert.ToString(context[s.ToLower()]);
                    }

                    // One call rewrites every occurrence, so a name listed twice finds nothing
                    // left to replace on its second turn.
                    input = ReplaceString(input, "[" + s + "]", valueStr, StringComparison.CurrentCultureIgnoreCase);
                }
            }
            return input;
        }

        /// <summary>
        /// Collects the names between square brackets, in order and without the brackets. Each pass
        /// takes the first '[' and the first ']' of the remaining text, then drops everything
        /// through that ']', so "a[x]b[y]" yields x and then y. Scanning stops when either bracket
        /// is missing or the first ']' comes before the first '['. "[a[b]]" yields the single token
        /// "a[b".
        /// </summary>
        public static List<string> GetTokenList(string expression)
        {
            
            List<string> tokenList = new List<string>();

            bool search = true;
            do
            {
                int indexOpenBracket = expression.IndexOf("[", 0);
                int indexCloseBracket = expression.IndexOf("]", 0);

                if (indexOpenBracket >= 0 && indexCloseBracket >= 0 && indexOpenBracket < indexCloseBracket)
                {
                    string sToken = expression.Substring(indexOpenBracket + 1, indexCloseBracket - indexOpenBracket - 1);
                    tokenList.Add(sToken);
                    expression = expression.Remove(0, indexCloseBracket + 1);
                }
                else
                {
                    search = false; //no open bracket, then there is no tokens any more to extract, so quit.
                }
            } while (search);

            return tokenList;
        }

        /// <summary>
        /// Only substitutes tokens; the result is never evaluated as arithmetic.
        /// </summary>
        public static string SolveText(string input, Dictionary<string, object> context)
        {
            return ReplaceTokens(input, context);
        }

        /// <summary>
        /// Substitutes tokens first; if that leaves an empty string, the answer is 0 rather than
        /// the exception the single-argument overload throws.
        /// </summary>
        public static float Solve(string input, Dictionary<string, object> context)
        {
            input = ReplaceTokens(input, context);

            if (!string.IsNullOrEmpty(input))
            {
                return Solve(input);
            }

            return 0;
        }

        /// <summary>
        /// Resolves brackets innermost first: the last '(' has no '(' after it, so the first ')'
        /// after it closes it. Example "2*(3+(4-1))": "(4-1)" becomes 3, then "(3+3)" becomes 6,
        /// and "2*6" gives 12. Null or empty input throws ArgumentNullException.
        /// </summary>
        public static float Solve(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                throw new ArgumentNullException("Ill-formatted equation");
            }

            string working = input;

            int open = working.LastIndexOf('(');

            while (open != -1)
            {
                string begin, end, result;

                int close = working.IndexOf(')', open + 1);

                // An unclosed '(' is evaluated together with everything after it, and that result
                // replaces the rest of the text.
                if (close == -1)
                {
                    // The float result goes back into the text with a point and without an "E"
                    // exponent, as the parser reads it.
                    result = (SolveEquationSimplified(working.Substring(open + 1))).ToString(PlainNumberFormat, System.Globalization.CultureInfo.InvariantCulture);

                    if (open == 0)
                    {
                        working = result;
                    }
                    else
                    {
                        working = working.Substring(0, open) + result;
                    }
                }
                else
                {
                    result = (SolveEquationSimplified(working.Substring(open + 1, close - open - 1))).ToString(PlainNumberFormat, System.Globalization.CultureInfo.InvariantCulture);

                    // A negative result lands right after the preceding operator as a leading '-'.
                    // SolveEquationSimplified accepts it as a negative number because an operator
                    // came just before it.
                    begin = (open == 0) ? null : working.Substring(0, open);
                    end = (close == working.Length - 1) ? null : working.Substring(close + 1);

                    working = "";
                    if (begin != null) working += begin;
                    working += result;
                    if (end != null) working += end;
                }

                // Searching again after each splice finds the enclosing bracket, whose position
                // may have shifted as the text changed.
                open = working.LastIndexOf('(');
            }

            return SolveEquationSimplified(working);
        }

        /// <summary>
        /// Turns bracket-free text into the three lists and hands them to Equation. A '-' at the
        /// start or right after another operator becomes the sign of the next number. Any other
        /// operator in that position throws ArgumentException. Characters that neither the operator
        /// parser nor the value parser accepts are skipped one at a time.
        /// </summary>
        private static float SolveEquationSimplified(string input)
        {
            OperatorType previous = OperatorType.None;

            List<float> values = new List<float>();
            List<OperatorType> operators = new List<OperatorType>();
            List<PieceType> types = new List<PieceType>();

            // Folding "E+" into "E" lets the parser read "2E+3" as 2^3.
            input = input.Replace("E+", "E");
            // The same folding lets "2^+3" read as 2^3; a '+' left right after an operator would
            // otherwise throw below.
            input = input.Replace("^+", "^");

            while (input.Length > 0)
            {
                var op = EquationOperator.ParseOperator(input);
                if (op != null)
                {
                    var type = (OperatorType)op;

                    // No value yet, or an operator just read, means this operator cannot be
                    // binary, so only a sign is allowed.
                    if (values.Count == 0 || previous != OperatorType.None)
                    {
                        if (type == OperatorType.Subtraction)
                        {
                            if (EquationValue.ParseFirstValue(input.Substring(1), out float subVal, out int subLen))
                            {
                                values.Add(-subVal);
                                // Skips the '-' plus the characters the value parser consumed.
                                input = input.Substring(subLen + 1);
                                types.Add(PieceType.Value);
                                previous = OperatorType.None;
                            }
                            else
                            {
                                throw new ArgumentException("Ill formatted equation " + input);
                            }
                        }
                        else
                        {
                            throw new ArgumentException("Ill formatted equation" + input);
                        }
                    }
                    else
                    {
                        operators.Add(type);
                        input = input.Substring(1);
                        types.Add(PieceType.Operator);
                        previous = type;
                    }
                }
                else if (EquationValue.ParseFirstValue(input, out float value, out int len))
                {
                    values.Add(value);
                    input = input.Substring(len);
                    types.Add(PieceType.Value);
                    previous = OperatorType.None;
                }
                else
                {
                    input = input.Substring(1);
                }
            }

            var equation = new Equation(types, values, operators);

            return equation.Solve();
        }

        /// <summary>
        /// Replaces every occurrence of oldValue found under comparisonType. The search resumes
        /// just after the inserted text, so a replacement that contains oldValue is not replaced
        /// again. For example, replacing "[a]" with "[a]x" in "[a]" gives "[a]x" and stops.
        /// </summary>
        public static string ReplaceString(string originalString, string oldValue, string newValue, StringComparison comparisonType)
        {
            int length = 0;
            while (true)
            {

                // length is the position the next search starts from, not a length.
                length = originalString.IndexOf(oldValue, length, comparisonType);
                if (length == -1)
                {
                    break;
                }

                originalString = originalString.Substring(0, length) + newValue + originalString.Substring(length + oldValue.Length);

                length += newValue.Length;

            }

            return originalString;
        }
    }
}
