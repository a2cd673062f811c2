using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Messages is created once and never replaced, so callers add to it instead of assigning a new
  /// list.
  /// </summary>
  public class AIModelRequest
  {
    private readonly List<AIMessage> a = new List<AIMessage>();

    public List<AIMessage> Messages => this.a;
  }

  public class AIMessage
  {
    private string a;
    private string b;

    public string Role
    {
      get => this.a;
      set => this.a = value;
    }

    public string Content
    {
      get => this.b;
      set => this.b = value;
    }
  }

  /// <summary>
  /// IsSuccess defaults to false, so a response counts as failed until something sets it.
  /// </summary>
  public class AIModelResponse
  {
    private bool a;
    private string b;

    public bool IsSuccess
    {
      get => this.a;
      set => this.a = value;
    }

    public string Content
    {
      get => this.b;
      set => this.b = value;
    }
  }
}
