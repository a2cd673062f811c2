/*
 * Implements the AI.QUERY formula function, which joins its arguments into one prompt and awaits
 * the answer from the workbook's AI model request handler through AiResponseProcessor.
 */
using System.Text;
using System.Threading.Tasks;

namespace GrapeCity.Documents.Excel.Functions;

internal class AiQueryFunction : AsyncValueFunction
{
	public AiQueryFunction()
		: base("AI.QUERY")
	{
		// Arguments repeat in text and value pairs, so even positions are read as text and odd
		// positions as values.
		RepeatedArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Text), new ParameterDescriptor(ExpectedValueTypes.Value));
	}

	public override async Task<object> EvaluateAsync(ICalcState context, IEvaluationContext argumentSet)
	{
		// Without a request handler the result is #N/A and nothing is sent.
		if (context.Sheet.Workbook.AIModelRequestHandler == null)
		{
			return CalcError.NA;
		}
		int count = argumentSet.Depth;
		StringBuilder dataBuilder = new StringBuilder();
		for (int i = 0; i < count; i++)
		{
			// Parts are joined with no separator, so AI.QUERY("Sum of ", A1:A3) sends the text
			// followed directly by the JSON for A1:A3. An error from any argument is returned at
			// once.
			if (i % 2 == 0)
			{
				string span = argumentSet.GetText(context, i);
				if (context.Error != 0)
				{
					return context.Error;
				}
				dataBuilder.Append(span);
			}
			else
			{
				string text = AiResponseProcessor.SerializeToJson(argumentSet.GetValue(context, i));
				if (context.Error != 0)
				{
					return context.Error;
				}
				dataBuilder.Append(text);
			}
		}
		AIModelRequest request = new AIModelRequest();
		request.Messages.Add(new AIMessage
		{
			Role = AiResponseProcessor.SystemRole,
			Content = "You are a professional Excel data analysis assistant. If the user is asking a question, do not repeat the question. If the user requests a summary, the result should occupy only one cell. Based on the user's provided data and task requirements, generate and return the result strictly as a valid JSON 2D array (a JavaScript-compatible array of arrays). The returned JSON 2D array should contain only primitive data types (number, string, bool) and must not include any arrays. Return only the JSON string — do not include any explanations, comments, or additional text."
		});
		request.Messages.Add(new AIMessage
		{
			Role = AiResponseProcessor.UserRole,
			Content = dataBuilder.ToString() + ", Please return JSON 2D array directly:"
		});
		return await AiResponseProcessor.SendAiRequestAsync(context, request);
	}
}
