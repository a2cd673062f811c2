/*
 * Worksheet function AI.QUERY that asks the workbook's AI model handler for an answer. Its
 * arguments are read in pairs of text and value, joined into one prompt, and sent with a fixed
 * system message that asks for a JSON two-dimensional array of primitive values. The awaited
 * result of AiPromptHelper.SendRequestAsync is returned as the function's value.
 */
using System;
using System.Threading.Tasks;

using GrapeCity.Documents.Excel.Compatibility;
using GrapeCity.Documents.Excel.Serialization;

using Newtonsoft.Json;
using System.Text;

namespace GrapeCity.Documents.Excel.Functions
{
  internal class AiQueryFunction : CustomFunctionBase
  {
    public AiQueryFunction() : base("AI.QUERY")
    {
      ParameterSpecs = new ArgSpecList(
        new ArgSpec(ArgType.Text), new ArgSpec(ArgType.Value));
    }

    public override async Task<object> EvaluateAsync(EvalContext context, ArgumentList arguments)
    {
      // Without a handler the function gives #N/A and reads no arguments.
      if (context.Worksheet.Workbook.AiModelHandler == null)
        return CalcError.NA;

      int argCount = arguments.ArgumentCount;
      StringBuilder s1 = new StringBuilder(); // input text
      for (int i = 0; i < argCount; i++)
      {
        // Even positions are read as text and odd positions as values flattened to text, all
        // appended with no separator; any error from reading an argument is returned at once and
        // no request is sent.
        if (i % 2 == 0)
        {
          string title = arguments.GetText(context, i);
          if (context.Error != CalcError.None)
            return context.Error;
          s1.Append(title);
        }
        else
        {
          string value = AiPromptHelper.FlattenToText(arguments.GetValue(context, i)); // Flatten the "value" and convert it into a string.
          if (context.Error != CalcError.None)
            return context.Error;
          s1.Append(value);
        }
      }

      var req = new AIModelRequest();
      req.Messages.Add(new AIMessage
      {
        Role = AiPromptHelper.SystemRole,
        Content = "You are a professional Excel data analysis assistant. If the user is asking a question, do not repeat the question. If the user requests a summary, the result should occupy only one cell. Based on the user's provided data and task requirements, generate and return the result strictly as a valid JSON 2D array (a JavaScript-compatible array of arrays). The returned JSON 2D array should contain only primitive data types (number, string, bool) and must not include any arrays. Return only the JSON string — do not include any explanations, comments, or additional text."
      });
      // The user message is the joined arguments followed by a fixed request to return the array
      // directly.
      req.Messages.Add(new AIMessage
      {
        Role = AiPromptHelper.UserRole,
        Content = s1.ToString() + ", Please return JSON 2D array directly:"
      });
      return await AiPromptHelper.SendRequestAsync(context, req);
    }
  }
}
