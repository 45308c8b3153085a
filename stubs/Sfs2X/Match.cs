// Stands in for the SmartFoxServer 2X client API (Sfs2X): match expressions, which the server stand-in
// evaluates against room and user properties and variables (FindRoomsRequest, FindUsersRequest).
using System;
using System.Globalization;

namespace Sfs2X.Entities.Match
{
    public interface IMatcher
    {
        string Symbol { get; }
    }

    public sealed class BoolMatch : IMatcher
    {
        /// <summary>
        /// Only EQUALS exists in this stub; Sfs2X's BoolMatch also has NOT_EQUALS.
        /// </summary>
        public static readonly BoolMatch EQUALS = new BoolMatch("==");
        private BoolMatch(string symbol) { Symbol = symbol; }
        public string Symbol { get; private set; }
    }

    public sealed class NumberMatch : IMatcher
    {
        /// <summary>
        /// Only EQUALS exists in this stub; Sfs2X's NumberMatch also has NOT_EQUALS, GREATER_THAN,
        /// GREATER_THAN_OR_EQUAL_TO, LESS_THAN and LESS_THAN_OR_EQUAL_TO.
        /// </summary>
        public static readonly NumberMatch EQUALS = new NumberMatch("==");
        private NumberMatch(string symbol) { Symbol = symbol; }
        public string Symbol { get; private set; }
    }

    // CONTAINS ignores case.
    public sealed class StringMatch : IMatcher
    {
        /// <summary>
        /// Only CONTAINS exists in this stub; Sfs2X's StringMatch also has EQUALS, NOT_EQUALS,
        /// STARTS_WITH and ENDS_WITH.
        /// </summary>
        public static readonly StringMatch CONTAINS = new StringMatch("contains");
        private StringMatch(string symbol) { Symbol = symbol; }
        public string Symbol { get; private set; }
    }

    public static class RoomProperties
    {
        /// <summary>
        /// Only IS_GAME is defined in this stub; Sfs2X's RoomProperties has more, such as NAME and
        /// USER_COUNT.
        /// </summary>
        public const string IS_GAME = "${ISG}";
    }

    // A chain of conditions: And/Or append one and return it; the chain is evaluated from its first
    // condition, left to right.
    public class MatchExpression
    {
        private MatchExpression parent;
        private bool isOr;

        public MatchExpression(string varName, IMatcher condition, object value)
        {
            VarName = varName;
            Condition = condition;
            Value = value;
        }

        public string VarName { get; private set; }
        public IMatcher Condition { get; private set; }
        public object Value { get; private set; }
        public MatchExpression Next { get; private set; }

        public MatchExpression And(string varName, IMatcher condition, object value) { return Append(varName, condition, value, false); }
        public MatchExpression Or(string varName, IMatcher condition, object value) { return Append(varName, condition, value, true); }

        private MatchExpression Append(string varName, IMatcher condition, object value, bool or)
        {
            Next = new MatchExpression(varName, condition, value) { parent = this, isOr = or };
            return Next;
        }

        public MatchExpression Rewind()
        {
            MatchExpression e = this;
            while (e.parent != null) e = e.parent;
            return e;
        }

        // valueOf gives a property's or variable's value by name, or null when there is none.
        internal bool Matches(Func<string, object> valueOf)
        {
            MatchExpression e = Rewind();
            bool result = e.Test(valueOf(e.VarName));
            for (e = e.Next; e != null; e = e.Next)
            {
                result = e.isOr ? result || e.Test(valueOf(e.VarName)) : result && e.Test(valueOf(e.VarName));
            }
            return result;
        }

        private bool Test(object actual)
        {
            if (actual == null) return false;
            string op = Condition.Symbol;
            if (Condition is BoolMatch)
            {
                if (!(actual is bool) || !(Value is bool)) return false;
                return ((bool)actual == (bool)Value) == (op == "==");
            }
            if (Condition is NumberMatch)
            {
                if (!Data.Value.IsNumber(actual) || !Data.Value.IsNumber(Value)) return false;
                int c = Convert.ToDouble(actual, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(Value, CultureInfo.InvariantCulture));
                return c == 0;
            }
            string a = actual as string, b = Value as string;
            if (a == null || b == null) return false;
            return a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public override string ToString()
        {
            string s = "(" + VarName + " " + Condition.Symbol + " " + Value + ")";
            return Next == null ? s : s + (Next.isOr ? " OR " : " AND ") + Next;
        }
    }
}
