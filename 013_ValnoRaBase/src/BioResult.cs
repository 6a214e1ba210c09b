using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace ValnoRa.Base
{
	/// <summary>
	/// Property names must match the keys the detection tool outputs, because BioDetector fills
	/// them by reflection and name.
	/// </summary>
	public class BioResult
	{
		/// <summary>
		/// Manual steps start as Passed, so they are not treated as errors until something sets
		/// them otherwise.
		/// </summary>
		public BioResult()
		{
			Warnings = new List<string>();
			ManualRotation = BioResultError.Passed;
			ManualCrop = BioResultError.Passed;
		}

		/// <summary>
		/// Media colore del background.
		/// </summary>
		[DisplayName]
		public Color BackgroundAverageColor { get; set; }

		/// <summary>
		/// DisplayName is applied with no text, so the display name is an empty string. Here it
		/// acts only as a marker on the properties that carry it.
		/// </summary>
		[DisplayName]
		public int BackgroundDelta { get; set; }

		[DisplayName]
		public BioResultError BackgroundError { get; set; }

		[DisplayName]
		public Color BackgroundExpectedColor { get; set; }

		[DisplayName]
		public int BackgroundUniformity { get; set; }

		[DisplayName]
		public BioResultError BackgroundUniformityError { get; set; }

		public int BeardConfidence { get; set; }

		public Size BioReducedSize { get; set; }

		public int BlinkConfidence { get; set; }

		[DisplayName]
		public BioResultError BlinkError { get; set; }

		public string Commands { get; set; }

		[DisplayName]
		public int Contrast { get; set; }

		public Rect CropRect { get; set; }

		public int DarkGlassesConfidence { get; set; }

		[DisplayName]
		public BioResultError DarkGlassesError { get; set; }

		[DisplayName]
		public BioResultError ExpressionError { get; set; }

		[DisplayName]
		public int FaceDarknessConfidence { get; set; }

		public double FeaturePointsMaxX { get; set; }
		public double FeaturePointsMaxY { get; set; }
		public double FeaturePointsMinX { get; set; }
		public double FeaturePointsMinY { get; set; }

		public int GlassesConfidence { get; set; }

		[DisplayName]
		public BioResultError GlassesError { get; set; }

		public int GlassesReflectionConfidence { get; set; }

		[DisplayName]
		public BioResultError GlassesReflectionError { get; set; }

		[DisplayName]
		public int GrayscaleDensity { get; set; }

		/// <summary>
		/// Confidenza rilevazione del cappello indossato.
		/// </summary>
		public int HatConfidence { get; set; }

		/// <summary>
		/// Regola NON rispettata: "L'uniformità dello sfondo è troppo scarsa.".
		/// </summary>
		[DisplayName]
		public bool IcaoBackgroundUniformity { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Uno o entrambi gli occhi sono chiusi.".
		/// </summary>
		public bool IcaoBlink { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Rilevati occhiali da sole/oscuri.".
		/// </summary>
		public bool IcaoDarkGlasses { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Il volto presenta espressioni anomale.".
		/// </summary>
		public bool IcaoExpression { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Il volto è troppo scuro.".
		/// </summary>
		public bool IcaoFaceDarkness { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Impossibile rilevare punti del volto.".
		/// </summary>
		public bool IcaoFaceNotDetected { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Riflesso sugli occhiali.".
		/// </summary>
		public bool IcaoGlassesReflection { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Immagine bianco e nero incompleta.".
		/// </summary>
		public bool IcaoGrayscaleDensity { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Soggetto troppo distratto.".
		/// </summary>
		public bool IcaoLookingAway { get; set; }

		/// <summary>
		/// Regola NON rispettata: "La bocca deve essere chiusa.".
		/// </summary>
		public bool IcaoMouthOpen { get; set; }

		/// <summary>
		/// Regola NON rispettata: "La testa è inclinata verso il basso.".
		/// </summary>
		public bool IcaoPitchDown { get; set; }

		/// <summary>
		/// Regola NON rispettata: "La testa è inclinata verso l'alto.".
		/// </summary>
		public bool IcaoPitchUp { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Rilevata pixelazione.".
		/// </summary>
		public bool IcaoPixelation { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Rilevato occhio rosso.".
		/// </summary>
		public bool IcaoRedEye { get; set; }

		/// <summary>
		/// Regola NON rispettata: "La testa è inclinata verso sinistra.".
		/// </summary>
		public bool IcaoRollLeft { get; set; }

		/// <summary>
		/// Regola NON rispettata: "La testa è inclinata verso destra.".
		/// </summary>
		public bool IcaoRollRight { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Scarso livello di saturazione.".
		/// </summary>
		public bool IcaoSaturation { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Immagine non nitida.".
		/// </summary>
		public bool IcaoSharpness { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Rilevato riflesso sulla pelle.".
		/// </summary>
		public bool IcaoSkinReflection { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Il soggetto è troppo spostato verso Est.".
		/// </summary>
		public bool IcaoTooEast { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Non hai inquadrato la testa da vicino.".
		/// </summary>
		public bool IcaoTooFar { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Non hai inquadrato sufficentemente il viso.".
		/// </summary>
		public bool IcaoTooNear { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Il soggetto è troppo spostato verso Nord.".
		/// </summary>
		public bool IcaoTooNorth { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Il soggetto è troppo spostato verso Sud.".
		/// </summary>
		public bool IcaoTooSouth { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Il soggetto è troppo spostato verso Ovest.".
		/// </summary>
		public bool IcaoTooWest { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Il tono della pelle non è naturale.".
		/// </summary>
		public bool IcaoUnnaturalSkinTone { get; set; }

		/// <summary>
		/// Regola NON rispettata: "Immagine sovra-esposta.".
		/// </summary>
		public bool IcaoWashedOut { get; set; }

		/// <summary>
		/// Regola NON rispettata: "La testa è girata verso sinistra.".
		/// </summary>
		public bool IcaoYawLeft { get; set; }

		/// <summary>
		/// Regola NON rispettata: "La testa è girata verso destra.".
		/// </summary>
		public bool IcaoYawRight { get; set; }

		/// <summary>
		/// Percorso dell'immagine elaborata.
		/// </summary>
		public string ImagePath { get; set; }

		[DisplayName]
		public bool IsCropOutOfBounds { get; set; }

		// NOTE: NON ELIMINARE MAI E POI MAI PERCHE' SONO USATE DA XSLT PER CONSEGUENZE ErrorSummary
		public bool IsCropOutOfBoundsError { get; set; }

		public Point LeftEyeCenterPoint { get; set; }

		[DisplayName]
		public int LeftRightBackgroundDeltaDifference { get; set; }

		[DisplayName]
		public int LookingAwayConfidence { get; set; }

		/// <summary>
		/// Defaults to Passed in the constructor, not to the first enum value.
		/// </summary>
		public BioResultError ManualCrop { get; set; }

		public BioResultError ManualRotation { get; set; }
		public bool MaybeIsCropOutOfBounds { get; set; }

		[DisplayName]
		public int MouthOpenConfidence { get; set; }

		[DisplayName]
		public BioResultError MouthOpenError { get; set; }

		public int MustacheConfidence { get; set; }

		[DisplayName]
		public int Noise { get; set; }

		/// <summary>
		/// Altezza dell'immagine originaria analizzata in pixel.
		/// La dimensione è misurata su l'immagine quanto sossibile ridotta del fattore <see cref="C3SSetting.BioTDReducedRatio"/>.
		/// </summary>
		public int OriginalImageHeight { get; set; }

		/// <summary>
		/// Larghezza dell'immagine originaria analizzata in pixel.
		/// La dimensione è misurata su l'immagine quanto sossibile ridotta del fattore <see cref="C3SSetting.BioTDReducedRatio"/>.
		/// </summary>
		public int OriginalImageWidth { get; set; }

		[DisplayName]
		public float Pitch { get; set; }

		[DisplayName]
		public int PixelationConfidence { get; set; }

		[DisplayName]
		public int Quality { get; set; }

		[DisplayName]
		public BioResultError QualityError { get; set; }

		[DisplayName]
		public int RedEyeConfidence { get; set; }

		[DisplayName]
		public BioResultError RedEyeError { get; set; }

		public Point RightEyeCenterPoint { get; set; }

		public float Roll { get; set; }

		[DisplayName]
		public BioResultError RotationError { get; set; }

		[DisplayName]
		public int Saturation { get; set; }

		[DisplayName]
		public int Sharpness { get; set; }

		[DisplayName]
		public int SkinReflectionConfidence { get; set; }

		[DisplayName]
		public BioResultError SkinReflectionError { get; set; }

		/// <summary>
		/// No tool output can fill this, because an Exception has no string converter. Only code
		/// can set it.
		/// </summary>
		public Exception TaskException { get; set; }

		/// <summary>
		/// Filled from the tool's output. TaskStatusOk is derived from it afterwards.
		/// </summary>
		public string TaskStatus { get; set; }

		/// <summary>
		/// Overwritten by Detect after mapping, so any value the tool sends for this key is lost.
		/// </summary>
		public bool TaskStatusOk { get; set; }

		[DisplayName]
		public int UnnaturalSkinToneConfidence { get; set; }

		[DisplayName]
		public double UsedEyesDistanceFromBottom { get; set; }

		[DisplayName]
		public double UsedFaceHeight { get; set; }

		/// <summary>
		/// The setter is private, so the list from the constructor is the only instance. Callers
		/// add to it and never replace it.
		/// </summary>
		public List<string> Warnings { get; private set; }

		public int WashedOutConfidence { get; set; }

		public float Yaw { get; set; }

		public bool YawLeft { get; set; }

		public bool YawRight { get; set; }

		/// <summary>
		/// Writes each readable property but the collections, in invariant form, under its name.
		/// </summary>
		public void SaveToIni(string section, Org.Mentalis.Files.IniReader ini)
		{
			foreach (var property in GetType().GetProperties())
			{
				var value = property.GetValue(this, null);
				if (value != null && !(value is System.Collections.ICollection))
					ini.Write(section, property.Name, TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value));
			}
		}
	}
}
