/*
 * Describes one selectable entry of a navigation menu: its button context, argument, grid
 * placement, display limits, optional password, and child options that form a tree. The context
 * comes ready-made, comes from a style name, or is built by a loader delegate that Load runs on
 * demand. GetStyleName prefers the explicit style name over the context's.
 */
using ValnoRa.Base;
using ValnoRa.Base.Logging;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Controls;
using System;
using System.Collections.Generic;

namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	public class Option
	{
		public bool SupportsAutoForward = true;
		
		/// <summary>
		/// Set only by the delegate-based constructors. For the other constructors it stays null,
		/// so Load then only updates the loaded flag.
		/// </summary>
		private readonly Action<bool> loadAction;
		private readonly ICollection<Option> children = new List<Option>();
		private readonly string styleName;
		private bool isLoaded;

		public Option(Func<bool, ButtonContentContext> getContext, Func<ButtonContentContext, ButtonContentContext> getUpdatedContext, object argument)
		{
			// Builds the context lazily; the Galvorio title lookup and the update callback run
			// only when an update callback was given.
			loadAction = loadImages => {
				Context = getContext(loadImages);
				if (getUpdatedContext != null)
				{
					if (DiLandApp.Core.SystemSettings.IsGalvorio && Context.Title.HasContent())
					{
						string name = Lang.LocManager.GetString("S_Galvorio_Names_" + Context.Title);
						// A lookup result that starts with s_ (in any case) counts as missing, so
						// the title stays as it was.
						if (name.HasContent() && !name.ToLowerInvariant().StartsWith("s_"))
							Context.Title = name;
					}
					
					Context = getUpdatedContext(Context);
				}
			};
			Argument = argument;
		}

		public Option(Func<bool, ButtonContentContext> getContext, object argument): this(getContext, null, argument)
		{
		}

		public Option(ButtonContentContext context, object argument)
		{
			Context = context;
			Argument = argument;
		}

		public Option(string styleName, object argument)
		{
			this.styleName = styleName;
			Argument = argument;
		}

		public Option(string styleName): this(styleName, null)
		{
		}

		public object Argument { get; private set; }
		public bool BeginNewPage { get; set; }
		public bool CanOptimize { get; set; }
		public ICollection<Option> Children
		{
			get { return children; }
		}
		public ButtonContentContext Context { get; set; }
		public int GridColumn { get; set; }
		public int GridColumnSpan { get; set; }
		public int GridRow { get; set; }
		public int GridRowSpan { get; set; }
		public bool IsCategory { get; set; }
		public string MaxLengthContent { get; set; }
		public string MaxLengthTitle { get; set; }
		public int MaxPriceCells { get; set; }
		public string Password { get; set; }
		public string ViewStepTitle { get; set; }

		public string GetStyleName()
		{
			if (styleName.HasContent())
				return styleName;
			if (Context != null)
				return Context.GetStyleName();
			return null;
		}

		public void Load(bool loadImages)
		{
			if (!isLoaded)
			{
				if (loadAction != null)
				{
					try
					{
						// Failures are logged and swallowed. Context keeps whatever the delegate
						// assigned before it threw.
						loadAction(loadImages);
					}
					catch (Exception e)
					{
						LogManager.GetLogger(this).Error(e);
					}
				}
				// Only a load with images marks the option loaded. A load without images can be
				// followed by further runs of the delegate, while any load with images, even a
				// failed one, stops every later run.
				if (loadImages)
					isLoaded = true;
			}
		}
	}
}
