/*
 * Matches a run of whitespace characters, optionally requiring at least one.
 */
using System;
using System.Diagnostics;

namespace GalrozaOne.Language
{
    [DebuggerDisplay("WS")]
    public class WhitespaceToken : Token
    {
        private readonly bool expectAtLeastOne;

        public WhitespaceToken(bool expectAtLeastOne = true)
        {
            this.expectAtLeastOne = expectAtLeastOne;
        }

        public override bool Parse(Context context)
        {
            // Succeeds at end of input even when whitespace is required, so a trailing Then does
            // not fail.
            if (context.Peek() == '\0') return true;
            if (expectAtLeastOne)
                if (!context.Expect(char.IsWhiteSpace))
                    return false;
            while (context.Expect(char.IsWhiteSpace)) ;
            return true;
        }
    }
}
