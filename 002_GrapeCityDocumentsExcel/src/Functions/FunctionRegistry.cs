/*
 * Holds the process-wide tables of worksheet functions keyed by upper-case name, filled once by
 * the static constructor from fixed lists of instances. RegisterFunctions sends each instance to
 * FunctionsByName or LocalFunctionsByName according to RequiresRange, and files it under every one
 * of its ParameterNames. It records volatile and IsThreadSafe names in two sets, and keeps each
 * name's candidate list ordered by argument counts so several overloads can share a name. The rest
 * are small argument helpers: a null guard, bulk conversion of arguments to doubles, and mapping
 * of NaN and infinity to calculation errors.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions;

internal static class FunctionRegistry
{
	public static readonly HashSet<string> KnownNames;

	/// <summary>
	/// Maps an upper-cased name to candidate invokers for functions whose RequiresRange is false,
	/// ordered as RegisterFunctions describes. The dictionary type supports concurrent access to
	/// its entries, while each stored list is an ordinary List&lt;IFunctionInvoker&gt;.
	/// </summary>
	public static readonly ConcurrentDictionary<string, IList<IFunctionInvoker>> FunctionsByName;

	/// <summary>
	/// Same layout as FunctionsByName, but for functions whose RequiresRange is true.
	/// </summary>
	public static readonly ConcurrentDictionary<string, IList<IFunctionInvoker>> LocalFunctionsByName;

	/// <summary>
	/// Upper-cased names under which at least one registered function has IsVolatile2 set. One
	/// volatile overload is enough to list the name.
	/// </summary>
	public static readonly HashSet<string> VolatileNames;

	/// <summary>
	/// Upper-cased names under which at least one registered function has IsThreadSafe set,
	/// collected the same way as VolatileNames.
	/// </summary>
	public static readonly HashSet<string> ReferenceNames;

	/// <summary>
	/// Runs once, before the first use of any member of this class, so the tables are complete
	/// before any lookup through it. The batches only group the instances. Order across and within
	/// them affects a name's list only when two entries tie on both MinArgs and MaxArgs; the later
	/// one is then placed first.
	/// </summary>
	static FunctionRegistry()
	{
		KnownNames = new HashSet<string>();
		FunctionsByName = new ConcurrentDictionary<string, IList<IFunctionInvoker>>();
		LocalFunctionsByName = new ConcurrentDictionary<string, IList<IFunctionInvoker>>();
		VolatileNames = new HashSet<string>();
		ReferenceNames = new HashSet<string>();
		// Operator invokers: arithmetic, comparison in scalar and element-wise forms,
		// concatenation, percent, range, union and intersection, plus the trim and padding
		// helpers.
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[]
		{
			new AddFunction(), new Add2Function(), new AddPlusFunction(), new GrapeCity.Documents.Excel.ConcatFunction(), new DivFunction(),
			new EqualToFunction(), new EqualToElementwiseFunction(), new GrapeCity.Documents.Excel.PowerFunction(), new GreaterThanFunction(), new GreaterThanElementwiseFunction(),
			new GreaterThanOrEqualToFunction(), new GreaterThanOrEqualToElementwiseFunction(), new IntersectFunction(), new LessThanFunction(), new LessThanElementwiseFunction(),
			new LessThanOrEqualToFunction(), new LessThanOrEqualToElementwiseFunction(), new MulFunction(), new NotEqualToFunction(), new NotEqualToElementwiseFunction(),
			new PercentFunction(), new RangeFunction(), new SubFunction(), new NegateFunction(), new SubPlusFunction(),
			new UnionFunction(), new AutoTextIndexFunction(), new TrimRangeFunction(), new TrimRangeAllFunction(), new TrailingPaddingFunction(),
			new LeadingPaddingFunction()
		});
		// Logical functions, including AndFunction above.
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[]
		{
			new AndFunction(), new FalseFunction(), new IfErrorFunction(), new IfFunction(), new IfNoElseFunction(),
			new IfNaFunction(), new IfsFunction(), new NotFunction(), new OrFunction(), new SwitchFunction(),
			new TrueFunction(), new XorFunction()
		});
		// Lookup and reference functions. Several classes here, such as the INDEX, MATCH and
		// XMATCH variants, may be filed under a shared name, in which case the insertion rule
		// orders them.
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[]
		{
			new AddressFunction(), new AreasFunction(), new ChooseFunction(), new ColumnFunction(), new ColumnArrayFunction(), new ColumnsFunction(), new FormulaTextFunction(), new HLookupFunction(), new HlookupFunction(), new HyperlinkFunction(),
			new IndexRowFunction(), new IndexRowColumnFunction(), new IndexAreaFunction(), new IndirectFunction(), new IndirectSimpleFunction(), new LookupVectorFunction(), new LookupCoreFunction(), new MatchFunction(), new MatchDefaultFunction(), new OffsetFunction(),
			new RowFunction(), new RowArrayFunction(), new RowsFunction(), new TransposeFunction(), new VLookupFunction(), new VLookupDefaultFunction(), new XLookupFunction(), new XMatchFunction(), new XMatchDefaultFunction(), new XMatchTypeFunction(),
			new FilterXmlFunction(), new FilterFunction(), new SortFunction(), new SortByFunction(), new UniqueFunction(), new SingleFunction(), new AnchorArrayFunction(), new QueryFunction()
		});
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[]
		{
			new CellFunction(), new ErrorTypeFunction(), new IsBlankFunction(), new IsErrFunction(), new IsErrorFunction(),
			new IsEvenFunction(), new IsFormulaFunction(), new IsLogicalFunction(), new IsNaFunction(), new IsNonTextFunction(),
			new IsNumberFunction(), new IsOddFunction(), new IsRefFunction(), new IsTextFunction(), new NaFunction(),
			new NFunction(), new SheetFunction(), new SheetsFunction(), new TypeFunction()
		});
		// Math and trigonometry functions, including SumIfFunction and SumIfsFunction, which
		// ArgumentChecks.IsArrayFunction also singles out.
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[]
		{
			new AbsFunction(), new AcosFunction(), new AcoshFunction(), new ArcCotFunction(), new ArcCotHFunction(),
			new ArabicFunction(), new AsinFunction(), new AsinhFunction(), new AtanFunction(), new Atan2Function(),
			new AtanhFunction(), new BaseFunction(), new CeilingMathFunction(), new CeilingPreciseFunction(), new CeilingFunction(),
			new CombinaFunction(), new CosFunction(), new CoshFunction(), new CotFunction(), new CotHFunction(),
			new CscFunction(), new CscHFunction(), new DecimalFromBaseFunction(), new DegreesFunction(), new EvenFunction(),
			new ExpFunction(), new FactDoubleFunction(), new FactFunction(), new FloorFunction(), new FloorPreciseFunction(),
			new FloorMathFunction(), new GcdFunction(), new IntFunction(), new IsoCeilingFunction(), new AggregateFunction(),
			new LcmFunction(), new LnFunction(), new Log10Function(), new LogFunction(), new DeterminantFunction(),
			new InverseMatrixFunction(), new MatrixMultiplyFunction(), new ModFunction(), new MRoundFunction(), new MUnitFunction(),
			new OddFunction(), new PiFunction(), new PowerFunction(), new ProductFunction(), new QuotientFunction(),
			new RadiansFunction(), new RandBetweenFunction(), new RandFunction(), new RandArrayFunction(), new RomanFunction(),
			new RoundDownFunction(), new RoundFunction(), new RoundUpFunction(), new SecantFunction(), new HyperbolicSecantFunction(),
			new SeriesSumFunction(), new SignFunction(), new SinFunction(), new SinhFunction(), new SqrtFunction(),
			new SqrtPiFunction(), new SubtotalFunction(), new SumFunction(), new SumIfFunction(), new SumIfsFunction(),
			new SumSqFunction(), new SumX2MY2Function(), new SumX2PY2Function(), new SumXMY2Function(), new TanFunction(),
			new TanhFunction(), new TruncFunction(), new SumProductFunction(), new MultinomialFunction(), new SequenceFunction(),
			new VStackFunction(), new HStackFunction(), new ToRowFunction(), new ToColumnFunction(), new TakeFunction(),
			new DropFunction(), new ChooseRowsFunction(), new ChooseColumnsFunction(), new ExpandFunction(), new WrapRowsFunction(),
			new WrapColumnsFunction(), new GroupByFunction(), new PivotByFunction()
		});
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[]
		{
			new BahtTextFunction(), new CharFunction(), new CleanFunction(), new CodeFunction(), new ConcatenateFunction(),
			new ConcatFunction(), new DollarFunction(), new ExactFunction(), new FindbFunction(), new FindFunction(),
			new FixedFunction(), new LeftFunction(), new LenFunction(), new LeftbFunction(), new LenbFunction(),
			new LowerFunction(), new MidbFunction(), new MidFunction(), new NumberValueFunction(), new NumberValueSeparatorFunction(),
			new NumberValueFullFunction(), new ProperFunction(), new ReplaceFunction(), new ReplacebFunction(), new ReptFunction(),
			new RightbFunction(), new RightFunction(), new SearchbFunction(), new SearchFunction(), new SubstituteTextFunction(),
			new SubstituteInstanceFunction(), new TextJoinFunction(), new TFunction(), new TrimFunction(), new UnicharFunction(),
			new UnicodeFunction(), new UpperFunction(), new ValueConversionFunction(), new AscFunction(), new DbcsFunction(),
			new TextSplitFunction(), new TextBeforeFunction(), new TextAfterFunction(), new ArrayToTextFunction(), new ValueToTextFunction()
		});
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[]
		{
			new DateDifFunction(), new DateFunction(), new DateValueFunction(), new DayFunction(), new Days360Function(),
			new DaysFunction(), new EdateFunction(), new EomonthFunction(), new HourFunction(), new IsoWeekNumFunction(),
			new MinuteFunction(), new MonthFunction(), new NetworkDaysFunction(), new NetworkDaysIntlFunction(), new NowFunction(),
			new SecondFunction(), new TimeFunction(), new TimeValueFunction(), new TodayFunction(), new WeekdayFunction(),
			new WeekNumFunction(), new WorkdayFunction(), new WorkdayIntlFunction(), new YearFracFunction(), new YearFunction()
		});
		// Database functions, the D-prefixed classes tested by ArgumentChecks.IsArrayFunction.
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[]
		{
			new DAverageFunction(), new DCountAFunction(), new DCountFunction(), new DGetFunction(), new DMaxFunction(),
			new DMinFunction(), new DProductFunction(), new DStdevFunction(), new DStdevpFunction(), new DSumFunction(),
			new DVarFunction(), new DVarpFunction()
		});
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[]
		{
			new BesselIFunction(), new BesselJFunction(), new BesselKFunction(), new BesselYFunction(), new Bin2DecFunction(),
			new Bin2HexFunction(), new Bin2OctFunction(), new BitAndFunction(), new BitLShiftFunction(), new BitOrFunction(),
			new BitRShiftFunction(), new BitXorFunction(), new ComplexFunction(), new ConvertFunction(), new Dec2BinFunction(),
			new Dec2HexFunction(), new Dec2OctFunction(), new DeltaFunction(), new ErfcFunction(), new ErfcPreciseFunction(),
			new ErfTwoArgFunction(), new ErfOneArgFunction(), new ErfPreciseFunction(), new GeStepFunction(), new Hex2BinFunction(),
			new Hex2DecFunction(), new Hex2OctFunction(), new ImAbsFunction(), new ImaginaryFunction(), new ImArgumentFunction(),
			new ImConjugateFunction(), new ImCosFunction(), new ComplexCoshFunction(), new ComplexCotFunction(), new ComplexCscFunction(),
			new ComplexCschFunction(), new ImDivFunction(), new ImExpFunction(), new ImLnFunction(), new ImLog10Function(),
			new ComplexLog2Function(), new ComplexPowerFunction(), new ComplexProductFunction(), new ComplexRealFunction(), new ComplexSecFunction(),
			new ComplexSechFunction(), new ComplexSineFunction(), new ComplexSinhFunction(), new ComplexSqrtFunction(), new ComplexSubtractFunction(),
			new ComplexSumFunction(), new ComplexTanFunction(), new NormSDistFunction(), new Oct2BinFunction(), new Oct2DecFunction(),
			new Oct2HexFunction()
		});
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[]
		{
			new AccruedInterest(), new AccruedInterestMaturity(), new AmortizationDegressive(), new AmortizationLinear(), new CouponDaysBeforeSettlement(),
			new CouponDays(), new CouponDaysAfterSettlement(), new CouponNextDate(), new CouponCount(), new CouponPreviousDate(),
			new CumulativeInterest(), new CumulativePrincipal(), new DecliningBalance(), new DoubleDecliningBalance(), new Discount(),
			new DollarDecimal(), new DollarFraction(), new Duration(), new EffectiveRate(), new EuroConvertFunction(),
			new FutureValue(), new FutureValueSchedule(), new InterestRate(), new InterestPayment(), new InternalRateOfReturn(),
			new InterestPaymentStraightLine(), new ModifiedDuration(), new ModifiedInternalRateOfReturn(), new NominalRate(), new NumberOfPeriods(),
			new NetPresentValueFunction(), new OddFirstPriceFunction(), new OddFirstYieldFunction(), new OddLastPriceFunction(), new OddLastYieldFunction(),
			new PeriodDurationFunction(), new PaymentFunction(), new PrincipalPaymentFunction(), new PriceDiscountFunction(), new PriceFunction(),
			new PriceMaturityFunction(), new PresentValueFunction(), new RateFunction(), new ReceivedFunction(), new RriFunction(),
			new StraightLineDepreciationFunction(), new SumOfYearsDepreciationFunction(), new TreasuryBillEquivalentFunction(), new TreasuryBillPriceFunction(), new TreasuryBillYieldFunction(),
			new VariableDecliningBalanceFunction(), new InternalRateOfReturnFunction(), new NetPresentValueDatedFunction(), new YieldDiscountFunction(), new YieldFunction(),
			new YieldMaturityFunction()
		});
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[]
		{
			new AverageDeviationFunction(), new AverageAFunction(), new AverageFunction(), new AverageIfFunction(), new AverageIfsFunction(),
			new BetaDistFunction(), new BetaInverse(), new BetaDistribution(), new BetaInvFunction(), new BinomialDistribution(),
			new BinomDistRange(), new BinomInvFunction(), new ChiDistribution(), new ChiInverse(), new ChiSqDistFunction(),
			new ChiSqInvFunction(), new ChiSqInvRightTailFunction(), new ChiTest(), new CombinationMath(), new Confidence(),
			new ConfidenceTFunction(), new Correlation(), new CountNonEmpty(), new CountBlank(), new CountNumbers(),
			new CountIf(), new CountIfs(), new Covariance(), new CovarianceSampleFunction(), new CriticalBinomial(),
			new DevelopmentSumSquares(), new ExponentialDistribution(), new FDistribution(), new FDistributionInverseRight(), new Fisher(),
			new FisherInverse(), new Forecast(), new Frequency(), new FTest(), new FDistFunction(),
			new Gamma(), new GammaDistribution(), new FInvFunction(), new GammaInverse(), new LogGamma(),
			new Gauss(), new GeometricMean(), new Growth(), new HarMeanFunction(), new HypGeomDistributionFunction(),
			new HypGeomDistFunction(), new InterceptFunction(), new KurtFunction(), new LargeFunction(), new LinestFunction(),
			new LogestFunction(), new InverseLogNormal(), new LogNormDistFunction(), new LogNormalDistribution(), new MaxFunction(),
			new MaxAFunction(), new MaxIfs(), new MedianFunction(), new MinAFunction(), new MinFunction(),
			new MinIfs(), new ModeFunction(), new ModeMultFunction(), new NegBinomDistributionFunction(), new NegBinomDistFunction(),
			new NormalDistribution(), new InverseNormal(), new NormSDistFunction2(), new InverseStandardNormal(), new PearsonFunction(),
			new PercentOfFunction(), new PercentileFunction(), new PercentileExcFunction(), new PercentRankFunction(), new PercentRankExc(),
			new PermutationA(), new PermutFunction(), new Phi(), new PoissonFunction(), new ProbFunction(),
			new QuartileFunction(), new QuartileExc(), new RankFunction(), new RankAvg(), new RsqFunction(),
			new SkewFunction(), new SkewP(), new SlopeFunction(), new SmallFunction(), new StandardizeFunction(),
			new StdevFunction(), new StdDevFunction(), new PopulationStdevFunction(), new StdevAFunction(), new PopulationStdevAFunction(),
			new SteyxFunction(), new TDist(), new TDist2T(), new TDistRT(), new TDistFunction(),
			new TInv(), new TInvFunction(), new TrendFunction(), new TrimMeanFunction(), new TTestFunction(),
			new VarianceFunction(), new VarP2(), new VarianceAFunction(), new VarpFunction(), new VarpaFunction(),
			new WeibullFunction(), new ZTestOneTailFunction(), new ZTestWithSigmaFunction()
		});
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[] { new UrlEncodeFunction(), new WebServiceFunction(), new ImageFunction() });
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[] { new GetPivotDataFunction() });
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[] { new LetFunction() });
		// Lambda helpers. ByRowPlaceholder and ByColPlaceholder are built with the same names as
		// ByRowFunction and ByColFunction. Wherever they share a key, their MinArgs and MaxArgs
		// decide which is tried first.
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[]
		{
			new LambdaFunction(), new ByRowFunction(), new ByColFunction(), new MapFunction(), new ScanFunction(),
			new IsOmittedFunction(), new MakeArrayFunction(), new ReduceFunction(), new ByRowPlaceholder(), new ByColPlaceholder()
		});
		RegisterFunctions(new GrapeCity.Documents.Excel.FunctionBase[] { new AiQueryFunction(), new AiTranslateFunction(), new AiTextSentimentFunction() });
	}

	/// <summary>
	/// The empty body means a call only makes the static constructor run if it has not run yet, so
	/// registration happens at this call rather than at a later first lookup.
	/// </summary>
	internal static void Warmup()
	{
	}

	/// <summary>
	/// Files each instance under each of its names. It can also be called after the static
	/// constructor to add further functions with the same ordering rule.
	/// </summary>
	public static void RegisterFunctions(GrapeCity.Documents.Excel.FunctionBase[] functions)
	{
		foreach (GrapeCity.Documents.Excel.FunctionBase function in functions)
		{
			IDictionary<string, IList<IFunctionInvoker>> dictionary = null;
			// RequiresRange alone picks the target table; the two tables never share a list.
			if (function.RequiresRange)
			{
				dictionary = LocalFunctionsByName;
			}
			else
			{
				dictionary = FunctionsByName;
			}
			foreach (string name in function.ParameterNames)
			{
				// Keys are upper-cased with the invariant culture, so lookups must use the same
				// casing to match.
				string text = name.ToUpperInvariant();
				if (function.IsVolatile2)
				{
					VolatileNames.Add(text);
				}
				if (function.IsThreadSafe)
				{
					ReferenceNames.Add(text);
				}
				// The first function seen for a name creates its list. Later ones join the
				// existing list.
				if (!dictionary.TryGetValue(text, out var value))
				{
					value = new List<IFunctionInvoker>();
					dictionary.Add(text, value);
				}
				// Inserts before the first entry with fewer MinArgs, or with equal MinArgs and
				// MaxArgs not below the newcomer's. Otherwise the function is appended. Lists
				// built this way run from highest MinArgs down, and within equal MinArgs from
				// lowest MaxArgs up. Example: [A(1,3)] plus B(2,2) gives [B, A]; then C(1,1) skips
				// B and goes before A, giving [B, C, A].
				bool flag = false;
				for (int j = 0; j < value.Count; j++)
				{
					if (function.MinArgs > value[j].MinArgs || (function.MinArgs == value[j].MinArgs && function.MaxArgs <= value[j].MaxArgs))
					{
						value.Insert(j, function);
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					value.Add(function);
				}
			}
		}
	}

	/// <summary>
	/// Throws ArgumentNullException only when the params array itself is null. Null elements pass,
	/// and any non-null array gives true.
	/// </summary>
	internal static bool CheckArgsNotNull(params RangeReference[] args)
	{
		if (args == null)
		{
			throw new System.ArgumentNullException("args");
		}
		return true;
	}

	/// <summary>
	/// Converts each argument with MathHelpers.TryGetDoubleArgument into the same position of
	/// values. It returns false on the first failure.
	/// </summary>
	internal static bool EvaluateNumberArgs(ref CalcError error, RangeReference[] args, out double[] values)
	{
		values = new double[args.Length];
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i].IsBlank)
			{
				values[i] = 0.0;
			}
			// A failed conversion stops at once, leaving later slots at 0.0 from the array
			// default. CalcError.Value is set only if the helper left error as None, so a more
			// specific error it reported is kept.
			if (!MathHelpers.TryGetDoubleArgument(ref error, args[i], out values[i]))
			{
				if (error == CalcError.None)
				{
					error = CalcError.Value;
				}
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Maps a non-finite result to 0.0 plus an error, keeping any error already set. 0.0/0.0 is NaN
	/// and gives Div0; 1.0/0.0 is infinity and gives Num. Finite values pass through unchanged.
	/// </summary>
	internal static double ReplaceNonFinite(ref CalcError error, double value)
	{
		if (double.IsNaN(value))
		{
			if (error == CalcError.None)
			{
				error = CalcError.Div0;
			}
			return 0.0;
		}
		if (double.IsInfinity(value))
		{
			if (error == CalcError.None)
			{
				error = CalcError.Num;
			}
			return 0.0;
		}
		return value;
	}
}
