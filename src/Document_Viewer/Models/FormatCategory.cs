/*
 * Bindable wrapper for one category in a selection list, filled by
 * FileFormatProvider.GetCategoriesForUI. SelectedExtension and IsSelected raise PropertyChanged on
 * every assignment, even an unchanged value; Name and Extensions raise nothing themselves.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Document_Viewer.Models
{
    /// <summary>
    /// For UI components
    /// </summary>
    public class FormatCategory : INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _selectedExtension;
        public string Name { get; set; } // Display name

        /// <summary>
        /// Starts empty rather than null, so bindings can enumerate it before any assignment.
        /// </summary>
        public ObservableCollection<string> Extensions { get; set; } = new ObservableCollection<string>();

        public string SelectedExtension
        {
            get => _selectedExtension;
            set
            {
                _selectedExtension = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedExtension)));
            }
        }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
