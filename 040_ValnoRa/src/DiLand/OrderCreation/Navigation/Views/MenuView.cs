/*
 * Builds a menu page from the SinglePageOptionMenus.xml resource: GetNodes returns the Category
 * elements of the Menu whose Id matches the id given to the constructor, and FillContent turns
 * each category into a headed stack of buttons inside the template's PART_Panel. Each Item passes
 * a chain of attribute filters (file, program tag, visibility, feature, implementation date)
 * before it gets a button. An item with nested Items becomes a button that opens a context menu of
 * its children. Any other item's button either raises ApplicationCommands.New with the item's
 * Command string or hands setup parameters to the enclosing OrderView. OnApplyTemplate has to run
 * before OnLoaded, because FillContent writes into the panel it fetches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.XPath;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Components;

using DevExpress.Xpo;
using ValnoRa.Base.DigitalSignage;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{    
    public class MenuView : OrderViewBase
    {
        /// <summary>
        /// Compared case-insensitively with each Menu element's Id attribute in GetNodes.
        /// </summary>
        private readonly string menuId;

        /// <summary>
        /// The template's PART_Panel. It receives one HeaderedContentControl per category that has
        /// at least one visible button.
        /// </summary>
        private Panel panel;

        static MenuView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuView), new FrameworkPropertyMetadata(typeof(MenuView)));
        }

        /// <summary>
        /// Passes no argument to the base constructor. The menu's content depends only on menuId
        /// and the current settings.
        /// </summary>
        public MenuView(string menuId) : base(null)
        {
            this.menuId = menuId;            
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.panel = (Panel)this.GetTemplateChild("PART_Panel");
        }       

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Any failure while reading the XML or building buttons is logged rather than thrown.
            // The page may then be left with only the categories added before the failure.
            try
            {
                this.FillContent();
            }
            catch (Exception x)
            {
                DiLandApp.Core.Logger.Error(x);
            }
        }

        /// <summary>
        /// Rebuilds the whole menu on every load. Clearing first keeps a repeated Loaded event from
        /// adding duplicate categories.
        /// </summary>
        private void FillContent()
        {
            var lm = ViewState.LocManager;

            this.panel.Children.Clear();            

            // Categories come in document order. A category is shown only if at least one of its
            // items produced a button (see the check after the item loop).
            foreach (XElement menuCatNode in this.GetNodes())
            {
                var headerText = lm.GetString(menuCatNode.Attribute("Name").Value);

                // This local panel shadows the field. It collects one category's buttons, while
                // this.panel is the page-level container that receives the finished header
                // control.
                var panel = new StackPanel();
                var headerControl = new HeaderedContentControl
                {
                    Header = headerText,
                    Content = panel
                };

                foreach (XElement optionNode in menuCatNode.Elements("Item"))
                {
                    // The filters are applied in this order, and an item missing an attribute
                    // passes that filter. File is resolved against the application base directory,
                    // so File="x.dll" needs x.dll next to the executable.
                    if (optionNode.Attribute("File") == null || File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, optionNode.Attribute("File").Value)))
                    {
                        string tag = XLinqUtils.GetAttributeValueOrDefault(optionNode, "Tag", String.Empty);

                        if (tag.HasContent() == false || DiLandApp.Core.Settings.HasProgramTag(tag))
                        {
                            string visibleIf = XLinqUtils.GetAttributeValueOrDefault(optionNode, "VisibleIf", String.Empty);

                            if (visibleIf.HasContent() == false || CommandVisibilityHelper.IsMenuCommandVisible(visibleIf))
                            {
                                string feature = XLinqUtils.GetAttributeValueOrDefault(optionNode, "FeatureName", String.Empty);

                                if (feature.HasContent() == false || DiLandApp.Core.Features.IsFeatureSupportedByPropertyName(feature))
                                {
                                    string implementationDate = XLinqUtils.GetAttributeValueOrDefault(optionNode, "ImplementationDate", String.Empty);

                                    if (implementationDate.HasContent() == false || DiLandApp.Core.Features.IsFeatureSupportedByImplementationDate(implementationDate))
                                    {
                                        // Name is required on every Item. A missing Name throws,
                                        // and OnLoaded logs it.
                                        var valueRaw = optionNode.Attribute("Name").Value;
                                        var value = lm.GetString(valueRaw);
                                        var helpMessage = lm.GetString(XLinqUtils.GetAttributeValueOrDefault(optionNode, "Help", String.Empty)); 
                                        // Button captions are lower-cased, except when the
                                        // localized text contains "epassport" or "ants" (checked
                                        // in lower case). Then the original casing is kept, so
                                        // "ANTS Request" stays as written rather than becoming
                                        // "ants request".
                                        var valueLowered = value.ToLowerInvariant();
                                        if (new[] { "epassport", "ants" }.Any(x => valueLowered.Contains(x.ToLowerInvariant())))
                                        {
                                            valueLowered = value;
                                        }

                                        string command = this.GetCommand(optionNode);
                                        // Title defaults to the localized name and is used only as
                                        // the title handed to OrderView.SetUpParameters.
                                        var title = XLinqUtils.GetAttributeValueOrDefault(optionNode, "Title", value);
                                        // IsProtected only has an effect on the SetUpParameters
                                        // path below. Command buttons and context-menu entries
                                        // ignore it.
                                        bool isProtected = XLinqUtils.GetAttributeValueOrDefault(optionNode, "IsProtected", false);
                                        string setUpParameters = XLinqUtils.GetAttributeValueOrDefault(optionNode, "SetUpParameters", String.Empty);
                                        string actionsAsText = XLinqUtils.GetAttributeValueOrDefault(optionNode, "Actions", string.Empty);

                                        // Actions has the form "text:command;text:command". Each
                                        // entry becomes an action whose visibility and execution
                                        // both use the command part. For example, "S_Add:AddItem"
                                        // shows the localized S_Add and raises
                                        // ApplicationCommands.New with "AddItem".
                                        var actions = new List<EditObjectPropertiesAction>();
                                        if (actionsAsText.HasContent())
                                        {
                                            foreach (var actionAsText in actionsAsText.Split(';'))
                                            {
                                                // Every entry must contain a colon. Without one,
                                                // actionParts[1] throws and the rest of the menu is
                                                // not built.
                                                var actionParts = actionAsText.Split(':');
                                                var actionText = actionParts[0];
                                                var actionMethod = actionParts[1];
                                                // actionMethod is a fresh variable in each
                                                // iteration, so each lambda keeps its own command
                                                // string.
                                                actions.Add(new EditObjectPropertiesAction(() => CommandVisibilityHelper.IsMenuCommandVisible(actionMethod), LocManager.GetString(actionText), owner => ApplicationCommands.New.Execute(actionMethod, null)));
                                            }
                                        }

                                        // An item with child Items ignores its own Command and
                                        // Debug attributes. Its button only opens the context
                                        // menu.
                                        if (optionNode.Elements("Item").Count() > 0)
                                        {
                                            var menuAsContextMenu = new ContextMenu { Placement = System.Windows.Controls.Primitives.PlacementMode.Center };

                                            foreach (XElement innerOptionNode in optionNode.Elements("Item"))
                                            {
                                                string name = innerOptionNode.Attribute("Name").Value;

                                                // A child named "-" becomes a separator. Other
                                                // children need a visible Command, or they are
                                                // dropped silently.
                                                if (name.Equals("-"))
                                                {
                                                    menuAsContextMenu.Items.Add(new Separator());
                                                }
                                                else
                                                {
                                                    // Child headers are always lower-cased. The
                                                    // epassport/ants exception does not apply here.
                                                    string nameLowered = lm.GetString(name).ToLowerInvariant();
                                                    string link = this.GetCommand(innerOptionNode);

                                                    if (link != null && CommandVisibilityHelper.IsMenuCommandVisible(link))
                                                    {
                                                        menuAsContextMenu.Items.Add(new MenuItem() { Header = nameLowered, Command = ApplicationCommands.New, CommandParameter = link });
                                                    }                                                    
                                                }
                                            }

                                            // Separators count as items, so a submenu holding only
                                            // separators still produces a button.
                                            if (menuAsContextMenu.Items.Count > 0)
                                            {
                                                var button = new Button { Content = valueLowered, Style = (Style)this.FindResource("MenuViewButtonStyle"), ContextMenu = menuAsContextMenu };
                                                // PlacementTarget together with the Center placement
                                                // makes the menu open centred over the button. A
                                                // left click opens it through
                                                // ViewUtils.OpenContextMenu instead of only on right
                                                // click.
                                                menuAsContextMenu.PlacementTarget = button;

                                                button.Click += delegate
                                                {                                                    
                                                    ViewUtils.OpenContextMenu(button);                                                    
                                                };
                                                
                                                panel.Children.Add(button);
                                            }
                                        }
                                        else if (command != null && CommandVisibilityHelper.IsMenuCommandVisible(command))
                                        {
                                            // Items marked Debug="1" are never given a button.
                                            if (optionNode.Attribute("Debug") == null || optionNode.Attribute("Debug").Value != "1")
                                            {
                                                var button = new Button { Content = valueLowered, Style = (Style)this.FindResource("MenuViewButtonStyle") };

                                                if (setUpParameters.HasContent())
                                                {
                                                    // The OrderView is looked up when the button is
                                                    // clicked, not when the menu is built. If the view
                                                    // is not inside an OrderView, the click does
                                                    // nothing.
                                                    Action action = () =>
                                                    {
                                                        var orderView = WindowsUtils.FindAncestor<OrderView>(this);
                                                        if (orderView != null)
                                                        {
                                                            orderView.SetUpParameters(title, setUpParameters, actions, helpMessage);
                                                        }
                                                    };

                                                    // A protected item runs the action only after
                                                    // ViewUtils.ExecuteProtectedAction has been given
                                                    // the system master password.
                                                    button.Click += (sender, e) =>
                                                    {
                                                        if (isProtected)
                                                        {
                                                            ViewUtils.ExecuteProtectedAction(this, DiLandApp.Core.SystemSettings.MasterPassword, action);
                                                        }
                                                        else
                                                        {
                                                            action();
                                                        }
                                                    };
                                                }
                                                else
                                                {
                                                    // Plain commands go out as ApplicationCommands.New
                                                    // with the Command string as parameter. The command
                                                    // bindings that handle New decide what that string
                                                    // opens.
                                                    button.Command = ApplicationCommands.New;
                                                    button.CommandParameter = command;
                                                }

                                                panel.Children.Add(button);                                                                                   
                                            }
                                        }                                        
                                    }
                                }
                            }                            
                        }
                    }
                }

                // Categories whose filters removed every item leave no empty header behind.
                if (panel.Children.Count > 0)
                {
                    this.panel.Children.Add(headerControl);
                }
            }
        }

        /// <summary>
        /// Returns null when the Command attribute is absent, which callers treat as "no command,
        /// no button".
        /// </summary>
        private string GetCommand(XElement node)
        {
            XAttribute attribute = node.Attribute("Command");

            if (attribute == null)
            {
                return null;
            }

            return attribute.Value;
        }

        /// <summary>
        /// Reloads and parses the resource on every call. Category elements of all matching Menu
        /// elements are returned in document order.
        /// </summary>
        private IEnumerable<XElement> GetNodes()
        {
            Uri uri = new Uri("/ValnoRa.DiLand.OrderCreation;component/SinglePageOptionMenus.xml", UriKind.Relative);

            var menuListStream = Application.GetResourceStream(uri).Stream;

            XDocument doc = XDocument.Load(menuListStream);

            // Menu and MenuList elements are expected. A Menu without an Id attribute throws here.
            return doc.Element("MenuList").Elements("Menu").Where(x => x.Attribute("Id").Value.Equals(this.menuId, StringComparison.OrdinalIgnoreCase)).Elements("Category");
        }
    }
}
