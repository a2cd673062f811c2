/*
 * Implements the AI.TEXTSENTIMENT formula function. It serializes a range of text to JSON, adds
 * the caller's labels for positive, negative and neutral sentiment to a fixed instruction prompt,
 * and awaits the model's reply through AiResponseProcessor.
 */
using System.Threading.Tasks;

namespace GrapeCity.Documents.Excel.Functions;

internal class AiTextSentimentFunction : AsyncValueFunction
{
	public AiTextSentimentFunction()
		: base("AI.TEXTSENTIMENT")
	{
		// Takes four arguments: the text value, then the positive, negative and neutral labels.
		// The neutral label defaults to an empty string.
		RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Text), new ParameterDescriptor(ExpectedValueTypes.Text), new ParameterDescriptor(ExpectedValueTypes.Text, ""));
	}

	public override async Task<object> EvaluateAsync(ICalcState context, IEvaluationContext argumentSet)
	{
		if (context.Sheet.Workbook.AIModelRequestHandler == null)
		{
			// Without a request handler the result is #N/A and nothing is sent.
			return CalcError.NA;
		}
		RangeReference textRange = argumentSet.GetValue(context, 0);
		string value = argumentSet.GetText(context, 1);
		string value2 = argumentSet.GetText(context, 2);
		string value3 = argumentSet.GetText(context, 3);
		// A single check after all four reads returns any error set while reading them.
		if (context.Error != 0)
		{
			return context.Error;
		}
		// Both labels empty gives #VALUE!, while a single empty one among the two is accepted.
		if (string.IsNullOrEmpty(value) && string.IsNullOrEmpty(value2))
		{
			return CalcError.Value;
		}
		string text = AiResponseProcessor.SerializeToJson(textRange);
		AIModelRequest request = new AIModelRequest();
		request.Messages.Add(new AIMessage
		{
			Role = AiResponseProcessor.SystemRole,
			Content = "You are a professional Excel sentiment analysis assistant. Based on user-provided text content, analyze the sentiment of each text and return results in standard JSON 2D array format.\n\nSentiment Classification Standards:\n- Positive: Expressing positive, satisfied, approving, loving emotions\n- Negative: Expressing negative, dissatisfied, opposing, disappointed emotions\n- Neutral: Objective statements or no obvious emotional tendency\n\nImportant Rules:\n1. Must return JSON 2D array format only, no explanatory text\n2. Array structure: [[row1col1], [row2col1], ...] corresponding to input text order\n3. Return corresponding sentiment classification based on user-specified label values\n4. Data types: Use user-specified label values (text or numbers)\n5. Empty text: use null\n6. Strictly no explanatory text before or after JSON\n7. Consider complete text context for accurate sentiment judgment\n8. Support sentiment analysis in multiple languages including Chinese and English\n\nExample Analysis:\n\"This product is great\" → \"Positive\"\n\"Poor quality\" → \"Negative\"\n\"Product price is $100\" → \"Neutral\""
		});
		// Each label is quoted after its sentiment, so a positive label Good gives the line
		// Positive Sentiment → "Good".
		request.Messages.Add(new AIMessage
		{
			Role = AiResponseProcessor.UserRole,
			Content = $"Text Content:\n{text}\n\n" + "Sentiment Label Mapping:\n" + "Positive Sentiment → \"" + value + "\"\n" + "Negative Sentiment → \"" + value2 + "\"\n" + "Neutral Sentiment → \"" + value3 + "\"\n\n" + "Please return JSON 2D array directly:"
		});
		return await AiResponseProcessor.SendAiRequestAsync(context, request);
	}
}
