/*
 * Reads PDF type 2 (axial) and type 3 (radial) shading dictionaries into paintable gradient
 * objects, and builds new axial and radial shading dictionaries from gradient colors and stops. On
 * the read side, GetShading calls ReadShading once and caches the result. ReadShading dispatches
 * on ShadingType to ReadAxial or ReadRadial, which both use TryReadGradient to sample the
 * dictionary's functions across its Domain into GradientStop lists and end colors. The nested
 * AxialShading and RadialShading classes then paint by filling the clip bounds with a linear or
 * radial gradient brush. On the write side, the Create* factories fill Coords, ColorSpace,
 * Function and Extend, using CreateColorFunctions or CreateAlphaFunction to turn stops into
 * per-channel stitched functions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Log;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Fonts
{
	/// <summary>
	/// Shading dictionary with the additional entries of type 2 (axial) and type 3 (radial) shadings.
	/// </summary>
	internal class PdfShading : PdfDictWrapper
	{
		/// <summary>
		/// Each stop offset is pushed at least this far inside the interval still free, so written
		/// offsets stay strictly increasing and strictly inside 0..1.
		/// </summary>
		private const float OffsetEpsilon = 0.001f;
		/// <summary>
		/// Once the free interval between the lower and upper bound is narrower than this, the
		/// clamping loops stop, and any stops still unplaced are spread evenly across what is left.
		/// </summary>
		private const float MinOffsetGap = 0.002f;
		private const float DefaultDomainStart = 0;
		private const float DefaultDomainEnd = 1;
		private const bool DefaultExtendStart = false;
		private const bool DefaultExtendEnd = false;
		private const int SampleCount = 10;

        /// <summary>
        /// ShadingType codes from the PDF shading dictionary; ReadShading handles only Axial and
        /// Radial, and every other code takes the empty fallback.
        /// </summary>
        public const int FunctionBased = 1;
		public const int Axial = 2;
		public const int Radial = 3;
		public const int FreeForm = 4;
		public const int Lattice = 5;
		public const int Coons = 6;
		public const int TensorProduct = 7;

		public PdfShading(IPdfDict PdfObject):base(PdfObject)
		{
		}

		/// <summary>
		/// The dictionary is wrapped as is; nothing is parsed until GetShading is called.
		/// </summary>
		internal static PdfShading Wrap(EldeRaDocument doc, IPdfDict PdfObject)
		{
			return new PdfShading(PdfObject);
		}

		/// <summary>
		/// The merge path gets a PdfShading over a null dictionary rather than a copy of this one.
		/// </summary>
		private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
		{
			return new PdfShading(null);
		}

		/// <summary>
		/// Cached result of ReadShading. It is paired with m_ShadingRead, so the dictionary is
		/// parsed at most once per wrapper.
		/// </summary>
		private ShadingBase shading;
		private bool m_ShadingRead;

		/// <summary>
		/// Returns null from neither branch: a missing ShadingType, an unsupported type, or a
		/// reader that rejects the dictionary all lead to a log entry and an empty ShadingBase,
		/// whose Paint draws nothing.
		/// </summary>
		private ShadingBase ReadShading(EldeRaDocument doc)
		{
			ShadingBase r = null;

			int sht;
			if (m_PdfObject.TryGetInt(PdfName.Std.ShadingType, out sht))
			{
				switch (sht)
				{
					case Axial: //Axial 轴向渐变
						r = ReadAxial(doc);
						break;
					case Radial: //Radial 辐射状渐变 
						r = ReadRadial(doc);
						break;
				}
			}

			if (r == null)
			{
				EldeRaDocument.ParserLog?.AddItem(new LogEntryObjectNotImplemented(this));
				r = new ShadingBase();
			}
			return r;
		}

		/// <summary>
		/// 返回ShadingType指定的渐变形状的 <see cref="ShadingBase"/> 渐变形状定义
		/// </summary>
		public ShadingBase GetShading(EldeRaDocument doc)
		{
			// The flag is set before ReadShading runs, so an exception thrown there leaves shading
			// null and is not retried on later calls.
			if (!m_ShadingRead)
			{
				m_ShadingRead = true;
				shading = ReadShading(doc);
			}
			return shading;
		}

		public ColorSpace2 GetColorSpace()
		{
			// The null argument is what comes back when ColorSpace is missing; TryReadGradient
			// treats that null as a failure.
			return PdfObjectHelper.Get<ColorSpace2, IPdfObject>(m_PdfObject, PdfName.Std.ColorSpace, null, new Func<EldeRaDocument, IPdfObject, ColorSpace2>(ColorSpace2.Create));
		}

		/// <summary>
		/// Builds a type 2 shading in DeviceRGB with one function per channel. reverse and
		/// twoColorsOnly are both passed as false, and Extend is always true at both ends.
		/// </summary>
		public static PdfShading CreateAxialColor(EldeRaDocument doc, PointF startPoint, PointF endPoint, Color startColor, Color endColor, IList<GradientStop> stops)
		{
			PdfShading r = new PdfShading(new PdfDictObject());

			r.Set(PdfName.Std.ShadingType, PdfNumber.Std.V2);
			r.Set(PdfName.Std.ColorSpace, ColorSpace2.DeviceRgb);

			// Axial Coords are x0 y0 x1 y1, the points where the function parameter is 0 and 1.
			r.Set(PdfName.Std.Coords, new PdfArray(new IPdfObject[]
			{
				new PdfNumber((double)startPoint.X),
				new PdfNumber((double)startPoint.Y),
				new PdfNumber((double)endPoint.X),
				new PdfNumber((double)endPoint.Y),
			}));

			PdfArray functions = CreateColorFunctions(doc, startColor, endColor, stops, false, false);

			r.Set(PdfName.Std.Function, functions);

			r.Set(PdfName.Std.Extend, new PdfArray(new IPdfObject[]
			{
				PdfBool.True,
				PdfBool.True,
			}));
			return r;
		}

		/// <summary>
		/// Same layout as CreateAxialColor, but in DeviceGray: a single function carries each
		/// color's alpha as the gray level, so the result describes opacity rather than color.
		/// </summary>
		public static PdfShading CreateAxialOpacity(EldeRaDocument doc, PointF startPoint, PointF endPoint, Color startColor, Color endColor, IList<GradientStop> stops)
		{
			PdfShading r = new PdfShading(new PdfDictObject());

			r.Set(PdfName.Std.ShadingType, PdfNumber.Std.V2);
			r.Set(PdfName.Std.ColorSpace, ColorSpace2.DeviceGray);

			r.Set(PdfName.Std.Coords, new PdfArray(new IPdfObject[]
			{
				new PdfNumber((double)startPoint.X),
				new PdfNumber((double)startPoint.Y),
				new PdfNumber((double)endPoint.X),
				new PdfNumber((double)endPoint.Y),
			}));

			SoftMaskLoader function = CreateAlphaFunction(doc, startColor, endColor, stops, false, false);

			r.Set(PdfName.Std.Function, function);

			r.Set(PdfName.Std.Extend, new PdfArray(new IPdfObject[]
			{
				PdfBool.True,
				PdfBool.True,
			}));
			return r;
		}

		/// <summary>
		/// Builds a type 3 shading. Coords are the start circle (x, y, r) followed by the end
		/// circle. When reverse is true, the colors and stop offsets are mirrored inside
		/// CreateColorFunctions, while the circles stay unchanged.
		/// </summary>
		public static PdfShading CreateRadialColor(EldeRaDocument doc, PointF startCenter, float startRadius, PointF endCenter, float endRadius, Color startColor, Color endColor, IList<GradientStop> stops, bool extendStart, bool extendEnd, bool reverse, bool twoColorsOnly)
		{
			PdfShading r = new PdfShading(new PdfDictObject());

			r.Set(PdfName.Std.ShadingType, PdfNumber.Std.V3);
			r.Set(PdfName.Std.ColorSpace, ColorSpace2.DeviceRgb);

			r.Set(PdfName.Std.Coords, new PdfArray(new IPdfObject[]
			{
				new PdfNumber((double)startCenter.X),
				new PdfNumber((double)startCenter.Y),
				new PdfNumber((double)startRadius),
				new PdfNumber((double)endCenter.X),
				new PdfNumber((double)endCenter.Y),
				new PdfNumber((double)endRadius),
			}));

			PdfArray functions = CreateColorFunctions(doc, startColor, endColor, stops, reverse, twoColorsOnly);

			r.Set(PdfName.Std.Function, functions);

			// reverse flipped the colors along t, so the Extend flags are swapped too; each flag
			// stays with the color it originally extended.
			if (reverse)
			{
				BitFlags.Swap(ref extendStart, ref extendEnd);
			}

			// Extend is written only when at least one end extends. An absent Extend entry reads
			// as false for both ends, which TryReadGradient also assumes.
			if (extendStart || extendEnd)
			{
				r.Set(PdfName.Std.Extend, new PdfArray(new IPdfObject[]
				{
					PdfBool.FromValue(extendStart),
					PdfBool.FromValue(extendEnd),
				}));
			}
			return r;
		}

		public static PdfShading CreateRadialOpacity(EldeRaDocument doc, PointF startCenter, float startRadius, PointF endCenter, float endRadius, Color startColor, Color endColor, IList<GradientStop> stops, bool extendStart, bool extendEnd, bool reverse, bool twoColorsOnly)
		{
			PdfShading r = new PdfShading(new PdfDictObject());

			r.Set(PdfName.Std.ShadingType, PdfNumber.Std.V3);
			r.Set(PdfName.Std.ColorSpace, ColorSpace2.DeviceGray);

			r.Set(PdfName.Std.Coords, new PdfArray(new IPdfObject[]
			{
				new PdfNumber((double)startCenter.X),
				new PdfNumber((double)startCenter.Y),
				new PdfNumber((double)startRadius),
				new PdfNumber((double)endCenter.X),
				new PdfNumber((double)endCenter.Y),
				new PdfNumber((double)endRadius),
			}));

			SoftMaskLoader function = CreateAlphaFunction(doc, startColor, endColor, stops, reverse, twoColorsOnly);

			r.Set(PdfName.Std.Function, function);

			if (reverse)
			{
				BitFlags.Swap(ref extendStart, ref extendEnd);
			}

			if (extendStart || extendEnd)
			{
				r.Set(PdfName.Std.Extend, new PdfArray(new IPdfObject[]
				{
					PdfBool.FromValue(extendStart),
					PdfBool.FromValue(extendEnd),
				}));
			}
			return r;
		}

		/// <summary>
		/// Returns null, which sends ReadShading to its fallback, if the gradient cannot be sampled
		/// or Coords does not hold exactly four numbers.
		/// </summary>
		private AxialShading ReadAxial(EldeRaDocument doc)
		{
			List<GradientStop> stops;
			if (!TryReadGradient(doc, out stops,
				out Color startColor, out Color endColor,
				out bool extendStart, out bool extendEnd))
			{
				return null;
			}

			float[] coords;
			if (!m_PdfObject.TryGetFloatArray(PdfName.Std.Coords, out coords, false)
				|| coords.Length != 4)
			{
				return null;
			}

			PointF startPoint = new PointF(coords[0], coords[1]);
			PointF endPoint = new PointF(coords[2], coords[3]);

			// Alpha starts at 255 to match the opaque colors EvaluateColor produces. Paint
			// rewrites stop alphas only when the current opacity differs from this value.
			return new AxialShading()
			{
				Alpha = 255,
				Stops = stops,
				StartColor = startColor,
				EndColor = endColor,
				ExtendStart = extendStart,
				ExtendEnd = extendEnd,
				StartPoint = startPoint,
				EndPoint = endPoint,
			};
		}

		/// <summary>
		/// Same as ReadAxial, except it requires six Coords: start center and radius, then end
		/// center and radius.
		/// </summary>
		private RadialShading ReadRadial(EldeRaDocument doc)
		{
			List<GradientStop> stops;
			if (!TryReadGradient(doc, out stops,
				out Color startColor, out Color endColor,
				out bool extendStart, out bool extendEnd))
			{
				return null;
			}

			float[] coords;
			if (!m_PdfObject.TryGetFloatArray(PdfName.Std.Coords, out coords, false)
				|| coords.Length != 6)
			{
				return null;
			}

			PointF startPoint = new PointF(coords[0], coords[1]);
			float startRadius = coords[2];
			PointF endPoint = new PointF(coords[3], coords[4]);
			float endRadius = coords[5];

			return new RadialShading()
			{
				Alpha = 255,
				Stops = stops,
				StartColor = startColor,
				EndColor = endColor,
				ExtendStart = extendStart,
				ExtendEnd = extendEnd,
				StartPoint = startPoint,
				StartRadius = startRadius,
				EndPoint = endPoint,
				EndRadius = endRadius,
			};
		}

		/// <summary>
		/// Returns three functions, one each for R, G and B. With no stops or with twoColorsOnly,
		/// each function is a linear ramp between the end colors; otherwise each is a stitched
		/// function through the stop offsets.
		/// </summary>
		private static PdfArray CreateColorFunctions(EldeRaDocument doc, Color startColor, Color endColor, IList<GradientStop> stops, bool reverse, bool twoColorsOnly)
		{
			// The argument is the initial capacity of three entries, one per channel.
			PdfArray r = new PdfArray(3);

			if (reverse)
			{
				BitFlags.Swap(ref startColor, ref endColor);
			}

			if (stops == null || stops.Count <= 0 || twoColorsOnly)
			{
				r.Add(SoftMaskLoader.CreateLinear(doc, startColor.R, endColor.R));
				r.Add(SoftMaskLoader.CreateLinear(doc, startColor.G, endColor.G));
				r.Add(SoftMaskLoader.CreateLinear(doc, startColor.B, endColor.B));
			}
			else
			{
				// offsets and values are indexed in parallel with the sorted list, so slot i
				// always describes list[i]. The G and B passes below rely on this.
				List<GradientStop> list;
				float[] offsets = new float[stops.Count];
				byte[] values = new byte[stops.Count];
				float lower = 0f;
				float upper = 1f;
				int first = 0;
				int last = stops.Count - 1;

				// Places stops from both ends inward. Each offset is clamped into (lower +
				// OffsetEpsilon, upper - OffsetEpsilon), and then the bound on its side moves to
				// it. Example with offsets 0, 0, 1: the first becomes 0.001, the last becomes
				// 0.999, and the middle becomes 0.002, giving a strictly increasing 0.001, 0.002,
				// 0.999.
				if (!reverse)
				{
					list = stops.OrderBy(s => s.Offset).ToList<GradientStop>();

					while (true)
					{
						float offset = list[first].Offset;
						if (offset < lower + OffsetEpsilon)
						{
							offset = lower + OffsetEpsilon;
						}
						if (offset > upper - OffsetEpsilon)
						{
							offset = upper - OffsetEpsilon;
						}
						lower = offset;
						offsets[first] = offset;
						values[first] = list[first].Color.R;
						first++;

						// Stops when every stop is placed or the free interval has shrunk below
						// MinOffsetGap; anything left is handled by the even-spacing step further
						// down.
						if (last < first || upper - lower < MinOffsetGap)
						{
							break;
						}

						offset = list[last].Offset;
						if (offset > upper - OffsetEpsilon)
						{
							offset = upper - OffsetEpsilon;
						}
						if (offset < lower + OffsetEpsilon)
						{
							offset = lower + OffsetEpsilon;
						}
						upper = offset;
						offsets[last] = offset;
						values[last] = list[last].Color.R;
						last--;

						if (last < first)
						{
							break;
						}
						if (upper - lower < MinOffsetGap)
						{
							break;
						}
					}
				}
				else
				{
					// Reverse mirrors each offset as 1 - offset and sorts by that value, so the
					// list runs from the original end toward the start. The clamping loop is
					// otherwise identical.
					list = stops.OrderBy(s => 1f - s.Offset).ToList<GradientStop>();

					while (true)
					{
						float offset = 1f - list[first].Offset;
						if (offset < lower + OffsetEpsilon)
						{
							offset = lower + OffsetEpsilon;
						}
						if (offset > upper - OffsetEpsilon)
						{
							offset = upper - OffsetEpsilon;
						}
						lower = offset;
						offsets[first] = offset;
						values[first] = list[first].Color.R;
						first++;

						if (last < first || upper - lower < MinOffsetGap)
						{
							break;
						}

						offset = 1f - list[last].Offset;
						if (offset > upper - OffsetEpsilon)
						{
							offset = upper - OffsetEpsilon;
						}
						if (offset < lower + OffsetEpsilon)
						{
							offset = lower + OffsetEpsilon;
						}
						upper = offset;
						offsets[last] = offset;
						values[last] = list[last].Color.R;
						last--;
						if (last < first)
						{
							break;
						}
						if (upper - lower < MinOffsetGap)
						{
							break;
						}
					}
				}

				// The remaining stops first..last are spaced evenly strictly between lower and
				// upper. Example: lower 0.5, upper 0.501, two stops left gives step 0.001 / 3, so
				// the offsets are about 0.50033 and 0.50067.
				if (last >= first)
				{
					float step = (upper - lower) / (float)(last - first + 2);

					while (true)
					{
						lower += step;
						offsets[first] = lower;
						values[first] = list[first].Color.R;
						first++;
						if (last < first)
						{
							break;
						}
					}
				}

				// The end colors' channel values are passed alongside the clamped offsets and the
				// per-stop channel values.
				r.Add(SoftMaskLoader.CreateStitched(doc, startColor.R, endColor.R, offsets, values));

				// Offsets are shared by all three channels; only values is refilled from list, in
				// the same sorted order, before building the G and B functions.
				for (int i = 0; i < offsets.Length; i++)
				{
					values[i] = list[i].Color.G;
				}
				r.Add(SoftMaskLoader.CreateStitched(doc, startColor.G, endColor.G, offsets, values));

				for (int j = 0; j < offsets.Length; j++)
				{
					values[j] = list[j].Color.B;
				}
				r.Add(SoftMaskLoader.CreateStitched(doc, startColor.B, endColor.B, offsets, values));
			}

			return r;
		}

		/// <summary>
		/// Mirror of CreateColorFunctions for the alpha channel only. It returns a single function,
		/// linear or stitched, using the same sorting, clamping and even-spacing rules.
		/// </summary>
		private static SoftMaskLoader CreateAlphaFunction(EldeRaDocument doc, Color startColor, Color endColor, IList<GradientStop> stops, bool reverse, bool twoColorsOnly)
		{
			if (reverse)
			{
				BitFlags.Swap(ref startColor, ref endColor);
			}

			SoftMaskLoader r;
			// No stops, an empty list, or twoColorsOnly all lead to a plain linear ramp from the
			// start alpha to the end alpha.
			if (stops == null || stops.Count <= 0 || twoColorsOnly)
			{
				r = SoftMaskLoader.CreateLinear(doc, startColor.A, endColor.A);
			}
			else
			{
				List<GradientStop> list;
				float[] offsets = new float[stops.Count];
				byte[] values = new byte[stops.Count];
				float lower = 0f;
				float upper = 1f;
				int first = 0;
				int last = stops.Count - 1;

				if (!reverse)
				{
					list = stops.OrderBy(s => s.Offset).ToList<GradientStop>();

					while (true)
					{
						float offset = list[first].Offset;
						if (offset < lower + OffsetEpsilon)
						{
							offset = lower + OffsetEpsilon;
						}
						if (offset > upper - OffsetEpsilon)
						{
							offset = upper - OffsetEpsilon;
						}
						lower = offset;
						offsets[first] = offset;
						values[first] = list[first].Color.A;
						first++;

						if (last < first || upper - lower < MinOffsetGap)
						{
							break;
						}

						offset = list[last].Offset;
						if (offset > upper - OffsetEpsilon)
						{
							offset = upper - OffsetEpsilon;
						}
						if (offset < lower + OffsetEpsilon)
						{
							offset = lower + OffsetEpsilon;
						}
						upper = offset;
						offsets[last] = offset;
						values[last] = list[last].Color.A;
						last--;

						if (last < first)
						{
							break;
						}
						if (upper - lower < MinOffsetGap)
						{
							break;
						}
					}
				}
				else
				{
					// Reverse case: offsets are mirrored as 1 - offset exactly as in
					// CreateColorFunctions, so the color and opacity shadings line up.
					list = stops.OrderBy(s => 1f - s.Offset).ToList<GradientStop>();

					while (true)
					{
						float offset = 1f - list[first].Offset;
						if (offset < lower + OffsetEpsilon)
						{
							offset = lower + OffsetEpsilon;
						}
						if (offset > upper - OffsetEpsilon)
						{
							offset = upper - OffsetEpsilon;
						}
						lower = offset;
						offsets[first] = offset;
						values[first] = list[first].Color.A;
						first++;

						if (last < first || upper - lower < MinOffsetGap)
						{
							break;
						}

						offset = 1f - list[last].Offset;
						if (offset > upper - OffsetEpsilon)
						{
							offset = upper - OffsetEpsilon;
						}
						if (offset < lower + OffsetEpsilon)
						{
							offset = lower + OffsetEpsilon;
						}
						upper = offset;
						offsets[last] = offset;
						values[last] = list[last].Color.A;
						last--;
						if (last < first)
						{
							break;
						}

						if (upper - lower < MinOffsetGap)
						{
							break;
						}
					}
				}

				if (last >= first)
				{
					float step = (upper - lower) / (float)(last - first + 2);

					while (true)
					{
						lower += step;
						offsets[first] = lower;
						values[first] = list[first].Color.A;
						first++;
						if (last < first)
						{
							break;
						}
					}
				}

				r = SoftMaskLoader.CreateStitched(doc, startColor.A, endColor.A, offsets, values);
			}
			return r;
		}

		/// <summary>
		/// Runs the function set at parameter t and reads the outputs as color components in
		/// colorSpace. Parsing is done with alpha 255, so results are opaque. It returns
		/// Color.Transparent when the components cannot be turned into a color.
		/// </summary>
		private Color EvaluateColor(FunctionSet functions, ColorSpace2 colorSpace, float t)
		{
			functions.Inputs[0] = t;
			functions.Evaluate();

			IPdfObject[] components = new IPdfObject[functions.Outputs.Length];

			int i;
			for (i = 0; i < components.Length; i++)
			{
				components[i] = new PdfNumber((double)functions.Outputs[i]);
			}

			// Outputs are wrapped as PdfNumber objects because TryParseColor takes PDF operands,
			// the same form as a color read from content.
			ColorSpace2.PatternPaint paint = colorSpace.TryParseColor(components, 0, null);
			Color result;
			if (paint != null && paint.TryGetColor(255, out result))
			{
				return result;
			}
			return Color.Transparent;
		}

		/// <summary>
		/// Turns the dictionary's functions into sampled GradientStops plus end colors. It returns
		/// false, with a log entry, if ColorSpace is missing, Domain is reversed, any function does
		/// not take exactly one input, or the functions do not fit the color space.
		/// </summary>
		private protected bool TryReadGradient(EldeRaDocument doc, out List<GradientStop> stops, out Color startColor, out Color endColor, out bool extendStart, out bool extendEnd)
		{
			stops = null;
			startColor = Color.Empty;
			endColor = Color.Empty;
			extendStart = false;
			extendEnd = false;

			ColorSpace2 color;
			if ((color = GetColorSpace()) == null)
			{
				EldeRaDocument.ParserLog?.AddItem(new LogEntryInvalidObjectContent(this, "ColorSpace not specified."));
				return false;
			}

			float startT;
			float endT;

			float[] domain;
			// Domain must be exactly two numbers; otherwise it defaults to 0..1. An equal pair
			// passes this check and yields a zero step below, which skips the interior samples.
			if (m_PdfObject.TryGetFloatArray(PdfName.Std.Domain, out domain, false)
				&& domain.Length == 2)
			{
				if (domain[0] > domain[1])
				{
					EldeRaDocument.ParserLog?.AddItem(new LogEntryInvalidObjectContent(this, "Invalid MinT, MaxT."));
					return false;
				}

				startT = domain[0];
				endT = domain[1];
			}
			else
			{
				startT = 0f;
				endT = 1f;
			}

			FunctionLoader loaded;
			// FunctionLoader.Read returns the loaded functions as a list. Any function whose input
			// count is not 1 rejects the whole shading.
			if ((loaded = FunctionLoader.Read(doc, m_PdfObject, PdfName.Std.Function, true)) == null
				|| loaded.FirstOrDefault(t => t.InputCount() != 1) != null)
			{
				EldeRaDocument.ParserLog?.AddItem(new LogEntryInvalidObjectContent(this, "Invalid Functions."));
				return false;
			}

			FunctionSet functionSet;
			if ((functionSet = FunctionSet.Create(loaded, color)) == null)
			{
				EldeRaDocument.ParserLog?.AddItem(new LogEntryInvalidObjectContent(this, "Invalid Functions."));
				return false;
			}

			Color background = Color.Transparent;

			IPdfObject[] backgroundComponents;
			// Background is optional. An absent entry, or one that fails to parse, leaves the
			// color transparent, and it is used only at ends that do not extend.
			if (m_PdfObject.TryGetArray(PdfName.Std.Background, out backgroundComponents, true))
			{
				ColorSpace2.PatternPaint paint = color.TryParseColor(backgroundComponents, 0, null);
				// The reset is needed because TryGetColor assigns its out value even when it
				// fails.
				if (paint != null && !paint.TryGetColor(255, out background))
				{
					background = Color.Transparent;
				}
			}

			bool[] extend;
			// Extend must be exactly two booleans; any other form counts as no extension at either
			// end.
			if (m_PdfObject.TryGetBoolArray(PdfName.Std.Extend, out extend, false)
				&& extend.Length == 2)
			{
				extendStart = extend[0];
				extendEnd = extend[1];
			}
			else
			{
				extendStart = false;
				extendEnd = false;
			}

			stops = new List<GradientStop>();

			// The domain is cut into ten equal steps. For Domain 0..1, step is 0.1, and interior
			// stops sit near offsets 0.1, 0.2 and so on, roughly nine of them.
			float step = (endT - startT) / 10f;
			// An extended end uses the function's own color, which the brush carries beyond the
			// end. Otherwise the end color is the background, and the function's color is kept as
			// a stop just inside the end, at 1E-06 or 0.999999, so the gradient changes to
			// background right at the boundary.
			if (extendStart)
			{
				startColor = EvaluateColor(functionSet, color, startT);
			}
			else
			{
				startColor = background;
				stops.Add(new GradientStop(EvaluateColor(functionSet, color, startT), 1E-06f));
			}

			// The step > 0 test keeps a zero-width Domain from looping forever, and it also keeps
			// the offset division from running with a zero denominator.
			for (float t = startT + step; step > 0f && t <= endT - step; t += step)
			{
				stops.Add(new GradientStop(EvaluateColor(functionSet, color, t), (t - startT) / (endT - startT)));
			}

			if (extendEnd)
			{
				endColor = EvaluateColor(functionSet, color, endT);
			}
			else
			{
				endColor = background;
				stops.Add(new GradientStop(EvaluateColor(functionSet, color, endT), 0.999999f));
			}

			return true;
		}

		/// <summary>
		/// 渐变形状的基类，子类定义具体的渐变形状
		/// </summary>
		public class ShadingBase
		{
			/// <summary>
			/// 注意：子类需要重写以实现画该渐变状态的逻辑
			/// </summary>
			public virtual void Paint(PdfGraphicsRenderer renderer, IPath path, Matrix3x2? patternMatrix)
			{
			}
		}

		/// <summary>
		/// Axial shading ready to paint: sampled stops and end colors from TryReadGradient, plus
		/// the axis end points in shading space.
		/// </summary>
		private class AxialShading : ShadingBase
		{
			/// <summary>
			/// Opacity last applied to StartColor, EndColor and Stops, used to skip rewriting them
			/// when it has not changed since the previous Paint.
			/// </summary>
			public byte Alpha;

			/// <summary>
			/// The stop objects are handed to the brush and have their colors changed in place when
			/// opacity changes.
			/// </summary>
			public List<GradientStop> Stops;

			public Color StartColor;

			public Color EndColor;

			public bool ExtendStart;

			public bool ExtendEnd;

			public PointF StartPoint;

			public PointF EndPoint;

			/// <summary>
			/// 按指定路径填充对应区域
			/// </summary>
			public override void Paint(PdfGraphicsRenderer renderer, IPath path, Matrix3x2? patternMatrix)
			{
				// The matrix from h() is kept and given back to i() at the end, so the graphics
				// state leaves as it came. ctm combines it with renderer.d.an.
				Matrix3x2 savedTransform = renderer.CurrentGraphics.h();
				Matrix3x2 ctm = Matrix3x2.Multiply(renderer.d.an, savedTransform);
				IClipRegion clipRegion = null;
				RectangleF bounds;
				PointF start;
				PointF end;
				// With a path, the fill is clipped to it under ctm. The axis points are mapped
				// through the pattern matrix (or identity), renderer.b and the saved matrix.
				// Without a path, the points go through ctm and the current clip bounds are
				// filled.
				if (path != null)
				{
					renderer.CurrentGraphics.i(ctm);
					clipRegion = renderer.CurrentGraphics.CreateClipRegion(path);
					renderer.CurrentGraphics.PushClip(clipRegion);
					bounds = path.GetBounds(ctm);

					Matrix3x2 transform = Matrix3x2.Multiply(Matrix3x2.Multiply(patternMatrix.HasValue ? patternMatrix.Value : Matrix3x2.Identity, renderer.b), savedTransform);

					start = transform.Transform(this.StartPoint);
					end = transform.Transform(this.EndPoint);
				}
				else
				{
					start = ctm.Transform(this.StartPoint);
					end = ctm.Transform(this.EndPoint);
					bounds = renderer.GetClipBounds();
				}

				// Identity is set so the fill uses bounds and points exactly as computed above,
				// with no further transform.
				renderer.CurrentGraphics.i(Matrix3x2.Identity);
				// Opacity is scaled to a byte and rounded; for example, 0.5 gives 127.5, which
				// Math.Round takes to 128.
				byte alpha = (byte)Math.Round((double)(255f * renderer.d.aw));
				if (this.Alpha != alpha)
				{
					this.Alpha = alpha;

					// Only an extended end holds a function color. A non-extended end holds the
					// background, which keeps its own alpha.
					if (this.ExtendStart)
					{
						this.StartColor = Color.FromArgb((int)alpha, this.StartColor);
					}

					if (this.ExtendEnd)
					{
						this.EndColor = Color.FromArgb((int)alpha, this.EndColor);
					}

					foreach (GradientStop gradientStop in this.Stops)
					{
						gradientStop.Color = Color.FromArgb((int)alpha, gradientStop.Color);
					}
				}

				// The brush takes points as fractions of the filled rectangle. For example, bounds
				// with Left 10 and Width 100 and a start X of 60 give 0.5.
				PointF startPoint = new PointF((start.X - bounds.Left) / bounds.Width, (start.Y - bounds.Top) / bounds.Height);
				PointF endPoint = new PointF((end.X - bounds.Left) / bounds.Width, (end.Y - bounds.Top) / bounds.Height);

				LinearGradientBrush brush = new LinearGradientBrush(this.StartColor, this.EndColor);
				brush.GradientStops = this.Stops;
				brush.StartPoint = startPoint;
				brush.EndPoint = endPoint;
				renderer.CurrentGraphics.FillRectangle(bounds, brush);

				// The clip pushed for the path is popped and disposed before the saved matrix is
				// restored, in reverse order of setup.
				if (path != null)
				{
					renderer.CurrentGraphics.PopClip(clipRegion);
					((IDisposable)clipRegion).Dispose();
				}

				renderer.CurrentGraphics.i(savedTransform);
			}
		}

		/// <summary>
		/// Radial counterpart of AxialShading: the same sampled stops and alpha handling, plus a
		/// start and end circle, each given as a center and radius.
		/// </summary>
		private class RadialShading : ShadingBase
		{
			public byte Alpha;

			public List<GradientStop> Stops;

			public Color StartColor;

			public Color EndColor;

			public bool ExtendStart;

			public bool ExtendEnd;

			public PointF StartPoint;

			public float StartRadius;

			public PointF EndPoint;

			public float EndRadius;

			/// <summary>
			/// 计算开始半径，或结束半径 （开始圆或结束圆在X轴上的半径 除以 最大半径）
			/// </summary>
			private static float GetRelativeRadius(PointF center, PointF edge, RectangleF bounds)
			{
				float dx = center.X - edge.X;
				float dy = center.Y - edge.Y;
				// Example: a radius that maps to a length of 50, with 60 by 80 bounds, gives half
				// a diagonal of 50 and a result of 1.0.
				float radius = (float)Math.Sqrt((double)(dx * dx + dy * dy));

				float maxRadius = (float)Math.Sqrt((double)(bounds.Width * bounds.Width + bounds.Height * bounds.Height)) * 0.5f;
				return radius / maxRadius;
			}

			/// <summary>
			/// Follows the same steps as AxialShading.Paint. Each radius is measured by mapping the
			/// center and the point one radius to its right, then scaled by GetRelativeRadius
			/// against the bounds.
			/// </summary>
			public override void Paint(PdfGraphicsRenderer renderer, IPath path, Matrix3x2? patternMatrix)
			{
				Matrix3x2 savedTransform = renderer.CurrentGraphics.h();
				Matrix3x2 ctm = Matrix3x2.Multiply(renderer.d.an, savedTransform);
				IClipRegion clipRegion = null;
				RectangleF bounds;
				PointF startCenter;
				PointF endCenter;
				PointF edge;
				float startRadius;
				float endRadius;
				if (path != null)
				{
					renderer.CurrentGraphics.i(ctm);
					clipRegion = renderer.CurrentGraphics.CreateClipRegion(path);
					renderer.CurrentGraphics.PushClip(clipRegion);
					bounds = path.GetBounds(ctm);

					Matrix3x2 transform = Matrix3x2.Multiply(Matrix3x2.Multiply(patternMatrix.HasValue ? patternMatrix.Value : Matrix3x2.Identity, renderer.b), savedTransform);

					startCenter = transform.Transform(this.StartPoint);
					// Only a horizontal offset is mapped, so under a transform that scales x and y
					// differently, the radius reflects only the mapped x direction.
					edge = transform.Transform(this.StartPoint.X + this.StartRadius, this.StartPoint.Y);
					startRadius = GetRelativeRadius(startCenter, edge, bounds);

					endCenter = transform.Transform(this.EndPoint);
					edge = transform.Transform(this.EndPoint.X + this.EndRadius, this.EndPoint.Y);
					endRadius = GetRelativeRadius(endCenter, edge, bounds);
				}
				else
				{
					bounds = renderer.GetClipBounds();

					startCenter = ctm.Transform(this.StartPoint);
					edge = ctm.Transform(this.StartPoint.X + this.StartRadius, this.StartPoint.Y);
					startRadius = GetRelativeRadius(startCenter, edge, bounds);

					endCenter = ctm.Transform(this.EndPoint);
					edge = ctm.Transform(this.EndPoint.X + this.EndRadius, this.EndPoint.Y);
					endRadius = GetRelativeRadius(endCenter, edge, bounds);
				}

				renderer.CurrentGraphics.i(Matrix3x2.Identity);

				byte alpha = (byte)Math.Round((double)(255f * renderer.d.aw));
				if (this.Alpha != alpha)
				{
					this.Alpha = alpha;

					if (this.ExtendStart)
					{
						this.StartColor = Color.FromArgb((int)alpha, this.StartColor);
					}

					if (this.ExtendEnd)
					{
						this.EndColor = Color.FromArgb((int)alpha, this.EndColor);
					}

					foreach (GradientStop gradientStop in this.Stops)
					{
						gradientStop.Color = Color.FromArgb((int)alpha, gradientStop.Color);
					}
				}

				// Centers are converted to fractions of the bounds, as in the axial case, before
				// being handed to the brush.
				PointF start = new PointF((startCenter.X - bounds.Left) / bounds.Width, (startCenter.Y - bounds.Top) / bounds.Height);
				PointF end = new PointF((endCenter.X - bounds.Left) / bounds.Width, (endCenter.Y - bounds.Top) / bounds.Height);

				RadialGradientBrush radialGradientBrush = new RadialGradientBrush(this.StartColor, this.EndColor);
				radialGradientBrush.GradientStops = this.Stops;
				// For concentric circles, CenterOfStartCircle is not set and keeps the brush's own
				// value; it is set only when the two centers differ.
				if (start != end)
				{
					radialGradientBrush.CenterOfStartCircle = new PointF?(start);
				}
				radialGradientBrush.RadiusOfStartCircle = startRadius;
				radialGradientBrush.CenterOfEndCircle = end;
				radialGradientBrush.RadiusOfEndCircle = endRadius;
				renderer.CurrentGraphics.FillRectangle(bounds, radialGradientBrush);

				if (path != null)
				{
					renderer.CurrentGraphics.PopClip(clipRegion);
					((IDisposable)clipRegion).Dispose();
				}

				renderer.CurrentGraphics.i(savedTransform);
			}
		}

		/// <summary>
		/// Evaluates one or several functions with a single input, writing their combined outputs
		/// as the components of one color.
		/// </summary>
		private class FunctionSet
		{
			/// <summary>
			/// Holds the single parameter t, which EvaluateColor writes before each call to
			/// Evaluate.
			/// </summary>
			public float[] Inputs;

			/// <summary>
			/// Has one slot per component of the color space, filled by Evaluate.
			/// </summary>
			public float[] Outputs;

			private SoftMaskLoader.MaskTransferFunction[] functions;

			/// <summary>
			/// Each function is called with its index i and outputsPerFunction. One function for
			/// RGB gives 3 outputs per function with index 0; three separate functions give 1
			/// output each with indexes 0, 1 and 2.
			/// </summary>
			public void Evaluate()
			{
				int outputsPerFunction = this.Outputs.Length / this.functions.Length;
				for (int i = 0; i < this.functions.Length; i++)
				{
					this.functions[i].ij(this.Inputs, 0, this.Outputs, i, outputsPerFunction);
				}
			}

			/// <summary>
			/// Returns null, which TryReadGradient logs as invalid functions, if any evaluator
			/// cannot be created or the number of functions does not fit the color space.
			/// </summary>
			public static FunctionSet Create(IList<SoftMaskLoader> loaded, ColorSpace2 colorSpace)
			{
				int count = loaded.Count;

				SoftMaskLoader.MaskTransferFunction[] array = new SoftMaskLoader.MaskTransferFunction[count];

				// A single function must produce every component, so its evaluator is requested
				// with ComponentCount outputs.
				if (count == 1)
				{
					array[0] = loaded[0].GetEvaluator(colorSpace.ComponentCount);
					if (array[0] == null)
					{
						return null;
					}
				}
				else
				{
					// With several functions, each must supply exactly one component, so their
					// count must equal ComponentCount.
					if (count != colorSpace.ComponentCount)
					{
						return null;
					}

					for (int j = 0; j < count; j++)
					{
						array[j] = loaded[j].GetEvaluator(1);
						if (array[j] == null)
						{
							return null;
						}
					}
				}

				return new FunctionSet()
				{
					functions = array,
					Inputs = new float[1],
					Outputs = new float[colorSpace.ComponentCount],
				};
			}
		}
	}
}
