/*
 * Writes debug log messages indented to show nesting. BeginScope logs a name and deepens the
 * indent, and EndScope undoes the indent before logging "End" with the name. Calls must be paired
 * so the depth returns to zero, and a single shared Instance holds the depth and a reusable
 * StringBuilder.
 */
namespace GrapeCity.Documents.Excel
{
    using System.Runtime.CompilerServices;
    using Microsoft.Extensions.Logging;

    internal class IndentedLogger
    {
        private volatile int depth;
        public static readonly IndentedLogger Instance = new IndentedLogger();
        private static readonly ILogger Logger = AppLogger.CreateLogger<IndentedLogger>();
        private readonly System.Text.StringBuilder builder = new System.Text.StringBuilder();

        /// <summary>
        /// Prefixes two spaces per depth level, so at depth 2 the text gets four leading spaces. At
        /// depth 0 or below the text is logged unchanged.
        /// </summary>
        private void Write(string text)
        {
            string message;
            if (depth > 0)
            {
                builder.Clear();

                for (int i = 0; i < depth; i++)
                {
                    builder.Append(' ');
                    builder.Append(' ');
                }
                builder.Append(text);
                message = builder.ToString();
            }
            else
            {
                message = text;
            }
            // Passing the message as a template argument keeps braces in the text from being read
            // as placeholders.
            Logger.LogDebug("{Message}", message);
        }
        
        public void BeginScope([CallerMemberName] string name = null)
        {
            this.Write(name);
            depth++;
        }

        public void Log(object value)
        {
            this.Write(System.Convert.ToString(value));
        }

        public void EndScope([CallerMemberName] string name = null)
        {
            // The depth is decremented before writing, so the "End" line lines up with its
            // matching BeginScope line.
            depth--;
            this.Write("End " + name);
        }
    }
}
