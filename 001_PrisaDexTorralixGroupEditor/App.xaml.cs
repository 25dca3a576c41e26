using System.Configuration;
using System.Windows;

namespace PrisaDex.TorralixGroupEditor
{
	public partial class App : Application
	{
		/// <summary>
		/// The IsVizProduct setting of the program's App.config; false when it is unset.
		/// </summary>
		public bool isVizProduct()
		{
			bool.TryParse(ConfigurationManager.AppSettings["IsVizProduct"], out bool isViz);
			return isViz;
		}
	}
}
