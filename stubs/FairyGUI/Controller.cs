// Stands in for FairyGUI's Controller: named pages and the selected one; onChanged fires when code sets selectedIndex or selectedPage.
using System.Collections.Generic;

namespace FairyGUI
{
    public class Controller : EventDispatcher
    {
        public string name;
        readonly List<string> _pages;
        int _selectedIndex;

        public Controller(string name, params string[] pages)
        {
            this.name = name;
            _pages = new List<string>(pages);
            onChanged = new EventListener(this);
        }

        public EventListener onChanged { get; private set; }

        public int selectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex == value)
                    return;
                SetSelectedIndex(value);
                onChanged.Call();
            }
        }

        public string selectedPage
        {
            get { return _selectedIndex >= 0 && _selectedIndex < _pages.Count ? _pages[_selectedIndex] : null; }
            set
            {
                int i = _pages.IndexOf(value);
                selectedIndex = i == -1 ? 0 : i;
            }
        }

        public void SetSelectedIndex(int value)
        {
            if (value < -1 || value >= _pages.Count)
                throw new System.IndexOutOfRangeException("Controller " + name + " has no page " + value);
            _selectedIndex = value;
        }

        public void SetSelectedPage(string value)
        {
            int i = _pages.IndexOf(value);
            SetSelectedIndex(i == -1 ? 0 : i);
        }
    }
}
