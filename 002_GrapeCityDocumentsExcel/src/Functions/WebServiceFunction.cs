/*
 * Evaluates WEBSERVICE by checking the text argument's length and requiring an http or https
 * scheme. It then downloads the address synchronously with WebClient and decodes the body with the
 * encoding named in its XML declaration when it parses as XML, or UTF-8 otherwise. Any failure,
 * including a malformed URI or a download error, sets #VALUE! on the calc state and returns null.
 * The same happens when the decoded text is longer than 32767 characters.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class WebServiceFunction : TextFunction
    {
        private static readonly ILogger _logger = AppLogger.CreateLogger<WebServiceFunction>();

        public WebServiceFunction() : base(
            "WEBSERVICE")
        {
            // Exactly one text argument is expected.
            RequiredArguments=new ParameterList(
                ExpectedValueTypes.Text,
                1 // Number of Args
            );
        }

        public override string EvaluateText(ICalcState a,IEvaluationContext b)
        {
            // 既にエラーが発生していたら実行しない
            if(a.Error!=CalcError.None)
            {
                // An error that is already on the calc state is left unchanged, and no request is
                // made.
                return null;
            }

            string
            urlString=b.GetText(a,0);

            using(var client=new WebClient())
            {
                try
                {
                    // 指定されたURLが空か長すぎる場合は、#VALUE! エラー値を返す
                    if(string.IsNullOrEmpty(urlString)||urlString.Length>2048)
                    {
                        // The argument is rejected when it is empty or longer than 2048
                        // characters, before any URI parsing takes place.
                        a.Error=CalcError.Value;
                        return null;
                    }
                    // The Uri constructor throws on relative or malformed text such as abc, and
                    // the catch below turns that into #VALUE!.
                    Uri
                    uri=new Uri(urlString);

                    // http及びhttpsから始まるURL以外を指定した場合は、#VALUE! エラー値を返す
                    if(!uri.Scheme.Equals("https",StringComparison.OrdinalIgnoreCase)&&
                       !uri.Scheme.Equals("http",StringComparison.OrdinalIgnoreCase))
                    {
                        a.Error=CalcError.Value;
                        return null;
                    }
                    byte[]
                    datas=client.DownloadData(uri);
                    // The downloaded bytes are parsed as XML only to choose the encoding, and the
                    // same array is then decoded in full with that encoding.
                    Encoding
                    encoding=GetEncodingSpecifiedByXml(new MemoryStream(datas),urlString);

                    // 取得したデータの文字数を超えた場合は、#VALUE! エラー値を返す
                    string
                    result=encoding
                        .GetString(datas);
                    if(result!=null&&result.Length>32767)
                    {
                        a.Error=CalcError.Value;
                        return null;
                    }

                    return result;
                }
                catch(Exception)
                {
                    // 取得に失敗した場合は、#VALUE! エラー値を返す
                    a.Error=CalcError.Value;
                    return null;
                }
            }
        }

        // Xml宣言で指定された文字コードを返す
        // Xmlではない場合はUTF-8で返す
        private static Encoding GetEncodingSpecifiedByXml(Stream stream,string url)
        {
            // UTF-8 is returned when the body is not XML and when the declaration names no
            // encoding or one that cannot be created. Each such fallback is logged as a warning,
            // with the exception's HResult as the event id.
            Encoding
            encoding=Encoding.UTF8;

            XDocument
            document;

            try
            {
                // Any XML parse failure, such as an HTML or JSON body, sends this method to the
                // UTF-8 fallback.
                document=XDocument.Load(stream);
            }
            catch(Exception ex)
            {
                _logger.LogWarning(new EventId(ex.HResult),ex,"WEBSERVICE: The address '{RequestInfo}' didn't return XML.",url);
                return encoding;
            }

            XDeclaration
            declaration=document.Declaration;
            if(declaration!=null)
            {
                string
                encodingName=declaration.Encoding;
                if(!string.IsNullOrEmpty(encodingName))
                {
                    try
                    {
                        // Encoding.GetEncoding throws for a name it does not recognize, and the
                        // catch keeps UTF-8 in that case.
                        encoding=Encoding.GetEncoding(encodingName);
                    }
                    catch(Exception ex)
                    {
                        _logger.LogWarning(new EventId(ex.HResult),ex,"WEBSERVICE: Failed to create encoding: {Encoding}",encodingName);
                    }
                }
            }

            // デフォルトはUTF-8
            return encoding;
        }
    }
}
