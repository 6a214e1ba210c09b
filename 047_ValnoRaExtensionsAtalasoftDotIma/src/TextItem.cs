/*
 * Keeps a piece of text with its colour, font, position, selection indexes and a Graphics used to
 * measure it. The Bold, Italic and FontSize setters only stage new values, while their getters
 * read the current font. RefreshProperties turns the staged values into a new Font and measures
 * the text again, so it has to run after those setters for them to take effect.
 */
using System.Drawing;

namespace ValnoRa.Extensions.Atalasoft.DotImage
{
    public class TextItem
    {
        /// <summary>
        /// Kept from the constructor and used again by RefreshProperties, so it must still be
        /// usable when that runs.
        /// </summary>
        private Graphics _graphics;

        private SizeF _size;
        private PointF _location;

        private string _text;
        private Color _color;
        private Font _font;

        /// <summary>
        /// Staged style values; they start false, so a refresh without setting them gives a regular
        /// font.
        /// </summary>
        private bool _newBold;
        private bool _newItalic;
        private float _newFontSize;

        private double _rotationAngle;
        
        private int _selectedColourIndex;
        private int _selectedFontIndex;
        private int _selectedStyleIndex;

        /// <summary>
        /// Measured with Graphics.MeasureString at construction and on each refresh; setting Font
        /// directly does not change it.
        /// </summary>
        public SizeF Size
        {
            get { return _size; }
        }

        public PointF Location 
        {
            get { return _location; }
            set { _location = value; }
        }

        public string Text
        {
            get { return _text; }
        }

        public Color TextColor 
        {
            get { return _color; }
            set { _color = value; }
        }

        public Font Font
        {
            get 
            { 
                return _font; 
            }
            // Replacing the font does not measure the text again; RefreshProperties later takes
            // only this font's name.
            set
            { 
                _font = value; 
            }
        }

        public bool Bold
        {
            get 
            {
                return _font.Bold;
            }
            set
            {
                _newBold = value;
            }
        }

        public bool Italic
        {
            get 
            {
                return _font.Italic;
            }
            set
            {
                _newItalic = value;
            }
        }

        public float FontSize
        {
            get 
            {
                return _font.SizeInPoints;
            }
            set
            {
                _newFontSize = value;
            }
        }
        
        public int SelectedColourIndex
        {
            get 
            { 
                return _selectedColourIndex; 
            }
            set 
            { 
                _selectedColourIndex = value; 
            }
        }

        public int SelectedFontIndex
        {
            get 
            {
                return _selectedFontIndex;
            }
            set 
            {
                _selectedFontIndex = value; 
            }
        }
      
        public int SelectedStyleIndex
        {
            get 
            { 
                return _selectedStyleIndex; 
            }
            set 
            { 
                _selectedStyleIndex = value; 
            }
        }

        public TextItem(string text, Graphics graphics, PointF location, Color color, Font font, double rotationAngle)
        {
            _text = text;
            _location = location;
            _graphics = graphics;
            _color = color;
            _font = font;
            _rotationAngle = rotationAngle;

            _size = _graphics.MeasureString(text, _font);

            // This stages font.Size, which is in the font's own Unit, while the getter reports
            // points; the refreshed Font treats the staged value as points.
            FontSize = font.Size;
        }

        public void RefreshProperties()
        {
            FontStyle newStyle = FontStyle.Regular;

            if ( _newBold)
            {
                newStyle = FontStyle.Bold;
            }

            if ( _newItalic)
            {
                newStyle = newStyle | FontStyle.Italic;
            }

            // Name comes from the current font, size and style only from the staged values; e.g.
            // staged bold and italic give Bold | Italic, and neither gives Regular.
            _font =  new Font( _font.Name, _newFontSize, newStyle );

            _size = _graphics.MeasureString( _text, _font);
        }        
    }
}
