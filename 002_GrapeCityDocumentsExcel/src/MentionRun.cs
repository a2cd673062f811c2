/*
 * Holds a mention run carrying only the mentioned name, with RunKind fixed to Mention.
 * CommentThread.BuildRuns creates one of these for each mention range.
 */
using System;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Represents the ThreadedComment Runs.
  /// </summary>
  internal class MentionRun : IRichTextRun, ICloneable
  {
    private string mentionName;

    public MentionRun(string userName)
    {
      this.MentionName = userName;
    }

    public RichTextKind RunKind { get => RichTextKind.Mention; }

    public string MentionName
    {
      get { return mentionName; }
      set { mentionName = value; }
    }

    public IRichTextRun Clone()
    {
      // The copy holds only the name; the mention's Id does not travel with the run.
      return new MentionRun(this.MentionName);
    }

    object ICloneable.Clone()
    {
      return this.Clone();
    }
  }
}
