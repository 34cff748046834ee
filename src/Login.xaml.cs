/*
 * Code-behind for a XAML content page that only builds its markup.
 */
using LORNEZA;
namespace LORNEZA;

public partial class Login : ContentPage
{
	public Login()
	{
		// Creates the controls declared in the page's XAML file.
		InitializeComponent();
	}
}
