/*
 * Hosts arbitrary content in a modal dialog with a title, a help message and confirm, cancel and
 * close buttons, and closes it through ViewUtils.CloseDialog. Content that implements IConfirmable
 * gets the confirm and cancel buttons and decides whether confirming closes the dialog; any other
 * content gets only the close button. Enter and Escape map to confirm and cancel, and the optional
 * callbacks run only after the dialog has been closed. Only the parameterized constructor sets the
 * DataContext and wires the button handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation;

namespace ValnoRa.DiLand.SL.SilverlightApp.Controls
{
	public partial class DialogControl : UserControl
	{
		private readonly Action onCancel;
		private readonly Action onConfirm;

		#region Constructor

		public DialogControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A null or empty title or help message collapses its element. The help text goes straight
		/// onto the TextBlock, not through ViewHelpMessage. Assigning ViewContent fires
		/// OnViewContentPropertyChanged, so the button layout is settled before the click handlers
		/// are attached.
		/// </summary>
		public DialogControl( string title, string helpMessage, UIElement content, Action onConfirm = null, Action onCancel = null )
			: this()
		{
			DataContext = this;
			this.ViewTitle = title;
			if ( string.IsNullOrEmpty( title ) ) {
				this.ViewTitleVisibility = Visibility.Collapsed;
			}
			this.ViewHelpMessageTextBlock.Text = helpMessage;
			this.ViewHelpMessageTextBlock.Visibility = string.IsNullOrEmpty( helpMessage )
				? Visibility.Collapsed
				: Visibility.Visible;

			this.ViewContent = content;
			this.onConfirm = onConfirm;
			this.onCancel = onCancel;

			this.ConfirmButton.Click += this.WhenConfirmButtonClick;
			this.CancelButton.Click += this.WhenCancelButtonClick;
			// The close button shares the cancel path, so closing with it also runs onCancel.
			this.CloseButton.Click += this.WhenCancelButtonClick;
		}

		#endregion

		#region View Member - Content

		/// <summary>
		/// The change callback only hides buttons and never shows them again. The setter is private
		/// and only the constructor assigns it, so the layout is fixed once per dialog.
		/// </summary>
		public static readonly DependencyProperty ViewContentProperty =
			DependencyProperty.Register( "ViewContent", typeof ( object ), typeof ( DialogControl ), new PropertyMetadata( null, OnViewContentPropertyChanged ) );

		public object ViewContent
		{
			get
			{
				return GetValue( ViewContentProperty );
			}
			private set
			{
				SetValue( ViewContentProperty, value );
			}
		}

		#endregion

		#region View Member - HelpMessage

		public static readonly DependencyProperty ViewHelpMessageProperty =
			DependencyProperty.Register( "ViewHelpMessage", typeof ( string ), typeof ( DialogControl ), new PropertyMetadata( string.Empty ));

		public string ViewHelpMessage
		{
			get
			{
				return ( string )GetValue( ViewHelpMessageProperty );
			}
			set
			{
				SetValue( ViewHelpMessageProperty, value );
			}
		}

		public Visibility ViewHelpMessageVisibility { get; private set; }

		#endregion

		#region View Member - Title

		public static readonly DependencyProperty ViewTitleProperty =
			DependencyProperty.Register( "ViewTitle",
				typeof ( string ), typeof ( DialogControl ), new PropertyMetadata( string.Empty ) );

		public string ViewTitle
		{
			get
			{
				return ( string )GetValue( ViewTitleProperty );
			}
			private set
			{
				SetValue( ViewTitleProperty, value );
			}
		}

		public static readonly DependencyProperty ViewTitleVisibilityProperty =
			DependencyProperty.Register( "ViewTitleVisibility", typeof ( Visibility ), typeof ( DialogControl ), new PropertyMetadata( Visibility.Visible ) );

		public Visibility ViewTitleVisibility
		{
			get
			{
				return ( Visibility )GetValue( ViewTitleVisibilityProperty );
			}
			set
			{
				SetValue( ViewTitleVisibilityProperty, value );
			}
		}

		#endregion
        
		#region Public

		/// <summary>
		/// Lets nested content enlarge the dialog that encloses it. It does nothing when owner has
		/// no DialogControl ancestor.
		/// </summary>
		public static void ExpandToMax( DependencyObject owner )
		{
			DialogControl dialog = WindowsUtils.FindAncestor<DialogControl>( owner );
			if ( dialog != null ) {
				dialog.ExpandToMax();
			}
		}

		/// <summary>
		/// Sizes the border to the nearest IAdornerOwner ancestor less 96 pixels in each dimension.
		/// For example, a 1024x768 owner gives 928x672. ActualWidth is only meaningful once that
		/// owner has been laid out.
		/// </summary>
		public void ExpandToMax()
		{
			FrameworkElement adornerOwner = WindowsUtils.FindAncestor<IAdornerOwner>( this ) as FrameworkElement;
			this.ViewBorder.Width = adornerOwner.ActualWidth - 96;
			this.ViewBorder.Height = adornerOwner.ActualHeight - 96;
 
		}
 
		#endregion

		#region Event Handling

		/// <summary>
		/// Setting Handled keeps Enter and Escape from reaching the elements above this control.
		/// </summary>
		protected override void OnKeyDown( System.Windows.Input.KeyEventArgs e )
		{
			base.OnKeyDown( e );
			if ( e.Key == System.Windows.Input.Key.Enter ) {
				this.Confirm();
				e.Handled = true;
			} else if ( e.Key == System.Windows.Input.Key.Escape ) {
				this.Cancel();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Null content also takes the else branch, which leaves only the close button visible.
		/// </summary>
		private static void OnViewContentPropertyChanged( DependencyObject element,
			DependencyPropertyChangedEventArgs e )
		{
			var owner = element as DialogControl;
			if ( owner != null ) {
				IConfirmable confirmable = e.NewValue as IConfirmable;
				if ( confirmable != null ) {
					owner.CloseButton.Visibility = Visibility.Collapsed;
				}
				else {
					owner.ConfirmButton.Visibility = Visibility.Collapsed;
					owner.CancelButton.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// The dialog is closed before onCancel runs.
		/// </summary>
		void Cancel()
		{
			ViewUtils.CloseDialog( this, null );
			if ( this.onCancel != null ) {
				this.onCancel();
			}
		}

		/// <summary>
		/// A false result from IConfirmable.Confirm keeps the dialog open with no callback. Content
		/// that is not IConfirmable is treated as a cancel, so onCancel runs instead of onConfirm.
		/// Exceptions from Confirm or onConfirm are shown in a message box and do not propagate.
		/// </summary>
		void Confirm()
		{
			try {
				var confirmable = this.ViewContent as IConfirmable;
				if ( confirmable != null ) {
					if ( confirmable.Confirm() ) {
						ViewUtils.CloseDialog( this, null );
						if ( this.onConfirm != null ) {
							this.onConfirm();
						}
					}
				} else {
					this.Cancel();
				}
			} catch ( Exception exception ) {
				MessageBox.Show( exception.ToString() );
			}
		}

		void Grid_PreviewMouseDown( object sender, System.Windows.Input.MouseButtonEventArgs e )
		{
			// azzero il mousedown per impedire il drag della windows sotto il modal
			e.Handled = true;
		}

		private void WhenCancelButtonClick( object sender, RoutedEventArgs e )
		{
			this.Cancel();
		}

		private void WhenConfirmButtonClick( object sender, RoutedEventArgs e )
		{
			this.Confirm();
		}

		#endregion
	}
}
