using System;

namespace GrapeCity.Documents.Word.Layout
{
  /// <summary>フォーマットにおける例外を表します。</summary>
  public class WordLayoutException : Exception
  {
    /// <summary>エラーのメッセージでこのクラスを初期化します。</summary>
    /// <param name="message">例外に関するメッセージ。</param>
    public WordLayoutException(string message)
      : base(message)
    {
    }
  }
}
