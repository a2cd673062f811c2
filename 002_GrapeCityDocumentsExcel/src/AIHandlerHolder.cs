/*
 * Holds one static IAIModelRequestHandler shared by every caller; setting it replaces the previous
 * one.
 */
namespace GrapeCity.Documents.Excel
{
  internal class AIHandlerHolder
  {
    private static IAIModelRequestHandler handler;

    public static IAIModelRequestHandler Handler
    {
      get => handler;
      set => handler = value;
    }
  }
}
