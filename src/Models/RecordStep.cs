/*
 * Bindable status row for one step of a multi-step process, with a label, a free-text detail and a
 * state string. Icon, IconColor and IsSpinning are all computed from State, so the State setter
 * announces them together.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Graphics;

namespace LORNEZA.Models
{
    public class RecordStep : INotifyPropertyChanged
    {
        private string _label  = string.Empty;
        private string _state  = "waiting";
        private string _detail = string.Empty;

        public string Label
        {
            get => _label;
            set { _label = value; OnPropertyChanged(nameof(Label)); }
        }

        /// <summary>waiting | running | done | error | skipped</summary>
        public string State
        {
            get => _state;
            // Notifies unconditionally. The state matching below is exact and case-sensitive, so
            // "Done" would show as waiting.
            set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(Icon));
                OnPropertyChanged(nameof(IconColor));
                OnPropertyChanged(nameof(IsSpinning));
            }
        }

        public string Detail
        {
            get => _detail;
            set { _detail = value; OnPropertyChanged(nameof(Detail)); }
        }

        /// <summary>
        /// Any state not listed, including "waiting", gets the dot icon, and IconColor likewise
        /// falls back to its last colour.
        /// </summary>
        public string Icon => State switch
        {
            "done"    => "ic_check.png",
            "error"   => "ic_warning.png",
            "skipped" => "ic_skip.png",
            "running" => "ic_spinner.png",
            _         => "ic_dot.png"
        };

        public Color IconColor => State switch
        {
            "done"    => Color.FromArgb("#A855F7"),
            "error"   => Color.FromArgb("#F43F5E"),
            "skipped" => Color.FromArgb("#5C5178"),
            "running" => Color.FromArgb("#38BDF8"),
            _         => Color.FromArgb("#2D2450")
        };

        public bool IsSpinning => State == "running";

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
