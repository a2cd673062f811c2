/*
 * Plain mutable data holders: AIModelRequest creates its AIMessage list once and exposes that list
 * itself, so callers add messages in place; each AIMessage carries role and content text, and
 * AIModelResponse pairs a success flag with content. Nothing is validated.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  public class AIModelRequest
  {
    private readonly List<AIMessage> messages = new List<AIMessage>();

    public List<AIMessage> Messages => this.messages;
  }

  public class AIMessage
  {
    private string role;
    private string content;

    public string Role
    {
      get => this.role;
      set => this.role = value;
    }

    public string Content
    {
      get => this.content;
      set => this.content = value;
    }
  }

  public class AIModelResponse
  {
    private bool isSuccess;
    private string content;

    public bool IsSuccess
    {
      get => this.isSuccess;
      set => this.isSuccess = value;
    }

    public string Content
    {
      get => this.content;
      set => this.content = value;
    }
  }
}
