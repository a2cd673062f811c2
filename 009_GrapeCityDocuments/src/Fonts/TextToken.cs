/*
 * Pairs a recognized word with its flags and the line it was placed in. Clone memoizes through
 * CloneContext and keeps the same Word object, so only the token and its line are copied.
 */
using System;
namespace GrapeCity.Documents.Fonts
{
    internal class TextToken
    {
        public TextLine Line;
        public readonly TextLine2 Word;
        public TokenFlags Flags;

        public TextToken(TextLine2 word)
        {
            Word = word;
        }

        public TextToken Clone(LineBuilder.CloneContext context)
        {
            TextToken clone;
            if (context.TryGet<TextToken>(this, out clone))
            {
                return clone;
            }
            clone = new TextToken(Word);
            // Registered before Line is cloned, because that line's tokens lead back here.
            context.Add(this, clone);
            clone.Line = Line?.Clone(context);
            clone.Flags = Flags;
            return clone;
        }
    }
}
