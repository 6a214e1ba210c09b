using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows;
using Size = System.Windows.Size;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.Library.Helpers;
using Xunit;

namespace DiLandLibrary.Tests
{
	/// <summary>
	/// Mono has no WPF, and the repository and the products hold or name WPF types (an image cache,
	/// brushes, elements) beside what the tests use. When Mono asks for those assemblies, empty types
	/// of those names stand in.
	/// </summary>
	internal static class WpfStandIns
	{
		/// <summary>
		/// The getters code reaches even where its branch never runs (Mono resolves every member a
		/// method names when it compiles it): declaring type, return type ("static " for a static
		/// getter), names. Each returns the default value.
		/// </summary>
		private static readonly string[][] getters =
		{
			new[] { "System.Windows.Media.Colors", "static System.Windows.Media.Color", "Black", "White", "Transparent", "Red", "Gray" },
			new[] { "System.Windows.Media.SolidColorBrush", "System.Windows.Media.Color", "Color" },
			new[] { "System.Windows.Media.FontFamily", "System.String", "Source" },
			new[] { "System.Windows.Thickness", "System.Double", "Left", "Top", "Right", "Bottom" },
		};

		internal static void Register()
		{
		}

		static WpfStandIns()
		{
			var types = new Dictionary<string, TypeBuilder>();
			Define("PresentationCore", "c:System.Windows.DataObject c:System.Windows.Documents.DocumentPage c:System.Windows.Documents.DocumentPaginator i:System.Windows.Documents.IDocumentPaginatorSource c:System.Windows.DragDrop e:System.Windows.DragDropEffects c:System.Windows.DragEventArgs s:System.Windows.Duration e:System.Windows.FlowDirection s:System.Windows.FontStretch s:System.Windows.FontStyle c:System.Windows.FontStyleConverter c:System.Windows.FontStyles s:System.Windows.FontWeight c:System.Windows.FontWeightConverter c:System.Windows.FontWeights i:System.Windows.IDataObject i:System.Windows.IInputElement c:System.Windows.Input.ApplicationCommands c:System.Windows.Input.CanExecuteRoutedEventArgs c:System.Windows.Input.CanExecuteRoutedEventHandler c:System.Windows.Input.CommandBinding c:System.Windows.Input.CommandBindingCollection c:System.Windows.Input.CommandManager c:System.Windows.Input.Cursor c:System.Windows.Input.Cursors c:System.Windows.Input.ExecutedRoutedEventArgs c:System.Windows.Input.ExecutedRoutedEventHandler c:System.Windows.Input.InputBinding c:System.Windows.Input.InputBindingCollection c:System.Windows.Input.InputGesture c:System.Windows.Input.InputManager c:System.Windows.Input.KeyEventArgs c:System.Windows.Input.KeyEventHandler c:System.Windows.Input.KeyGesture c:System.Windows.Input.Keyboard c:System.Windows.Input.ManipulationDelta c:System.Windows.Input.ManipulationDeltaEventArgs c:System.Windows.Input.ManipulationStartingEventArgs c:System.Windows.Input.Mouse c:System.Windows.Input.MouseButtonEventArgs c:System.Windows.Input.MouseButtonEventHandler e:System.Windows.Input.MouseButtonState c:System.Windows.Input.MouseDevice c:System.Windows.Input.MouseEventArgs c:System.Windows.Input.MouseEventHandler c:System.Windows.Input.MouseWheelEventArgs c:System.Windows.Input.MouseWheelEventHandler c:System.Windows.Input.RoutedCommand c:System.Windows.Input.RoutedUICommand c:System.Windows.Input.Tablet c:System.Windows.Input.TabletDeviceCollection c:System.Windows.Markup.XmlLanguage c:System.Windows.Media.Animation.AnimationTimeline c:System.Windows.Media.Animation.DoubleAnimation c:System.Windows.Media.Animation.Timeline c:System.Windows.Media.Animation.TimelineCollection c:System.Windows.Media.Animation.TimelineGroup e:System.Windows.Media.BitmapScalingMode c:System.Windows.Media.Brush c:System.Windows.Media.BrushConverter c:System.Windows.Media.Brushes s:System.Windows.Media.Color c:System.Windows.Media.ColorContext c:System.Windows.Media.DoubleCollection c:System.Windows.Media.Effects.DropShadowEffect c:System.Windows.Media.Effects.Effect c:System.Windows.Media.Effects.ShaderEffect c:System.Windows.Media.FontFamily c:System.Windows.Media.Fonts c:System.Windows.Media.FormattedText c:System.Windows.Media.GeneralTransform c:System.Windows.Media.GradientBrush c:System.Windows.Media.GradientStop c:System.Windows.Media.GradientStopCollection c:System.Windows.Media.ImageBrush c:System.Windows.Media.ImageSource e:System.Windows.Media.Imaging.BitmapCacheOption e:System.Windows.Media.Imaging.BitmapCreateOptions c:System.Windows.Media.Imaging.BitmapDecoder c:System.Windows.Media.Imaging.BitmapEncoder c:System.Windows.Media.Imaging.BitmapFrame c:System.Windows.Media.Imaging.BitmapImage c:System.Windows.Media.Imaging.BitmapPalette c:System.Windows.Media.Imaging.BitmapSource c:System.Windows.Media.Imaging.BmpBitmapEncoder c:System.Windows.Media.Imaging.ColorConvertedBitmap c:System.Windows.Media.Imaging.CroppedBitmap c:System.Windows.Media.Imaging.FormatConvertedBitmap c:System.Windows.Media.Imaging.JpegBitmapEncoder c:System.Windows.Media.Imaging.PngBitmapEncoder c:System.Windows.Media.Imaging.RenderTargetBitmap c:System.Windows.Media.Imaging.TransformedBitmap c:System.Windows.Media.Imaging.WriteableBitmap c:System.Windows.Media.LanguageSpecificStringDictionary c:System.Windows.Media.LinearGradientBrush s:System.Windows.Media.PixelFormat c:System.Windows.Media.PixelFormats c:System.Windows.Media.RectangleGeometry c:System.Windows.Media.RenderOptions c:System.Windows.Media.RotateTransform c:System.Windows.Media.ScaleTransform c:System.Windows.Media.SkewTransform c:System.Windows.Media.SolidColorBrush e:System.Windows.Media.Stretch c:System.Windows.Media.TileBrush c:System.Windows.Media.Transform c:System.Windows.Media.Typeface c:System.Windows.Media.Visual c:System.Windows.Media.VisualBrush c:System.Windows.Media.VisualCollection c:System.Windows.Media.VisualTreeHelper c:System.Windows.RoutedEvent c:System.Windows.RoutedEventArgs c:System.Windows.RoutedEventHandler e:System.Windows.TextAlignment e:System.Windows.TextTrimming e:System.Windows.TextWrapping c:System.Windows.UIElement c:System.Windows.UIPropertyMetadata e:System.Windows.Visibility c:System.Windows.Media.ColorConverter c:System.Windows.Media.Colors", types);
			Define("PresentationFramework", "c:Microsoft.Win32.CommonDialog c:Microsoft.Win32.FileDialog c:Microsoft.Win32.OpenFileDialog c:System.ComponentModel.DesignerProperties c:System.Windows.Application c:System.Windows.Controls.Border c:System.Windows.Controls.Button c:System.Windows.Controls.Canvas c:System.Windows.Controls.ColumnDefinition c:System.Windows.Controls.ColumnDefinitionCollection c:System.Windows.Controls.ContentControl c:System.Windows.Controls.ContentPresenter c:System.Windows.Controls.ContextMenu c:System.Windows.Controls.Control c:System.Windows.Controls.Decorator e:System.Windows.Controls.Dock c:System.Windows.Controls.DockPanel c:System.Windows.Controls.Grid c:System.Windows.Controls.Image c:System.Windows.Controls.ItemCollection c:System.Windows.Controls.ItemsControl c:System.Windows.Controls.ListBox e:System.Windows.Controls.Orientation c:System.Windows.Controls.Panel c:System.Windows.Controls.Primitives.ButtonBase c:System.Windows.Controls.Primitives.DragCompletedEventArgs c:System.Windows.Controls.Primitives.DragCompletedEventHandler c:System.Windows.Controls.Primitives.DragDeltaEventArgs c:System.Windows.Controls.Primitives.DragDeltaEventHandler c:System.Windows.Controls.Primitives.DragStartedEventArgs c:System.Windows.Controls.Primitives.DragStartedEventHandler e:System.Windows.Controls.Primitives.PlacementMode c:System.Windows.Controls.Primitives.Thumb c:System.Windows.Controls.Primitives.UniformGrid c:System.Windows.Controls.PrintDialog c:System.Windows.Controls.RowDefinition c:System.Windows.Controls.RowDefinitionCollection c:System.Windows.Controls.ScrollViewer c:System.Windows.Controls.Slider c:System.Windows.Controls.StackPanel c:System.Windows.Controls.TextBlock c:System.Windows.Controls.UIElementCollection c:System.Windows.Controls.UserControl c:System.Windows.Controls.Viewbox c:System.Windows.Controls.Viewport3D c:System.Windows.Controls.WebBrowser c:System.Windows.Controls.WrapPanel c:System.Windows.Data.Binding i:System.Windows.Data.IMultiValueConverter i:System.Windows.Data.IValueConverter c:System.Windows.Documents.Adorner c:System.Windows.Documents.AdornerLayer c:System.Windows.Documents.Inline c:System.Windows.Documents.InlineCollection c:System.Windows.Documents.LineBreak c:System.Windows.Documents.Run c:System.Windows.Documents.TextElement c:System.Windows.FrameworkElement c:System.Windows.FrameworkPropertyMetadata s:System.Windows.GridLength e:System.Windows.GridUnitType e:System.Windows.HorizontalAlignment c:System.Windows.Interop.WindowInteropHelper e:System.Windows.LineStackingStrategy c:System.Windows.LogicalTreeHelper c:System.Windows.Markup.ParserContext c:System.Windows.Markup.XamlReader c:System.Windows.Markup.XamlWriter c:System.Windows.Markup.XmlnsDictionary c:System.Windows.Media.Animation.Storyboard c:System.Windows.MessageBox e:System.Windows.MessageBoxButton e:System.Windows.MessageBoxImage e:System.Windows.MessageBoxResult c:System.Windows.PropertyPath c:System.Windows.ResourceDictionary c:System.Windows.Resources.StreamResourceInfo c:System.Windows.Shapes.Ellipse c:System.Windows.Shapes.Line c:System.Windows.Shapes.Rectangle c:System.Windows.Shapes.Shape c:System.Windows.SizeChangedEventArgs c:System.Windows.SizeChangedEventHandler c:System.Windows.Style c:System.Windows.SystemParameters s:System.Windows.Thickness e:System.Windows.VerticalAlignment c:System.Windows.VisualState c:System.Windows.VisualStateGroup c:System.Windows.Window", types);
			foreach (var getter in getters)
			{
				bool isStatic = getter[1].StartsWith("static ");
				string returnName = getter[1].Replace("static ", "");
				Type returns = Type.GetType(returnName) ?? types[returnName];
				foreach (var name in getter.Skip(2))
				{
					var method = types[getter[0]].DefineMethod("get_" + name, MethodAttributes.Public | MethodAttributes.SpecialName | (isStatic ? MethodAttributes.Static : 0), returns, Type.EmptyTypes);
					var il = method.GetILGenerator();
					var local = il.DeclareLocal(returns);
					il.Emit(OpCodes.Ldloca, local);
					il.Emit(OpCodes.Initobj, returns);
					il.Emit(OpCodes.Ldloc, local);
					il.Emit(OpCodes.Ret);
					types[getter[0]].DefineProperty(name, PropertyAttributes.None, returns, Type.EmptyTypes).SetGetMethod(method);
				}
			}
			foreach (var type in types.Values)
				type.CreateType();
		}

