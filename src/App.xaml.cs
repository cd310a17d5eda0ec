using System.Windows;
using System.Windows.Navigation;
using MKB2.src.gui;
using MKB2.src.persistence;

namespace MKB2.src
{
	/// <summary>
	/// The start: one Mkb shown on page 1 in a navigation window; a .mkb file given as the
	/// argument is opened.
	/// </summary>
	public partial class App : Application
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			Mkb mkb = new Mkb();
			MkbPage1 page1 = new MkbPage1(mkb);
			NavigationWindow window = new NavigationWindow();
			window.Title = "MKB2";
			window.Content = page1;
			window.Show();

			PersistenceHelper.RegisterFileExtension();

			if (e.Args.Length > 0)
			{
				page1.Load(e.Args[0]);
			}
		}
	}
}
