/*
 * Evaluates AI.TRANSLATE: the first argument's first area is serialized to a JSON 2D array and
 * sent with the target language in a two-message request. A system message fixes the reply format,
 * and a user message carries the data and the language. AiResponseProcessor sends the request and
 * turns the reply into an array, an error or plain text.
 */
using System;
using System.Threading.Tasks;

// AI.TRANSLATE(Parameter, Lang)
namespace GrapeCity.Documents.Excel.Functions
{
    internal class AiTranslateFunction : AsyncValueFunction
    {
        public AiTranslateFunction()
            : base(new string[] { "AI.TRANSLATE" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Text) });
        }

        public override async Task<object> EvaluateAsync(ICalcState context, IEvaluationContext args)
        {
            // With no request handler on the workbook, the function returns CalcError.NA before
            // reading any argument.
            if (context.Sheet.Workbook.AIModelRequestHandler == null)
                return CalcError.NA;
            var parameter = args.GetValue(context, 0);
            var language = args.GetText(context, 1);
            // Errors raised while reading either argument are returned as they are.
            if (context.Error != 0)
                return context.Error;
            // An empty language name gives CalcError.Value.
            if (string.IsNullOrEmpty(language))
                return CalcError.Value;
            var data = AiResponseProcessor.SerializeToJson(parameter);
            var request = new AIModelRequest();
            // The instructions demand a bare JSON 2D array, and ask for the error marker that
            // ParseResponse maps to CalcError.Value when the language is not recognized.
            request.Messages.Add(new AIMessage
            {
                Role = AiResponseProcessor.SystemRole,
                Content = "You are a professional Excel data translation assistant. Based on user-provided data and target language, return translation results in standard JSON 2D array format.\nImportant Rules:\n1. Must return JSON 2D array format only, no explanatory text\n2. Array structure: [[row1col1, row1col2, ...], [row2col1, row2col2, ...], ...]\n3. Maintain original data row and column structure\n4. Data types: Keep original data types, translate text to target language, keep numbers unchanged\n5. Null values: use null\n6. Strictly no explanatory text before or after JSON\n7. Auto-detect source language, focus on target language translation\n8. Maintain accuracy of technical terms and proper nouns\n9. If the language cannot be recognized, return [[\"#AI_ERROR!\"]]directly. \n\nExample JSON format:\n[[\"Hello\", \"World\"], [\"你好\", \"世界\"]] → Translate to English → [[\"Hello\", \"World\"], [\"Hello\", \"World\"]]"
            });
            request.Messages.Add(new AIMessage
            {
                Role = AiResponseProcessor.UserRole,
                Content = $"Data Content: \n{data}\nTarget Language:{language}\nTranslation Requirements: Translate all text content to the specified language while maintaining data structure\n\nPlease return JSON 2D array directly:"
            });
            // The awaited result is an array on success, CalcError.Value on the marker,
            // CalcError.Connect on a failed response, or the reply text when no parse level
            // succeeds.
            return await AiResponseProcessor.SendAiRequestAsync(context, request);
        }
    }
}
