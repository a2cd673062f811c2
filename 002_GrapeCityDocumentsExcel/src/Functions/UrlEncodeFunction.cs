/*
 * Evaluates ENCODEURL by copying ASCII letters, digits, hyphen, underscore and period unchanged.
 * Every other character is encoded as UTF-8, and each of its bytes is written as % followed by two
 * uppercase hex digits. A surrogate pair is encoded together as one four-byte sequence, and an
 * unpaired surrogate makes the function return null.
 */
using System.Text;

namespace GrapeCity.Documents.Excel.Functions
{
    // ENCODEURL
    internal class UrlEncodeFunction : TextFunction
    {
        public UrlEncodeFunction() : base(
            "ENCODEURL")
        {
            RequiredArguments=new ParameterList(
                new[]
                {
                    ExpectedValueTypes.Text
                }
            );
        }

        public override string EvaluateText(ICalcState a,IEvaluationContext b)
        {
            // 取得要求時に指定された文字を取得し
            string s=b.GetText(a,0);

            StringBuilder
            sb=new();

            // 文字列長が０だった場合、
            // 空文字列を返す
            int
            length=s.Length-1;
            if(length<0)
            {
                // 空文字列をリターン;
                return string.Empty;
            }

            // UTF-8のBOM無し用設定
            UTF8Encoding utf8=
                new UTF8Encoding(false);

            // A space becomes %20 and "é" becomes %C3%A9, since its UTF-8 form is the two bytes C3
            // and A9.
            for(int i=0;i<=length;i++)
            {
                char
                c=s[i];

                // 英数字と - _ . はそのまま
                if(c>=0x41&&c<=0x5a||
                  c>=0x30&&c<=0x39||
                  c>=0x61&&c<=0x7a||
                  c==0x2d||                 // -
                  c==0x5f||                 // _
                  c==0x2e)                  // .
                {
                    sb.Append(c);
                }
                else
                {
                    byte[] bytes;

                    // サロゲートペアの場合
                    if(char.IsSurrogate(c))
                    {
                        // A surrogate in the last position has no partner, and a low surrogate
                        // arriving first fails the pair test below.
                        if(length==i)
                        {
                            /* サロゲートの不整合 */
                            return null;
                        }

                        if(!char.IsSurrogatePair(c,s[i+1]))
                        {
                            /* サロゲートの不整合 */
                            return null;
                        }

                        bytes=utf8.GetBytes(new char[]{c,s[i+1]});
                        // Skips the low half that was just encoded with the high half.
                        i++;
                    }
                    else
                    {
                        bytes=utf8.GetBytes(new char[]{c});
                    }

                    // エンコード対象文字に対して、
                    // バイト毎に変換
                    for(int j=0;j<bytes.Length;j++)
                    {
                        // 1バイト毎に16進数へ
                        int x=bytes[j];

                        sb.Append('%');
                        // X2 always writes two uppercase digits, so byte 10 becomes %0A.
                        sb.Append(x.ToString("X2"));
                    }
                }
            } // end each 1 char

            return sb.ToString();
        }
    }
}