		/// <summary>Types as "kind:name", the kind c(lass), s(truct), e(num) or i(nterface).</summary>
		private static void Define(string name, string names, Dictionary<string, TypeBuilder> types)
		{
			var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run);
			var module = assembly.DefineDynamicModule(name);
			foreach (var type in names.Split(' '))
			{
				string typeName = type.Substring(2);
				switch (type[0])
				{
					case 'e': module.DefineEnum(typeName, TypeAttributes.Public, typeof(int)).CreateType(); break;
					case 's': types[typeName] = module.DefineType(typeName, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.SequentialLayout, typeof(ValueType)); break;
					case 'i': types[typeName] = module.DefineType(typeName, TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract); break;
					// A converter is used through TypeConverter's methods.
					default: types[typeName] = module.DefineType(typeName, TypeAttributes.Public, typeName.EndsWith("Converter") ? typeof(System.ComponentModel.TypeConverter) : typeof(object)); break;
				}
			}
			AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => e.Name.StartsWith(name + ",") ? assembly : null;
		}
	}

	/// <summary>
	/// The repository of the kiosk (#17): a new SQLite repository in a temp folder, orders kept,
	/// found, deleted and purged through it, its backup and the automatic restore.
	/// </summary>
	[Collection("DiLand domain")]
	public class RepositoryTests
	{
		private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

		static RepositoryTests()
		{
			WpfStandIns.Register();
		}

		private DiLandRepository Connect()
		{
			var repository = new DiLandRepository(Path.Combine(folder, "Data"), Path.Combine(folder, "Cache"));
			DiLandRepository.Current = repository;
			repository.Connect(true, true, false);
			return repository;
		}

		/// <summary>An order of one print line with two photos drawn here and a page.</summary>
		private static int CreateOrder(string endUser)
		{
			using (var uow = new UnitOfWork())
			{
				var order = new Order(uow) { EndUserName = endUser, Number = DomainHelper.GenerateNewOrderNumber(), PriceList = Settings.GetSettings(uow).DefaultPriceList };
				var line = new OrderLine(uow) { Order = order, Product = new PrintProduct(uow) { Name = "Prints" }, Quantity = 3 };
				foreach (var name in new[] { "a.jpg", "b.jpg" })
				{
					new OrderImageOrderLineImage(uow) { OrderLine = line, FileName = name, OriginalFileName = name, Position = line.Images.Count };
					using (var bitmap = new Bitmap(30, 20))
						bitmap.Save(order.FullImagesDirectory.GetChildFile(name).FullName, ImageFormat.Jpeg);
				}
				new OrderPage(uow) { OrderLine = line, FileName = "Page001.jpg", Quantity = 3 };
				uow.CommitChanges();
				return order.Number;
			}
		}

		private static long Rows(string table)
		{
			using (var command = XpoDefault.DataLayer.Connection.CreateCommand())
			{
				command.CommandText = "SELECT COUNT(*) FROM [" + table + "]";
				return Convert.ToInt64(command.ExecuteScalar());
			}
		}

		[Fact]
		public void OrderIsSavedFoundByCriteriaDeletedAndPurged()
		{
			var repository = Connect();
			// No connection string: the repository chose SQLite and remembers it.
			Assert.True(repository.Directory.GetChildFile("Database.db").Exists);
			Assert.Equal("SQLITE", new ConnectionSettings(repository.Directory.GetChildFile("ConnectionSettings.xml").FullName).DataEngine);

			int number = CreateOrder("Mario Rossi");
			CreateOrder("Anna Bianchi");

			using (var uow = new UnitOfWork())
			{
				var order = uow.FindObject<Order>(CriteriaOperator.Parse("Number = ?", number));
				Assert.Equal("Mario Rossi", order.EndUserName);
				var line = order.Lines.Single();
				Assert.Equal("Prints", line.Product.Name);
				Assert.Equal(new[] { "a.jpg", "b.jpg" }, line.Images.OrderBy(x => x.Position).Select(x => x.OriginalName));
				Assert.Equal("Page001.jpg", line.Pages.Single().FileName);
				Assert.True(line.Images.First().GetOriginalImageFile().Exists);
				Assert.Equal(2, new XPCollection<Order>(uow, CriteriaOperator.Parse("Number >= ?", number)).Count);

				order.Delete();
				uow.CommitChanges();
			}
			using (var uow = new UnitOfWork())
				Assert.Null(uow.FindObject<Order>(CriteriaOperator.Parse("Number = ?", number)));
			Assert.Equal(2L, Rows("Order"));

			repository.PurgeDeletedObjects();
			Assert.Equal(1L, Rows("Order"));
			repository.Disconnect();
		}

		[Fact]
		public void BackupIsRestoredAutomaticallyFromDatabaseDbRestore()
		{
			var repository = Connect();
			CreateOrder("Kept");
			string backup = Path.Combine(folder, "backup.db");
			repository.Backup(backup);
			CreateOrder("Lost");
			repository.Disconnect();

			// A backup put beside the database as Database.db.restore replaces it at the next start.
			File.Copy(backup, Path.Combine(folder, "Data", "Database.db.restore"));
			Connect();
			Assert.False(File.Exists(Path.Combine(folder, "Data", "Database.db.restore")));
			using (var uow = new UnitOfWork())
				Assert.Equal(new[] { "Kept" }, new XPCollection<Order>(uow).Select(x => x.EndUserName));
		}
	}

	/// <summary>
	/// The products (#18) below their WPF composition, which Mono cannot load: the sizes and
	/// counts their pages are made of, and the crop a passport photo gets from its face.
	/// </summary>
	[Collection("DiLand domain")]
	public class ProductsTests
	{
		static ProductsTests()
		{
			WpfStandIns.Register();
		}

		[Fact]
		public void ProductsSizeTheirPagesFromTheirSettings()
		{
			var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			DiLandRepository.Current = new DiLandRepository(Path.Combine(root, "Data"), Path.Combine(root, "Cache"));
			XpoDefault.DataLayer = XpoDefault.GetDataLayer(DevExpress.Xpo.DB.SQLiteConnectionProvider.GetConnectionString(Path.Combine(root, "db.sqlite")), DevExpress.Xpo.DB.AutoCreateOption.DatabaseAndSchema);
			using (var uow = new UnitOfWork())
			{
				// A photo book of 20x20 cm double pages: its cover adds the spine (1 mm + 0.1 mm a
				// page) and the flaps around both sides.
				var book = new QuickBookProduct(uow)
				{
					InternalPageWidthInMm = 200, InternalPageHeightInMm = 200, IsInternalPageDouble = true,
					IsCoverPageDouble = true, SpineFixSizeInMm = 1, SpineSizePerPageInMm = 0.1, CoverFlipSizeInMm = 10,
					MinNumberOfPages = 20, MaxNumberOfPages = 60
				};
				double mm = 96 / 25.4;
				Assert.Equal(400 * mm, book.GetPageSizeByPagePosition(1).Width, 6);
				Assert.Equal(3 * mm, book.GetSpineSizeByNumberOfPages(20), 6);
				Size cover = book.GetPageSizeByPagePosition(0, 20);
				Assert.Equal((400 + 3 + 20) * mm, cover.Width, 6);
				Assert.Equal(220 * mm, cover.Height, 6);
				Assert.Equal(20, book.GetRangeOfAvailablePagesPerOrderLine().Minimum);
				Assert.Equal(1, book.ComputedMaxNumberOfPhotosPerPage);
				// The front of the cover lies right of the spine, inside the flap.
				var front = book.GetCoverLayoutArea(20);
				Assert.Equal((int)((cover.Width + 3 * mm) / 2), front.X);

				// A calendar of two months a page with a cover has seven pages; the collections their count.
				Assert.Equal(7, new DalvoVikCalendarProduct(uow) { MonthsPerPage = 2, IncludeCover = true }.GetRangeOfAvailablePagesPerOrderLine().Maximum);
				Assert.Equal(52, new PhotoBookCollection52Product(uow).GetRangeOfAvailablePagesPerOrderLine().Minimum);

				// Prices: one price per price list and photo source, replaced when set again.
				var prints = new PrintProduct(uow) { Name = "Prints" };
				var list = new PriceList(uow);
				prints.SetPrice(list, 0.5m, 1m, PhotoSource.EndUserPhotos, false);
				prints.SetPrice(list, 0.4m, 0m, PhotoSource.EndUserPhotos, true);
				var visibility = prints.GetVisibility(list, PhotoSource.EndUserPhotos);
				Assert.Equal(0.4m, visibility.Prices.Single().Price);
				Assert.True(visibility.OverrideServerProductPrices);
			}
		}

		[Fact]
		public void PassportPhotoCropFollowsTheFaceAndStaysInsideThePhoto()
		{
			// A 35x45 mm photo with a face 34 mm high: a face 340 px high gives 10 px a mm.
			var face = new Rect(300, 200, 260, 340);
			Rect crop = PassportPhotoHelper.GetCropRect(new Size(35, 45), face, 0, 34, false).Value;
			Assert.Equal(350, crop.Width, 6);
			Assert.Equal(450, crop.Height, 6);
			Assert.Equal(face.X + face.Width / 2, crop.X + crop.Width / 2, 6);
			Assert.Equal(face.Y + face.Height / 2, crop.Y + crop.Height / 2, 6);
			Assert.False(PassportPhotoHelper.IsCropOutOfBound(crop, 1000, 1000));
			// The same face near the top edge: the crop would leave the photo.
			Assert.True(PassportPhotoHelper.IsCropOutOfBound(PassportPhotoHelper.GetCropRect(new Size(35, 45), new Rect(300, 0, 260, 340), 0, 34, false).Value, 1000, 1000));
			// Without a face height there is no crop, and an empty crop never fits.
			Assert.True(PassportPhotoHelper.IsCropOutOfBound(PassportPhotoHelper.GetCropRect(new Size(35, 45), face, 0, 0, false).Value, 1000, 1000));
		}
	}
}
