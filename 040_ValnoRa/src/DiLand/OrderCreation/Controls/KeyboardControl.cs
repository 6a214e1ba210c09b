/*
 * Builds and runs an on-screen keyboard. A layout string is built from an embedded XML resource
 * for the chosen language, or from the symbol page, or as a digits-only row. That string is split
 * into rows at [NL] and into tokens at spaces, and each token becomes a button inside a DockPanel
 * added to sp. Each character button carries a KeyTag with its plain, shift and alt values, and
 * VerifyKeys rewrites the visible labels from the Caps Lock and Shift state plus an on-screen
 * shift latch. Clicks type the shown label or press a virtual key through WindowsInput's
 * InputSimulator. OpenKeyboard rebuilds everything whenever the language or symbol page changes,
 * and main-window key events keep the labels in sync while the control is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using WindowsInput;
using System.IO;
using System.Xml.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using WindowsInput.Native;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    /// <summary>
    /// Interaction logic for KeyboardControl.xaml
    /// </summary>
    public partial class KeyboardControl : UserControl
    {
        /// <summary>
        /// When true, VerifyKeys shows every character key in upper case, the on-screen SHIFT
        /// button does nothing, and CanPressKey blocks CAPITAL and SHIFT presses. The metadata has
        /// no change callback, so a new value shows only at the next VerifyKeys call.
        /// </summary>
        public static readonly DependencyProperty IsMaiuscRequiredProperty = DependencyProperty.Register("IsMaiuscRequired", typeof(bool), typeof(KeyboardControl), new PropertyMetadata(false));
        /// <summary>
        /// Compared case-insensitively with "ActivationCode" in OpenKeyboard, which then replaces
        /// the whole layout with one row of digits, arrows and backspace. It is read only when the
        /// layout is built, so a later change needs a rebuild.
        /// </summary>
        public static readonly DependencyProperty KeyboardTypeProperty = DependencyProperty.Register("KeyboardType", typeof(string), typeof(KeyboardControl), new PropertyMetadata(""));

        /// <summary>
        /// One-shot latch set by the on-screen SHIFT button. VerifyKeys treats it like a held Shift
        /// key, and typing any character key clears it.
        /// </summary>
        private bool isShiftButtonPressed = false;
        /// <summary>
        /// Language code of the current layout. OpenKeyboard uses only its first two characters as
        /// the XML file name.
        /// </summary>
        private string keyboardName;
        private bool showSymbols;
        /// <summary>
        /// Symbol page in the same token syntax as the language layouts: [NL] starts a row and
        /// [NAME:w] is a special key w units wide. [LT], [GT], [AMP], [QUOT], [OPENSB] and
        /// [CLOSESB] become literal characters through ReplaceChars before the string is split.
        /// </summary>
        private readonly string symb = "# 1 2 3 4 5 6 7 8 9 0 % [AMP] + - [NL] / = _ ? ! [QUOT] ' : ; , . | \\ ( ) [NL] [LT] [GT] { } [OPENSB] [CLOSESB] « » € $ £ ¥ ¤ Ç ° [NL] ^ ¿ ¡ ` * ~ © ® ™ ¬ ÷ § @ [NL] à á â ã ä å è é ê ë ì í î ï [NL] [SHIFT:3] ò ó ô õ ö ù ú û ü [SHIFT:3]";

        #region Constructor

        public KeyboardControl()
        {
            InitializeComponent();

            // Loaded and Unloaded bracket the main-window key subscriptions, so each load adds one
            // handler and each unload removes one.
            Loaded += WhenLoaded;
            Unloaded += WhenUnloaded;

            // With this setting the control has zero height, but it still builds its keys on
            // Loaded.
            if (DiLandApp.Core.SystemSettings.IsDradaRixClient)
                Height = 0;
        }

        #endregion

        #region Properties

        public bool IsMaiuscRequired
        {
            get
            {
                return (bool)GetValue(IsMaiuscRequiredProperty);
            }
            set
            {
                SetValue(IsMaiuscRequiredProperty, value);
            }
        }

        public string KeyboardType
        {
            get
            {
                return (string)GetValue(KeyboardTypeProperty);
            }
            set
            {
                SetValue(KeyboardTypeProperty, value);
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// A fixed layout from settings wins; otherwise the first two letters of the view state's
        /// language are used, and "it" is used when both are empty. When no OrderViewState
        /// navigator is found, nothing is built and no key hooks are added.
        /// </summary>
        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            var vn = NavigationUtils.GetViewNavigator<OrderViewState>(this, null);
            if (vn != null)
            {
                if (string.IsNullOrEmpty(DiLandApp.Core.SystemSettings.FixedKeyboardLayout))
                    keyboardName = vn.ViewState.Language.Left(2);
                else
                    keyboardName = DiLandApp.Core.SystemSettings.FixedKeyboardLayout;

                if (string.IsNullOrEmpty(keyboardName))
                    keyboardName = "it";

                OpenKeyboard(keyboardName);

                // Both key-down and key-up are watched, so releasing a physical Shift also
                // restores the labels.
                Application.Current.MainWindow.PreviewKeyDown += new KeyEventHandler(WhenPreviewKeyPress);
                Application.Current.MainWindow.PreviewKeyUp += new KeyEventHandler(WhenPreviewKeyPress);
            }
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            // Removing a newly created delegate works because C# delegate equality compares target
            // and method. If Loaded never subscribed, the removal does nothing.
            Application.Current.MainWindow.PreviewKeyDown -= new KeyEventHandler(WhenPreviewKeyPress);
            Application.Current.MainWindow.PreviewKeyUp -= new KeyEventHandler(WhenPreviewKeyPress);
        }

        private void WhenPreviewKeyPress(object sender, KeyEventArgs e)
        {
            // Only Caps Lock and the Shift keys change which label a key shows, so other keys skip
            // the relabel pass.
            Key[] NoChangeKeys = new[] { Key.Capital, Key.LeftShift, Key.RightShift };
            if (NoChangeKeys.Contains(e.Key))
            {
                VerifyKeys();
            }
        }

        /// <summary>
        /// Upper case is Shift XOR Caps Lock, and the on-screen latch counts as Shift. For example,
        /// with Caps Lock on and Shift held, isUpperCase is false, so keys show lower case unless
        /// they have a shift value. Toggle buttons are matched by their string Tag and character
        /// Buttons by their KeyTag.
        /// </summary>
        public void VerifyKeys()
        {
            bool isMaiuscActive = (Keyboard.GetKeyStates(Key.Capital) & KeyStates.Toggled) > 0;
            bool isShiftPressed = (Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) > 0 || (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) > 0;
            bool isAltPressed = false;

            if (isShiftButtonPressed)
                isShiftPressed = true;

            bool isUpperCase = isShiftPressed != isMaiuscActive;

            // ToggleButton does not derive from Button, so this loop and the next touch different
            // keys.
            foreach (ToggleButton b in WindowsUtils.GetVisualChildren<ToggleButton>(sp))
            {
                if (Convert.ToString(b.Tag).Equals("SYMBOLS"))
                {
                    b.IsChecked = showSymbols;
                }

                if (Convert.ToString(b.Tag).Equals("CAPITAL"))
                {
                    b.IsChecked = isMaiuscActive;
                }

                if (Convert.ToString(b.Tag).Equals("SHIFT"))
                {
                    b.IsChecked = isShiftPressed;
                }
            }

            KeyTag keyTag;
            foreach (Button b in WindowsUtils.GetVisualChildren<Button>(sp))
            {
                keyTag = b.Tag as KeyTag;

                if (b != null && b.Content != null && keyTag != null)
                {
                    // Only the TextBlock inside each key's Viewbox is rewritten, and the click
                    // handler reads the typed character back from this text.
                    foreach (var tb in WindowsUtils.GetVisualChildren<TextBlock>(b))
                    {
                        tb.Text = string.Empty;

                        // A non-empty shift value is used while shifted: a key with value 1 and
                        // shift ! shows !. Otherwise the plain value is upper- or lower-cased
                        // below.
                        if (isShiftPressed && keyTag.Shift.HasContent())
                            tb.Text = keyTag.Shift;
                        else if (isAltPressed && keyTag.Alt.HasContent())
                            tb.Text = keyTag.Alt;

                        if (tb.Text.IsNullOrEmpty())
                        {
                            if (isUpperCase || IsMaiuscRequired)
                                tb.Text = keyTag.Value.ToUpper();
                            else
                                tb.Text = keyTag.Value.ToLower();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles clicks from every key. Character keys carry a KeyTag; special keys carry a
        /// string tag that is either handled in the switch or parsed as a VirtualKeyCode name such
        /// as BACK, RETURN, TAB, LEFT, RIGHT, SPACE or CAPITAL.
        /// </summary>
        private void WhenButtonBaseClick(object sender, RoutedEventArgs e)
        {
            InputSimulator sim = new WindowsInput.InputSimulator();
            ButtonBase button;

            button = e.OriginalSource as ButtonBase;
            if (button != null)
            {
                if (button.Tag is KeyTag)
                {
                    // Types the label currently shown, so the case and shift choices made by
                    // VerifyKeys decide which character is sent.
                    sim.Keyboard.TextEntry(WindowsUtils.GetVisualChildren<TextBlock>(button).First().Text);

                    // The on-screen shift applies to one character only, so it is cleared and the
                    // labels refreshed after typing.
                    if (isShiftButtonPressed)
                    {
                        isShiftButtonPressed = false;
                        VerifyKeys();
                    }
                }
                else
                {
                    string tag = button.Tag.ToString();
                    switch (tag)
                    {
                        case "SYMBOLS":
                            // Rebuilds the whole keyboard, because the symbol page replaces the
                            // letter rows rather than relabelling them.
                            showSymbols = !showSymbols;
                            OpenKeyboard(keyboardName);
                            return;

                        case "KEYBOARD":
                            ChangeKeyboardLayout(keyboardName);
                            return;

                        case "SHIFT":
                            if (IsMaiuscRequired)
                            {
                                return;
                            }

                            // Toggles the latch without sending a real Shift key; only the labels
                            // change.
                            isShiftButtonPressed = !isShiftButtonPressed;
                            VerifyKeys();
                            return;

                        default:
                            break;
                    }

                    // Enum.Parse needs the tag to be an exact VirtualKeyCode member name, such as
                    // the BACK or RETURN tags from GetKeySpecialCases.
                    VirtualKeyCode key = (VirtualKeyCode)Enum.Parse(typeof(VirtualKeyCode), tag);
                    if (CanPressKey(key))
                    {
                        sim.Keyboard.KeyPress(key);
                    }
                }

            }
        }

        /// <summary>
        /// Returns false only for CAPITAL and SHIFT while IsMaiuscRequired is set, so in that mode
        /// those on-screen keys do not change the system Caps Lock or Shift state. Every other key
        /// passes.
        /// </summary>
        private bool CanPressKey(VirtualKeyCode key)
        {
            if (IsMaiuscRequired && (key == VirtualKeyCode.CAPITAL || key == VirtualKeyCode.SHIFT))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Get the characteres used in the language-keyboard by the specified name.
        /// </summary>
        /// <param name="name">The name is the file's name of the xml.</param>
        private string GetKeyboardValues(string name)
        {
            // Pack URI into this assembly's resources. A missing file or unreadable XML ends in
            // the catch below, which returns null.
            string path = string.Format("/ValnoRa.DiLand.OrderCreation;component/Resources/Keyboards/{0}.xml", name);
            Stream sr;

            try
            {
                sr = Application.GetResourceStream(new Uri(path, UriKind.Relative)).Stream;
                XDocument xdoc = XDocument.Load(sr);
                // Four-row template whose [ROW1] to [ROW4] placeholders receive the XML
                // KeyboardRow elements in document order. A file with fewer rows leaves the later
                // placeholders in place, and extra rows have no placeholder.
                string mainStructure = "[ROW1] [BACKSPACE:2] [NL] [TAB:1.5] [ROW2] @ [NL] [CAPITAL:2] [ROW3] [ENTER] [NL] [SHIFT:2.5] [ROW4] [SHIFT]";
                int i = 1;

                // Replace the [ROWNUM] with the row content
                foreach (XElement x in xdoc.Root.Descendants("KeyboardRow"))
                {
                    string keyboardRow = "";
                    foreach (XElement y in x.Descendants("Key"))
                    {
                        // Each key becomes value, tab, shift, tab, alt, then a space; a key q with
                        // shift Q and no alt gives q, tab, Q, tab. OpenKeyboard uses these tabs to
                        // tell such tokens from bracketed special keys.
                        keyboardRow += y.Value + "\t";
                        keyboardRow += y.GetAttributeValueOrDefault("shift", string.Empty) + "\t";
                        keyboardRow += y.GetAttributeValueOrDefault("alt", string.Empty);
                        keyboardRow += " ";
                    }
                    mainStructure = mainStructure.Replace("[ROW" + i + "]", keyboardRow);
                    i++;
                }

                return mainStructure;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Open the keyboard of the specified language.
        /// </summary>
        /// <param name="name"></param>
        private void OpenKeyboard(string name)
        {
            // The name must have at least two characters, and only the first two pick the XML
            // file. An unreadable file falls back to the English layout.
            string mainStructure = GetKeyboardValues(name.Substring(0, 2));
            if (mainStructure == null)
            {
                mainStructure = GetKeyboardValues("en");
            }

            if (showSymbols)
            {
                // The symbol page replaces the language rows completely; only the base row
                // appended next is kept with it.
                mainStructure = ReplaceChars(symb);
            }

            sp.Children.Clear();

            Dock dock = Dock.Left;
            ButtonBase macroButtonEnd = null;
            ButtonBase last = null;

            // aggiungi tastiera di base
            mainStructure += "[NL] [SYMBOLS:2] [SPACE*] [LEFT] [RIGHT] [KEYBOARD]";

            // The activation-code layout overrides everything built so far, including the symbol
            // page and the base row.
            if (string.Equals(KeyboardType, @"ActivationCode", StringComparison.OrdinalIgnoreCase))
            {
                mainStructure = "1 2 3 4 5 6 7 8 9 0 [LEFT] [RIGHT] [BACKSPACE:2]";
            }

            // Escape tokens become literal characters before splitting, so a lone [ fails the
            // length test below and is built as a plain character key.
            mainStructure = ReplaceChars(mainStructure);

            // parse row
            foreach (string row in mainStructure.Split(new[] { "[NL]" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // crea rigo
                DockPanel docRow = new DockPanel() { HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch };
                sp.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                // mostra
                sp.Children.Add(docRow);

                // crea chiavi per riga corrente
                string[] split = row.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                // define special cases

                var specialCases = GetKeySpecialCases();

                // Holds the keys that follow the [SPACE*] token, docked right, so the space bar
                // can fill the gap between them and the keys on its left.
                Panel specialActionRightPanel = null;

                foreach (string key in split)
                {
                    ButtonBase b = new Button();
                    // Tokens built from XML carry tabs and go to the plain-key branch. Bracketed
                    // template tokens of two or more characters are special keys.
                    if (!key.Contains('\t') && key.Length > 1 && key.StartsWith("["))
                    {
                        // process special case
                        // handle key wich has especial char representation
                        foreach (var keySpecialCase in specialCases.OrderByDescending(a => a.Key.Length))
                        {
                            // Longer names are tried first because names overlap: [BACKSPACE:2]
                            // also contains SPACE, and length order makes it match BACKSPACE (9
                            // letters) before SPACE (5). A bracketed token that matches no name
                            // stays an empty Button with no tag.
                            if (key.Contains(keySpecialCase.Key))
                            {
                                // if some keys require a toggle button instead of a simple button
                                if (keySpecialCase.Key.Equals("CAPITAL") || keySpecialCase.Key.Equals("SHIFT") || keySpecialCase.Key.Equals("SYMBOLS"))
                                {
                                    // SHIFT, CAPITAL and SYMBOLS show a latched state, which
                                    // VerifyKeys sets through IsChecked.
                                    b = new ToggleButton();
                                }

                                if (keySpecialCase.Value.Color != null)
                                {
                                    b.Background = keySpecialCase.Value.Color;
                                }

                                var ti = new System.Globalization.CultureInfo(@"it");
                                string contentCase = keySpecialCase.Value.Content;

                                if (contentCase.HasContent())
                                {
                                    // Labels are title-cased with Italian culture rules, so a
                                    // label "caps lock" becomes "Caps Lock".
                                    contentCase = ti.TextInfo.ToTitleCase(contentCase);
                                }

                                b.Content = GetSpecialKeyContent(contentCase, keySpecialCase.Value.UnicodeChar);
                                // WhenButtonBaseClick switches on this tag or parses it as a
                                // VirtualKeyCode.
                                b.Tag = keySpecialCase.Value.Tag;
                                break;
                            }
                        }
                    }
                    else
                    {
                        string c = "";
                        string[] kc = key.Split('\t');
                        KeyTag kt = new KeyTag();
                        // For single characters without tabs, such as @ or the symbol page
                        // entries, only Value is set.
                        kt.Value = kc[0];
                        if (kc.Length > 1) kt.Shift = kc[1];
                        if (kc.Length > 2) kt.Alt = kc[2];

                        // Placeholder label taken from the token's first character. VerifyKeys at
                        // the end of OpenKeyboard replaces it with the case-adjusted value.
                        c = key.Substring(0, 1);

                        b.Content = new Viewbox() { Child = new TextBlock() { Text = c } };
                        b.Tag = kt;
                    }

                    last = b;
                    double width = 1d;
                    if (key.StartsWith("["))
                    {
                        if (key.Contains(":"))
                        {
                            int idx = key.IndexOf(':') + 1;
                            // Width is the text between the colon and the closing bracket, parsed
                            // with English culture so a decimal point works. For [SHIFT:2.5], idx
                            // is 7 and wStr is 2.5.
                            string wStr = key.Substring(idx, key.Substring(idx).IndexOf(']'));
                            width = double.Parse(wStr, new System.Globalization.CultureInfo("en"));
                        }
                        else if (key.Contains("*"))
                        {
                            // The star marks the key that fills the leftover width. The
                            // right-docked WrapPanel created at the first star collects that key
                            // and every later key in the row.
                            if (specialActionRightPanel == null)
                            {
                                specialActionRightPanel = new WrapPanel();
                                DockPanel.SetDock(specialActionRightPanel as WrapPanel, Dock.Right);
                                docRow.Children.Add(specialActionRightPanel);
                            }

                            macroButtonEnd = b;
                        }
                    }


                    // The fill key gets no MinWidth. Other keys get MinWidth equal to the resource
                    // width times their units when they are wider than one unit or are not the
                    // row's last token, so [BACKSPACE:2] gets twice KeyboardButtonMinWidth.
                    if (macroButtonEnd != b)
                    {
                        if (width > 1 || !key.Equals(split.Last(), StringComparison.OrdinalIgnoreCase))
                        {
                            b.MinWidth = ((double)FindResource(@"KeyboardButtonMinWidth") * width);
                        }
                    }

                    DockPanel.SetDock(b, dock);
                    if (specialActionRightPanel == null)
                    {
                        docRow.Children.Add(b);
                    }
                    else
                    {
                        specialActionRightPanel.Children.Add(b);
                    }
                }

                // The fill key is moved out of the right panel and appended to the row, making it
                // the DockPanel's last child. Because LastChildFill defaults to true, it fills the
                // space between the left-docked keys and the right panel.
                if (macroButtonEnd != null)
                {
                    specialActionRightPanel.Children.Remove(macroButtonEnd);
                    docRow.Children.Add(macroButtonEnd);
                    macroButtonEnd.Width = Double.NaN;
                }
                else if (specialActionRightPanel == null)
                {
                    // Without a fill key, the row's last button is the DockPanel's last child and
                    // stretches to the remaining width.
                    last.Width = Double.NaN;
                }
            }          

            // Sets every new key's label and toggle state, since the buttons were created with
            // placeholder text.
            VerifyKeys();
        }

        /// <summary>
        /// Maps token names to label, glyph, background and click tag. The tags BACK, RETURN, TAB,
        /// LEFT, RIGHT, SPACE and CAPITAL are VirtualKeyCode names, while SHIFT, SYMBOLS and
        /// KEYBOARD are handled in the switch of WhenButtonBaseClick. A new dictionary is built for
        /// each row.
        /// </summary>
        private Dictionary<string, KeySpecialCase> GetKeySpecialCases()
        {
            Dictionary<string, KeySpecialCase> dict = new Dictionary<string, KeySpecialCase>();

            Brush systemButtonBackground = DiLandApp.Core.SystemSettings.IsLanrenex ? Brushes.SlateGray : (Brush)FindResource(@"KeyboardSystemButtonBackground");
            Brush backSpaceButtonBackground = (Brush)FindResource(@"KeyboardBackspaceButtonBackground");
            Brush enterButtonBackground = (Brush)FindResource(@"KeyboardEnterButtonBackground");

            dict.Add("SHIFT", new KeySpecialCase(LocManager.GetString("S_Keyboard_Capital"), @"⇧", systemButtonBackground, "SHIFT"));
            dict.Add("BACKSPACE", new KeySpecialCase(null, @"⌫", backSpaceButtonBackground, "BACK"));
            dict.Add("SPACE", new KeySpecialCase(null, string.Empty, null, "SPACE"));
            dict.Add("ENTER", new KeySpecialCase(LocManager.GetString("S_Keyboard_Return"), @"⏎", enterButtonBackground, "RETURN"));
            dict.Add("NULL", new KeySpecialCase(null, string.Empty, systemButtonBackground, null));
            dict.Add("TAB", new KeySpecialCase(LocManager.GetString("S_Keyboard_Tab"), @"⇄", systemButtonBackground, "TAB"));
            dict.Add("LEFT", new KeySpecialCase(null, "←", systemButtonBackground, "LEFT"));
            dict.Add("RIGHT", new KeySpecialCase(null, "→", systemButtonBackground, "RIGHT"));
            dict.Add("SYMBOLS", new KeySpecialCase(LocManager.GetString("S_Keyboard_Symbols"), @"⌘", systemButtonBackground, "SYMBOLS"));
            dict.Add("CAPITAL", new KeySpecialCase(LocManager.GetString("S_Keyboard_CapsLock"), @"⇪", systemButtonBackground, "CAPITAL"));
            dict.Add("KEYBOARD", new KeySpecialCase(null, "⌨", systemButtonBackground, "KEYBOARD"));

            return dict;
        }

        /// <summary>
        /// Both children share one Grid cell. Without text the glyph is centred; with text the
        /// glyph sits right, capped at 25 wide, and the label sits left with one word per line in a
        /// Viewbox 20 units high per word, so "Caps Lock" gets two lines and height 40.
        /// </summary>
        private System.Windows.FrameworkElement GetSpecialKeyContent(string text, string key)
        {
            Grid stackpanel = new Grid();

            if (text.IsNullOrEmpty())
            {
                Viewbox right = new Viewbox()
                {
                    Margin = new Thickness(4),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock()
                    {
                        Text = key,
                        FontFamily = new System.Windows.Media.FontFamily("DejaVu Sans"),

                    }
                };

                stackpanel.Children.Add(right);
            }
            else
            {

                Viewbox right = new Viewbox()
                {
                    Margin = new Thickness(4),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    MaxWidth = 25,
                    Child = new TextBlock()
                    {
                        Text = key,
                        FontFamily = new System.Windows.Media.FontFamily("DejaVu Sans"),

                    }
                };

                var stra = text.Split(' ');

                Viewbox left = new Viewbox()
                {
                    Height = stra.Length * 20,
                    Margin = new Thickness(4),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock()
                    {
                        Text = String.Join(Environment.NewLine, stra),
                    }
                };

                stackpanel.Children.Add(right);
                stackpanel.Children.Add(left);
            }

            return stackpanel;
        }

        /// <summary>
        /// Opens a chooser of languages and preselects the entry whose Value exactly equals the
        /// current keyboard name; if none matches, nothing is preselected. The callback switches
        /// the layout, leaves the symbol page and rebuilds.
        /// </summary>
        private void ChangeKeyboardLayout(string defaultKeyValue)
        {
            // Focus is captured before the dialog and restored in the callback, so later simulated
            // keystrokes go to the element that had focus before.
            IInputElement focusH = FocusManager.GetFocusedElement(Application.Current.MainWindow);

            var languages = GetLanguages();
            var header = LocManager.GetString("S_Config_Settings_Language");
            NameValue<string, string> def = null;
            foreach (var l in languages)
            {
                if (l.Value.Equals(defaultKeyValue))
                {
                    def = l;
                    break;
                }
            }
            ChooserProcessView chooser = new ChooserProcessView(languages, "Name", def);

            ViewUtils.OpenDialog(this, header, chooser, delegate ()
            {
                // The chosen language Id becomes keyboardName, and OpenKeyboard uses only its
                // first two characters.
                keyboardName = ((NameValue<string, string>)chooser.SelectedItem).Value;
                showSymbols = false;
                OpenKeyboard(keyboardName);

                if (focusH != null)
                {
                    FocusManager.SetFocusedElement(Application.Current.MainWindow, focusH);
                }
            });
        }

        /// <summary>
        /// Builds name and id pairs for the chooser, which shows Name and returns the Id as Value.
        /// </summary>
        private List<NameValue<string, string>> GetLanguages()
        {
            string[] exclude = new string[] { "zh" };

            var langInfos = SelectLanguageInfo.GetSelectLanguageInfos();
            var res = new List<NameValue<string, string>>();
            foreach (var li in langInfos)
            {
                // "zh" is the id for chinese which isn't supported on this control
                if (!exclude.Contains(li.Id))
                {
                    res.Add(new NameValue<string, string>(li.FullName, li.Id));
                }
            }

            return res;
        }

        /// <summary>
        /// Turns the escape tokens in layout strings into literal characters. Running it again on
        /// already converted text, as OpenKeyboard does for the symbol page, changes nothing
        /// further.
        /// </summary>
        private string ReplaceChars(string str)
        {
            str = str.Replace("[LT]", "<");
            str = str.Replace("[GT]", ">");
            str = str.Replace("[AMP]", "&");
            str = str.Replace("[QUOT]", "\"");
            str = str.Replace("[OPENSB]", "[");
            str = str.Replace("[CLOSESB]", "]");
            return str;
        }



        #endregion

        /// <summary>
        /// Describes one special key: Content is the localized label and may be null, UnicodeChar
        /// is the glyph, Color is an optional background and Tag is the click identifier.
        /// </summary>
        private class KeySpecialCase
        {
            public KeySpecialCase(string content, string unicodeChar = null, Brush color = null, string tag = null)
            {
                Content = content;
                UnicodeChar = unicodeChar;
                Color = color;
                Tag = tag;
            }

            public Brush Color { get; private set; }

            public string Content { get; private set; }

            public string Tag { get; private set; }

            public string UnicodeChar { get; private set; }
        }

        /// <summary>
        /// Values of one character key. Value is shown, upper- or lower-cased, when no shift value
        /// applies; Shift and Alt are alternatives that stay null when the token does not supply
        /// them.
        /// </summary>
        private class KeyTag
        {
            public string Value;
            public string Shift;
            public string Alt;
        }
    }
}
