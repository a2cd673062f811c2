/*
 * Builds one image effect through an EffectProvider from an Office 2010 drawing image effect
 * element. ApplyEffect reads the element's first child and picks a case by that child's XML local
 * name. It asks the provider for an effect of the matching SymbolKind and copies each attribute
 * that is present onto the returned settings object. Transparency, brightness, contrast,
 * saturation and sharpen amounts go through ConvertPercentage, while effect-specific parameters
 * are copied unchanged. Background removal is handed to ReadBackgroundRemoval, and the visibility
 * flag is applied last, once, to whichever effect was created.
 */
using DocumentFormat.OpenXml.Office2010.Drawing;

namespace GrapeCity.Documents.Fields
{
    internal partial class OpenXmlDocumentSerializer
    {
		/// <summary>
		/// Returns nothing and keeps no reference to the created effect once it ends. For example,
		/// an artisticBlur child with radius 10 and no visible attribute gives a BlurSettings with
		/// Radius 10, and IsVisible keeps the value that CreateEffect gave it.
		/// </summary>
		private void ApplyEffect(ImageEffect a, EffectProvider b)
		{
			// Stays null when the local name matches no case. The final visibility step then
			// skips, so an unrecognised effect is passed over without error.
			EffectContainer effect = null;
			// Only the first child is read, so any further children of a are ignored. a must have
			// at least one child, because e is used without a null check.
			var e = a.FirstChild;
			// Matching uses only the local name and ignores the namespace prefix. Each case then
			// casts e with as to the typed element, and that cast gives null if the element is not
			// of that type.
			switch (e.LocalName)
			{
				// Each artistic case follows one pattern: create the effect, cast it to its
				// settings type, then copy its one effect-specific attribute unchanged. It also
				// copies transparency through ConvertPercentage wherever the case handles it.
				case "artisticBlur":
					var artisticBlur = e as ArtisticBlur;
					// The effect is created before any attribute is checked, so an element with no
					// attributes still yields an effect that carries the provider's defaults.
					effect = b.CreateEffect(SymbolKind.Symbol0);
					// Relies on CreateEffect returning a BlurSettings for this kind; for any other
					// type the cast gives null.
					BlurSettings artisticBlurEffect = effect as BlurSettings;
					// Attributes are optional, so each is copied only when set, and the settings
					// keep their own value otherwise. Blur handles no transparency attribute here,
					// unlike the artistic cases that follow.
					if (artisticBlur.Radius != null)
					{
						artisticBlurEffect.Radius = artisticBlur.Radius.Value;
					}
					break;

				case "artisticCement":
					var artisticCement = e as ArtisticCement;
					effect = b.CreateEffect(SymbolKind.Symbol1);
					CementSettings cementEffect = effect as CementSettings;
					if (artisticCement.CrackSpacing != null)
					{
						cementEffect.CrackSpacing = artisticCement.CrackSpacing.Value;
					}
					// Transparency is reached through a cast to TransparencySettings, so
					// CementSettings must be assignable to that type. The same holds for every
					// artistic settings type below that takes a transparency.
					if (artisticCement.Transparancy != null)
					{
						(cementEffect as TransparencySettings).Transparency = ConvertPercentage(artisticCement.Transparancy.Value);
					}
					break;

				case "artisticChalkSketch":
					var artisticChalkSketch = e as ArtisticChalkSketch;
					effect = b.CreateEffect(SymbolKind.Symbol2);
					ChalkSketchSettings chalkSketchEffect = effect as ChalkSketchSettings;
					if (artisticChalkSketch.Pressure != null)
					{
						chalkSketchEffect.Pressure = artisticChalkSketch.Pressure.Value;
					}
					if (artisticChalkSketch.Transparancy != null)
					{
						(chalkSketchEffect as TransparencySettings).Transparency = ConvertPercentage(artisticChalkSketch.Transparancy.Value);
					}
					break;

				// Pressure is copied unchanged here, as it is in the chalk sketch, mosaic bubbles
				// and pencil sketch cases; only transparency is rescaled.
				case "artisticCrisscrossEtching":
					var artisticCrisscrossEtching = e as ArtisticCrisscrossEtching;
					effect = b.CreateEffect(SymbolKind.Symbol3);
					CrisscrossEtchingSettings artisticCrisscrossEtchingEffect = effect as CrisscrossEtchingSettings;
					if (artisticCrisscrossEtching.Pressure != null)
					{
						artisticCrisscrossEtchingEffect.Pressure = artisticCrisscrossEtching.Pressure.Value;
					}
					if (artisticCrisscrossEtching.Transparancy != null)
					{
						(artisticCrisscrossEtchingEffect as TransparencySettings).Transparency = ConvertPercentage(artisticCrisscrossEtching.Transparancy.Value);
					}
					break;

				case "artisticCutout":
					var artisticCutout = e as ArtisticCutout;
					effect = b.CreateEffect(SymbolKind.Symbol4);
					CutoutSettings cutoutEffect = effect as CutoutSettings;
					if (artisticCutout.NumberOfShades != null)
					{
						cutoutEffect.NumberOfShades = artisticCutout.NumberOfShades.Value;
					}
					if (artisticCutout.Transparancy != null)
					{
						(cutoutEffect as TransparencySettings).Transparency = ConvertPercentage(artisticCutout.Transparancy.Value);
					}
					break;

				case "artisticFilmGrain":
					var artisticFilmGrain = e as ArtisticFilmGrain;
					effect = b.CreateEffect(SymbolKind.Symbol5);
					FilmGrainSettings filmGrainEffect = effect as FilmGrainSettings;
					if (artisticFilmGrain.GrainSize != null)
					{
						filmGrainEffect.GrainSize = artisticFilmGrain.GrainSize.Value;
					}
					if (artisticFilmGrain.Transparancy != null)
					{
						(filmGrainEffect as TransparencySettings).Transparency = ConvertPercentage(artisticFilmGrain.Transparancy.Value);
					}
					break;

				// Glass and texturizer both copy a Scaling value, and neither passes it through
				// ConvertPercentage.
				case "artisticGlass":
					var artisticGlass = e as ArtisticGlass;
					effect = b.CreateEffect(SymbolKind.Symbol6);
					GlassSettings glassEffect = effect as GlassSettings;
					if (artisticGlass.Scaling != null)
					{
						glassEffect.Scaling = artisticGlass.Scaling.Value;
					}
					if (artisticGlass.Transparancy != null)
					{
						(glassEffect as TransparencySettings).Transparency = ConvertPercentage(artisticGlass.Transparancy.Value);
					}
					break;

				case "artisticGlowDiffused":
					var artisticGlowDiffused = e as ArtisticGlowDiffused;
					effect = b.CreateEffect(SymbolKind.Symbol7);
					GlowDiffusedSettings glowDiffusedEffect = effect as GlowDiffusedSettings;
					if (artisticGlowDiffused.Intensity != null)
					{
						glowDiffusedEffect.Intensity = artisticGlowDiffused.Intensity.Value;
					}
					if (artisticGlowDiffused.Transparancy != null)
					{
						(glowDiffusedEffect as TransparencySettings).Transparency = ConvertPercentage(artisticGlowDiffused.Transparancy.Value);
					}
					break;

				case "artisticGlowEdges":
					var artisticGlowEdges = e as ArtisticGlowEdges;
					effect = b.CreateEffect(SymbolKind.Symbol8);
					GlowEdgesSettings glowEdgeEffect = effect as GlowEdgesSettings;
					if (artisticGlowEdges.Smoothness != null)
					{
						glowEdgeEffect.Smoothness = artisticGlowEdges.Smoothness.Value;
					}
					if (artisticGlowEdges.Transparancy != null)
					{
						(glowEdgeEffect as TransparencySettings).Transparency = ConvertPercentage(artisticGlowEdges.Transparancy.Value);
					}
					break;

				// GridSize keeps the element's raw value, like the other per-effect parameters;
				// only the transparency is converted.
				case "artisticLightScreen":
					var artisticLightScreen = e as ArtisticLightScreen;
					effect = b.CreateEffect(SymbolKind.Symbol9);
					LightScreenSettings lightScreenEffect = effect as LightScreenSettings;
					if (artisticLightScreen.GridSize != null)
					{
						lightScreenEffect.GridSize = artisticLightScreen.GridSize.Value;
					}
					if (artisticLightScreen.Transparancy != null)
					{
						(lightScreenEffect as TransparencySettings).Transparency = ConvertPercentage(artisticLightScreen.Transparancy.Value);
					}
					break;

				case "artisticLineDrawing":
					var artisticLineDrawing = e as ArtisticLineDrawing;
					effect = b.CreateEffect(SymbolKind.Symbol10);
					LineDrawingSettings lineDrawingEffect = effect as LineDrawingSettings;
					if (artisticLineDrawing.PencilSize != null)
					{
						lineDrawingEffect.PencilSize = artisticLineDrawing.PencilSize.Value;
					}
					if (artisticLineDrawing.Transparancy != null)
					{
						(lineDrawingEffect as TransparencySettings).Transparency = ConvertPercentage(artisticLineDrawing.Transparancy.Value);
					}
					break;

				case "artisticMarker":
					var artisticMarker = e as ArtisticMarker;
					effect = b.CreateEffect(SymbolKind.Symbol11);
					MarkerSettings markerEffect = effect as MarkerSettings;
					if (artisticMarker.Size != null)
					{
						markerEffect.Size = artisticMarker.Size.Value;
					}
					if (artisticMarker.Transparancy != null)
					{
						(markerEffect as TransparencySettings).Transparency = ConvertPercentage(artisticMarker.Transparancy.Value);
					}
					break;

				// The label text is compared character for character against the element's local
				// name, and the element is then read as ArtisticMosaicBubbles.
				case "artisticMosiaicBubbles":
					var artisticMosaicBubbles = e as ArtisticMosaicBubbles;
					effect = b.CreateEffect(SymbolKind.Symbol12);
					MosaicBubblesSettings mosaicBubblesEffect = effect as MosaicBubblesSettings;
					if (artisticMosaicBubbles.Pressure != null)
					{
						mosaicBubblesEffect.Pressure = artisticMosaicBubbles.Pressure.Value;
					}
					if (artisticMosaicBubbles.Transparancy != null)
					{
						(mosaicBubblesEffect as TransparencySettings).Transparency = ConvertPercentage(artisticMosaicBubbles.Transparancy.Value);
					}
					break;

				case "artisticPaintBrush":
					var artisticPaintBrush = e as ArtisticPaintBrush;
					effect = b.CreateEffect(SymbolKind.Symbol13);
					PaintBrushSettings paintBrushEffect = effect as PaintBrushSettings;
					if (artisticPaintBrush.BrushSize != null)
					{
						paintBrushEffect.BrushSize = artisticPaintBrush.BrushSize.Value;
					}
					if (artisticPaintBrush.Transparancy != null)
					{
						(paintBrushEffect as TransparencySettings).Transparency = ConvertPercentage(artisticPaintBrush.Transparancy.Value);
					}
					break;

				// Intensity is copied unchanged, as in the diffused glow case, even though both
				// effects also carry a converted transparency.
				case "artisticPaintStrokes":
					var artisticPaintStrokes = e as ArtisticPaintStrokes;
					effect = b.CreateEffect(SymbolKind.Symbol14);
					PaintStrokesSettings paitStrokeEffect = effect as PaintStrokesSettings;
					if (artisticPaintStrokes.Intensity != null)
					{
						paitStrokeEffect.Intensity = artisticPaintStrokes.Intensity.Value;
					}
					if (artisticPaintStrokes.Transparancy != null)
					{
						(paitStrokeEffect as TransparencySettings).Transparency = ConvertPercentage(artisticPaintStrokes.Transparancy.Value);
					}
					break;

				case "artisticPastelsSmooth":
					var artisticPastelsSmooth = e as ArtisticPastelsSmooth;
					effect = b.CreateEffect(SymbolKind.Symbol15);
					PastelsSmoothSettings pastelsSmoothEffect = effect as PastelsSmoothSettings;
					if (artisticPastelsSmooth.BrushSize != null)
					{
						pastelsSmoothEffect.BrushSize = artisticPastelsSmooth.BrushSize.Value;
					}
					if (artisticPastelsSmooth.Transparancy != null)
					{
						(pastelsSmoothEffect as TransparencySettings).Transparency = ConvertPercentage(artisticPastelsSmooth.Transparancy.Value);
					}
					break;

				// Pastels smooth, pencil grayscale, paint brush and watercolour sponge each copy a
				// BrushSize onto their own settings type. No shared base is used for it.
				case "artisticPencilGrayscale":
					var artisticPencilGrayscale = e as ArtisticPencilGrayscale;
					effect = b.CreateEffect(SymbolKind.Symbol16);
					PencilGrayscaleSettings pencilGrayscaleEffect = effect as PencilGrayscaleSettings;
					if (artisticPencilGrayscale.BrushSize != null)
					{
						pencilGrayscaleEffect.BrushSize = artisticPencilGrayscale.BrushSize.Value;
					}
					if (artisticPencilGrayscale.Transparancy != null)
					{
						(pencilGrayscaleEffect as TransparencySettings).Transparency = ConvertPercentage(artisticPencilGrayscale.Transparancy.Value);
					}
					break;

				case "artisticPencilSketch":
					var artisticPencilSketch = e as ArtisticPencilSketch;
					effect = b.CreateEffect(SymbolKind.Symbol17);
					PencilSketchSettings pencilSketchEffect = effect as PencilSketchSettings;
					if (artisticPencilSketch.Pressure != null)
					{
						pencilSketchEffect.Pressure = artisticPencilSketch.Pressure.Value;
					}
					if (artisticPencilSketch.Transparancy != null)
					{
						(pencilSketchEffect as TransparencySettings).Transparency = ConvertPercentage(artisticPencilSketch.Transparancy.Value);
					}
					break;

				// Detail is the photocopy's own parameter, copied unchanged, and transparency
				// follows the same optional rule as every other case.
				case "artisticPhotocopy":
					var artisticPhotocopy = e as ArtisticPhotocopy;
					effect = b.CreateEffect(SymbolKind.Symbol18);
					PhotocopySettings photocopyEffect = effect as PhotocopySettings;
					if (artisticPhotocopy.Detail != null)
					{
						photocopyEffect.Detail = artisticPhotocopy.Detail.Value;
					}
					if (artisticPhotocopy.Transparancy != null)
					{
						(photocopyEffect as TransparencySettings).Transparency = ConvertPercentage(artisticPhotocopy.Transparancy.Value);
					}
					break;

				case "artisticPlasticWrap":
					var artisticPlasticWrap = e as ArtisticPlasticWrap;
					effect = b.CreateEffect(SymbolKind.Symbol19);
					PlasticWrapSettings plasticWrapEffect = effect as PlasticWrapSettings;
					if (artisticPlasticWrap.Smoothness != null)
					{
						plasticWrapEffect.Smoothness = artisticPlasticWrap.Smoothness.Value;
					}
					if (artisticPlasticWrap.Transparancy != null)
					{
						(plasticWrapEffect as TransparencySettings).Transparency = ConvertPercentage(artisticPlasticWrap.Transparancy.Value);
					}
					break;

				case "artisticTexturizer":
					var artisticTexturizer = e as ArtisticTexturizer;
					effect = b.CreateEffect(SymbolKind.Symbol20);
					TexturizerSettings texturizerEffect = effect as TexturizerSettings;
					if (artisticTexturizer.Scaling != null)
					{
						texturizerEffect.Scaling = artisticTexturizer.Scaling.Value;
					}
					if (artisticTexturizer.Transparancy != null)
					{
						(texturizerEffect as TransparencySettings).Transparency = ConvertPercentage(artisticTexturizer.Transparancy.Value);
					}
					break;

				// This is the last artistic case. The kinds run from Symbol0 to Symbol21 in case
				// order, and Symbol22 is used further down by background removal.
				case "artisticWatercolorSponge":
					var artisticWatercolorSponge = e as ArtisticWatercolorSponge;
					effect = b.CreateEffect(SymbolKind.Symbol21);
					WatercolorSpongeSettings watercolorSpongeEffect = effect as WatercolorSpongeSettings;
					if (artisticWatercolorSponge.BrushSize != null)
					{
						watercolorSpongeEffect.BrushSize = artisticWatercolorSponge.BrushSize.Value;
					}
					if (artisticWatercolorSponge.Transparancy != null)
					{
						(watercolorSpongeEffect as TransparencySettings).Transparency = ConvertPercentage(artisticWatercolorSponge.Transparancy.Value);
					}
					break;

				// The adjustment cases differ from the artistic ones: they take no transparency.
				// All their values except colour temperature go through ConvertPercentage.
				case "brightnessContrast":
					var brightnessContrast = e as BrightnessContrast;
					// Symbol23 to Symbol26 serve the four adjustment effects, while Symbol22
					// belongs to backgroundRemoval at the end of the switch.
					effect = b.CreateEffect(SymbolKind.Symbol23);
					BrightnessContrastSettings brightnessContrastEffect = effect as BrightnessContrastSettings;
					if (brightnessContrast.Bright != null)
					{
						// Brightness and contrast are set independently, so either can be present
						// without the other.
						brightnessContrastEffect.Brightness = ConvertPercentage(brightnessContrast.Bright.Value);
					}
					if (brightnessContrast.Contrast != null)
					{
						brightnessContrastEffect.Contrast = ConvertPercentage(brightnessContrast.Contrast.Value);
					}
					break;

				case "colorTemperature":
					var colorTemperature = e as ColorTemperature;
					effect = b.CreateEffect(SymbolKind.Symbol24);
					ColorTemperatureSettings colorTemperatureEffect = effect as ColorTemperatureSettings;
					if (colorTemperature.ColorTemperatureValue != null)
					{
						// Temperature is copied unchanged. It is the only adjustment value that
						// does not pass through ConvertPercentage.
						colorTemperatureEffect.Temperature = colorTemperature.ColorTemperatureValue.Value;
					}
					break;

				case "saturation":
					var saturation = e as Saturation;
					effect = b.CreateEffect(SymbolKind.Symbol25);
					SaturationSettings saturationEffect = effect as SaturationSettings;
					if (saturation.SaturationAmount != null)
					{
						// The saturation amount uses the same ConvertPercentage step as the
						// transparency values above.
						saturationEffect.Amount = ConvertPercentage(saturation.SaturationAmount.Value);
					}
					break;

				case "sharpenSoften":
					var sharpenSoften = e as SharpenSoften;
					effect = b.CreateEffect(SymbolKind.Symbol26);
					SharpenSoftenSettings softEffect = effect as SharpenSoftenSettings;
					if (sharpenSoften.Amount != null)
					{
						// The amount goes through ConvertPercentage like the other adjustment
						// amounts, and is left untouched when the attribute is absent.
						softEffect.Amount = ConvertPercentage(sharpenSoften.Amount.Value);
					}
					break;

				// The attributes are not copied inline here, unlike in every other case.
				// ReadBackgroundRemoval receives the element and the settings and fills them.
				case "backgroundRemoval":
					var backgroundRemoval = e as BackgroundRemoval;
					effect = b.CreateEffect(SymbolKind.Symbol22);
					// The settings are passed even if the cast gives null, so
					// ReadBackgroundRemoval depends on CreateEffect returning
					// BackgroundRemovalSettings for Symbol22.
					this.ReadBackgroundRemoval(backgroundRemoval, effect as BackgroundRemovalSettings);
					break;
			}

			// Visibility is applied after the switch so that all cases share it. It runs only when
			// an effect was created and the visible attribute is set. Unknown effects and elements
			// without the attribute leave IsVisible as it was.
			if (effect != null && a.Visible != null)
				effect.IsVisible = a.Visible.Value;
		}
	}
}
