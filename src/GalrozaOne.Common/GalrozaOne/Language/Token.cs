/*
 * Parser combinators: each Token subclass matches input from a shared Context, and the operators
 * and fluent methods build tokens into larger And, Or, count and capture trees. Parse(string) runs
 * the tree on a new Context and returns the captured values only when all of the input is
 * consumed. Expect restores the saved Context state when a match fails, so an alternative can
 * retry from the same position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GalrozaOne.Language
{
    public abstract class Token
    {
        public static readonly Token Nothing = new NullToken();
        public static readonly Token NonSpacedText = new StringToken(s => s.StartsWith("\"") ? null : !char.IsWhiteSpace(s[s.Length - 1])).CaptureAs();
        /// <summary>
        /// An opening quote, then the captured body, then the closing quote.
        /// </summary>
        public static readonly Token QuotedText = new StringToken("\"", false).And(new StringToken(s => !s.EndsWith("\"")).CaptureAs()).And("\"");
        public static readonly Token Text = NonSpacedText | QuotedText;
        public static readonly Token Digit = new StringToken(s => s.Length > 1 ? false : (char.IsDigit(s[0]) ? true : null));
        public static readonly Token Integer = new StringToken(s => { var c = s.Last(); return char.IsWhiteSpace(c) ? false : (char.IsDigit(c) ? true : null); });
        public static readonly Token RequiredWhitespace = new WhitespaceToken();
        public static readonly Token OptionalWhitespace = new WhitespaceToken(false);
        public static readonly Token N = Nothing;
        public static readonly Token WS0N = OptionalWhitespace;
        public static readonly Token WS1N = RequiredWhitespace;

        /// <summary>
        /// Returns whether the token matched at the context's current position, moving the context
        /// forward as it consumes input.
        /// </summary>
        public abstract bool Parse(Context context);

        /// <summary>
        /// Saves state before running the expectation and rolls back on failure, so a failed
        /// attempt leaves the position unchanged.
        /// </summary>
        protected static bool Expect(Context context, Func<Context, bool> expectation)
        {
            var state = context.SaveState();
            if (!expectation(context))
            {
                context.RestoreState(state);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Virtual so that subclasses can change which node the | and &amp; operators build.
        /// </summary>
        protected virtual Token CreateOrToken(Token b) => new OrToken(this, b);

        protected virtual Token CreateAndToken(Token b) => new AndToken(this, b);

        /// <summary>
        /// Returns null if the match fails or leaves trailing input. For example, a token that
        /// matches only "ab" of "abc" leaves Peek on 'c', not '\0'.
        /// </summary>
        public IDictionary Parse(string text)
        {
            var context = new Context(text);
            if (Parse(context))
                if (context.Peek() == '\0')
                    return context.Values;
            return null;
        }

        public static Token operator &(Token a, Token b) => a.CreateAndToken(b);
        public static Token operator &(Token a, string b) => a & new StringToken(b);
        public static Token operator &(Token a, Func<string, bool?> b) => a & new StringToken(b);
        public static Token operator |(Token a, Token b) => a.CreateOrToken(b);
        public static Token operator |(Token a, string b) => a | new StringToken(b);
        public static Token operator |(Token a, Func<string, bool?> b) => a | new StringToken(b);
        /// <summary>
        /// Wraps the token in a CaptureToken under the given key.
        /// </summary>
        public static Token operator ^(Token a, string key) => new CaptureToken(a, key);
        /// <summary>
        /// The &gt; operator means "then": it requires whitespace between the two tokens. The &gt;=
        /// operator makes the right-hand token optional.
        /// </summary>
        public static Token operator >(Token a, Token b) => a.Then(b);
        public static Token operator >=(Token a, Token b) => a.ThenMaybe(b);
        /// <summary>
        /// C# requires &lt; and &lt;= to be declared alongside &gt; and &gt;=, so they exist only
        /// to throw.
        /// </summary>
        public static Token operator <(Token a, Token b) => throw new NotSupportedException();
        public static Token operator <=(Token a, Token b) => throw new NotSupportedException();

        public static implicit operator Token(string text) => new StringToken(text);
        public static implicit operator Token(Func<string, bool?> select) => new StringToken(select);

        public Token And(Token b) => CreateAndToken(b);
        public Token Or(Token b) => CreateOrToken(b);
        /// <summary>
        /// The default WhitespaceToken requires at least one whitespace character, except at end of
        /// input.
        /// </summary>
        public Token Then(Token b) => And(new WhitespaceToken()).And(b);
        public Token CaptureAs(string name = "") => new CaptureToken(this, name);
        public Token CaptureAsValue(object value, string name = "") => new CaptureValueToken(this, value, name);
        public Token KeepCaptureAs(string name) => new KeepDefaultCaptureToken(this, name);

        public Token AndMaybe(Token b, int maxCount = 1, int minCount = 0) => And(new CountToken(b, minCount, maxCount));
        /// <summary>
        /// The whitespace sits inside the counted group, so each repetition of b needs its own
        /// leading whitespace.
        /// </summary>
        public Token ThenMaybe(Token b, bool atLeastOneWhitespace = true, int maxCount = 1, int minCount = 0) => And(new CountToken(new WhitespaceToken(atLeastOneWhitespace).And(b), minCount, maxCount));
    }
}
