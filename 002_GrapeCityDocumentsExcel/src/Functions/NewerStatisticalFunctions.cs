/*
 * Implements spreadsheet statistical functions: percent rank, quartile, average rank, Student t
 * distribution and inverse, population variance and skewness, permutations with repetition,
 * binomial range probability, gamma, Gauss, phi, and conditional maximum and minimum. Each class
 * registers its function name and argument specification in its constructor, and the engine
 * evaluates it through EvaluateNumber2 with a calculation context and the argument dependency.
 * Results come back as doubles, and failures are mostly signalled by setting ctx.error and
 * returning 0. Several classes hand the numeric work to shared helpers such as Distributions. They
 * copy ctx.error into a local, pass it by ref, and write it back so any error the helper raises
 * becomes the cell's error.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// PERCENTRANK.EXC takes a data array, a value x and an optional significance, and leaves the
    /// ranking itself to Distributions.PercentRank with its last flag set to false.
    /// </summary>
    class PercentRankExc : FunctionBase2
    {
        public PercentRankExc() : base(new string[] { "PERCENTRANK.EXC" })
        {
            // The third spec supplies 3 as the default significance when that argument is omitted.
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number, 3d, false, false) });
        }

        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            // If either the array or x is an invalid argument, the result is #N/A before any
            // number is read from the arguments.
            if (ArgHelper.HasInvalidArgument(new CalcReferenceResult[] { args.GetValue(ctx, 0), args.GetValue(ctx, 1) }))
            {
                ctx.error = CalcError.NA;
                return 0;
            }
            var arr = args.GetValue(ctx, 0);
            var x = args.GetNumber(ctx, 1);
            var significance = args.GetNumber(ctx, 2);
            // The error travels through a local that PercentRank may update by ref. It is then
            // written back so a failure inside the helper reaches the context.
            CalcError e = ctx.error;
            var ret = Distributions.PercentRank(ref e, arr, x, significance, false);
            ctx.error = e;
            return ret;
        }
    }

    /// <summary>
    /// QUARTILE.EXC wraps its single data argument in a one-element array and uses ComputeQuartile
    /// with isInclude false.
    /// </summary>
    class QuartileExc : FunctionBase2
    {
        public QuartileExc() : base(new string[] { "QUARTILE.EXC" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Number) });
        }

        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            var arr = new[] { args.GetValue(ctx, 0) };
            var dbl = args.GetNumber(ctx, 1);
            var error = ctx.error;
            var ret = ComputeQuartile(ref error, arr, dbl, false);
            ctx.error = error;
            return ret;
        }

        /// <summary>
        /// QUARTILE関数の戻り値を計算する。
        /// </summary>
        /// <param name="error">エラー</param>
        /// <param name="arr">入力値</param>
        /// <param name="idx">インデックス</param>
        /// <param name="isInclude">指定したリストのパーセンタイルを算出する場合はtrue、指定したリストを母集団の一部と見なしてパーセンタイルを算出する場合はfalse</param>
        public static double ComputeQuartile(ref CalcError error, CalcReferenceResult[] arr, double idx, bool isInclude = false)
        {
            // QuartileNIdxChk reduces the quartile argument to an integer index. Any index the
            // switch does not list falls to the default branch and yields #NUM!.
            int i = ArgConverter.QuartileNIdxChk(idx, ref error);
            double dblIdx;
            switch (i)
            {
                // Quartile k maps to the fraction k/4, so 3 becomes 0.75. Index 4 is not listed,
                // so it reaches the default branch and gives #NUM!.
                case 0: dblIdx = 0; break;
                case 1: dblIdx = 0.25; break;
                case 2: dblIdx = 0.5; break;
                case 3: dblIdx = 0.75; break;
                default: error = CalcError.Num; return 0d;
            }
            // The chosen fraction is passed to the shared percentile helper, with the same by-ref
            // error round trip used elsewhere in this file.
            CalcError error1 = error;
            double ret = PercentileExcFunction.ComputePercentile(ref error1, arr, dblIdx, isInclude);
            error = error1;
            return ret;
        }
    }

    /// <summary>
    /// RANK.AVG counts how many numbers in the reference are smaller than, larger than and equal to
    /// the target, and gives tied values the average of the positions they share.
    /// </summary>
    class RankAvg : FunctionBase2
    {
        public RankAvg() : base(new string[] { "RANK.AVG" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Number, 0d, false, false) });
        }

        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            double target = args.GetNumber(ctx, 0);
            // The first argument is read again as a raw value only to check its kind. Numbers,
            // logicals, empties and errors pass, and any other kind, such as text, gives #VALUE!.
            CalcReferenceResult arr = args.GetValue(ctx, 0);
            // エラーもチェック対象になり得る
            if (!arr.IsError && arr.kh != CellValueType.Number && arr.kh != CellValueType.Logical && arr.kh != CellValueType.Empty)
            {
                ctx.error = CalcError.Value;
                return 0d;
            }
            CalcReferenceResult refs = args.GetValue(ctx, 1);
            // Any nonzero order means ascending, so a fractional order such as 0.3 also ranks
            // ascending.
            double order = args.GetNumber(ctx, 2);   // 小数点以下切り取りしない

            // The counters are doubles so that (cntEqu - 1) / 2 is a real division. For example,
            // three equal values add 1.0 and two add 0.5.
            double cntSml = 0, cntEqu = 0, cntGrt = 0;  // 条件にあった数字の個数
            refs.Reset();
            while (refs.MoveNext())
            {
                CalcValue2 vref = refs.Current;
                // Only numeric entries are counted and non-numeric ones are skipped. The first
                // error entry met stops the scan and becomes the result's error.
                if (vref.i == CellValueType.Number)
                {
                    if (vref.Number < target)
                        cntSml++;
                    else if (vref.Number > target)
                        cntGrt++;
                    else
                        cntEqu++;
                }
                // refsにErrorが含まれる場合の処理
                else if (vref.i == CellValueType.Error)
                {
                    ctx.error = vref.Error;
                    return 0d;
                }
            }
            // refsにエラーが含まれない場合はこちらの処理
            if (cntEqu == 0)
            {
                ctx.error = CalcError.NA;
                return 0d;
            }
            // Ascending rank counts the smaller values and descending rank counts the larger ones;
            // ties then add half their extra count. For example, with {1,2,2,3}, target 2 and
            // order 0: cntGrt=1 and cntEqu=2, so 1+1+0.5 = 2.5, the average of positions 2 and 3.
            return 1 + (order != 0 ? cntSml : cntGrt) + (cntEqu - 1) / 2;
        }
    }

    /// <summary>
    /// T.DIST returns the Student t density or the cumulative probability from
    /// Distributions.TDisit. It passes mode 4 when cumulative is true and mode 3 otherwise.
    /// </summary>
    class TDist : FunctionBase2
    {
        public TDist() : base(new string[] { "T.DIST" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Logical) });
        }
        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            var x = args.GetNumber(ctx, 0);
            var deg = args.GetNumber(ctx, 1);
            var fCum = args.GetBoolean(ctx, 2);
            // Any error raised while reading the three arguments ends the evaluation before the
            // degrees-of-freedom check.
            if (ctx.error != CalcError.None)
                return 0;
            // Only cumulative mode rejects fewer than one degree of freedom; in density mode such
            // values go on to the helper.
            if (fCum && deg < 1)
            {
                ctx.error = CalcError.Num;
                return 0;
            }
            // TDisit returns a dictionary, and only its first key (the error) and its first value
            // (the result) are read.
            Dictionary<CalcError, double> dic = Distributions.TDisit(x, deg, fCum ? 4 : 3);
            CalcError ce = dic.Keys.First();
            if (ce != CalcError.None)
            {
                ctx.error = ce;
                return 0;
            }
            double ret = dic.Values.First();
            // A NaN or infinite result is reported as #DIV/0! instead of being returned.
            if ((double.IsNaN(ret) || double.IsInfinity(ret)))  // Div0も検査に含むためここに配置
            {
                ctx.error = CalcError.Div0;
                return 0;
            }
            return dic.Values.First();
        }
    }

    class TDist2T : FunctionBase2
    {
        public TDist2T() : base(new string[] { "T.DIST.2T" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number) });
        }

        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            var x = args.GetNumber(ctx, 0);
            var deg = args.GetNumber(ctx, 1);
            var error = ctx.error;
            var ret = TDistFunction.ComputeTDist(ref error, x, deg, 2);
            ctx.error = error;
            return ret;
        }
    }

    /// <summary>
    /// T.DIST.RT computes the right-tailed Student t probability directly from a finite series over
    /// integer degrees of freedom, without calling the distribution helpers.
    /// </summary>
    class TDistRT : FunctionBase2
    {
        public TDistRT() : base(new string[] { "T.DIST.RT" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number) });
        }

        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            double x = args.GetNumber(ctx, 0);
            double nu = args.GetNumber(ctx, 1);
            // The degrees of freedom go through ToIntOrSetError with #NUM! as the error to raise,
            // and values below 1 are then rejected.
            nu = ArgConverter.ToIntOrSetError(nu, ctx, CalcError.Num);

            // 1未満の場合は#NUM!エラーを返す
            if (nu < 1)
            {
                ctx.error = CalcError.Num;
                return 0;
            }

            //      p-value= (1 - (1/2 + A + B)) / 2
            //      A = xg * (1 + xc)^(-1/2)
            //      B = (xp/pi) * arctan((1 + xc)^(-1/2))
            //      - - - - - - - - - -
            //      if v is odd then
            //          xp = v
            //          xc = t^2  / v
            //      if v is even then
            //          xp = v - 1
            //          xc = t^2 / ( t^2 + v )
            //      a terms
            //          a(1)= 1
            //          a(2)= 1
            //          a(3)= 1 * 3 / 2 / (xc) ... a(n)=a(n-2)*(2*n-3)/(2*(n-1))/xc
            //      b terms
            //          b(1)= xg/SQRT(xc)
            //          b(2)= 1
            //          b(3)= 2/(xc)             ... b(n)=b(n-2)*(2*n-4)/(2*n-3)/(xc)
            //      row to terminate at
            //          if v is odd then
            //              xter=v-2
            //          if v is even then
            //              xter=v-3

            int n = 1;
            // dblX is t/sqrt(v) and dblXc is v/(v+t^2). dblR is the parity of v (0 even, 1 odd),
            // dblXt = v-2 bounds the series index, and the series starts at index 2+R.
            double dblT = nu;
            double dblX = x / Math.Sqrt(dblT);
            double dblXc = dblT / (dblT + x * x);
            double dblXt = dblT - 2;
            double dblR = dblT % 2;
            double dblA = 1;
            double dblB = 1;
            // From here on dblT holds the previous partial sum, so the loop can stop once adding a
            // term no longer changes dblA.
            dblT = 1;
            double dblN = 2 + dblR;
            double dblXn = dblN;

            // For v of 1, 2 or 3, dblXt is below 2, no terms are added and dblA stays 1. For even
            // v the result is 1-(0.5+0.5*X*sqrt(Xc)*A). For example, v=2 skips the loop and gives
            // 0.5-0.5*t/sqrt(2+t^2), which is 0.5 at t=0.
            if (dblXt >= 2)
            {
                for (int idx = ArgConverter.ToIntOrSetError(dblN, ctx, CalcError.Num); idx <= dblXt; idx += 2)
                {
                    // Each new term is the previous one times Xc*(k-1)/k for k = N, N+2, and so
                    // on. For v=5 there is a single term 2*Xc/3, so A = 1+2*Xc/3.
                    dblB = dblB * dblXc * (dblXn - 1) / dblXn;
                    dblA += dblB;
                    if (dblA == dblT) break;
                    dblT = dblA;
                    dblXn += 2;
                }
            }
            // R=0 の場合は偶数なので、先頭の項は必要ない
            if (dblR != 1)
                return n * (1 - (0.5 + 0.5 * dblX * Math.Sqrt(dblXc) * dblA));
            //  t = 1の場合 a(n)=8      '扱い難しので除外した
            if (nu == 1) dblA = 0;
            // Only odd v reach this line: the sum is combined with atan(X) and scaled by the fixed
            // constant. For v=1, dblA is zeroed so only atan(X) remains. At t=0 both terms vanish
            // and p = 0.5.
            return n * (1 - (0.5 + (dblX * dblXc * dblA + Math.Atan(dblX)) * 0.3183098862));
        }

    }

    /// <summary>
    /// T.INV is the left-tailed inverse of the t distribution. It asks Distributions.TInv for
    /// upper-half quantiles with mode 4 and mirrors lower probabilities by symmetry.
    /// </summary>
    class TInv : FunctionBase2
    {
        public TInv() : base(new string[] { "T.INV" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number) });
        }

        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            var pRow = args.GetNumber(ctx, 0);
            var v = args.GetNumber(ctx, 1);
            v = ArgConverter.ToIntOrSetError(v, ctx, CalcError.Num);
            // The probability must lie strictly between 0 and 1, and the integer degrees of
            // freedom between 1 and 10^10. Anything outside these bounds gives #NUM!.
            if (pRow <= 0 || 1 <= pRow || v < 1 || v > Math.Pow(10, 10))
            {
                ctx.error = CalcError.Num;
                return 0;
            }

            CalcError error;
            // By symmetry, the quantile for p below 0.5 is the negated quantile for 1-p; for
            // example, p=0.25 returns -TInv(0.75).
            if (pRow < 0.5)
            {
                error = ctx.error;
                var tmp = -Distributions.TInv(ref error, 1 - pRow, v, 4);
                ctx.error = error;
                return tmp;
            }
            error = ctx.error;
            var ret = Distributions.TInv(ref error, pRow, v, 4);
            ctx.error = error;
            return ret;
        }
    }


    /// <summary>VAR.P</summary>
    class VarP2 : FunctionBase2
    {
        /// <summary>
        /// VAR.P accepts repeated value arguments, all of which are pooled into one population
        /// variance.
        /// </summary>
        public VarP2() : base(new string[] { "VAR.P" })
        {
            RepeatedArguments = new ArgSpecList(ArgType.Value, 1);
        }

        /// <summary>
        /// All repeated arguments are gathered into one array and passed to Distributions.VARImpl
        /// with both flags true. An error while gathering them stops evaluation before the variance
        /// is computed.
        /// </summary>
        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            var error = ctx.error;
            CalcReferenceResult[] mls = ArgHelper.GetValues(ctx, args, 0);
            if (ctx.error != CalcError.None)
                return 0;
            var ret = Distributions.VARImpl(ref error, mls, true, true);
            ctx.error = error;
            return ret;
        }
    }

    #region PERMUTATIONA, BINOM.DIST.RANGE, GAMMA, GAUSS, PHI

    /// <summary>
    /// PERMUTATIONA counts ordered selections with repetition as number^chosen, after truncating
    /// both arguments toward zero. For example, 3.7 and 2.2 become 3^2 = 9.
    /// </summary>
    class PermutationA : FunctionBase2
    {
        public PermutationA() : base(new string[] { "PERMUTATIONA" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number) });
        }
        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            double result;

            double number = args.GetNumber(ctx, 0);
            double numberChosen = args.GetNumber(ctx, 1);
            if (ctx.error != CalcError.None)
                return 0;

            // Negative inputs are rejected before truncation, so -0.5 gives #NUM! even though it
            // would truncate to zero.
            if (number < 0 || numberChosen < 0)
            {
                ctx.error = CalcError.Num;
                return 0;
            }
            result = Math.Pow(Math.Truncate(number), Math.Truncate(numberChosen));
            if (double.IsInfinity(result))
            {
                ctx.error = CalcError.Num;
                return 0;
            }
            // The comparison is negated, so NaN as well as any magnitude below this threshold
            // returns 0 instead of the raw power.
            if (!(Math.Abs(result) >= 2.2250738585072014e-308))
                return 0;
            return result;
        }
    }

    /// <summary>
    /// BINOM.DIST.RANGE gives the probability that the successes in n trials fall between number_s
    /// and number_s2 inclusive. It uses a normal approximation when the variance is large and
    /// otherwise sums binomial terms with a recurrence.
    /// </summary>
    class BinomDistRange : FunctionBase2
    {
        public BinomDistRange() : base(new string[] { "BINOM.DIST.RANGE" })
        {
            RequiredArguments = new ArgSpecList(new ArgSpec[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number, double.NaN, false, false) });
        }

        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            var numberTrials = args.GetNumber(ctx, 0);
            var probabilityS = args.GetNumber(ctx, 1);
            var numberS = args.GetNumber(ctx, 2);
            var numberS2 = args.GetNumber(ctx, 3);
            if (ctx.error != CalcError.None)
                return 0;
            // The fourth argument defaults to NaN, so NaN here means it was omitted; replacing it
            // with number_s turns the range into the single value s.
            if (double.IsNaN(numberS2))
                numberS2 = numberS;
            var sS = ArgConverter.ToIntOrSetError(numberS, ctx, CalcError.Num);
            var sT = ArgConverter.ToIntOrSetError(numberS2, ctx, CalcError.Num);
            var dblN = ArgConverter.ToIntOrSetError(numberTrials, ctx, CalcError.Num);
            // The bounds require 0 <= s <= s2 <= n, n at most 2147483646 and p within [0,1]. Any
            // violation gives #NUM!.
            var dblP = probabilityS;
            //If number_s < 0,number_s > number_trials, number_trials < 0 then ERROR
            if ((sS < 0) || (dblN < 0) || (dblN > 2147483646) || (dblN < sS) || (dblP < 0) || (dblP > 1)
               || (sT < 0) || (dblN < sT) || (sS > sT))
            {
                ctx.error = CalcError.Num;
                return 0;
            }
            // When n*p*(1-p) exceeds 100, the result is pnorm((s2-np+0.5)/σ) -
            // pnorm((s-1-np+0.5)/σ) with a continuity correction. For example, n=1000 and p=0.5
            // give variance 250, σ≈15.81 and mean 500.
            double varTmp = dblN * dblP * (1 - dblP);
            if (varTmp > 100)
            {
                varTmp = Math.Sqrt(varTmp);
                dblP *= dblN;
                return Distributions.pnorm((sT - dblP + 0.5) / varTmp)
                    - Distributions.pnorm((sS - 1 - dblP + 0.5) / varTmp);
            }

            var error = ctx.error;
            // The first term is C(n,s)·p^s·(1-p)^(n-s); each later term is derived from it in the
            // loop below.
            double result = Distributions.Combin(ref error, dblN, sS) * Math.Pow(dblP, sS) * Math.Pow(1 - dblP, dblN - sS);
            ctx.error = error;
            double oldResult;
            // A zero first term, such as p=0 with s>0, returns 0 immediately because every later
            // term would also be zero.
            if (result == 0)
                return 0;
            varTmp = result;
            oldResult = result;
            // With the odds p/(1-p), each term follows from the previous one as
            // term·(n-k)/(k+1)·odds. For example, n=4, p=0.5, s=1, s2=2 gives 0.25 then 0.25·3/2 =
            // 0.375, for a total of 0.625.
            dblP = dblP / (1 - dblP);
            for (var i = sS; i < sT; i++)
            {
                oldResult *= (dblN - i) / (i + 1d) * dblP;
                varTmp += oldResult;
            }
            // The sum is capped at 1 so that rounding across many terms cannot produce a
            // probability above one.
            if (varTmp <= 1) { return varTmp; } else { return 1; }
        }
    }

    /// <summary>
    /// 任意の数のガンマ関数の値を返します。
    /// </summary>
    class Gamma : FunctionBase2
    {
        /// <summary>
        /// GAMMA rejects zero, takes exp(GammaLog(x)) for positive x, and builds negative x from a
        /// product of three gamma values of positive arguments.
        /// </summary>
        public Gamma() : base(new string[] { "GAMMA" })
        {
            RequiredArguments = new ArgSpecList(ArgType.Number, 1);
        }

        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            var dblResult = args.GetNumber(ctx, 0);
            if (ctx.error != CalcError.None)
                return 0;
            if (0 == dblResult)
            {
                ctx.error = CalcError.Num;
                return 0;
            }
            if (dblResult > 0)
                dblResult = Math.Exp(Distributions.GammaLog(dblResult));
            else
            {
                // val0 is the absolute integer part produced by ToIntOrSetError, and val1 = x +
                // val0 is the fractional remainder. For x=-1.5 with val0=1: val1=-0.5 and the
                // result is Γ(0.5)·Γ(0.5)/Γ(2.5) ≈ 3.1416/1.3293 ≈ 2.363.
                var val0 = Math.Abs(ArgConverter.ToIntOrSetError(dblResult, ctx, CalcError.Num));
                var val1 = dblResult + val0;
                dblResult = Math.Pow(-1, val0 - 1) * Math.Exp(Distributions.GammaLog(-val1)) * Math.Exp(Distributions.GammaLog(1 + val1)) / Math.Exp(Distributions.GammaLog(val0 + 1 - val1));
            }
            // Only an infinite magnitude can exceed double.MaxValue, so this check turns overflow
            // into #NUM!.
            if (Math.Abs(dblResult) > double.MaxValue)
            {
                ctx.error = CalcError.Num;
                return 0;
            }
            return dblResult;
        }
    }

    /// <summary>
    /// GAUSS returns pnorm(z) minus 0.5, the normal probability mass between the mean and z.
    /// </summary>
    class Gauss : FunctionBase2
    {
        public Gauss() : base(new string[] { "GAUSS" })
        {
            RequiredArguments = new ArgSpecList(ArgType.Number, 1);
        }

        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            double result = args.GetNumber(ctx, 0);
            if (ctx.error != CalcError.None)
                return 0;
            result = Distributions.pnorm(result) - 0.5;
            if (double.IsInfinity(result))
            {
                ctx.error = CalcError.Num;
                return 0;
            }
            return result;
        }
    }

    /// <summary>
    /// PHI evaluates exp(-z²/2) times a fixed constant. The exponent is never positive, so the
    /// value never exceeds the constant and drops toward 0 for large |z|.
    /// </summary>
    class Phi : FunctionBase2
    {
        public Phi() : base(new string[] { "PHI" })
        {
            RequiredArguments = new ArgSpecList(ArgType.Number, 1);
        }

        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            double result = args.GetNumber(ctx, 0);
            if (ctx.error != CalcError.None)
                return 0;
            result = Math.Exp(-(result * result) * 0.5) * 0.3989422804014327;
            if (double.IsInfinity(result))
            {
                ctx.error = CalcError.Num;
                return 0;
            }
            return Math.Abs(result);
        }
    }
    #endregion
    /// <summary>
    /// SKEW.P computes population skewness, the mean cubed deviation divided by the cubed
    /// population standard deviation. It makes two passes over the same argument list.
    /// </summary>
    class SkewP : FunctionBase2
    {
        public SkewP() : base(new string[] { "SKEW.P" })
        {
            RepeatedArguments = new ArgSpecList(new ArgType[] { ArgType.Value });
        }

        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            const CalcError def = CalcError.Value;
            const CalcError def2 = CalcError.Div0;
            const CalcError def3 = CalcError.Num;

            var error = ctx.error;
            CalcReferenceResult[] ary = ArgHelper.GetValues(ctx, args, 0);
            if (ctx.error != CalcError.None)
                return 0;
            // An empty argument list gives #VALUE!.
            if (ary == null || ary.Length == 0)
            {
                ctx.error = def;
                return 0;
            }
            double tmp = 0d;
            var num = 0;
            foreach (CalcReferenceResult ml in ary)
            {
                if (ml == null) continue;
                // Each argument is checked for errors first, and Sum then returns its numeric
                // total and reports how many numbers it counted; an error at either step ends
                // evaluation.
                error = ml.Check(true);
                if (error != CalcError.None) { ctx.error = error; return 0; }
                int mlNum = 0;
                ml.Reset();
                tmp += ml.Sum(ref error, out mlNum, true);
                if (error != CalcError.None) { ctx.error = error; return 0; }
                num += mlNum;
            }
            // Two or fewer numbers give #DIV/0!.
            if (num <= 2) { ctx.error = def2; return 0; }
            var mean = tmp / num;
            tmp = 0;
            var tmp2 = 0d;
            double tmp4 = 0;
            double tmp5 = 0;
            double tmp6 = 0;
            foreach (CalcReferenceResult ml in ary)
            {
                if (ml == null) continue;
                double val;
                // In the second pass, references and error results contribute through
                // TryGetNumber, and those without a number are skipped. Direct values are
                // converted by kind: text is parsed with the argument culture (a parse failure
                // aborts), logicals are converted, and other kinds are skipped.
                if (ml.ix != ResultKind.Value || ml.IsError)
                {
                    if (!ml.TryGetNumber(out val)) continue;
                }
                else
                {
                    switch (ml.kh)
                    {
                        case CellValueType.Number:
                            val = ml.NumberValue;
                            break;
                        case CellValueType.Text:
                            val = CalcHelper.TextToNumber(ml.TextValue, ref error, args.Culture);
                            if (error != CalcError.None)
                            {
                                ctx.error = error;
                                return 0;
                            }
                            break;
                        case CellValueType.Logical:
                            val = CalcHelper.LogicalToNumber(ml.LogicalValue);
                            break;
                        default:
                            continue;
                    }
                }
                tmp5 = val - mean;
                tmp2 += tmp5 * tmp5;    // sum((Xi-Xm)^2)
                tmp += tmp5 * tmp5 * tmp5;   // sum((Xi-Xm)^3)
            }

            // This is the population standard deviation, dividing by num rather than num-1. For
            // three direct values 1, 2 and 6: mean 3, squared deviations sum to 14, cubed ones to
            // 18, sd = sqrt(14/3) ≈ 2.160, and skewness = 6/10.08 ≈ 0.595.
            tmp6 = Math.Sqrt(tmp2 / num);
            // When all values are equal the spread is zero, and the function reports #DIV/0!
            // instead of dividing by it.
            if (tmp6 == 0) { ctx.error = def2; return 0; }
            tmp4 = tmp / num / tmp6 / tmp6 / tmp6;
            if (double.IsInfinity(tmp4) || double.IsNaN(tmp4)) { ctx.error = def3; return 0; }
            return tmp4;
        }
    }

    /// <summary>
    /// MAXIFS関数の処理です。
    /// </summary>
    class MaxIfs : FunctionBase2
    {
        /// <summary>
        /// 指定された条件を満たすセルの最大値を求めます。
        /// </summary>
        public MaxIfs() : base(new string[] { "MAXIFS" })
        {
            // The first argument is the target range; the repeated arguments come in pairs of a
            // test range and its criterion.
            RequiredArguments = new ArgSpecList(new ArgType[] { ArgType.Value });
            RepeatedArguments = new ArgSpecList(new ArgType[] { ArgType.Value, ArgType.Element });
        }

        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            var refTarget = args.GetValue(ctx, 0);    // TargetValues
            if (ctx.error != CalcError.None)    // ValueError
                return 0;
            // The target must be a reference, because matching cells are read from it by row and
            // column position.
            if (refTarget == null || refTarget.ix != ResultKind.Reference)
            {
                ctx.error = CalcError.Value;
                return 0;
            }
            var forTest = args.Nest(1);     // TestRange, TestCriteria
            var refTestList = new CalcReferenceResult[forTest.Count];
            for (var i = 0; i < forTest.Count; i++)
            {
                refTestList[i] = forTest.GetValue(ctx, i);
                if (i % 2 == 0)    // TestRange
                {
                    if (ctx.error != CalcError.None)    // ValueError
                        return 0;
                    // Each test range must be a reference with the same row and column counts as
                    // the target, since criteria cells line up with target cells by relative
                    // position.
                    if (refTestList[i] == null || refTestList[i].ix != ResultKind.Reference || refTestList[i].RowCount != refTarget.RowCount || refTestList[i].ColumnCount != refTarget.ColumnCount)
                    {
                        ctx.error = CalcError.Value;    // different type，もしくはdifferent reference：外側で計算する
                        return 0;
                    }
                }
                else // TestCondition
                {
                    if (ctx.error != CalcError.None)    // ValueError
                    {
                        // An error in a criterion calls ctx.Push() and returns 0 without clearing
                        // ctx.error.
                        ctx.Push();
                        return 0;
                    }
                    if (refTestList[i] == null)     // 配列以外はうまく取れないのでこの仕様となった。
                        return 0;   // 条件が一つも満たされないときは0を返す
                }
            }
            // An odd count means a test range has no criterion, which gives #VALUE!.
            if (refTestList.Length % 2 != 0)    // TestRange，TestCriteriaのペアが足りないときは#VALUE!を返す
            {
                ctx.error = CalcError.Value;
                return 0;
            }
            // NaN marks that no matching number has been seen yet, so the first match always
            // replaces it.
            double ret = double.NaN;
            CalcOperand lstRangeCond = new CalcOperand();
            // The candidate set starts as the whole target area. Each criterion narrows it by
            // intersection, so a cell survives only if every pair matches.
            lstRangeCond.Add(new CellRange(0, 0, refTarget.RowCount, refTarget.ColumnCount));
            for (var i = 0; i < refTestList.Length; i += 2)
            {
                CalcValue2 me1 = refTestList[i + 1]?.Eval(ctx) ?? default(CalcValue2);
                // ParseCriteria splits the criterion into a comparison and a value. Coerce then
                // returns the cells of the test range that satisfy it, and those cells are
                // intersected into the candidate set.
                CalcHelper.ParseCriteria(refTestList[i].SheetInfo, me1, out CriteriaInfo comp, out object compValue, refTestList[i].CellInfo, true);
                CalcOperand partial = new CalcOperand();
                partial.Add(new CellRange(0, 0, refTestList[i].RowCount, refTestList[i].ColumnCount));
                partial = refTestList[i].Coerce(partial, ctx.IsSuspended || args.IsInArray, comp, compValue);
                lstRangeCond.IntersectWith(partial);
            }
            CalcError ce = CalcError.None;
            int errRow = -1;
            // Each run spans columns x with row spans inside, and each surviving target cell is
            // read at row y, column x.
            foreach (CellRun ary in lstRangeCond)
            {
                for (var x = ary.Start; x < ary.End; x++)
                {
                    foreach (IndexSpan aryCoodiRange in ary.RowSpans)
                    {
                        for (var y = aryCoodiRange.Start; y < aryCoodiRange.End; y++)
                        {
                            CalcValue2 me = refTarget.CalcResult(y, x);
                            switch (me.i)
                            {
                                case CellValueType.Number:
                                    if (double.IsNaN(ret) || (me.Number > ret)) ret = me.Number;
                                    break;
                                case CellValueType.Error:
                                    // Among errors in matching cells, the one in the smallest row
                                    // wins, and within a row the first found is kept.
                                    if ((errRow == -1) || (y < errRow))
                                    {
                                        ce = me.Error;
                                        errRow = y;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            // A matching error is reported even when numbers were also found, and the running
            // maximum is still returned with it.
            if (ce != CalcError.None)
                ctx.error = ce;
            // If no matching cell holds a number, the result is 0.
            if (double.IsNaN(ret))
                return 0;
            return ret;
        }
    }

    /// <summary>
    /// MINIFS関数の処理です。
    /// </summary>
    class MinIfs : FunctionBase2
    {
        /// <summary>
        /// 指定された条件を満たすセルの最小値を求めます。
        /// </summary>
        public MinIfs() : base(new string[] { "MINIFS" })
        {
            // MINIFS follows MaxIfs step for step, except that a smaller number replaces the
            // running result.
            RequiredArguments = new ArgSpecList(new ArgType[] { ArgType.Value });
            RepeatedArguments = new ArgSpecList(new ArgType[] { ArgType.Value, ArgType.Element });
        }

        protected override double EvaluateNumber2(CalcContext2 ctx, Dependency args)
        {
            var refTarget = args.GetValue(ctx, 0);    // TargetValues
            if (ctx.error != CalcError.None)    // ValueError
                return 0;
            // The target must be a reference so that its cells can be addressed by row and column.
            if (refTarget == null || refTarget.ix != ResultKind.Reference)
            {
                ctx.error = CalcError.Value;
                return 0;
            }
            var forTest = args.Nest(1);     // TestRange, TestCriteria
            var refTestList = new CalcReferenceResult[forTest.Count];
            for (var i = 0; i < forTest.Count; i++)
            {
                refTestList[i] = forTest.GetValue(ctx, i);
                if (i % 2 == 0)    // TestRange
                {
                    if (ctx.error != CalcError.None)    // ValueError
                        return 0;
                    // Test ranges must match the target's row and column counts, because cells are
                    // paired by relative position.
                    if (refTestList[i] == null || refTestList[i].ix != ResultKind.Reference || refTestList[i].RowCount != refTarget.RowCount || refTestList[i].ColumnCount != refTarget.ColumnCount)
                    {
                        ctx.error = CalcError.Value;    // different type，もしくはdifferent reference：外側で計算する
                        return 0;
                    }
                }
                else // TestCondition
                {
                    if (ctx.error != CalcError.None)    // ValueError
                    {
                        // An error in a criterion calls ctx.Push() and returns 0 while leaving
                        // ctx.error set.
                        ctx.Push();
                        return 0;
                    }
                    if (refTestList[i] == null)     // 配列以外はうまく取れないのでこの仕様となった。
                        return 0;   // 条件が一つも満たされないときは0を返す
                }
            }
            if (refTestList.Length % 2 != 0)    // TestRange，TestCriteriaのペアが足りないときは#VALUE!を返す
            {
                ctx.error = CalcError.Value;
                return 0;
            }
            // NaN means no match yet. It is replaced by the first matching number and left as NaN
            // if nothing matches.
            double ret = double.NaN;
            CalcOperand lstRangeCond = new CalcOperand();
            // The whole target area is the starting candidate set, and each criterion pair narrows
            // it by intersection.
            lstRangeCond.Add(new CellRange(0, 0, refTarget.RowCount, refTarget.ColumnCount));
            for (var i = 0; i < refTestList.Length; i += 2)
            {
                CalcValue2 me1 = refTestList[i + 1]?.Eval(ctx) ?? default(CalcValue2);
                CalcHelper.ParseCriteria(refTestList[i].SheetInfo, me1, out CriteriaInfo comp, out object compValue, refTestList[i].CellInfo, true);
                CalcOperand partial = new CalcOperand();
                partial.Add(new CellRange(0, 0, refTestList[i].RowCount, refTestList[i].ColumnCount));
                partial = refTestList[i].Coerce(partial, ctx.IsSuspended || args.IsInArray, comp, compValue);
                lstRangeCond.IntersectWith(partial);
            }
            CalcError ce = CalcError.None;
            int errRow = -1;
            foreach (CellRun ary in lstRangeCond)
            {
                for (var x = ary.Start; x < ary.End; x++)
                {
                    foreach (IndexSpan aryCoodiRange in ary.RowSpans)
                    {
                        for (var y = aryCoodiRange.Start; y < aryCoodiRange.End; y++)
                        {
                            CalcValue2 me = refTarget.CalcResult(y, x);
                            switch (me.i)
                            {
                                case CellValueType.Number:
                                    // The running minimum is updated only from numeric cells;
                                    // text, logical and empty matches are ignored.
                                    if (double.IsNaN(ret) || (me.Number < ret)) ret = me.Number;
                                    break;
                                case CellValueType.Error:
                                    // The error from the earliest row among matching cells wins,
                                    // and it is reported together with any minimum found.
                                    if ((errRow == -1) || (y < errRow))
                                    {
                                        ce = me.Error;
                                        errRow = y;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            if (ce != CalcError.None)
                ctx.error = ce;
            // With no matching number, MINIFS returns 0 rather than an error.
            if (double.IsNaN(ret))
                return 0;
            return ret;
        }
    }
}
