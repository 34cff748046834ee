/*
 * A bottom popup that, when created, slides its frame up from 400 units below over 250 ms. It
 * forwards its two button clicks to commands the caller sets.
 */
using CommunityToolkit.Maui.Views;
using System.Windows.Input;

namespace LORNEZA.Popups
{
    public partial class OptionsPopup : Popup
    {
        public ICommand SearchCommand { get; set; }
        public ICommand MyUploadsCommand { get; set; }

        public OptionsPopup()
        {
            InitializeComponent();
            BindingContext = this;

            BottomFrame.TranslationY = 400;
            BottomFrame.TranslateTo(0, 0, 250, Easing.SinOut);
        }

        private void OnSearchButtonClicked(object? sender, EventArgs e)
        {
            // A click does nothing when the command is unset or reports that it cannot run.
            if (SearchCommand?.CanExecute(null) == true)
                SearchCommand.Execute(null);
        }

        private void OnMyUploadsButtonClicked(object? sender, EventArgs e)
        {
            if (MyUploadsCommand?.CanExecute(null) == true)
                MyUploadsCommand.Execute(null);
        }
    }
}
