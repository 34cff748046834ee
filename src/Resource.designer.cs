#pragma warning disable 1591

namespace LORNEZA
{
	/// <summary>
	/// This should be used to access app resources
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Build.Tasks", "1.0.0.0")]
	public partial class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
	{

		public Resource() : base()
		{
		}
	}
}
#pragma warning restore 1591
