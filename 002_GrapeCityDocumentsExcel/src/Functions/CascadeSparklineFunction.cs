/*
 * Evaluates CASCADESPARKLINE by flattening the points argument row by row into a double array and
 * wrapping it, together with the raw point index, in a CascadeSparkline model. The remaining
 * arguments are then copied onto that model, which is returned as the object value of a CalcValue.
 * Range arguments are accepted only as a single cell or a reference, and any other operand kind
 * sets an error. Label and item-type ranges pass through ToChartColors, which turns every cell
 * into a string with ToColor. If reading the points fails, a default CalcValue is returned and no
 * model is built.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    // CASCADESPARKLINE(points, pointIndex, labels, minimum, maximum, colorPositive, colorNegative, vertical, itemTypeRange, colorTotal)
    internal class CascadeSparklineFunction : ElementFunction
    {
        public CascadeSparklineFunction() : base("CASCADESPARKLINE")
        {
            // The order of these descriptors fixes the argument indexes 0 to 9 that EvaluateValue
            // reads by position, so inserting one shifts every later index.
            RequiredArguments=new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Value),// points
                new ParameterDescriptor(ExpectedValueTypes.Number),// pointIndex
                new ParameterDescriptor(ExpectedValueTypes.Value), // labels
                new ParameterDescriptor(ExpectedValueTypes.Number,null,false,false), // minimum
                new ParameterDescriptor(ExpectedValueTypes.Number,null,false,false), // maximum
                new ParameterDescriptor(ExpectedValueTypes.Text,"#8CBF64",false,false), // colorPositive
                new ParameterDescriptor(ExpectedValueTypes.Text,"#D6604D",false,false), // colorNegative
                new ParameterDescriptor(ExpectedValueTypes.Logical,false,false,false), // vertical
                new ParameterDescriptor(ExpectedValueTypes.Value,null,false,false), // itemTypeRange
                new ParameterDescriptor(ExpectedValueTypes.Text,null,false,false) // colorTotal
            );
        }
        protected override CalcValue EvaluateValue(ICalcState a, IEvaluationContext b)
        {
            CalcValue e=default;
            RangeReference returnValue = b.GetValue(a, 0);
            double chartTypeDouble = b.GetNumber(a, 1);
            CalcError actualError = CalcError.None;
            double[] data = null;
            // Only a single cell or a reference can yield numbers; an array or any other operand
            // kind goes straight to the Value error.
            if (returnValue.IsSingleCell || returnValue.Kind == OperandKind.Reference)
            {
                // GetNumbers reports failure through actualError by ref, which the check below
                // reads before any model is created.
                data=ToOneDimensionDoublesByRows(returnValue.GetNumbers(ref actualError));
            }
            else
            {
                actualError=CalcError.Value;
            }

            if(actualError!=CalcError.None)
            {
                // The error is not carried in the returned value; the uninitialized default
                // CalcValue is returned in its place.
                return e;
            }

            // The point index is passed on as the unconverted double read from argument 1.
            CascadeSparkline childModel = new(data, chartTypeDouble);
            if (b.IsOmitted(2))
            {
                RangeReference colorData=b.GetValue(a,2 /*labels*/);
                if(colorData.IsSingleCell||colorData.Kind == OperandKind.Reference)
                {
                    childModel.Labels=ToChartColors(colorData.GetArea(0,PoolMode.None));
                }
                else
                {
                    actualError=CalcError.Value;
                }
            }
            if (b.IsOmitted(3))
            {
                childModel.Minimum=b.GetNumber(a, 3);
            }

            if (b.IsOmitted(4))
            {
                childModel.Maximum=b.GetNumber(a, 4);
            }

            // The colors and the vertical flag are read on every call, with no omission check, so
            // they always overwrite the model's values.
            childModel.ColorPositive=b.GetText(a, 5);
            childModel.ColorNegative=b.GetText(a, 6);
            childModel.Vertical=b.GetFlag(a, 7);

            if (b.IsOmitted(8))
            {
                RangeReference colorData=b.GetValue(a,8 /*itemTypeRange*/);
                if(colorData.IsSingleCell||colorData.Kind == OperandKind.Reference)
                {
                    childModel.ItemTypeRange=ToChartColors(colorData.GetArea(0,PoolMode.None));
                }
                else
                {
                    actualError=CalcError.Value;
                }
            }

            childModel.ColorTotal=b.GetText( a, 9);

            return new CalcValue()
            {
                ObjectValue=childModel
            };
        }

        /// <summary>
        /// Flattens a 2-D array in row-major order, where index j maps to row j/width and column
        /// j%width. For a 2x3 array, j=4 gives row 1, column 1. A zero-width array has Length 0, so
        /// the loop never runs and no division by zero occurs.
        /// </summary>
        private double[] ToOneDimensionDoublesByRows(double[,] doubles)
        {
            int width=doubles.GetLength(1);
            double[] result=new double[ doubles.Length];
            for(int j=0;j<doubles.Length;j++)
            {
                result[j]=doubles[j/width,j%width];
            }

            return result;
        }

        /// <summary>
        /// Uses the same row-major flattening as ToOneDimensionDoublesByRows, with the grid's Size
        /// as the element count and ToColor turning each cell into text.
        /// </summary>
        private string[] ToChartColors(CellGrid3 m)
        {
            int width = m.GetLength(1);
            string[] result=new string[ m.Size];
            for(int j=0;j<m.Size;j++)
            {
                result[j]=ToColor(m[j/width,j%width]);
            }

            return result;
        }
        /// <summary>
        /// Numbers use double.ToString, so they follow the current culture. Booleans become
        /// lowercase true or false, and errors become their enum name. Empty, array and
        /// user-defined cells all yield an empty string rather than null.
        /// </summary>
        private string ToColor(CalcValue a)
        {
            string result = string.Empty;
            switch (a.Kind)
            {
                case CellValueType2.Number:
                    result = a.Number.ToString();
                    break;
                case CellValueType2.Text:
                    result = a.Text;
                    break;
                case CellValueType2.Logical:
                    result = a.Logical ? "true" : "false";
                    break;
                case CellValueType2.Error:
                    result = a.Error.ToString();
                    break;
                case CellValueType2.Empty:
                    break;
                case CellValueType2.Array:
                    break;
                case CellValueType2.UserDefined:
                    break;
            }

            return result;
        }
    }
}
