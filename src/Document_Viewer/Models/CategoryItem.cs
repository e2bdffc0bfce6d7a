/*
 * Bindable list entry with a name, description and optional icon. HasIcon is true only when Icon
 * has non-whitespace text, and only IsSelected raises PropertyChanged.
 */
using System.ComponentModel;

namespace Document_Viewer.Models
{
    public class CategoryItem : INotifyPropertyChanged
    {
        private bool _isSelected;

        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }

        public bool HasIcon => !string.IsNullOrWhiteSpace(Icon);

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The event fires only on a real change, so assigning the same value twice raises
                // nothing.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
