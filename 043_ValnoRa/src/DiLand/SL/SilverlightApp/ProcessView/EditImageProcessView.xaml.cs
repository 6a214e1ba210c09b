/*
 * Shows an image file with accumulated image corrections and lets the user place a fixed-ratio
 * crop rectangle over it. Named commands, bound to buttons through their CommandParameter, add to
 * or toggle values in the effects dictionary, and each change queues a full re-render from the
 * source file on the shared background JobProcessor, whose result is set on the UI thread. The
 * crop rectangle is the grid element positioned on MyCanvas, sized like the displayed image, so
 * canvas coordinates are image display pixels; thumbs, the mouse wheel and the rotate and reset
 * handlers move or resize it, keeping it inside cropTarget. WhenLoaded, which runs again on every
 * SizeChanged, must see a laid-out MyImage before crop methods that read cropTarget can work.
 * Callers read the result back through GetCommands, NewScale, the offset properties or
 * NewFixedCropRect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Imaging.ImageEffectServices;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.Base.Utils;
using System.Linq;
using ValnoRa.Base.Jobs;


namespace ValnoRa.DiLand.SL.SilverlightApp.ProcessView
{
	public partial class EditImageProcessView: IConfirmable, INotifyPropertyChanged
	{
		public static readonly DependencyProperty UpdatedBitmapSourceProperty
			= DependencyProperty.Register("UpdatedBitmapSource", typeof(BitmapSource), typeof(EditImageProcessView),
				null);

		/// <summary>
		/// Static, so one processor is shared by every instance; clearing its pending jobs in a
		/// constructor also drops renders queued by an earlier view.
		/// </summary>
		private static readonly JobProcessor processor = new JobProcessor();

		/// <summary>
		/// Crop aspect ratio as width to height; the fixed-rect constructor replaces it with the
		/// rectangle's own size and RotateCrop swaps its sides.
		/// </summary>
		private Size cropSize = new Size(3.0, 2.0);

		/// <summary>
		/// Display pixels added to or removed from the crop width per ZoomOut or ZoomIn step.
		/// </summary>
		private readonly double cropStep = 10.0;

		/// <summary>
		/// Accumulated value per effect; a value of 0 means no change and is left out by
		/// GetCommands.
		/// </summary>
		private readonly Dictionary<ImageEffect, double> effects = new Dictionary<ImageEffect, double>();

		private readonly string file;

		/// <summary>
		/// Smallest crop width and height in display pixels; resizes that go below it are ignored.
		/// </summary>
		private readonly double minSize = 10.0;

		private readonly CommandRegistry registry;

		/// <summary>
		/// Divides the crop size computed in WhenLoaded; NewScale reports it back unchanged while
		/// the grid is hidden.
		/// </summary>
		private readonly double scale;

		/// <summary>
		/// Offsets are percentages of the displayed image size stored negated: WhenLoaded turns -25
		/// on a 400 pixel wide image into X = 100.
		/// </summary>
		private readonly double xOffsetInPerc;

		private readonly double yOffsetInPerc;

		private readonly int rotation;

		/// <summary>
		/// Set to MyImage by WhenLoaded; ApplyNewCropRect and the corner thumb handler read its
		/// size, so they need WhenLoaded to have run first.
		/// </summary>
		private FrameworkElement cropTarget;

		/// <summary>
		/// Expressed in refCropSize coordinates; WhenLoaded maps it to display pixels and
		/// NewFixedCropRect maps the grid back.
		/// </summary>
		private Rect fixedCropRect;

		private bool hasFixedCropRect;

		/// <summary>
		/// WhenLoaded repeats on every size change, so this keeps thumb and button wiring to a
		/// single pass.
		/// </summary>
		private bool hasRegisteredThumbEvents;

		private Size refCropSize;

		public EditImageProcessView(string file, ImageCommand[] commands)
		{
			InitializeComponent();
			this.file = file;
			DataContext = this;
			registry = new CommandRegistry(this);
			AddCommands(registry);

			// Each EnqueueCommand call also queues a render; the clear below discards those so the
			// render queued further down is the one left.
			foreach(var command in commands)
				EnqueueCommand(command.Effect, command.Value);

			//Svuoto la coda di processamento
			processor.ClearPendingOperations();
			processor.Start();

			//Imposta la visibilita'
			MyImage.Visibility = Visibility.Collapsed;

			UpdatedBitmapSource = ImagingUtils.GetBitmapImage(file);

			//Produce l'immagine (e' in coda con priorita', quindi sara' la prima della coda)
			EnqueueUpdateImage();

			// Wheel input over the crop grid resizes the crop instead of scrolling.
			grid.MouseWheel += WhenMouseWheel;

			this.Unloaded += EditImageProcessView_Unloaded;

			//Quando la finestra di visualizzazione (tipo schermo) cambia le dimensioni, mando il messaggio
			this.SizeChanged += (ss, ee) => Dispatcher.InvokeAsync(() => WhenLoaded(this, null));
		}

		/// <summary>
		/// Crop list index 0 means apply the crop and 1 means none; the handler is subscribed
		/// before SelectedIndex is set so grid visibility follows the initial choice. With
		/// enableCropModes false the index is forced to 1 and the options are hidden whatever
		/// applyCrop says.
		/// </summary>
		public EditImageProcessView(string file, bool applyCrop, bool enableCropModes, Rect cropRect,
									Size refCropSize, ImageCommand[] commands): this(file, commands)
		{
			cropSize = new Size(cropRect.Width, cropRect.Height);
			fixedCropRect = cropRect;
			this.refCropSize = refCropSize;
			scale = 1;
			hasFixedCropRect = true;

			CropListBox.SelectionChanged += WhenCropListBoxSelectionChanged;

			CropOptions.Visibility = Visibility.Visible;
			if(applyCrop)
			{
				CropListBox.SelectedIndex = 0;
				CropOptions.Visibility = Visibility.Visible;
			}
			else
				CropListBox.SelectedIndex = 1;

			if(!enableCropModes)
			{
				CropListBox.SelectedIndex = 1;
				CropOptions.Visibility = Visibility.Collapsed;
			}
		}

		public EditImageProcessView(string file,
								  Size cropSize,
								  double xOffsetInPerc, double yOffsetInPerc,
								  double scale,
								  ImageCommand[] commands,
								  int rotation) : this(file, commands)
		{
			this.cropSize = cropSize;
			this.xOffsetInPerc = xOffsetInPerc;
			this.yOffsetInPerc = yOffsetInPerc;
			this.scale = scale;
			this.rotation = rotation;
			// With the grid hidden, NewScale returns this stored scale unchanged.
			if(scale < 1.0)
				grid.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Each CorrectionValue property returns the accumulated value or 0; NotifyCorrectionValues
		/// finds them by that name prefix through reflection, so new ones must keep it.
		/// </summary>
		public double CorrectionValueB
		{
			get { return GetOrDefault(ImageEffect.ContrastChangeBlue); }
		}

		public double CorrectionValueBrightness
		{
			get { return GetOrDefault(ImageEffect.Brightness); }
		}


		public double CorrectionValueContrast
		{
			get { return GetOrDefault(ImageEffect.Contrast); }
		}


		public double CorrectionValueG
		{
			get
			{
				return GetOrDefault(ImageEffect.ContrastChangeGreen);
			}
		}


		public double CorrectionValueGamma
		{
			get
			{
				return GetOrDefault(ImageEffect.Gamma);
			}
		}


		public double CorrectionValueR
		{
			get
			{
				return GetOrDefault(ImageEffect.ContrastChangeRed);
			}
		}


		public double CorrectionValueSaturation
		{
			get
			{
				return GetOrDefault(ImageEffect.Saturation);
			}
		}


		public double CorrectionValueSharpen
		{
			get
			{
				return GetOrDefault(ImageEffect.Sharpen);
			}
		}


		public double CorrectionValueSepia
		{
			get { return GetOrDefault(ImageEffect.Sepia); }
		}


		public double CorrectionValueBlackAndWhite
		{
			get { return GetOrDefault(ImageEffect.BlackAndWhite); }
		}

		public double CorrectionValueAutoContrast
		{
			get { return GetOrDefault(ImageEffect.AutoContrast); }
		}

		public double CorrectionValueRedEye
		{
			get { return GetOrDefault(ImageEffect.RedEyeCorrect); }
		}

		public double CorrectionValueAutoEnhance
		{
			get { return GetOrDefault(ImageEffect.AutoEnhance); }
		}

		public Rect NewFixedCropRect
		{
			get
			{
				// Index 1 is the no-crop choice.
				if(CropListBox.SelectedIndex == 1)
					return Rect.Empty;

				var area = new Rect(Canvas.GetLeft(grid), Canvas.GetTop(grid), grid.Width, grid.Height);
				// Same mapping as in WhenLoaded with source and target swapped, turning the grid's
				// display rectangle back into refCropSize coordinates.
				return SizeUtils.GetReducedRect(new Rect(0, 0, MyImage.ActualWidth, MyImage.ActualHeight),
										   new Rect(0, 0, refCropSize.Width, refCropSize.Height), area, false);
			}
		}

		public double NewScale
		{
			get
			{
				// If the inner rectangle computed for the image is 600 wide and the grid is 300
				// wide the result is 2; a grid wider than it still gives 1.
				Rect maxRect = SizeUtils.GetInnerRect(new Rect(0, 0, MyImage.ActualWidth, MyImage.ActualHeight), cropSize);
				var area = new Rect(Canvas.GetLeft(grid), Canvas.GetTop(grid), grid.Width, grid.Height);
				var newRect = SizeUtils.GetInnerRect(maxRect, cropSize);

				if (grid.Visibility == Visibility.Visible)
					return Math.Max(newRect.Width / area.Width, 1.0);

				return scale;
			}
		}

		public double NewXOffsetInPerc
		{
			get
			{
				var area = new Rect(Canvas.GetLeft(grid), Canvas.GetTop(grid), grid.Width, grid.Height);
				// Inverse of the offset mapping in WhenLoaded: grid X = 100 on a 400 wide image
				// gives -25.
				return -1*area.X*100/MyImage.ActualWidth;
			}
		}

		public double NewYOffsetInPerc
		{
			get
			{
				var area = new Rect(Canvas.GetLeft(grid), Canvas.GetTop(grid), grid.Width, grid.Height);
				return -1*area.Y*100/MyImage.ActualHeight;
			}
		}

		public BitmapSource UpdatedBitmapSource
		{
			get { return (BitmapSource) GetValue(UpdatedBitmapSourceProperty); }
			set { SetValue(UpdatedBitmapSourceProperty, value); }
		}

		#region IConfirmable Members

		#endregion

		public bool Confirm()
		{
			// Accepts unconditionally.
			return true;
		}

		/// <summary>
		/// Entries at 0 produce no command, so an effect toggled off or incremented back to 0
		/// leaves nothing; order follows dictionary enumeration.
		/// </summary>
		public List<ImageCommand> GetCommands()
		{
			List<ImageCommand> res = new List<ImageCommand>();
			foreach (var kvp in effects)
			{
				// se il valore è 0 non c'è alcuna variazione da apportare
				if (kvp.Value != 0)
					res.Add(new ImageCommand(kvp.Key, kvp.Value));
			}
			return res;
		}

		public void ZoomIn()
		{
			var area = new Rect(Canvas.GetLeft(grid), Canvas.GetTop(grid), grid.Width, grid.Height);
			// A smaller crop shows less of the image; ChangeCropWidth keeps the center and rejects
			// sizes under minSize.
			ChangeCropWidth(area.Width - cropStep);
		}

		public void ZoomOut()
		{
			var area = new Rect(Canvas.GetLeft(grid), Canvas.GetTop(grid), grid.Width, grid.Height);
			ChangeCropWidth(area.Width + cropStep);
		}

		/// <summary>
		/// Names are matched against button CommandParameter values by RegisterButtons. Increment
		/// and Decrement entries add plus or minus 1; entries whose effect is in EnqueueCommand's
		/// replace list toggle, so a Cancel entry removes the effect if present, and stores -1 if
		/// it was absent.
		/// </summary>
		private void AddCommands(CommandRegistry r)
		{
			r.Register("IncrementR", () => EnqueueCommand(ImageEffect.ContrastChangeRed, 1));
			r.Register("DecrementR", () => EnqueueCommand(ImageEffect.ContrastChangeRed, -1));
			r.Register("IncrementG", () => EnqueueCommand(ImageEffect.ContrastChangeGreen, 1));
			r.Register("DecrementG", () => EnqueueCommand(ImageEffect.ContrastChangeGreen, -1));
			r.Register("IncrementB", () => EnqueueCommand(ImageEffect.ContrastChangeBlue, 1));
			r.Register("DecrementB", () => EnqueueCommand(ImageEffect.ContrastChangeBlue, -1));

			r.Register("IncrementBrightness", () => EnqueueCommand(ImageEffect.Brightness, 1));
			r.Register("DecrementBrightness", () => EnqueueCommand(ImageEffect.Brightness, -1));
			r.Register("IncrementContrast", () => EnqueueCommand(ImageEffect.Contrast, 1));
			r.Register("DecrementContrast", () => EnqueueCommand(ImageEffect.Contrast, -1));
			r.Register("IncrementSaturation", () => EnqueueCommand(ImageEffect.Saturation, 1));
			r.Register("DecrementSaturation", () => EnqueueCommand(ImageEffect.Saturation, -1));
			r.Register("IncrementSharpen", () => EnqueueCommand(ImageEffect.Sharpen, 1));
			r.Register("DecrementSharpen", () => EnqueueCommand(ImageEffect.Sharpen, -1));
			r.Register("IncrementGamma", () => EnqueueCommand(ImageEffect.Gamma, 1));
			r.Register("DecrementGamma", () => EnqueueCommand(ImageEffect.Gamma, -1));

			r.Register("AutoColor", () => EnqueueCommand(ImageEffect.AutoColor, 1));
			r.Register("AutoContrast", () => EnqueueCommand(ImageEffect.AutoContrast, 1));
			r.Register("AutoLevels", () => EnqueueCommand(ImageEffect.AutoLevel, 1));
			r.Register("CancelAutoColor", () => EnqueueCommand(ImageEffect.AutoColor, -1));
			r.Register("CancelAutoContrast", () => EnqueueCommand(ImageEffect.AutoContrast, -1));
			r.Register("CancelAutoLevels", () => EnqueueCommand(ImageEffect.AutoLevel, -1));
			r.Register("AutoWhiteBalance", () => EnqueueCommand(ImageEffect.AutoWhiteBalance, 1));

			r.Register("BlackAndWhite", () => EnqueueCommand(ImageEffect.BlackAndWhite, 1));
			r.Register("Sepia", () => EnqueueCommand(ImageEffect.Sepia, 1));
			r.Register("RedEye", () => EnqueueCommand(ImageEffect.RedEyeCorrect, 1));
			r.Register("AutoEnhance", () => EnqueueCommand(ImageEffect.AutoEnhance, 1));

			r.Register("CancelEffects", CancelEffects);
		}

		/// <summary>
		/// GetAdaptedRect shrinks or shifts the candidate to stay within cropTarget, then the
		/// result is written to the grid's canvas position and size.
		/// </summary>
		private void ApplyNewCropRect(Rect candidateCropRect, bool save)
		{
			//La grandezza dell'immagine
			Rect imgRect = new Rect(0, 0, cropTarget. ActualWidth, cropTarget.ActualHeight);
			var adaptedCropRect = GetAdaptedRect(imgRect, candidateCropRect);

			var area = adaptedCropRect;

			Canvas.SetTop(grid, area.Top);
			Canvas.SetLeft(grid, area.Left);
			grid.Height = area.Height;
			grid.Width = area.Width;
		}

		private double CalcNewCropHeight(double newWidth)
		{
			// With a 3 by 2 ratio a width of 300 gives a height of 200.
			return (Convert.ToDouble(newWidth * cropSize.Height)/Convert.ToDouble(cropSize.Width));
		}

		private double CalcNewCropWidth(double newHeight)
		{
			return (Convert.ToDouble(newHeight * cropSize.Width)/Convert.ToDouble(cropSize.Height));
		}


		/// <summary>
		/// With no effects left, the render loads the source file unchanged.
		/// </summary>
		private void CancelEffects()
		{
			effects.Clear();
			EnqueueUpdateImage();
		}

		private Point CenterLocation(Rect oldRect, Size newSize)
		{
			// Returns the top-left corner that keeps the old center: old (0,0,100,100) with new
			// size 50 by 50 gives (25,25).
			return new Point
			{
				X = (oldRect.Left + oldRect.Right)/2 - newSize.Width/2,
				Y = (oldRect.Top + oldRect.Bottom)/2 - newSize.Height/2
			};
		}

		private void ChangeCropWidth(double newWidth)
		{
			var area = new Rect(Canvas.GetLeft(grid), Canvas.GetTop(grid), grid.Width, grid.Height);

			// Height always follows the aspect ratio, so only the width is passed in.
			double newHeight = CalcNewCropHeight(newWidth);

			if (newWidth < minSize || newHeight < minSize)
				return;

			Size newSize = new Size(newWidth, newHeight);
			var newLocation = CenterLocation(area, newSize);
			Rect newRect = new Rect(newLocation, newSize);
			ApplyNewCropRect(newRect, true);
		}

		private void EditImageProcessView_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Non-toggle effects accumulate: three IncrementBrightness and one DecrementBrightness
		/// leave 2. Effects in the replace list toggle: present ones are removed, absent ones are
		/// stored as diff. Sepia and BlackAndWhite also exclude each other.
		/// </summary>
		private void EnqueueCommand(ImageEffect effect, double diff)
		{
			bool bIncrement = true;

			List<ImageEffect> exclusiveEffectsFirst = new List<ImageEffect>() {ImageEffect.BlackAndWhite, ImageEffect.Sepia};
			if (exclusiveEffectsFirst.Contains(effect))
			{
				// ToList copies the entries so the dictionary can be changed inside the loop.
				foreach (var kvp in effects.ToList())
				{
					if (exclusiveEffectsFirst.Contains(kvp.Key))
					{
						// Requesting Sepia while BlackAndWhite is on removes BlackAndWhite; the
						// requested one, if present, is set to 0 so the block below finds and
						// removes it, turning it off.
						if (kvp.Key != effect)
							effects.Remove(kvp.Key);
						else
							effects[kvp.Key] = 0;

					}
				}
			}

			List<ImageEffect> replaceEffects = new List<ImageEffect>() {ImageEffect.AutoColor, ImageEffect.AutoContrast, ImageEffect.AutoLevel, ImageEffect.AutoWhiteBalance, ImageEffect.Sepia, ImageEffect.BlackAndWhite, ImageEffect.AutoEnhance, ImageEffect.RedEyeCorrect};
			if (replaceEffects.Contains(effect))
			{
				foreach (var kvp in effects.ToList())
				{
					if (effect == kvp.Key)
					{
						effects.Remove(kvp.Key);
						// A removed toggle is not re-added, which makes a second call switch the
						// effect off.
						bIncrement = false;
					}
				}
			}

			var supportService = ServiceManager.GetService<IImageEffectService>();
			var support = supportService.GetImageEffectSupport(effect);
			double currentValue;

			// Se e' un autoincremento, lo effettuo
			if (bIncrement)
			{
				currentValue = 0;
				// TryGetValue leaves 0 when the effect has no entry yet.
				effects.TryGetValue(effect, out currentValue);
				var newValue = effects[effect] = currentValue + diff;
			}

			// Every change re-renders from the source file with the whole accumulated list.
			EnqueueUpdateImage();
			NotifyCorrectionValues();
		}

		private void EnqueueUpdateImage()
		{
			// Only the latest state needs rendering, so queued jobs are dropped. The effects are
			// read here on the UI thread, which changes them, not by the job on the processor's
			// thread.
			var commands = GetCommands();
			processor.ClearPendingOperations();
			processor.Enqueue(new RelayJob(() =>
			{
				var imageSource = file;
				// The processed image is written next to the source with a .working extension.
				var destFile = Path.ChangeExtension(file, ".working");

				// With no commands the source file is loaded directly and no processing runs.
				if (commands.Count == 0)
					destFile = imageSource;
				else
					LeadtoolsImagingUtils.PrepareImage(imageSource, destFile, new ImageCorrection {Commands = commands.ToList()});

				// The job runs on the processor's thread, so the bitmap and the bound properties
				// are set through the application dispatcher.
				Application.Current.Dispatcher.InvokeAsync(() =>
				{
					// The view's rotation is applied when loading the rendered file.
					var bitmapSource = ImagingUtils.GetBitmapImage(destFile, rotation);

					UpdatedBitmapSource = bitmapSource;

					MyImage.Visibility = Visibility.Visible;

					UpdatedBitmapSource = bitmapSource;

					MyImage.Visibility = Visibility.Visible;

					NotifyCorrectionValues();
				});
			}));
		}

		/// <summary>
		/// A rectangle already inside maxRect is returned unchanged. If only one side is too large,
		/// that side becomes maxRect's and the other follows the aspect ratio, centered on the old
		/// center: max 400 by 300 and inner 450 by 200 at (0,50) with 3 by 2 become 400 by 266.67
		/// at (0,16.67).
		/// </summary>
		private Rect GetAdaptedRect(Rect maxRect, Rect innerRect)
		{
			if(maxRect.Contains(innerRect))
				return innerRect;

			if(innerRect.Height > maxRect.Height && innerRect.Width > maxRect.Width)
			{
				// Both sides too large: SizeUtils fits the rectangle's size into maxRect instead.
				return SizeUtils.GetInnerRect(maxRect, innerRect.Size, false);
			}
			else if(innerRect.Height > maxRect.Height)
			{
				double newH = maxRect.Height;
				double newW = CalcNewCropWidth(newH);

				var newPos = CenterLocation(innerRect, new Size(newW, newH));
				innerRect = new Rect(newPos.X, maxRect.Y, newW, newH);
			}
			else if(innerRect.Width > maxRect.Width)
			{
				double newW = maxRect.Width;
				double newH = CalcNewCropHeight(newW);

				var newPos = CenterLocation(innerRect, new Size(newW, newH));
				innerRect = new Rect(maxRect.X, newPos.Y, newW, newH);
			}

			var adaptedRect = innerRect;

			// The remaining steps shift the rectangle inside maxRect without resizing it;
			// innerRect and adaptedRect share the same size here.
			if(adaptedRect.X < maxRect.X)
				adaptedRect.X = maxRect.X;

			if(adaptedRect.Y < maxRect.Y)
				adaptedRect.Y = maxRect.Y;

			if(adaptedRect.Bottom > maxRect.Bottom)
				adaptedRect.Y = maxRect.Bottom - innerRect.Height;

			if(adaptedRect.Right > maxRect.Right)
				adaptedRect.X = maxRect.Right - innerRect.Width;

			return adaptedRect;
		}

		#region Correction Values

		private double GetOrDefault(ImageEffect effect)
		{
			double value;
			if (!effects.TryGetValue(effect, out value))
				value = 0;
			return value;
		}

		private void NotifyCorrectionValues()
		{
			// Raises a change for every readable CorrectionValue property, since any command may
			// change several values at once.
			foreach (var pi in GetType().GetProperties())
			{
				if (pi.CanRead && pi.Name.StartsWith("CorrectionValue"))
					OnPropertyChanged(pi.Name);
			}
		}

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName)
		{
			DelegateUtils.Invoke(PropertyChanged, this,
								   new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		private void RegisterButtons()
		{
			// Only buttons whose CommandParameter is a non-empty string are wired; it runs once
			// from WhenLoaded, so buttons added later are not wired.
			foreach (var button in this.GetVisualChildren<ButtonBase>())
			{
				string command = button.CommandParameter as string;
				if (!string.IsNullOrEmpty(command))
					button.Click += (sender, e) => registry.Execute(command);
			}
		}

		private void ResetCrop(object sender, RoutedEventArgs e)
		{
			// Fits the crop ratio to the displayed image size before SizeUtils builds the inner
			// rectangle.
			var adaptedCropSize = SizeUtils.GetAdjustedSize(cropSize, new Size(MyImage.ActualWidth, MyImage.ActualHeight));
			Rect region = new Rect(0, 0, MyImage.ActualWidth, MyImage.ActualHeight);
			Rect innerRect = SizeUtils.GetInnerRect(region, adaptedCropSize);
			ApplyNewCropRect(innerRect, true);
		}

		private void RotateCrop(object sender, RoutedEventArgs e)
		{
			// A 3 by 2 ratio becomes 2 by 3, refitted inside the current grid area.
			cropSize = new Size(cropSize.Height, cropSize.Width);
			Rect areaRect = new Rect(Canvas.GetLeft(grid), Canvas.GetTop(grid), grid.Width, grid.Height);
			Rect innerRect = SizeUtils.GetInnerRect(areaRect, cropSize);

			ApplyNewCropRect(innerRect, true);
		}

		#region Handlers

		private void WhenCornerThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			var area = new Rect(Canvas.GetLeft(grid), Canvas.GetTop(grid), grid.Width, grid.Height);

			Thumb t = (Thumb) sender;
			Rect newArea = area;
			double newWidth = newArea.Width;
			double newHeight = newArea.Height;

			// direzioni possibili
			int stretchH = 1;
			int stretchV = 1;
			if (t.VerticalAlignment == VerticalAlignment.Top)
			{
				if(t.HorizontalAlignment == HorizontalAlignment.Left)
				{
					stretchH = 1;
					stretchV = 1;
				}
				else if(t.HorizontalAlignment == HorizontalAlignment.Center)
				{
					stretchH = 0;
					stretchV = 1;
				}
				else if(t.HorizontalAlignment == HorizontalAlignment.Right)
				{
					stretchH = -1;
					stretchV = 1;
				}
			}
			else if (t.VerticalAlignment == VerticalAlignment.Center)
			{
				if (t.HorizontalAlignment == HorizontalAlignment.Left)
				{
					stretchH = 1;
					stretchV = 0;
				}
				else if (t.HorizontalAlignment == HorizontalAlignment.Center)
				{
				}
				else if (t.HorizontalAlignment == HorizontalAlignment.Right)
				{
					stretchH = -1;
					stretchV = 0;
				}
			}
			else if (t.VerticalAlignment == VerticalAlignment.Bottom)
			{
				if (t.HorizontalAlignment == HorizontalAlignment.Left)
				{
					stretchH = 1;
					stretchV = -1;
				}
				else if (t.HorizontalAlignment == HorizontalAlignment.Center)
				{
					stretchH = 0;
					stretchV = -1;
				}
				else if (t.HorizontalAlignment == HorizontalAlignment.Right)
				{
					stretchH = -1;
					stretchV = -1;
				}
			}

			// Assumo che uno dei due camponi sia zero, come accade nel'orientamento
			// verticale o orizzontale
			if (stretchH == 0)
			{
				newHeight = newArea.Height - e.VerticalChange * stretchV;
				newWidth = CalcNewCropWidth(newHeight);
			}
			else if (stretchV == 0)
			{
				newWidth = newArea.Width - e.HorizontalChange * stretchH;
				newHeight = CalcNewCropHeight(newWidth);
			}
			else
			{
				// Effetto aggancio
				double propWidth = newArea.Width - e.HorizontalChange * stretchH;
				double propHeight = newArea.Height - e.VerticalChange * stretchV;

				propWidth = propWidth>minSize ? propWidth : minSize;
				propHeight = propHeight>minSize ? propHeight : minSize;
				var newSize = SizeUtils.GetInnerSize(cropSize, new Size(propWidth, propHeight));

				newWidth = newSize.Width;
				newHeight = newSize.Height;
			}

			if (newHeight < minSize || newWidth < minSize)
				return;

			// Moves the origin so the edge opposite the thumb stays put; edge-middle thumbs keep
			// the crossing axis centered.
			if (t.VerticalAlignment == VerticalAlignment.Top)
			{
				if (t.HorizontalAlignment == HorizontalAlignment.Left)
				{
					newArea.X = newArea.X + (newArea.Width - newWidth);
					newArea.Y = newArea.Y + (newArea.Height - newHeight);
				}
				else if (t.HorizontalAlignment == HorizontalAlignment.Center)
				{
					newArea.X = newArea.X + (newArea.Width - newWidth)/2;
					newArea.Y = newArea.Y + (newArea.Height - newHeight);
				}
				else if (t.HorizontalAlignment == HorizontalAlignment.Right)
				{
					newArea.Y = newArea.Y + (newArea.Height - newHeight);
				}
			}
			else if (t.VerticalAlignment == VerticalAlignment.Center)
			{
				if (t.HorizontalAlignment == HorizontalAlignment.Left)
				{
					newArea.X = newArea.X + (newArea.Width - newWidth);
					newArea.Y = newArea.Y + (newArea.Height - newHeight)/2;
				}
				else if (t.HorizontalAlignment == HorizontalAlignment.Center)
				{
				}
				else if (t.HorizontalAlignment == HorizontalAlignment.Right)
				{
					newArea.Y = newArea.Y + (newArea.Height - newHeight)/2;
				}
			}
			else if (t.VerticalAlignment == VerticalAlignment.Bottom)
			{
				if (t.HorizontalAlignment == HorizontalAlignment.Left)
				{
					newArea.X = newArea.X + (newArea.Width - newWidth);
				}
				else if (t.HorizontalAlignment == HorizontalAlignment.Center)
				{
					newArea.X = newArea.X + (newArea.Width - newWidth)/2;
				}
				else if (t.HorizontalAlignment == HorizontalAlignment.Right)
				{
				}
			}

			newArea.Width = newWidth;
			newArea.Height = newHeight;

			Rect imgRect = new Rect(0, 0, cropTarget.ActualWidth, cropTarget.ActualHeight);

			// A step that would leave the image is ignored, not clamped as in ApplyNewCropRect.
			if (imgRect.Contains(newArea))
			{
				Canvas.SetLeft(grid, newArea.X);
				Canvas.SetTop(grid, newArea.Y);
				grid.Width = newArea.Width;
				grid.Height = newArea.Height;
			}
		}

		private void WhenCropListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var lb = (ListBox) sender;
			// Index 0 shows the crop grid and its options; any other index hides them.
			if (lb.SelectedIndex == 0)
			{
				ApplyCropOptions.Visibility = Visibility.Visible;
				grid.Visibility = Visibility.Visible;
			}
			else
			{
				ApplyCropOptions.Visibility = Visibility.Collapsed;
				grid.Visibility = Visibility.Collapsed;
			}
		}


		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			// Nothing can be laid out until MyImage has a width.
			if(MyImage.ActualWidth <= 0)
				return;

			cropTarget = MyImage;

			Rect area;

			if (!hasFixedCropRect)
			{
				//Copia dell'immagine corrente
				area = SizeUtils.GetInnerRect(new Rect(0, 0, MyImage.ActualWidth, MyImage.ActualHeight), cropSize);
				// A scale of 2 halves the crop's width and height.
				area.Width /= scale;
				area.Height /= scale;
				area.X = -1 * xOffsetInPerc/100*cropTarget.ActualWidth;
				area.Y = -1 * yOffsetInPerc/100*cropTarget.ActualHeight;
			}
			else
				area = SizeUtils.GetReducedRect(new Rect(0, 0, refCropSize.Width, refCropSize.Height),
						new Rect(0, 0, MyImage.ActualWidth, MyImage.ActualHeight), fixedCropRect, false);

			grid.Width = area.Width;
			grid.Height = area.Height;

			// Sizing the canvas to the image makes canvas coordinates equal image display pixels.
			MyCanvas.Width = MyImage.ActualWidth;
			MyCanvas.Height = MyImage.ActualHeight;

			Canvas.SetTop(grid, area.Y);
			Canvas.SetLeft(grid, area.X);

			if (hasRegisteredThumbEvents == false)
			{
				hasRegisteredThumbEvents = true;
				foreach (var hooh in grid.Children)
				{
					var t = hooh as Thumb;
					// Only thumbs without a Tag get the resize handler.
					if (t != null && t.Tag == null)
						t.DragDelta += WhenCornerThumbDragDelta;
				}

				RegisterButtons();

				//Faccio partire il thread
				processor.Start();
			}
		}

		private void WhenMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (e.Delta < 0)
			{
				// A negative delta shrinks the crop and a positive one enlarges it; marking the
				// event handled stops it from routing to ancestor elements.
				ZoomIn();
			}
			else
			{
				ZoomOut();
			}
			e.Handled = true;
		}

		private void WhenMoveCropThumbDragDelta(object sender, DragDeltaEventArgs e)
		{
			var area = new Rect(Canvas.GetLeft(grid), Canvas.GetTop(grid), grid.Width, grid.Height);

			var newRect = area;
			newRect.X += e.HorizontalChange;
			newRect.Y += e.VerticalChange;

			// ApplyNewCropRect pins the rectangle to the image edge when the drag would carry it
			// outside.
			ApplyNewCropRect(newRect, true);
		}

		#endregion
	}
}
