/*
 * Evaluates the asynchronous IMAGE function by first turning the source text into image bytes. A
 * base64 data URL is decoded in place; any other source is fetched with an awaited GetAsync call.
 * The bytes are added to the workbook as a ContentEntry keyed by the source, and the id returned
 * from that call becomes the Index of the ItemProperties result. Sizing, height and width are
 * validated before any fetch, and errors are returned as CalcError values rather than set on the
 * calc state. The six offset and crop numbers are copied onto the result only when they differ
 * from their -1 default.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ImageFunction : AsyncValueFunction
    {
        /// <summary>
        /// The list is matched twice: against the extension taken from the source text, and against
        /// the detected format of the bytes with a leading dot added. Both comparisons are
        /// case-sensitive.
        /// </summary>
        private readonly string[] _fileExtsOfImage=new[]
        {
            ".bmp",
            ".jpg",
            ".jpeg",
            ".gif",
            ".tiff",
            ".png",
            ".ico",
            ".webp"
        };

        public ImageFunction(): base(
            "IMAGE")
        {
            // Index 0 is the source, 1 the alternative text and 2 the sizing (default 0). Index 3
            // is the height and 4 the width, and 5 to 10 are the offsets and crops, where -1
            // stands for a value that was not given.
            RequiredArguments=new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Text,null,false,false),
                new ParameterDescriptor(ExpectedValueTypes.Number,0,false,false),
                new ParameterDescriptor(ExpectedValueTypes.Number,-1,false,false),
                new ParameterDescriptor(ExpectedValueTypes.Number,-1,false,false),
                new ParameterDescriptor(ExpectedValueTypes.Number,-1,false,false),
                new ParameterDescriptor(ExpectedValueTypes.Number,-1,false,false),
                new ParameterDescriptor(ExpectedValueTypes.Number,-1,false,false),
                new ParameterDescriptor(ExpectedValueTypes.Number,-1,false,false),
                new ParameterDescriptor(ExpectedValueTypes.Number,-1,false,false),
                new ParameterDescriptor(ExpectedValueTypes.Number,-1,false,false)
            );
        }

        public override async Task<object> EvaluateAsync(ICalcState a,IEvaluationContext b)
        {
            string source=b.GetText(a,0);

            // Reading the source can itself set an error on the calc state, and that error is
            // returned unchanged.
            if(a.Error!=CalcError.None)
            {
                return a.Error;
            }

            if(string.IsNullOrEmpty(source))
            {
                return CalcError.Value;
            }

            bool isDataUrl=false;
            byte[] bytes=null;

            // A source counts as a data URL when it contains a comma and the text "base64"
            // anywhere. Only what follows the last comma is decoded, so for
            // "data:image/png;base64,..." the payload starts right after "base64,".
            if(source.LastIndexOf(",",StringComparison.Ordinal)!=-1&&
               source.Contains("base64"))
            {
                // Data URL case

                isDataUrl=true;
                int index=source.LastIndexOf(",",StringComparison.Ordinal);
                bytes=Convert.FromBase64String(source.Substring(index+1));
            }
            else
            {
                // HTTP(s) URL case

                isDataUrl=false;

                if(a.Sheet.Workbook.di==null)
                {
                    return CalcError.Connect;
                }
            }

            string
            alt=b.GetText(a,1);
            int
            sizing=NumberConverter.ToIntOrSetError(b.GetNumber(a,2),a,CalcError.Num);
            double
            height=b.GetNumber(a,3);
            double
            width=b.GetNumber(a,4);
            // Height and width are allowed only with sizing 3. For example, sizing 0 with a height
            // of 50 returns #VALUE!, while sizing 0 with both values left at -1 passes.
            if(sizing!=3)
            {
                if(height!=-1||width!=-1)
                {
                    return CalcError.Value; // #VALUE!
                }
            }

            // https://support.microsoft.com/en-us/office/
            //   image-function-7b1e0cd4-07af-4241-acf9-93c383894d45

            // Sizingの値が4以降の値が指定された場合は、エラーとする
            if(sizing>3)
            {
                return CalcError.Value; // #VALUE!
            }

            if(!isDataUrl)
            {
                string
                ext=ContentKeyBuilder.GetExtension(source);

                WebRequestResult
                wrr=await a.Sheet.Workbook
                    .di.GetAsync(source);

                // When the source's extension is not in the list, the fetched bytes must
                // themselves be detected as an image. A known extension skips that content check,
                // although the checks that follow still apply.
                if(!_fileExtsOfImage.Contains(ext))
                {
                    if(wrr is null)
                    {
                        return CalcError.Value;
                    }

                    if(wrr.ResponseContent is null||
                       wrr.ResponseContent.Length==0||
                       !IsImage(wrr.ResponseContent))
                    {
                        return CalcError.Value;
                    }
                }

                // A missing result or an empty body is always rejected, whatever the extension is.
                if(wrr is null||wrr.ResponseContent==null||
                   wrr.ResponseContent.Length==0)
                {
                    return CalcError.Value;
                }

                // Link cannot provide valid information.
                if(wrr.IsConnectionFailed)
                {
                    return CalcError.Connect;
                }

                // Only status codes 200 to 299 are accepted, so a redirect status such as 301 ends
                // as #VALUE!.
                if(wrr.StatusCode<200||wrr.StatusCode>299)
                {
                    return CalcError.Value;
                }

                bytes=wrr.ResponseContent;
            }
            else
            {
                // Decoded data URL bytes never pass through the extension check, so detecting
                // their content as an image is the only gate they face.
                if(!IsImage(bytes))
                {
                    return CalcError.Value; // #VALUE!
                }
            }

            int
            imageId;
            // Adding the entry happens while WebRequestHandlers.SyncRoot is held, so concurrent
            // evaluations add their entries one at a time.
            lock(WebRequestHandlers.SyncRoot)
            {
                imageId=a.Sheet.Workbook
                    .db.AddValue(new ContentEntry()
                    {
                        Key=source,
                        Payload=bytes,
                        IsCompressed=isDataUrl,
                    },1);
            }

            // With sizing 3, at least one of height and width has to be given.
            if(sizing==3&&height==-1&&width==-1)
            {
                return CalcError.Value;
            }

            // Height is stored as Weight and width as Scale, and a -1 for either becomes null
            // rather than being stored as -1.
            ItemProperties result=new ItemProperties()
            {
                Index=imageId,
                Label=alt,
                Priority=sizing,
                Weight=height==-1? null:(double?)height,
                Scale=width==-1? null:(double?)width,
            };

            double
            adjX=b.GetNumber(a,5);
            double
            adjY=b.GetNumber(a,6);
            double
            cropT=b.GetNumber(a,7);
            double
            cropB=b.GetNumber(a,8);
            double
            cropL=b.GetNumber(a,9);
            double
            cropR=b.GetNumber(a,10);
            // The mapping is adjX to SecondValue and adjY to FirstValue, then crop top, bottom,
            // left and right to ThirdValue through SixthValue, each converted to an integer.
            if(adjX!=-1)
            {
                result.Key.SecondValue=
                    NumberConverter.ToIntOrSetError(adjX,a,CalcError.Num);
            }

            if(adjY!=-1)
            {
                result.Key.FirstValue=
                    NumberConverter.ToIntOrSetError(adjY,a,CalcError.Num);
            }

            if(cropT!=-1)
            {
                result.Key.ThirdValue=
                    NumberConverter.ToIntOrSetError(cropT,a,CalcError.Num);
            }

            if(cropB!=-1)
            {
                result.Key.FourthValue=
                    NumberConverter.ToIntOrSetError(cropB,a,CalcError.Num);
            }

            if(cropL!=-1)
            {
                result.Key.FifthValue=
                    NumberConverter.ToIntOrSetError(cropL,a,CalcError.Num);
            }

            if(cropR!=-1)
            {
                result.Key.SixthValue=
                    NumberConverter.ToIntOrSetError(cropR,a,CalcError.Num);
            }

            return result;
        }

        /// <summary>
        /// The detected format name is prefixed with a dot and looked up in the list, so it has to
        /// match an entry exactly, for example "png" against ".png".
        /// </summary>
        private bool IsImage(byte[] data)
        {
            return _fileExtsOfImage.Contains("."+ImageDataUris.DetectImageFormat(data));
        }
    }
}
