// Stands in for FairyGUI's GComboBox: items, values, selectedIndex and onChanged.
namespace FairyGUI
{
    public class GComboBox : GComponent
    {
        string[] _items = new string[0];
        int _selectedIndex = -1;
        public string[] values = new string[0];


        public string[] items
        {
            get { return _items; }
            set
            {
                _items = value ?? new string[0];
                if (_items.Length > 0 && (_selectedIndex < 0 || _selectedIndex >= _items.Length))
                    _selectedIndex = 0;
                else if (_items.Length == 0)
                    _selectedIndex = -1;
            }
        }

        public int selectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; }
        }

        public override string text
        {
            get { return _selectedIndex >= 0 && _selectedIndex < _items.Length ? _items[_selectedIndex] : string.Empty; }
            // Setting text selects the first item equal to it, or index -1 when none matches,
            // whereas FairyGUI's GComboBox only changes the shown title.
            set { selectedIndex = System.Array.IndexOf(_items, value); }
        }

        public string value
        {
            get { return _selectedIndex >= 0 && _selectedIndex < values.Length ? values[_selectedIndex] : null; }
            set { selectedIndex = System.Array.IndexOf(values, value); }
        }

    }
}
